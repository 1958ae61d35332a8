/*
 * Homing bullet that blends from its launch velocity toward the player over 45 units of time and
 * finishes after travelling block(12). Each update turns a desired heading toward the player's
 * centre by at most 0.35 per unit of time, builds a target velocity of speed 4.5 from it, and
 * lerps from the initial velocity of speed 2.0 using an ease-in weight.
 */
using app.bullet.action;
using app.manager;
using UnityEngine;

namespace app.bullet.angelHoming.action
{
    /// <summary>
    /// 天使のホーミング魔弾
    /// </summary>
    internal class Homing : BulletAction
    {
        private float timer { get; set; }
        private float direction { get; set; }
        private Vector3 initialVector;

        private const float Speed = 4.5f;
        private const float DefaultSpeed = 2.0f;
        private const float Duration = 45.0f;

        private const float Rot = 0.35f;

        private Vector3 target;

        float distance { get; set; }

        public override void start()
        {
            base.start();

            timer = 0.0f;
            distance = 0f;
            initialVector.x = cachedBullet.moveDirection.cos() * DefaultSpeed;
            initialVector.y = cachedBullet.moveDirection.sin() * DefaultSpeed;
        }

        public override void update()
        {
            base.update();

            var rad = (GameManager.player.cog - cachedBullet.position).atan2();

            // Turning starts from the moveDirection written on the last frame, which is the
            // heading of the blended velocity.
            var atk = cachedBullet.moveDirection.angleTowards(rad, Rot * deltaTime);

            timer += deltaTime;

            var timer01 = (timer / Duration).min(1.0f).easing(EasingLerps.EasingInOutType.EaseIn);

            // Once the weight reaches 1, the target velocity stops being updated and the bullet
            // flies straight.
            if (timer01 < 1f)
            {
                target.x = atk.cos() * Speed;
                target.y = atk.sin() * Speed;
            }

            var vector = Vector3.Lerp(initialVector, target, timer01) * deltaTime;

            cachedBullet.rotationZ = cachedBullet.moveDirection = vector.atan2();

            distance += vector.magnitude;
            cachedBullet.move(vector.x, vector.y);
            if (distance >= Extentions.block(12))
            {
                isFinished = true;
            }
        }
    }
}
