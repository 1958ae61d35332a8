/*
 * Names enemy bullet index 0 DragonBall as a compile-time constant.
 */
namespace app
{
    /// <summary>敵の弾の番号（requestBullet の添字）</summary>
    public static class EnemyBulletType
    {
        public const int DragonBall = 0;
    }
}
