namespace app
{
    /// <summary>敵の SE 番号（GameModel.requestSE(id) の添字）</summary>
    public static class Character_Enemy
    {
        public const int Hit_Magic = 0;
    }
}
