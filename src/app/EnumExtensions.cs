/*
 * Adds enum helpers: toInt converts through Convert.ToInt32, boxing the value, and toString calls
 * Enum.ToString.
 */
using System;

namespace app
{
    /// <summary>列挙の拡張</summary>
    public static class EnumExtensions
    {
        public static int toInt<T>(this T e) where T : Enum => Convert.ToInt32(e);

        public static string toString(this Enum e) => e.ToString();
    }
}
