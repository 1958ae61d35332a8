namespace app
{
    /// <summary>SEManager の SE 表の番号</summary>
    public static class SESheetType
    {
        public const int GameCommon = 3;
        public const int Boss = 4;
    }
}
