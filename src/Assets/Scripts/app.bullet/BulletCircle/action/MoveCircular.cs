/*
 * Spirals a BulletCircle outward around the center captured at start, beginning block(3) away,
 * turning moveDirection by 0.03 per unit of time while the outward speed grows by 0.01 per unit of
 * time.
 */
using app.bullet.action;
using UnityEngine;

namespace app.bullet.circle.action
{
    /// <summary>
    /// 円状に移動する弾丸
    /// </summary>
    class MoveCircular : BulletAction
    {
        private float distance { get; set; }
        private Vector3 initPos { get; set; }
        private Vector3 position = new Vector3();

        private float speed { get; set; }

        public override void start()
        {
            base.start();

            distance = Extentions.block(3);
            isFinished = true;
            always = true;

            // The cast throws if the bullet is not a BulletCircle.
            initPos = ((BulletCircle)cachedBullet).center;
            speed = 0f;
        }

        public override void update()
        {
            base.update();


            cachedBullet.moveDirection += 0.03f * deltaTime;
            speed += 0.01f * deltaTime;
            distance += speed * deltaTime;

            position.x = initPos.x + cachedBullet.moveDirection.cos() * distance;
            position.y = initPos.y + cachedBullet.moveDirection.sin() * distance;

            cachedBullet.position = position;
        }
    }
}
