/*
 * Holds where a floor leads as an enum; Next is its first value, so a default Area means Next.
 */
namespace app
{
    /// <summary>ステージの定義</summary>
    public static class StageDef
    {
        /// <summary>フロアの行き先（End はダンジョンの終わり、～Boss は最終フロアの出口からそのボス戦へ）</summary>
        public enum Area
        {
            Next,
            End,
            CaveBoss,
            ForestBoss,
            SwampBoss,
            RuinBoss,
            SeaBoss,
            VolcanoBoss,
            CastleBoss,
            IceCaveBoss,
            SanctuaryBoss,
        }
    }
}
