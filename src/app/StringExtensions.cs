/*
 * Parses a trimmed string as an int: " 42 " gives 42, and null throws at Trim.
 */
namespace app
{
    /// <summary>文字列の拡張</summary>
    public static class StringExtensions
    {
        public static int toInt(this string s) => int.Parse(s.Trim());
    }
}
