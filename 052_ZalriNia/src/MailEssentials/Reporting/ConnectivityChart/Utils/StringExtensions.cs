namespace MailEssentials.Reporting.ConnectivityChart.Utils
{
    /// <summary>String helpers of the chart's contacts and labels.</summary>
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
