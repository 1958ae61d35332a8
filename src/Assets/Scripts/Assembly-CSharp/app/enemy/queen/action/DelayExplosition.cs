/*
 * Sets off a chain of explosions along the line from p0 to p1, one every 10 frame units.
 */
using app.character;
using UnityEngine;

namespace app.enemy.queen.action
{
    public class DelayExplosition : Action
    {
        private Vector3 p0 { get; set; }

        private Vector3 div { get; set; }

        private float timer { get; set; }

        private int count { get; set; }

        private const int DIV = 4;

        private const float DELAY = 10f;

        public DelayExplosition(Vector3 p0, Vector3 p1)
        {
            this.p0 = p0;
            // Four equal steps give five points, both ends included.
            div = (p1 - p0) / DIV;
        }

        public override void start()
        {
            base.start();
            timer = 0f;
            count = 0;
        }

        public override void update()
        {
            base.update();
            timer -= deltaTime;
            if(timer <= 0f)
            {
                timer += DELAY;
                // timer starts at 0, so the first blast lands at p0 on the first update; count
                // runs 0 to 4, the fifth blast lands on p1, and count 5 ends the action.
                cachedQueen.createExplosion(p0 + div * (float) count++);
                if(count > DIV)
                {
                    isFinished = true;
                }
            }
        }
    }
}
