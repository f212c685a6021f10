using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MailEssentials.Utilities.Globalization
{
    /// <summary>A Windows language group: its id, name and the cultures written in it.</summary>
    public class LanguageGroup
    {
        public LanguageGroupId Id { get; internal set; }
        public string Name { get; internal set; }
        public IEnumerable<CultureInfo> AssociatedCultures { get; internal set; }
    }

    public static class SystemLanguageGroups
    {
        // Windows language groups (LGRPID) by the ANSI code page their cultures use.
        private static readonly Dictionary<int, KeyValuePair<int, string>> GroupsByCodePage = new Dictionary<int, KeyValuePair<int, string>>
        {
            { 1252, new KeyValuePair<int, string>(1, "Western Europe and United States") },
            { 1250, new KeyValuePair<int, string>(2, "Central Europe") },
            { 1257, new KeyValuePair<int, string>(3, "Baltic") },
            { 1253, new KeyValuePair<int, string>(4, "Greek") },
            { 1251, new KeyValuePair<int, string>(5, "Cyrillic") },
            { 1254, new KeyValuePair<int, string>(6, "Turkish") },
            { 932, new KeyValuePair<int, string>(7, "Japanese") },
            { 949, new KeyValuePair<int, string>(8, "Korean") },
            { 950, new KeyValuePair<int, string>(9, "Traditional Chinese") },
            { 936, new KeyValuePair<int, string>(10, "Simplified Chinese") },
            { 874, new KeyValuePair<int, string>(11, "Thai") },
            { 1255, new KeyValuePair<int, string>(12, "Hebrew") },
            { 1256, new KeyValuePair<int, string>(13, "Arabic") },
            { 1258, new KeyValuePair<int, string>(14, "Vietnamese") }
        };

        /// <summary>The language groups of the cultures this system knows, each with its cultures.</summary>
        public static IEnumerable<LanguageGroup> GetInstalledSystemLanguageGroups()
        {
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Where(c => GroupsByCodePage.ContainsKey(c.TextInfo.ANSICodePage))
                .GroupBy(c => c.TextInfo.ANSICodePage)
                .Select(g => new LanguageGroup
                {
                    Id = (LanguageGroupId)GroupsByCodePage[g.Key].Key,
                    Name = GroupsByCodePage[g.Key].Value,
                    AssociatedCultures = g.ToList()
                })
                .OrderBy(g => g.Id)
                .ToList();
        }
    }
}
