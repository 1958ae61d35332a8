namespace app
{
    /// <summary>敵のエフェクト番号（requestEffect の添字）</summary>
    public static class EnemyEffectType
    {
        /// <summary>出現・配置のエフェクト</summary>
        public const int Allocate = 0;
    }
}
