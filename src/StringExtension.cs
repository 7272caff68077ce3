/*
 * Extension methods that give strings and StringBuilder lower-camel-case members that pass
 * straight through to the matching .NET member. Each one returns whatever that member returns and
 * throws whatever it throws, so a null source raises NullReferenceException.
 */
using System;
using System.Text;

namespace TormeNia.Main
{
    public static class StringExtension
    {
        #region GrailsBase
        public static bool equals(this string source, object value)
        {
            return source.Equals(value);
        }

        public static bool equalsIgnoreCase(this string source, string compareWith)
        {
            // The ordinal comparison ignores case without regard to culture, and a null
            // compareWith yields false.
            return source.Equals(compareWith, StringComparison.OrdinalIgnoreCase);
        }

        public static string substring(this string source, int startIndex)
        {
            return source.Substring(startIndex);
        }

        public static string substring(this string source, int startIndex, int endIndex)
        {
            // The end index is exclusive and becomes a length, so "abcdefg".substring(2, 5) calls
            // Substring(2, 3) and returns "cde". An end index lower than the start gives a
            // negative length and throws ArgumentOutOfRangeException.
            return source.Substring(startIndex, endIndex - startIndex);
        }

        public static bool startsWith(this string source, string value)
        {
            // With no comparison type given, .NET compares culture-sensitively here, unlike
            // equalsIgnoreCase.
            return source.StartsWith(value);
        }

        public static bool endsWith(this string source, string value)
        {
            return source.EndsWith(value);
        }

        public static string trim(this string source)
        {
            return source.Trim();
        }

        public static int length(this string source)
        {
            return source.Length;
        }

        public static int indexOf(this string source, string value)
        {
            return source.IndexOf(value);
        }

        public static int indexOf(this string source, string value, int startIndex)
        {
            return source.IndexOf(value, startIndex);
        }

        public static char charAt(this string source, int index)
        {
            // An index outside 0..Length-1 throws IndexOutOfRangeException.
            return source[index];
        }

        public static StringBuilder append(this StringBuilder source, string value)
        {
            return source.Append(value);
        }

        public static StringBuilder append(this StringBuilder source, char value)
        {
            return source.Append(value);
        }

        public static string toString(this StringBuilder source)
        {
            return source.ToString();
        }
        #endregion
    }
}
