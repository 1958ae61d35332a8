namespace app
{
    /// <summary>敵の攻撃判定の番号（CollisionContoller の一覧の添字）</summary>
    public static class CollisionJudge
    {
        /// <summary>落下・踏みつけ</summary>
        public const int Down = 1;
        /// <summary>横への体当たり</summary>
        public const int Side = 2;
    }
}
