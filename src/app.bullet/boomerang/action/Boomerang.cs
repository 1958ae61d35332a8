/*
 * Boomerang flight that blends its heading from moveDirection toward the owner's centre as the
 * timer runs to duration, moves speed per update through moveDelta, and finishes within 16 units
 * of the owner once it is past the halfway point.
 */
using app.bullet.action;
using UnityEngine;

namespace app.bullet.boomerang.action
{
    /// <summary>
    /// ブーメランアクション
    /// </summary>
    public class Boomerang : BulletAction
    {
        private float duration { get; set; }
        private float speed { get; set; }
        private float timer { get; set; }

        public Boomerang(float duration, float speed)
        {
            this.duration = duration;
            this.speed = speed;
        }

         
        public override void start()
        {
            base.start();

            timer = 0;
        }

        public override void update()
        {
            base.update();
            
            if (cachedBullet.isBulletStatus(Bullet.BulletStatus.WallHit))
            {
                // A wall hit jumps the timer to at least half of duration, so the bullet turns
                // back and becomes able to finish.
                timer = timer.max(duration * 0.5f);
            }
			
            // rate is taken from the timer before this frame's increment.
            float rate = timer / duration;
            timer += deltaTime;

            rate = rate.min(1.0f);

            Vector3 vec0 = new Vector3(cachedBullet.moveDirection.cos(), cachedBullet.moveDirection.sin(), 0.0f);
            Vector3 vec1 = (cachedBullet.owner.cog - cachedBullet.position).normalized;

            Vector3 vec = Vector3.Lerp(vec0, vec1, rate);

            cachedBullet.moveDelta(vec.x * speed, vec.y * speed);

            if (rate >= 0.5f && cachedBullet.position.lengthXYSq(cachedBullet.owner.cog) <= 16 * 16)
            {
                isFinished = true;
            }
        }
    }
}
