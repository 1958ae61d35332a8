/*
 * Circles the bullet around targetPos at a fixed radius, starting at the angle of moveDirection
 * and advancing by speed per unit of time; isFinished and always are both set at start, the same
 * pairing that MoveCircular and RotateAngleZ use.
 */
namespace app.bullet.action
{
    /// <summary>
    /// 周回アクション
    /// </summary>
    public class Orbital : BulletAction
    {
        private float speed { get; set; }
        private float radius { get; set; }
        private float angle { get; set; }

        public Orbital(float speed, float radius)
        {
            this.speed = speed;
            this.radius = radius;
        }

        public override void start()
        {
            base.start();

            angle = cachedBullet.moveDirection;
            isFinished = true;
            always = true;
        }

        public override void update()
        {
            base.update();

            angle += speed * deltaTime;

            cachedBullet.position = cachedBullet.targetPos + new UnityEngine.Vector3(radius * angle.cos(), radius * angle.sin(), 0.0f);
        }
    }
}
