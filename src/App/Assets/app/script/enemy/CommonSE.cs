/*
 * Gives names to the sound effects and SE sheet numbers that enemies share. Each SE constant is an
 * alias of a SEManager.SEType entry, and each sheet number is an alias of a SESheetType constant.
 */
using app.manager;

namespace app
{
    /// <summary>敵が鳴らす共通の SE</summary>
    public static class CommonSE
    {
        public const SEManager.SEType Stomp = SEManager.SEType.Fall00;
        public const SEManager.SEType BlastReady = SEManager.SEType.Appear00;
        public const SEManager.SEType GiantBomb = SEManager.SEType.Explode00;
        /// <summary>溜めの SE がある表</summary>
        public const int BlastCharge = SESheetType.GameCommon;

        /// <summary>SE 表の番号</summary>
        public static class Type
        {
            public const int EnemyBossCry = SESheetType.Boss;
        }
    }
}
