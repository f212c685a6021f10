/*
 * Checks a regular expression for structural errors in one left-to-right scan, without building a
 * regex, and returns false with a message giving a 1-based position for the first problem found.
 * The scan tracks group depth, whether it is inside a bracket expression, whether the previous
 * token can take a quantifier, and where the last quantifier sat. Escapes, \Q...\E spans, POSIX
 * bracket items and (?#...) comments are skipped as whole units, so their contents are never read
 * as syntax. Unclosed classes and groups are reported only after the scan ends.
 */
using System;

namespace SelraNix.Configuration
{
    public static class AdvancedFilteringRegexValidator
    {
        public static bool TryValidate(string pattern, out string error)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                error = "The regular expression is empty.";
                return false;
            }

            int depth = 0;
            bool inClass = false;
            int classStart = -1;
            // Starts false, so a pattern that begins with '*', '+' or '?' fails with "nothing to
            // repeat".
            bool atomAllowed = false;
            // Starts at -2 so that at i = 0 the test quantifierAt == i - 1 (that is, -1) cannot
            // match.
            int quantifierAt = -2;

            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];

                if (c == '\\')
                {
                    if (i == pattern.Length - 1)
                    {
                        error = "The regular expression ends with an unescaped backslash.";
                        return false;
                    }

                    // \Q...\E quoted literal - skip to the closing \E.
                    if (pattern[i + 1] == 'Q')
                    {
                        int end = pattern.IndexOf("\\E", i + 2, StringComparison.Ordinal);
                        // With no \E the rest of the pattern is literal. In "\Qa*\E+", end is 4
                        // and i becomes 5 (the 'E'), so the loop moves on to the '+', which then
                        // has an atom to repeat.
                        i = end < 0 ? pattern.Length - 1 : end + 1;
                    }
                    else
                    {
                        // Consuming the next character makes "\*" or "\(" a literal rather than a
                        // quantifier or a group.
                        i++; // consume the escaped character
                    }
                    atomAllowed = true;
                    continue;
                }

                if (inClass)
                {
                    // POSIX class [:alpha:], [=a=] and [.a.] inside a bracket expression.
                    if (c == '[' && i + 1 < pattern.Length &&
                        (pattern[i + 1] == ':' || pattern[i + 1] == '=' || pattern[i + 1] == '.'))
                    {
                        // For "[[:alpha:]]", classStart is 0 and ":]" is found at 8, so i becomes
                        // 9 and the loop goes on to the ']' at 10, which closes the class.
                        int end = pattern.IndexOf(pattern[i + 1].ToString() + "]", i + 2, StringComparison.Ordinal);
                        if (end < 0)
                        {
                            error = string.Format("Unterminated character class starting at position {0}.", classStart + 1);
                            return false;
                        }
                        i = end + 1; // skip to the closing two-character sequence
                        continue;
                    }

                    // A ']' is the closing bracket unless it is the first character of the
                    // class or a negation followed by the first character of the class.
                    if (c == ']' && i > classStart + 1 && !(i == classStart + 2 && pattern[classStart + 1] == '^'))
                    {
                        inClass = false;
                        atomAllowed = true;
                    }
                    continue;
                }

                switch (c)
                {
                    case '[':
                        inClass = true;
                        classStart = i;
                        break;

                    case '(':
                        depth++;
                        // A comment group adds no depth overall, and its first ')' ends it even if
                        // more parentheses follow inside it.
                        if (i + 2 < pattern.Length && pattern[i + 1] == '?' && pattern[i + 2] == '#')
                        {
                            int end = pattern.IndexOf(')', i + 3);
                            if (end < 0)
                            {
                                error = string.Format("Unterminated comment group starting at position {0}.", i + 1);
                                return false;
                            }
                            i = end;
                            depth--;
                            atomAllowed = true;
                            break;
                        }
                        if (i + 1 < pattern.Length && pattern[i + 1] == '?')
                        {
                            // Skipping the '?' keeps "(?:" or "(?=" from being read as a
                            // quantifier with nothing before it.
                            i++; // skip the '?' that introduces a group extension
                        }
                        atomAllowed = false;
                        break;

                    case ')':
                        if (depth == 0)
                        {
                            error = string.Format("Unbalanced ')' at position {0}.", i + 1);
                            return false;
                        }
                        depth--;
                        atomAllowed = true;
                        break;

                    case '|':
                        atomAllowed = false;
                        break;

                    case '*':
                    case '+':
                    case '?':
                        // A quantifier right after another one is a modifier: "a+?" and "a++"
                        // pass, while "a+*" fails.
                        if (quantifierAt == i - 1)
                        {
                            if (c == '*')
                            {
                                error = string.Format("Nested quantifier '{0}' at position {1}.", c, i + 1);
                                return false;
                            }
                            // quantifierAt is left unchanged, so in "a+?+" the last '+' is not
                            // next to it and fails because atomAllowed is false.
                            atomAllowed = false; // lazy or possessive modifier; nothing further may repeat
                            break;
                        }
                        if (!atomAllowed)
                        {
                            error = string.Format("The quantifier '{0}' at position {1} has nothing to repeat.", c, i + 1);
                            return false;
                        }
                        quantifierAt = i;
                        atomAllowed = true;
                        break;

                    default:
                        atomAllowed = true;
                        break;
                }
            }

            if (inClass)
            {
                error = string.Format("Unterminated character class starting at position {0}.", classStart + 1);
                return false;
            }
            if (depth > 0)
            {
                error = string.Format("{0} unclosed group(s) - missing ')'.", depth);
                return false;
            }

            // On success the error is null.
            error = null;
            return true;
        }
    }
}
