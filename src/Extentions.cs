/// <summary>
/// マップのマス（1マス = 32 ワールド単位）を長さに直す。
/// </summary>
public static class Extentions
{
    /// <summary>
    /// With 32 units per block, 2.5f.block() gives 80 and 3.block() gives 96.
    /// </summary>
    private const float BlockSize = 32f;

    public static float block(this float v) => v * BlockSize;

    public static float block(this int v) => v * BlockSize;
}
