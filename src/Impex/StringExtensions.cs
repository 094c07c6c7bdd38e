/*
 * Wrappers around Substring and IndexOf with Left, Right, Mid and InStr names, used by the HTML
 * helpers. They do no clamping, so out-of-range lengths or positions throw as Substring does, and
 * InStr returns a zero-based index, or -1 when the text is not found.
 */
using System;

namespace SOSTAT.Services.Impex
{
    public static class StringExtensions
    {
        public static string Left(this string s, int length)
        {
            return s.Substring(0, length);
        }

        public static string Right(this string s, int length)
        {
            return s.Substring(s.Length - length, length);
        }

        public static string Mid(this string s, int startIndex)
        {
            return s.Substring(startIndex, s.Length - startIndex);
        }
        public static string Mid(this string s, int startIndex, int length)
        {
            return s.Substring(startIndex, length);
        }

        public static int InStr(this string s, string s2, int startIndex)
        {
            return s.IndexOf(s2, startIndex);
        }
    }
}
