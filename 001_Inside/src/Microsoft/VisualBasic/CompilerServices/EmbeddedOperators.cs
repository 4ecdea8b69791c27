/*
 * Implements the Visual Basic string comparison, where null counts as an empty string and every
 * result is reduced to -1, 0 or 1.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using Microsoft.VisualBasic;

namespace Microsoft.VisualBasic.CompilerServices
{
    [
    Microsoft.VisualBasic.Embedded(),
    EditorBrowsable(EditorBrowsableState.Never),
    DebuggerNonUserCode(),
    ]
    internal sealed class EmbeddedOperators
    {
        private EmbeddedOperators() { }

        /// <summary>
        /// CompareString(null, "", false) returns 0, while CompareString(null, "a", false) returns
        /// -1.
        /// </summary>
        public static int CompareString(string Left, string Right, bool TextCompare)
        {
            if (object.ReferenceEquals(Left, Right))
            {
                return 0;
            }

            if (Left == null)
            {
                if (Right.Length == 0)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }

            if (Right == null)
            {
                if (Left.Length == 0)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            int r;
            // Text mode ignores case, kana type and width under the current culture, so "ABC"
            // equals "abc". Otherwise the comparison is ordinal by UTF-16 code unit, so "B" (66)
            // sorts before "a" (97).
            if (TextCompare)
            {
                const CompareOptions ComparisonOptions = CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth;
                r = Conversions.GetCultureInfo().CompareInfo.Compare(Left, Right, ComparisonOptions);
            }
            else
            {
                r = string.CompareOrdinal(Left, Right);
            }
            // Any positive or negative difference is clamped to 1 or -1.
            if (r == 0)
            {
                return 0;
            }

            if (r > 0)
            {
                return 1;
            }

            return -1;
        }
    }
}
