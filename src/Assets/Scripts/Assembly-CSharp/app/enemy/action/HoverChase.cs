/*
 * Glides an enemy toward the targetPos captured at start with SmoothDamp, using duration as both
 * smoothing time and time limit; when time runs out it finishes without snapping, wherever the
 * damping left it.
 */
using UnityEngine;

namespace app.enemy.action
{
    public class HoverChase : Action
    {
        public float duration { get; set; } = 1f * 60f;

        private float timer { get; set; }

        Vector3 targetPos;

        Vector3 velocity;

        public override void start()
        {
            base.start();
            targetPos = cachedEnemy.targetPos;
            timer = 0f;
            velocity = Vector3.zero;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            if(timer >= duration)
            {
                isFinished = true;
                return;
            }

            cachedEnemy.position = Vector3.SmoothDamp(cachedEnemy.position, targetPos, ref velocity,
                 duration, float.MaxValue, deltaTime);
        }
    }
}
