/*
 * Exposes GameModel.Category.Enemy as the compile-time constant CampType.Enemy.
 */
namespace app
{
    /// <summary>陣営（GameModel.Category の別名）</summary>
    public static class CampType
    {
        public const GameModel.Category Enemy = GameModel.Category.Enemy;
    }
}
