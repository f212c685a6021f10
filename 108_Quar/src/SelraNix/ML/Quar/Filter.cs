/*
 * One criterion of a quarantine snapshot: a field and the range of values it must lie in.
 * Fields: "itemuser" (a user that holds a copy; from and to are the user id) and "itemdtrec"
 * (received between from and to, dates as the caller's culture writes them).
 */
using System;
using System.Globalization;
using System.Linq;

namespace SelraNix.ML.Quar
{
    [Serializable]
    public class Filter
    {
        public string Field;
        public string From;
        public string To;

        public Filter(string field, string from, string to)
        {
            Field = field;
            From = from;
            To = to;
        }

        public bool Matches(QuarItemProps item)
        {
            switch (Field)
            {
                case "itemuser":
                    return item.Users != null && item.Users.Contains(From, StringComparer.OrdinalIgnoreCase);
                case "itemdtrec":
                    return item.Received.HasValue
                        && item.Received.Value >= DateTime.Parse(From, CultureInfo.CurrentCulture)
                        && item.Received.Value <= DateTime.Parse(To, CultureInfo.CurrentCulture);
                default:
                    throw new ArgumentException("Unknown filter field: " + Field);
            }
        }
    }

    /// <summary>The product modules that quarantine an item (QuarItemProps.Module).</summary>
    public enum FilterModuleProducts
    {
        SpamFilter,
        VirusFilter,
        AttachFilter,
        ContentFilter,
        SizeFilter,
        VBFilter
    }
}
