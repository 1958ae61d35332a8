/*
 * Recomputes the bullet position every frame from its start point and the elapsed time instead of
 * adding steps. Because the direction is read every frame, changing moveDirection mid-flight
 * swings the whole path around the origin.
 */
using UnityEngine;

namespace app.bullet.action
{
    /// <summary>
    /// 弾を moveDirection へ進めながら、横へ正弦波で揺らす（振れ幅は freeParam0）
    /// </summary>
    public class SinCurve : BulletAction
    {
        /// <summary>1フレームに進む距離</summary>
        public float speed { get; set; } = 2f;
        /// <summary>一往復のフレーム数</summary>
        public float period { get; set; } = 120f;

        private Vector3 origin { get; set; }
        private float timer { get; set; }

        public override void start()
        {
            base.start();
            origin = cachedBullet.position;
            timer = 0f;
            // The action is marked finished at once, but always is set so that update keeps
            // running.
            isFinished = true;
            always = true;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            var dir = cachedBullet.moveDirection;
            // The value timer/period·2 runs from 0 to 2 over one period.
            var side = (timer / period * 2f).pi().sin() * cachedBullet.freeParam0;
            // Forward is (cos, sin) of the direction and sideways is its perpendicular (-sin,
            // cos), so the forward distance is speed × timer.
            cachedBullet.position = origin
                + new Vector3(dir.cos(), dir.sin(), 0f) * (speed * timer)
                + new Vector3(-dir.sin(), dir.cos(), 0f) * side;
        }
    }
}
