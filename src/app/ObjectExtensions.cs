/*
 * Converts boxed values with the invariant culture, so text such as "1.5" reads the same whatever
 * the device locale is.
 */
using System;

namespace app
{
    /// <summary>object（NCMB の値など）の拡張</summary>
    public static class ObjectExtensions
    {
        public static int toInt(this object o) => Convert.ToInt32(o, System.Globalization.CultureInfo.InvariantCulture);
        public static float toFloat(this object o) => Convert.ToSingle(o, System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Passes null through as null instead of throwing.
        /// </summary>
        public static string toString(this object o) => o?.ToString();
    }
}
