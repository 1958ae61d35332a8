namespace app
{
    /// <summary>
    /// スプライトを持たないモデルの左右反転の方法（GameModel.scaleFlipMode、0 は反転しない）。
    /// </summary>
    public static class ScaleFlipMode
    {
        /// <summary>Y 軸まわりに裏返す：反転で localScale.x = -1</summary>
        public const int Y = 1;
        /// <summary>絵が左向き：反転で localScale.x = 1、通常 -1</summary>
        public const int X_MINUS_DIRECTION = 2;
    }
}
