/*
 * Bullet action that spins the bullet and sinks it to y = -90 over 180 time units. Each update
 * lowers rotationZ by 0.5 per unit of deltaTime and sets Y with a sextic ease-in-out from the
 * starting Y. At rate 1, Y snaps to -90 and the action finishes. X and Z stay as they were at
 * start.
 */
using app.gamemodel;
using UnityEngine;

using app.bullet.action;

namespace app.flameball.action
{
    class FBLoop : BulletAction
    {
        private Vector3 pos;
        private float timer { get; set; }
        private float posY { get; set; }

        public override void start()
        {
            base.start();
            pos = cachedBullet.transform.position;
            posY = pos.y;
            timer = 0;
        }

        public override void update()
        {
            base.update();
            cachedBullet.rotationZ -= deltaTime * 0.5f;
            timer += deltaTime;

            var rate = timer / 180f;
            if (rate >= 1f)
            {
                pos.y = -90;
                isFinished = true;
            }
            else
            {
                pos.y = Mathf.Lerp(posY, -90f, FloatExtensions.easing(rate, EasingLerps.EasingInOutType.Sextic));
            }
            cachedBullet.transform.position = pos;
        }
    }
}
