/*
 * Turns report values into display text. Direction and anti-spam plugin enums become localized
 * resource strings, and date spans become week or month range labels clipped to a filter. Counts
 * become a value followed by a percentage. Week starts come either from the current culture's
 * first day of week or from an ISO-style rule over year and week number. Most methods catch
 * exceptions, log them, and fall back to a default string or DateTime.Now instead of throwing.
 */
using System;
using System.Globalization;

using MEC.Reporting.Base;
using MEC.Reporting.Utilities;

namespace MEC.Reporting.Utilities
{
    public static class ReportFormating
    {
        /// <summary>
        /// Only the three ANY_ directions have their own label; every other value maps to the
        /// not-specified resource.
        /// </summary>
        public static string GetDirection(FILTER_DIRECTION value)
        {
            try
            {
                switch (value)
                {
                    case FILTER_DIRECTION.ANY_INBOUND:
                        return Resources.ReportFormating_cs_Inbound; ;
                    case FILTER_DIRECTION.ANY_OUTBOUND:
                        return Resources.ReportFormating_cs_Outbound; ;
                    case FILTER_DIRECTION.ANY_INTERNAL:
                        return Resources.ReportFormating_cs_Internal; ;
                    default:
                        return Resources.ReportFormating_cs_NotSpecified;
                }   
            }
            catch (Exception exp)
            {
                Log.SaveToLog(string.Format("Error during GetDirection: {0} FILTER_DIRECTION: {1} ", exp, value.ToString()));
            }
            return Resources.ReportFormating_cs_NotSpecified;
        }

        /// <summary>
        /// Returns plugin name string for a given item.
        /// </summary>
        /// <param name="plugIn">Id of the report item.</param>
        /// <returns>Returns the name of the plugin.</returns>
        public static string GetPlugin(ANTISPAM plugIn)
        {
            try
            {
                switch (plugIn)
                {
                    case ANTISPAM.SMTP_A_PHISHING:      // Phishing
                        return Resources.PluginAPhishing;
                    case ANTISPAM.SMTP_A_SPOOFING:
                        return Resources.PluginASpoofing;        // Spoofing
                    case ANTISPAM.SMTP_BAYES:
                        return Resources.PluginBayesian;         // Bayesian
                    // Both blocklist kinds share one label.
                    case ANTISPAM.EMAIL_BLOCKLIST:
                    case ANTISPAM.SMTP_ANAL_BLOCKLIST:
                        return Resources.PluginEmailBlocklist;   // Email Blocklist & Anal Blocklist
                    case ANTISPAM.SMTP_DIR_HARVEST:
                        return Resources.PluginDirHar;           // Dictionary
                    case ANTISPAM.SMTP_GREY_LIST:
                        return Resources.PluginGreylist;         // GreyList
                    case ANTISPAM.SMTP_HEAD_CHECK:
                        return Resources.PluginHeadCheck;        // Head Content
                    case ANTISPAM.SMTP_IP_DNS_BL:
                        return Resources.PluginIpDns;            // DNS BL
                    case ANTISPAM.SMTP_IP_BLOCKLIST:
                        return Resources.PluginIpBlocklist;      // IP Blocklist
                    case ANTISPAM.SMTP_KEY_LIST:
                        return Resources.PluginKeyCheck;         // Key Scanner
                    case ANTISPAM.SMTP_NEWSLETTER:
                        return Resources.PluginNS;               // Newsletter
                    case ANTISPAM.SMTP_SPAM_RAZOR:
                        return Resources.PluginSpamRazer;        // Razor
                    case ANTISPAM.SMTP_SPF:
                        return Resources.PluginSPF;              // SPF
                    case ANTISPAM.SMTP_URI_BLOCK:
                        return Resources.PluginUriBlock;         // URI Blocklist
                    case ANTISPAM.SMTP_LANGUAGEANALYZER:
                        return Resources.PluginLanguageAnalyzer; // LanguageAnalyzer
                    // Unmapped values give an empty string, whereas the catch path below gives the
                    // not-specified text.
                    default:
                        return string.Empty;
                }
            }
            catch (Exception exp)
            {
                Log.SaveToLog(string.Format("Error during GetDirection: {0} FILTER_DIRECTION: {1} ", exp, plugIn.ToString()));
            }
            return Resources.ReportFormating_cs_NotSpecified;
        }

        /// <summary>
        /// Labels the week that contains startDate, clipped to the filter start and to endDate.
        /// Example with a Monday-first culture: for a Wednesday startDate the week runs Monday to
        /// Sunday; a filter start before that Monday is replaced by the Monday, and an endDate on
        /// the Friday ends the range on Friday.
        /// </summary>
        public static string GetWeekRange(DateTime startDate, DateTime endDate, DateTime startDateFilter)
        {
            try
            {
                DateTime startDateWeek = FirstDateOfWeek(startDate);
                DateTime selectStartDate = (startDateFilter < startDateWeek) ? startDateWeek : startDateFilter;
                DateTime selectEndDate = (startDateWeek.AddDays(6) <= endDate) ? startDateWeek.AddDays(6) : endDate;

                return string.Format(Resources.ReportFormating_cs_DateRange, selectStartDate.ToShortDateString(), selectEndDate.ToShortDateString());
            }
            catch (Exception exp)
            {
                Log.SaveToLog("Error formatting in GetWeekRange: " + exp);
            }

            return Resources.ReportFormating_cs_NotSpecified;
        }
        
