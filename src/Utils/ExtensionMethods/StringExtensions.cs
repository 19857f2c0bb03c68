/*
 * String helpers for extraction, containment tests, clamped substrings, padding, affix trimming,
 * splitting and bulk replacement. Most of them return early on null input, and Left, Right,
 * ToUpperFirst and Separate also return empty results for whitespace-only strings.
 */
using DorbeNor.Utils.Core;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorbeNor.Utils.ExtensionMethods
{
    public static class StringExtensions
    {
        public static string FindBetween(this string str, string start, string end, bool includeStartEnd = false)
        {
            try
            {
                // Lazy match between a lookbehind and a lookahead, so "a[x]b[y]" with "[" and "]"
                // gives x; a blank start or end anchors to the start or end of the string, and
                // (?s) lets the match span lines.
                Regex regex = new Regex(@$"(?<={(string.IsNullOrWhiteSpace(start) ? "^" : Regex.Escape(start))})(?s).*?(?={(string.IsNullOrWhiteSpace(end) ? "$" : Regex.Escape(end))})");
                // With includeStartEnd, start and end are added even when nothing matched.
                return includeStartEnd ? $"{start}{regex.Match(str).Value}{end}" : regex.Match(str).Value;
            }
            catch
            {
                // Any exception, such as one from a null str, yields an empty string.
                return string.Empty;
            }
        }
        public static bool ContainsAny(this string str, params string[] strings)
            => str is not null && strings.Any(str.Contains);

        public static bool ContainsAll(this string str, params string[] strings)
            => str is not null && strings.All(str.Contains);

        public static string Left(this string str, int count)
            => !string.IsNullOrWhiteSpace(str)
                ? str[..MathUtils.Clamp(count, 0, str.Length)]
                : string.Empty;

        public static string Right(this string str, int count)
            => !string.IsNullOrWhiteSpace(str)
                ? str.Substring(MathUtils.Clamp(str.Length - count, 0, str.Length), MathUtils.Clamp(count, 0, str.Length))
                : string.Empty;

        public static string PadCenter(this string str, int totalWidth, char paddingChar)
        {
            if (str is null || totalWidth <= str.Length)
                return str;

            var padding = totalWidth - str.Length;
            // Odd padding puts the extra character on the right: "ab" padded to width 5 gets one
            // character on the left and two on the right.
            return str.PadLeft(str.Length + padding / 2, paddingChar).PadRight(totalWidth, paddingChar);
        }


        public static string ToUpperFirst(this string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return string.Empty;

            var chars = str.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }

        public static string TrimPrefix(this string str, string prefix)
            => str.StartsWith(prefix)
                ? str[prefix.Length..]
                : str;

        public static string TrimSuffix(this string str, string suffix)
            => str.EndsWith(suffix)
                ? str[..^suffix.Length]
                : str;





        public static string[] Separate(this string str, string separator)
            => string.IsNullOrWhiteSpace(str)
                ? []
                : str.Split([separator], StringSplitOptions.RemoveEmptyEntries);

        public static string ReplaceWithLast(this string str, params string[] strings)
        {
            if (str is null)
                return str;

            // Each string except the last is replaced by the last one, in order: ("a-b_c", "-",
            // "_", " ") gives "a b c".
            for (var i = 0; i < strings.Length - 1; i++)
                str = str.Replace(strings[i], strings[^1]);

            return str;
        }

        public static string ReplaceByPair(this string str, params string[] strings)
        {
            if (str is null)
                return str;

            if (strings.Length % 2 != 0)
                throw new ArgumentException("Number of strings must be even");

            // Pairs are applied in sequence, so later pairs see earlier results: "ab" with a→b and
            // then b→c gives "cc".
            for (var i = 0; i < strings.Length; i += 2)
                str = str.Replace(strings[i], strings[i + 1]);

            return str;
        }
    }
}
