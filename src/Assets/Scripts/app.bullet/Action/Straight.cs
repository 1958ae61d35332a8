/*
 * Movement actions for bullets: straight travel over a fixed distance with optional deflection
 * around the bullet eraser, a curving variant, a constant spin, a gravity-bent arc, and a flight
 * that homes on a target captured at start. Each action reads cachedBullet, so it must run after
 * BulletAction.start, and each update advances by steps scaled by deltaTime. The Straight-based
 * moves write position directly along rotationZ, while Homing moves along moveDirection through
 * Bullet.move.
 */
using UnityEngine;
using app.manager;

namespace app.bullet.action
{
    public class Straight : BulletAction
    {
        private Vector3 startPos { get; set; }
        public float distance { get; set; }
        public float speed { get; set; }
        public bool evadeArea { get; set; } = true;

        public override void start()
        {
            base.start();
            startPos = cachedBullet.position;
        }

        public override void update()
        {
            // Distance covered so far is measured in the XY plane from the position recorded in
            // start.
            float length = startPos.lengthXY(cachedBullet.position);
            float sp = speed * deltaTime;

            // If this step would reach or pass distance, only the remainder is moved and the
            // action finishes; for example, with distance 100, 98 covered and a step of 5, the
            // bullet moves 2.
            if (length + sp >= distance)
            {
                float xy = distance - length;
                cachedBullet.position += new Vector3(xy * cachedBullet.rotationZ.cos(), xy * cachedBullet.rotationZ.sin(), 0f);
                isFinished = true;
            }
            else
            {
                Vector3 ipos = cachedBullet.position + new Vector3(sp * cachedBullet.rotationZ.cos(), sp * cachedBullet.rotationZ.sin(), 0f);

                if (evadeArea == true)
                {
                    var eraserObj = GameManager.Instance.bulletEraser;

                    // A step that would land inside the eraser circle, compared as squared
                    // lengths, applies the bullet's evade rule.
                    if (eraserObj != null && eraserObj.transform.position.lengthXYSq(ipos) <= eraserObj.radiusSQ)
                    {
                        if (cachedBullet.evade == Bullet.EvadeType.Evade)
                        {
                            // The landing point is pushed onto the circle edge plus 0.01, and both
                            // moveDirection and rotationZ are turned toward it, so the following
                            // steps slide around the eraser.
                            var dir = (ipos - eraserObj.transform.position).normalized * (eraserObj.radius + 0.01f);
                            ipos = eraserObj.transform.position + dir;
                            var vec = ipos - cachedBullet.position;

                            cachedBullet.moveDirection = cachedBullet.rotationZ = vec.radZ();
                        }
                        else if (cachedBullet.evade == Bullet.EvadeType.Break)
                        {
                            // A Break bullet flags the eraser as broken and still moves to the
                            // point inside it.
                            eraserObj.broken = true;
                        }
                    }
                }

                cachedBullet.position = ipos;
            }
        }
    }

    /// <summary>
    /// カーブしつつ直進アクション
    /// </summary>
    public class Curve : Straight
    {
        private float addZ { get; set; }

        public override void start()
        {
            base.start();

            // The starting heading is offset at random by up to 0.25 either way.
            cachedBullet.rotationZ += AppRandom.range(AppRandom.freeRandom, -0.25f, 0.25f);

            addZ = AppRandom.range(AppRandom.freeRandom, -0.01f, +0.01f);
            // The turn rate is pushed away from zero so its magnitude lies between 0.01 and 0.02;
            // for example, -0.004 becomes -0.014, and exactly 0 becomes +0.01.
            if (addZ < 0.0f) addZ -= 0.01f; else addZ += 0.01f;
        }

        public override void update()
        {
            base.update();

            // The turn is applied after the base step, so it changes the direction used on the
            // next frame.
            cachedBullet.rotationZ += addZ * deltaTime;
        }
    }
    /// <summary>
    /// 自分を回転させるように徐々に向きを変える
    /// </summary>
    public class RotateAngleZ : BulletAction
    {
        private float speed { get; set; }

        public RotateAngleZ(float speed)
        {
            this.speed = speed;
            // always is set here and isFinished is set in start, the same pairing that Orbital,
            // MoveCircular and the other homing action use.
            always = true;
        }

        public override void start()
        {
            base.start();

            isFinished = true;
        }

        public override void update()
        {
            base.update();

            cachedBullet.rotationZ += speed * deltaTime;
        }
    }

