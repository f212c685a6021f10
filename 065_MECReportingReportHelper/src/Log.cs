namespace MEC.Reporting.ReportHelper
{
    using System.Diagnostics;

    /// <summary>
    /// The logging class.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// Save to log
        /// </summary>
        /// <param name="strLogText">
        /// The str log text.
        /// </param>
        public static void SaveToLog(string strLogText)
        {
            Trace.WriteLine(strLogText, "ReportingHelper");
        }
    }
}
