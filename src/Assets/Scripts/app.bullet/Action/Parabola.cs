namespace app.bullet.action
{
    /// <summary>
    /// 弾を今の位置から targetPos へ放物線で飛ばす（maxTime フレームで高さ maxHeight の山なり）
    /// </summary>
    public class Parabola : app.gamemodel.action.Parabola
    {
    }
}
