/*
 * Knockback action lasting 45 time units. The character is pushed along knockBackVec in slices
 * matching the elapsed time, while a small vertical arc bounces it. Each update also sets weight
 * to -1.
 */
using app.gamemodel;
using UnityEngine;

namespace app.character.action
{
    class ApplyKnockBack : Action
    {
        private const float Time = 45f;
        private const float VelY = 4f;

        private Vector3 vec { get; set; }
        private float length { get; set; }
        private float old { get; set; }
        private float timer { get; set; }
        private float velY { get; set; } = 2f;
        private float gravY { get; set; } = -0.5f;
        private float currentY { get; set; }
        private int count { get; set; }

        public override void start()
        {
            base.start();

            vec = cachedCharacter.knockBackVec;
            old = 0;
            timer = 0;
            currentY = 0;
            velY = 4f;
            count = 0;
        }

        public override void update()
        {
            base.update();

            cachedCharacter.setWeight(-1);

            timer += deltaTime;
            if ( timer >= Time)
            {
                timer = Time;
                isFinished = true;
            }

            // x is the elapsed fraction and v its change since the last frame, so v adds up to 1
            // and the full push equals knockBackVec. With a deltaTime of 1, v is 1/45 per frame.
            var x = timer / Time;
            var v = x - old;
            old = x;

            var y = velY * deltaTime;
            currentY += y;
            velY += gravY * deltaTime;

            // Below the starting height, the undershoot is taken off this frame's y and the bounce
            // restarts at 4 × 0.8^count: 3.2 after the first landing and 2.56 after the second.
            if (currentY < 0)
            {
                y -= currentY;
                count++;
                velY = 4f;
                currentY = 0;
                for(int i = 0; i < count; i++)
                {
                    velY *= 0.8f;
                }
            }
            cachedCharacter.move(vec.x * v, vec.y * v + y);

        }
    }
}
