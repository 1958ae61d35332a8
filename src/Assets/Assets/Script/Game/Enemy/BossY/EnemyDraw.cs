/*
 * Holds sorting orders for enemy drawing. Shadows use -3, which places them behind order 0.
 */
namespace app
{
    /// <summary>敵まわりの描画順（sortingOrder）</summary>
    public static class EnemyDraw
    {
        public const int Shadow = -3;
    }
}
