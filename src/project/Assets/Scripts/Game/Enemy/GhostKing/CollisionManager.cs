/*
 * Names the collision group numbers, so callers pass a named constant instead of a bare index from
 * 0 to 3.
 */
namespace app.ghostking.action
{
    /// <summary>亡霊王の弾の当たり判定</summary>
    public static class CollisionManager
    {
        /// <summary>当たり判定の番号（RequestCollision の添字）</summary>
        public static class Group
        {
            public const int Enemy = 0;
            public const int Sword = 1;
            public const int EnemyGhost = 2;
            public const int ChainAttack = 3;
        }
    }
}
