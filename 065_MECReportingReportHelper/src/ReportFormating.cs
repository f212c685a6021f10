/*
 * Turns report values into display text: email direction and anti-spam plugin enum values map to
 * localized resource strings, and date helpers build week and month ranges. These ranges are
 * clipped to the filter start and the end date and printed in the current culture's short date
 * pattern. GetWeekRange uses FirstDateOfWeek(DateTime) to find the culture's week start before
 * clipping. Every method except GetPercent catches exceptions, logs them through Log.SaveToLog and
 * returns a fallback instead of throwing. The class holds no state.
 */
using System;
using System.Globalization;
using MEC.Reporting.Base;
using MEC.Reporting.Utilities;
namespace MEC.Reporting.ReportHelper
{
    /// <summary>
    /// Formatting report string.
    /// </summary>
    public static class ReportFormating
    {
        /// <summary>
        /// Gets the string equivalent of email direction.
        /// </summary>
        /// <param name="value">
        /// The direction of email.
        /// </param>
        /// <returns>
        /// A string contains direction of email.
        /// </returns>
        public static string GetDirection(FILTER_DIRECTION value)
        {
            try
            {
                switch (value)
                {
                    case FILTER_DIRECTION.DIRECTION_IN: return Resources.ReportFormating_cs_Inbound;
                    case FILTER_DIRECTION.DIRECTION_OUT: return Resources.ReportFormating_cs_Outbound;
                    case FILTER_DIRECTION.DIRECTION_INTERNAL: return Resources.ReportFormating_cs_Internal;
                    // Any value not listed, including an undefined number cast to the enum, gets
                    // the not-specified text.
                    default: return Resources.ReportFormating_cs_NotSpecified;
                }
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error during GetDirection: {0} FILTER_DIRECTION: {1} ", ex, value.ToString()));
            }
            return Resources.ReportFormating_cs_NotSpecified;
        }

