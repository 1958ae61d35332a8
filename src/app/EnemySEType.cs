namespace app
{
    /// <summary>敵の SE 表の番号</summary>
    public static class EnemySEType
    {
        /// <summary>
        /// Sheet index used for the dragon boss's sound effects.
        /// </summary>
        public const int DragonBoss = SESheetType.Boss;
    }
}