        /// <summary>
        /// Steps back from dt to the culture's first day of the week, keeping dt's time of day.
        /// </summary>
        public static DateTime FirstDateOfWeek(DateTime dt)
        {
            try
            {
                DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                DayOfWeek currentDayOfWeek = dt.DayOfWeek;
                // Adding 7 keeps the left side non-negative, so % yields 0 to 6. Monday-first with
                // dt a Sunday: (7 + (0 - 1)) % 7 = 6, so six days back; with dt a Wednesday: (7 +
                // 2) % 7 = 2.
                int days = -((7 + (currentDayOfWeek - firstDayOfWeek)) % 7);
                DateTime newDt = dt.AddDays(days);

                return newDt;
            }
            catch (Exception exp)
            {
                Log.SaveToLog("Error: Formatting in FirstDateOfWeek: " + exp);
            }

            return DateTime.Now;
        }

        /// <summary>
        /// Returns the Monday of ISO-style week weekOfYear of year, using the Thursday of January
        /// 1's week as the anchor.
        /// </summary>
        public static DateTime FirstDateOfWeek(int year, int weekOfYear)
        {
            try
            {
                // The starting date is always a Jan 1st
                DateTime jan1 = new DateTime(year, 1, 1);
                // DayOfWeek runs Sunday = 0 to Saturday = 6, so the offset is -2 to 4: January 1
                // on a Tuesday gives 2, and on a Saturday gives -2, landing on a Thursday in the
                // last days of the prior year.
                int daysOffset = DayOfWeek.Thursday - jan1.DayOfWeek;

                DateTime firstWeekDay = jan1.AddDays(daysOffset);
                System.Globalization.Calendar cal = CultureInfo.CurrentCulture.Calendar;
                // The anchor Thursday is in week 1 when January 1 falls Sunday to Thursday, but in
                // the prior year's last week (52 or 53) when it falls Friday or Saturday; only in
                // the first case is weekOfYear reduced, so that week 1 adds no days.
                int firstWeek = cal.GetWeekOfYear(firstWeekDay, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                if (firstWeek <= 1)
                {
                    weekOfYear -= 1;
                }
                DateTime result = firstWeekDay.AddDays(weekOfYear * 7);

                // Thursday minus 3 days is that week's Monday. With January 1 on a Tuesday and
                // week 1, the anchor is Thursday January 3, the week becomes 0, and the result is
                // Monday December 31 of the prior year.
                return result.AddDays(-3);
            }
            catch (Exception exp)
            {
                Log.SaveToLog("Error: Formatting in FirstDateOfWeek: " + exp);
            }

            return DateTime.Now;
        }
        
        /// <summary>
        /// Labels the calendar month containing startDate. The range starts at startDateFilter when
        /// it lies later in that month and ends at endDate when it lies earlier in that month.
        /// Example: startDate on the 14th, the filter on the 10th of the same month and endDate in
        /// the next month give the 10th through the month's last day. Returns an empty string on
        /// error, unlike the week method.
        /// </summary>
        public static string GetMonthRange(int month, int year, DateTime startDate, DateTime endDate, DateTime startDateFilter)
        {
            try
            {
                DateTime selectStartDate = new DateTime();
                DateTime monthBegin = new DateTime(startDate.Year, startDate.Month, 1);
                if (startDateFilter.Month == monthBegin.Month && startDateFilter > monthBegin)
                {
                    selectStartDate = startDateFilter;
                }
                else
                {
                    selectStartDate = monthBegin;
                }

                DateTime selectEndDate = new DateTime();
                // The first of the next month minus one day gives the last day, e.g. the 29th for
                // February in a leap year.
                DateTime monthEnd = monthBegin.AddMonths(1).AddDays(-1);
                if (endDate.Month == monthEnd.Month && endDate < monthEnd)
                {
                    selectEndDate = endDate;
                }
                else
                {
                    selectEndDate = monthEnd;
                }

                return string.Format(Resources.ReportFormating_cs_DateRange, selectStartDate.ToShortDateString(), selectEndDate.ToShortDateString());
            }
            catch (Exception exp)
            {
                Log.SaveToLog("Error: Formatting of GetMonthRange: " + exp);
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Formats as "value (percent%)" with the percent rounded to a whole number: 3 of 8 is
        /// 37.5, shown as "3 (38%)". A zero or negative total prints 0%; the division above then
        /// gives NaN, infinity or a negative number without throwing, and that value is not used.
        /// </summary>
        public static string GetPercent(int value, int totalValue)
        {
            string percent = "(";
            string termination = "%)";
            double doublePercent = (((double)value) / ((double)totalValue)) * 100;

            if (totalValue > 0)
                return string.Format("{0} {1}{2}{3}", value, percent, doublePercent.ToString("#0"), termination);
            else
                return string.Format("{0} {1}{2}{3}", value, percent, "0", termination); 
        }
    }
}
