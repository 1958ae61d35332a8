/*
 * Each frame, turns a bullet's travel direction toward the player by at most angleSpeed times
 * deltaTime, and copies that angle to the bullet's visual rotation.
 */
namespace app.bullet.action
{
    /// <summary>
    /// 弾の向き（進行方向と見た目の回転）を少しずつ自機へ向ける。並行するアクションが終わるまで続く。
    /// </summary>
    public class HomingRotation : BulletAction
    {
        /// <summary>1フレームに回る角度（ラジアン）</summary>
        public float angleSpeed { get; set; } = 0.1f;

        public HomingRotation()
        {
            always = true;
        }

        public override void update()
        {
            base.update();
            var dir = cachedBullet.moveDirection.angleTowards(cachedBullet.getPlayerDirection(), angleSpeed * deltaTime);
            cachedBullet.moveDirection = dir;
            cachedBullet.rotationZ = dir;
        }
    }
}
