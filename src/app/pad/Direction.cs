/*
 * Eight pad directions, clockwise from Up. None is 0, the default value, meaning no input.
 */
namespace app.pad
{
    /// <summary>パッドの 8 方向（None は入力なし）</summary>
    public enum Direction
    {
        None,
        Up,
        UpRight,
        Right,
        DownRight,
        Down,
        DownLeft,
        Left,
        UpLeft,
    }
}
