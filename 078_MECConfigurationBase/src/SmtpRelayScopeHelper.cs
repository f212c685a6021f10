using System.Text.RegularExpressions;

namespace MEC.Configuration.Base
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class SmtpRelayScopeHelper
    {
        public static List<SmtpRelayRemote> ParseRemotesFromIni(string iniText)
        {
            if (string.IsNullOrWhiteSpace(iniText))
                return new List<SmtpRelayRemote>();

            var lines = SplitLines(iniText);

            var results = new List<SmtpRelayRemote>();
            var inRemotes = false;

            foreach (var rawLine in lines)
            {
                var line = rawLine.Trim();
                if (line.Length == 0)
                    continue;

                // Skip comments (commonly used in ini)
                if (line.StartsWith(";") || line.StartsWith("#"))
                    continue;

                string value;
                if (inRemotes && char.IsWhiteSpace(rawLine[0]))
                {
                    value = line;
                }
                else
                {
                    inRemotes = false;

                    var eq = line.IndexOf('=');
                    if (eq <= 0)
                        continue;

                    var key = line.Substring(0, eq).Trim();
                    if (!key.Equals("remotes", StringComparison.OrdinalIgnoreCase))
                        continue;

                    inRemotes = true;
                    value = line.Substring(eq + 1).Trim();
                }
                if (value.Length == 0)
                    continue;

                // Support multiple remotes in one line (space-separated), though newline+indent is typical.
                foreach (var token in SplitRemoteTokens(value))
                {
                    if (token.Length == 0)
                        continue;

                    if (TryParseRemote(token, out var remote))
                        results.Add(remote);
                }
            }

            return results;
        }

        public static List<string> DeriveMs365ScopeDomainsFromIni(string smtpRelayIniText)
        {
            var remotes = ParseRemotesFromIni(smtpRelayIniText);
            return DeriveScopeDomainsFromRecipientPatterns(remotes.Where(r => r.IsMs365Remote));
        }

        public static List<string> ComputeMs365EffectiveDomainsFromIni(string smtpRelayIniText, IEnumerable<string> graphDomains)
        {
            var remotes = ParseRemotesFromIni(smtpRelayIniText);

            // MS365 effective domains are derived from recipient patterns on the *Microsoft 365* remote only.
            var ms365ScopeDomains = DeriveScopeDomainsFromRecipientPatterns(remotes.Where(r => r.IsMs365Remote));
            return ComputeEffectiveDomainsFromRecipientPatterns(graphDomains, ms365ScopeDomains);
        }

        /// <summary>
        /// Returns true if any recipient belongs to one of the supplied domains (comparison is case-insensitive and ignores leading/trailing dots).
        /// </summary>
        public static bool IsAnyRecipientInDomains(IEnumerable<string> recipients, IEnumerable<string> domains)
        {
            var domainSet = new HashSet<string>(
                (domains ?? Enumerable.Empty<string>())
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Select(NormalizeDomain),
                StringComparer.OrdinalIgnoreCase);

            if (domainSet.Count == 0)
                return false;

            if (recipients == null)
                return false;

            foreach (var rcpt in recipients)
            {
                if (string.IsNullOrWhiteSpace(rcpt))
                    continue;

                var at = rcpt.LastIndexOf('@');
                if (at < 0 || at == rcpt.Length - 1)
                    continue;

                var rcptDomain = NormalizeDomain(rcpt.Substring(at + 1));
                if (domainSet.Contains(rcptDomain))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Derive scope entries from SmtpRelay remote recipient patterns.
        /// Each normalized recipient pattern is kept unless it is empty or ends with "@".
        /// </summary>
        public static List<string> DeriveScopeDomainsFromRecipientPatterns(IEnumerable<SmtpRelayRemote> remotes)
        {
            if (remotes == null)
                return new List<string>();

            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var remote in remotes)
            {
                var recipientPattern = NormalizeRecipientPattern(remote?.RecipientPattern);
                if (string.IsNullOrWhiteSpace(recipientPattern))
                    continue;

                // Skip patterns that end with a bare "@".
                var at = recipientPattern.LastIndexOf('@');
                if (at < 0 || at != recipientPattern.Length - 1)
                    set.Add(recipientPattern);
            }

            return set.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Compute MS365 effective domains from Graph domains + recipient patterns.
        /// Semantics: domain D is effective if there exists at least one recipient pattern P that matches D as foo@D, @D, or D.
        /// Without any usable pattern, all Graph domains are effective.
        /// </summary>
        public static List<string> ComputeEffectiveDomainsFromRecipientPatterns(IEnumerable<string> graphDomains, IEnumerable<string> recipientPatterns)
        {
            var graph = new HashSet<string>(
                (graphDomains ?? Enumerable.Empty<string>())
                    .Where(d => !string.IsNullOrWhiteSpace(d))
                    .Select(NormalizeDomain),
                StringComparer.OrdinalIgnoreCase);

            // If Graph returns nothing, effective domains must be empty.
            if (graph.Count == 0)
                return new List<string>();

            var shaped = (recipientPatterns ?? Enumerable.Empty<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(NormalizeRecipientPattern)
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .ToList();

            // No recipient patterns: scope does not restrict the Graph domains.
            if (shaped.Count == 0)
                return graph.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();

            var regexes = new List<Regex>();
            foreach (var p in shaped)
            {
                if (TryCompileRecipientPatternRegex(p, out var rx))
                    regexes.Add(rx);
            }

            // If no pattern could be compiled, scope does not restrict the Graph domains.
            if (regexes.Count == 0)
                return graph.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();

            var matched = new List<string>();
            foreach (var d in graph.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
            {
                // Conservative concrete-domain match:
                //  - *@domain
                //  - @domain
                //  - domain (literal)
                var candidateAt = "user@" + d;
                var candidateAtOnly = "@" + d;
                var candidateDomain = d;

                bool ok = false;
                foreach (var rx in regexes)
                {
                    if (rx.IsMatch(candidateAt) || rx.IsMatch(candidateAtOnly) || rx.IsMatch(candidateDomain))
                    {
                        ok = true;
                        break;
                    }
                }

                if (ok)
                    matched.Add(d);
            }

            return matched;
        }
        
        /// <summary>
        /// Merges Graph-accepted domains with admin scope hints to produce a conservative effective set.
        /// </summary>
        public static List<string> ComputeEffectiveDomains(IEnumerable<string> graphDomains, IEnumerable<string> smtpRelayScopeDomains)
        {
            var graph = new HashSet<string>(
                (graphDomains ?? Enumerable.Empty<string>())
                    .Where(d => !string.IsNullOrWhiteSpace(d))
                    .Select(NormalizeDomain),
                StringComparer.OrdinalIgnoreCase);

            var scopes = new HashSet<string>(
                (smtpRelayScopeDomains ?? Enumerable.Empty<string>())
                    .Where(d => !string.IsNullOrWhiteSpace(d))
                    .Select(NormalizeDomain),
                StringComparer.OrdinalIgnoreCase);

            // If Graph returns nothing, effective domains must be empty.
            if (graph.Count == 0)
                return new List<string>();

            // If scopes are empty/unspecified, allowlisting should not restrict by scope.
            // Conservative interpretation: effective domains are just those Graph accepts.
            if (scopes.Count == 0)
                return graph.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();

            var effective = new HashSet<string>(graph, StringComparer.OrdinalIgnoreCase);
            effective.IntersectWith(scopes);

            return effective.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static IEnumerable<string> SplitLines(string text)
        {
            // Preserve empty lines so callers can ignore them explicitly.
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        }

        private static IEnumerable<string> SplitRemoteTokens(string value)
        {
            // Remove empty entries to avoid noisy parse attempts.
            return value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool TryParseRemote(string remoteUrl, out SmtpRelayRemote remote)
        {
            remote = null;

            if (!Uri.TryCreate(remoteUrl, UriKind.Absolute, out var uri))
                return false;

            // smtp://, smtps://, or starttls://
            var scheme = (uri.Scheme ?? string.Empty).ToLowerInvariant();
            if (scheme != "smtp" && scheme != "smtps" && scheme != "starttls")
                return false;

            var recipientPattern = GetQueryParam(uri.Query, "recipient");

            remote = new SmtpRelayRemote
            {
                Scheme = scheme,
                Hostname = uri.Host,
                RecipientPattern = recipientPattern
            };

            return true;
        }

        private static string GetQueryParam(string query, string key)
        {
            if (string.IsNullOrEmpty(query))
                return null;

            // Uri.Query includes leading '?'
            var q = query;
            if (q.StartsWith("?"))
                q = q.Substring(1);

            foreach (var part in q.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.IndexOf('=');
                if (pair <= 0)
                {
                    // Key without '='
                    if (part.Equals(key, StringComparison.OrdinalIgnoreCase))
                        return string.Empty;
                    continue;
                }

                var k = Uri.UnescapeDataString(part.Substring(0, pair));
                if (!k.Equals(key, StringComparison.OrdinalIgnoreCase))
                    continue;

                var v = part.Substring(pair + 1);
                return Uri.UnescapeDataString(v);
            }

            return null;
        }

        private static IEnumerable<string> ExtractDomainsFromPattern(string recipientPattern)
        {
            // Only extract when a domain anchor is present.
            // Example patterns that *do* yield domains:
            //  - ^.*@dkim\.com$
            //  - (?:^.*@dkim\.net$|^.*@dkim\.org$)
            //  - ^.*@dkim\.co\.uk$
            // We intentionally do NOT try to infer domains from generic patterns like "*@*".

            var at = recipientPattern.IndexOf('@');
            if (at < 0)
                yield break;

            // Take the rest of the pattern after '@' and try to capture a domain-like token.
            var domainPart = recipientPattern.Substring(at + 1);

            // Common style: "^.*@dkim\.com$" -> after '@' we have: "dkim\\.com$"
            // We'll capture sequences of letters, digits, hyphen and dot, where a backslash-escaped dot counts as a dot.
            var buf = new List<char>();
            for (int i = 0; i < domainPart.Length; i++)
            {
                var ch = domainPart[i];

                // End anchor
                if (ch == '$')
                    break;

                if (char.IsLetterOrDigit(ch) || ch == '-' || ch == '.')
                {
                    buf.Add(ch);
                    continue;
                }

                // Backslash-escaped dot
                if (ch == '\\' && i + 1 < domainPart.Length && domainPart[i + 1] == '.')
                {
                    buf.Add('.');
                    i++; // skip '.'
                    continue;
                }

                // Any other regex meta-character - stop and use what we have.
                break;
            }

            var candidate = new string(buf.ToArray());
            if (string.IsNullOrWhiteSpace(candidate))
                yield break;

            yield return NormalizeDomain(candidate);
        }

        /// <summary>
        /// Normalizes a recipient pattern derived from SmtpRelay.ini.
        /// 
        /// This normalization removes UI/template artifacts while keeping the raw value usable for
        /// regex-based pre-scope matching. Notably:
        ///  - Escapes like "\@" are normalized to "@" (common in UI-generated patterns)
        ///  - A trailing escaped dot "\." is removed; otherwise trailing dots are trimmed
        /// </summary>
        private static string NormalizeRecipientPattern(string recipientPattern)
        {
            var rp = (recipientPattern ?? string.Empty).Trim();
            if (rp.Length == 0)
                return null;

            // Normalize escaped '@' which commonly shows up as "\@" in INI-generated patterns.
            rp = rp.Replace("\\@", "@");

            // Remove a trailing escaped dot "\.", otherwise trailing dots.
            if (rp.EndsWith("\\.", StringComparison.Ordinal))
                rp = rp.Substring(0, rp.Length - 2);
            else
                rp = rp.TrimEnd('.');
            
            return rp.Trim();
        }

        private static bool TryCompileRecipientPatternRegex(string recipientPattern, out Regex regex)
        {
            regex = null;

            if (string.IsNullOrWhiteSpace(recipientPattern))
                return false;

            // Preserve the original pattern. INI patterns are already regex strings or simple wildcards.
            // If it fails to compile as regex, fall back to a minimal wildcard conversion.
            var pattern = recipientPattern;

            try
            {
                regex = new Regex(pattern, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                return true;
            }
            catch
            {
                // Fall through to wildcard handling.
            }

            try
            {
                // Convert common wildcard tokens (*, ?) into a regex.
                var converted = "^" + Regex.Escape(pattern)
                    .Replace("\\*", ".*")
                    .Replace("\\?", ".") + "$";

                regex = new Regex(converted, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static string NormalizeDomain(string domain)
            => (domain ?? string.Empty).Trim().Trim('.').ToLowerInvariant();
    }
}
