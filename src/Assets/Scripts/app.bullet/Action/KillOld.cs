/*
 * On update, removes the owner bullet and returns Interruption.
 */
namespace app.bullet.action
{
    /// <summary>
    /// 弾を消す（旧形式のアクション）
    /// </summary>
    public class KillOld : BulletActionOld
    {
        public override Result update()
        {
            owner.kill();
            return Result.Interruption;
        }
    }
}
