using System;
using System.Linq;

namespace Simian.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// Evaluates if a string is completely alphanumeric.
        /// </summary>
        /// <param name="str">A string object.</param>
        /// <returns>True if the string consists only of letters and digits.</returns>
        public static bool IsAlphaNumeric(this string str)
        {
            // Null and empty strings count as not alphanumeric.
            if (String.IsNullOrEmpty(str))
                return false;
            // Char.IsNumber also accepts non-ASCII digits and numeric symbols such as fractions,
            // not just 0-9.
            return str.ToCharArray().All(c => Char.IsLetter(c) || Char.IsNumber(c));
        }
    }
}
