using System.Text;

namespace app
{
    /// <summary>文字列組み立て用の共有 StringBuilder</summary>
    public static class AppString
    {
        /// <summary>
        /// One builder for all callers; each build() clears what the last one wrote.
        /// </summary>
        private static readonly StringBuilder builder = new StringBuilder(256);

        /// <summary>共有の StringBuilder を s で始めて返す（次の呼び出しまでに ToString すること）</summary>
        public static StringBuilder build(string s) => builder.Clear().Append(s);
    }
}
