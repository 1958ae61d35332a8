/*
 * Homing toward the player: speed ramps by accel up to maxSpeed, and the turn rate ramps by
 * angleAccel up to speedRadMax. Each update turns moveDirection toward the player's position by at
 * most the current turn rate, copies it to rotationZ and moves through moveDelta.
 */
using app.bullet.action;
using app.manager;
using UnityEngine;

namespace app.bullet.homing.action
{
    /// <summary>
    /// ホーミング飛行アクション
    /// </summary>
    public class Homing : BulletAction
    {
        private float speedRadMax { get; set; }
        private float speedRad { get; set; }
        private float maxSpeed { get; set; }
        private float accel { get; set; }
        private float angleAccel { get; set; }
        private float speed { get; set; }

        public Homing(float maxSpeed, float speedRadMax, float accel, float angleAccel)
        {
            this.maxSpeed = maxSpeed;
            this.speedRadMax = speedRadMax;
            this.accel = accel;
            this.angleAccel = angleAccel;
        }

        public override void start()
        {
            base.start();

            speed = 0f;
            speedRad = 0f;
            always = true;
            isFinished = true;
        }

        public override void update()
        {
            base.update();

            // 加速中
            speed += deltaTime * accel;
            speed = speed.min(maxSpeed);

            speedRad += angleAccel * deltaTime;
            // The turn rate stops at speedRadMax; for example, an angleAccel of 0.01 with a
            // maximum of 0.1 reaches the cap after 10 units of time.
            speedRad = speedRadMax.min(speedRad);

            float angle = cachedBullet.moveDirection;
            float radZ = (GameManager.player.position - cachedBullet.position).radZ();
            angle = angle.angleTowards(radZ, speedRad * deltaTime);

            // 移動方向を格納しつつ、回転角も設定しておく
            cachedBullet.moveDirection = cachedBullet.rotationZ = angle;

            cachedBullet.moveDelta(angle.cos() * speed, angle.sin() * speed);
        }
    }
}