        public static string GetPlugin(ANTISPAM plugIn)
        {
            try
            {
                switch (plugIn)
                {
                    case ANTISPAM.AS_PHISHING: return Resources.PluginAPhishing;
                    case ANTISPAM.AS_SPOOFING: return Resources.PluginASpoofing;
                    case ANTISPAM.STAT_PLUGIN: return Resources.PluginBayesian;
                    // EMAIL_PLUGIN falls through and shares the blocklist text with DNSBL.
                    case ANTISPAM.EMAIL_PLUGIN:
                    case ANTISPAM.DNSBL: return Resources.PluginEmailBlocklist;
                    case ANTISPAM.DIRHAR: return Resources.PluginDirHar;
                    case ANTISPAM.GREYLIST: return Resources.PluginGreylist;
                    case ANTISPAM.HEADCHECK: return Resources.PluginHeadCheck;
                    case ANTISPAM.IP_DNS: return Resources.PluginIpDns;
                    case ANTISPAM.IPLIST: return Resources.PluginIpBlocklist;
                    case ANTISPAM.KEYCHECK: return Resources.PluginKeyCheck;
                    case ANTISPAM.NS: return Resources.PluginNS;
                    case ANTISPAM.SPAMRAZER: return Resources.PluginSpamRazer;
                    case ANTISPAM.SPF: return Resources.PluginSPF;
                    case ANTISPAM.URIBLOCK: return Resources.PluginUriBlock;
                    case ANTISPAM.LANGUAGE_ANALYZER: return Resources.PluginLanguageAnalyzer;
                    // An unmapped plugin yields an empty string, while the not-specified text is
                    // returned only after a caught exception.
                    default: return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.SaveToLog(string.Format("Error during GetDirection: {0} FILTER_DIRECTION: {1} ", ex, plugIn.ToString()));
            }
            return Resources.ReportFormating_cs_NotSpecified;
        }

        /// <summary>
        /// Gets the week range.
        /// </summary>
        /// <param name="startDate">
        /// The start date.
        /// </param>
        /// <param name="endDate">
        /// The end date.
        /// </param>
        /// <param name="startDateFilter">The start date of the filter.</param>
        /// <returns>
        /// A date range for a given week.
        /// </returns>
        public static string GetWeekRange(DateTime startDate,
           DateTime endDate, DateTime startDateFilter)
        {
            try
            {
                // For example, if the culture's week starts on Sunday and startDate is a
                // Wednesday, startWeek is the Sunday three days earlier.
                var startWeek = FirstDateOfWeek(startDate);
                // A filter start later than the week start wins, so a partial first week is shown
                // from the filter start.
                var actualStartWeek = startDateFilter < startWeek ? startWeek : startDateFilter;
                // Six days after the week start is the week's last day, and the range is cut short
                // at endDate if that comes first.
                var actualEndWeek = startWeek.AddDays(6) <= endDate ? startWeek.AddDays(6) : endDate;
                return string.Format(Resources.ReportFormating_cs_DateRange, actualStartWeek.ToShortDateString(), actualEndWeek.ToShortDateString());
            }
            catch (Exception ex)
            {
                Log.SaveToLog("Error formatting in GetWeekRange: " + ex);
            }
            return Resources.ReportFormating_cs_NotSpecified;
        }

        /// <summary>
        /// Gets the first date.
        /// </summary>
        /// <param name="dt">
        /// The date.
        /// </param>
        /// <returns>
        /// The First Date.
        /// </returns>
        public static DateTime FirstDateOfWeek(DateTime dt)
        {
            try
            {
                // DayOfWeek runs from Sunday as 0 to Saturday as 6, so the offset is zero or
                // negative when the week start falls earlier in that numbering. If the first day
                // is Monday (1) and dt is Wednesday (3), the offset is -2. If dt is Sunday (0),
                // the offset is +1, which becomes -6, so Sunday maps back to the preceding Monday.
                // The time of day is kept.
                var offset = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek - dt.DayOfWeek;
                if (offset > 0)
                { offset -= 7; }
                return dt.AddDays(offset);
            }
            catch (Exception ex)
            {
                Log.SaveToLog("Error: Formatting in FirstDateOfWeek: " + ex);
            }
            // Reached only after a logged exception, and it returns the current moment rather than
            // a week start.
            return DateTime.Now;
        }
        /// <summary>
        /// Firsts the date of week.
        /// </summary>
        /// <param name="year">The year.</param>
        /// <param name="weekOfYear">The week of year.</param>
        /// <returns>The first date of the given week.</returns>
        public static DateTime FirstDateOfWeek(int year, int weekOfYear)
        {
            try
            {
                // A year outside the range DateTime accepts throws here and ends in the logged
                // fallback.
                var jan1 = new DateTime(year, 1, 1);
                // Week 1 in the first-four-day rule is the week holding the year's first Thursday.
                // The offset can be negative: if January 1 is a Saturday (6), the offset is -2 and
                // the Thursday falls in the previous December.
                var daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;

                var firstThursday = jan1.AddDays(daysOffset);
                var cal = CultureInfo.CurrentCulture.Calendar;
                // With a Gregorian calendar, a January Thursday is week 1. A Thursday in the
                // previous December gets the prior year's last week number instead.
                var firstWeek = cal.GetWeekOfYear(firstThursday, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

                var weekNum = weekOfYear;
                // When the first Thursday is already week 1, it counts as that week, so one fewer
                // week is added. In the December case, adding weekOfYear weeks reaches the right
                // Thursday directly.
                if (firstWeek <= 1)
                { weekNum -= 1; }

                var result = firstThursday.AddDays(weekNum * 7);
                // The Monday of an ISO-style week is three days before its Thursday. For example,
                // if January 1 is a Tuesday, week 1 starts on the Monday before it.
                return result.AddDays(-3);
            }
            catch (Exception ex)
            {
                Log.SaveToLog("Error: Formatting in FirstDateOfWeek: " + ex);
            }
            return DateTime.Now;
        }
        /// <summary>
        /// Gets the month range.
        /// </summary>
        /// <param name="month">
        /// The month.
        /// </param>
        /// <param name="year">
        /// The year.
        /// </param>
        /// <param name="startDate">The start date.</param>
        /// <param name="endDate">The end date.</param>
        /// <param name="startDateFilter">The start date of the filter.</param>
        /// <returns>
        /// A date range of given month.
        /// </returns>
        public static string GetMonthRange(int month, int year,
            DateTime startDate, DateTime endDate, DateTime startDateFilter)
        {
            try
            {
                DateTime startWeek;
                // The range is built from startDate's month, starting on its first day.
                DateTime startMonth = new DateTime(startDate.Year, startDate.Month, 1);
                // The filter start replaces the month start only when it shares the month number
                // and is later.
                if (startDateFilter.Month == startMonth.Month &&
                    startDateFilter > startMonth)
                {
                    startWeek = startDateFilter;
                }
                else
                {
                    startWeek = startMonth;
                }

                DateTime endWeek;
                // Adding a month and stepping back one day gives the month's last day, such as the
                // 29th for February in a leap year.
                DateTime endMonth =
                    startMonth.AddMonths(1).AddDays(-1);
                // An end date earlier within the same month shortens the range.
                if (endDate.Month == endMonth.Month &&
                    endDate < endMonth)
                {
                    endWeek = endDate;
                }
                else
                {
                    endWeek = endMonth;
                }
                return string.Format(Resources.ReportFormating_cs_DateRange, startWeek.ToShortDateString(), endWeek.ToShortDateString());
            }
            catch (Exception ex)
            {
                Log.SaveToLog("Error: Formatting of GetMonthRange: " + ex);
            }
            // This fallback is an empty string, unlike the not-specified text the other formatters
            // return.
            return string.Empty;
        }

        /// <summary>
        /// Gets the percent.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="totalValue">
        /// The total value.
        /// </param>
        /// <returns>
        /// Percentage.
        /// </returns>
        public static string GetPercent(int value, int totalValue)
        {
            var suffixStart = "(";
            var suffixEnd = "%)";
            // The division runs in double, so a zero total gives NaN or infinity rather than an
            // exception, and the check below keeps that value out of the text.
            var percent = ((double)value / (double)totalValue) * 100;
            if (totalValue > 0)
            {
                // "#0" rounds to a whole number, so a value of 1 out of a total of 3 becomes "1
                // (33%)".
                return string.Format("{0} {1}{2}{3}",
                    value, suffixStart, percent.ToString("#0"), suffixEnd);
            }
            // A zero or negative total always shows as "value (0%)".
            return string.Format("{0} {1}{2}{3}",
                value, suffixStart, "0", suffixEnd);
        }
    }
}
