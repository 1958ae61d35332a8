/*
 * Finishes in start itself and removes the bullet at once.
 */
namespace app.bullet.action
{
    /// <summary>
    /// 弾を消す
    /// </summary>
    public class Kill : BulletAction
    {
        public override void start()
        {
            base.start();
            isFinished = true;
            cachedBullet.kill();
        }
    }
}