    /// <summary>
    /// ブーメランアクション
    /// </summary>
    public class Boomerang : BulletAction
    {
        private float duration { get; set; }
        private float timer { get; set; }
        private float vY { get; set; }
        private float vX { get; set; }
        private float speed { get; set; }
        private float gravity { get; set; } = -0.01f;

        public Boomerang(float speed, float duration, float gravity)
        {
            this.speed = speed;
            this.duration = duration;
            this.gravity = gravity;
        }

        public override void start()
        {
            base.start();

            // The velocity is fixed from moveDirection at start, so later changes to moveDirection
            // do not steer this arc.
            vX = speed * cachedBullet.moveDirection.cos();
            vY = speed * cachedBullet.moveDirection.sin();
            timer = duration;
        }

        public override void update()
        {
            base.update();

            timer -= deltaTime;
            // The action ends on time alone, once duration has elapsed.
            if (timer <= 0.0f)
            {
                isFinished = true;
                return;
            }

            // Only the vertical velocity changes, so the path is a parabola bent by gravity.
            vY += deltaTime * gravity;

            Vector3 pos = cachedBullet.position;
            pos.x += vX * deltaTime;
            pos.y += vY * deltaTime;

            cachedBullet.position = pos;
        }
    }

    /// <summary>
    /// 自機に近づく
    /// </summary>
    public class Homing : BulletAction
    {
        private float homingDuration { get; set; }
        private float maxDistanceSQ { get; set; }
        private Vector3 startPosition { get; set; }
        private float angleSpeed { get; set; }
        private float initSpeed { get; set; }
        private float maxSpeed { get; set; }
        private float accel { get; set; }
        private float timer { get; set; }
        private float speed { get; set; }

        private GameModel targetModel { get; set; } = null;

        /// <summary>
        ///　生成
        /// </summary>
        /// <param name="maxDistance">移動最大距離</param>
        /// <param name="initSpeed">初速</param>
        /// <param name="maxSpeed">最大速度</param>
        /// <param name="accel">加速度</param>
        /// <param name="angleSpeed">角度</param>
        /// <param name="homingDuration">持続時間</param>
        public Homing(float maxDistance = 320f, float initSpeed = 0f, float maxSpeed = 5f, float accel = 0.2f, float angleSpeed = 0.15f, float homingDuration = 60f)
        {
            // The range is stored squared so the end check can compare squared lengths without a
            // square root.
            maxDistanceSQ = maxDistance.sq();
            this.initSpeed = initSpeed;
            this.maxSpeed = maxSpeed;
            this.accel = accel;
            this.angleSpeed = angleSpeed;
            this.homingDuration = homingDuration;
        }

        public override void start()
        {
            base.start();

            startPosition = cachedBullet.position;
            targetModel = cachedBullet.targetModel;
            timer = homingDuration;
            speed = initSpeed;
        }

        public override void update()
        {
            // A target whose object is no longer alive is dropped, and the bullet then keeps its
            // current heading.
            if(targetModel != null && targetModel.gameObject.isAlive() == false)
            {
                targetModel = null;
            }

            // 目標がいる場合徐々に向きを変える
            if (targetModel != null)
            {
                float radZ = (targetModel.cog - cachedBullet.cog).radZ();
                if (timer > 0f)
                {
                    // The turn rate shrinks linearly as the timer runs down; with the defaults
                    // 0.15 and 60, at timer 30 it turns at most 0.075 per unit of deltaTime, and
                    // it stops turning once the timer reaches zero.
                    cachedBullet.moveDirection = cachedBullet.moveDirection.angleTowards(radZ, angleSpeed * deltaTime * (timer/homingDuration));
                }
            }

            timer -= deltaTime;

            // 一定距離移動したら終了
            if (startPosition.lengthXYSq(cachedBullet.position) >= maxDistanceSQ)
            {
                isFinished = true;
                return;
            }

            // 加速中
            speed += accel * deltaTime;
            // Speed ramps from initSpeed by accel per unit of time up to maxSpeed; with the
            // defaults 0, 0.2 and 5, it reaches the cap after 25 units.
            speed = speed.min(maxSpeed);

            cachedBullet.move(speed * deltaTime * cachedBullet.moveDirection.cos(), speed * deltaTime * cachedBullet.moveDirection.sin());
        }

        public override void end()
        {
            // The cached target reference is cleared when the action ends.
            targetModel = null;
            base.end();
        }
    }
}
