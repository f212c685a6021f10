using System.Text.RegularExpressions;

namespace TroubleShooter.Core.FileCopying
{
    /// <summary>
    /// Regexp converted wildcard.
    /// </summary>
    internal class Wildcard : Regex
    {
        /// <summary>
        /// Creates a wildcard with the default regexp settings
        /// </summary>
        /// <param name="pattern">"*.dll" or "*.*", etc..</param>
        internal Wildcard(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }

        /// <summary>
        /// Creates a wildcard with custom regexp settings
        /// Adding the RegexOptions.IgnoreCase option allows you to ignore the case of the pattern.
        /// </summary>
        /// <param name="pattern">"*.dll" or "*.*", etc..</param>
        /// <param name="options">RegexOptions with IgnoreCase</param>
        internal Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        /// <summary>
        /// Convert a system wildcard to a regexp pattern
        /// </summary>
        /// <param name="pattern">"*.dll" or "*.*", etc..</param>
        /// <returns>Regexp string</returns>
        internal static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).
             Replace("\\*", ".*").
             Replace("\\?", ".") + "$";
        }
    }
}
