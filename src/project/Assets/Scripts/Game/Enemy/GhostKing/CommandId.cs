namespace app.ghostking.action
{
    /// <summary>亡霊王の弾が使う SE 表の番号</summary>
    public static class CommandId
    {
        public const int Bullet = 0;
    }
}
