/*
 * Glides the bullet from its start position to targetPos over 60 units of its own time with
 * ease-in-out, then finishes; targetPos is read on every update, so a moving target is followed.
 */
using app.bullet.action;
using app.manager;
using UnityEngine;

namespace app.bullet.iceBarrier.action
{
    class Move : BulletAction
    {
        private const float Duration = 60f;

        private Vector3 startPos { get; set; }
        private float timer { get; set; }

        public override void start()
        {
            base.start();

            timer = 0f;
            startPos = cachedBullet.position;
        }

        public override void update()
        {
            base.update();

            timer += cachedBullet.deltaTime;

            cachedBullet.position = Vector3.Lerp(startPos, cachedBullet.targetPos, (timer / Duration).min(1f).easing(EasingLerps.EasingInOutType.EaseInOut));

            if (timer >= Duration)
            {
                isFinished = true;
            }
        }
    }
}
