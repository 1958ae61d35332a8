/*
 * Names sound slots: Slash, Shot and Charge take the values 0, 1 and 2.
 */
namespace app.ghostking.action
{
    /// <summary>亡霊王の弾の待機中の定義</summary>
    public static class Idle
    {
        /// <summary>SE 番号（CommandId の表の中）</summary>
        public enum SEs
        {
            Slash,
            Shot,
            Charge,
        }
    }
}
