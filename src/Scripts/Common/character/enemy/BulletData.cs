/*
 * Gives bullet numbers names so that callers do not pass bare indices.
 */
namespace app
{
    /// <summary>弾の定義</summary>
    public static class BulletData
    {
        /// <summary>弾の番号（GameModel.requestBullet の添字）</summary>
        public static class Index
        {
            public const int EnemyWizard = 0;
        }
    }
}
