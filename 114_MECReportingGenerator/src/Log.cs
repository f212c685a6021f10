/*
 * Sends generator log messages to the trace listeners under one category.
 */
using System.Diagnostics;

namespace MEC.Reporting.Generator
{
    internal static class Log
    {
        public static void SaveToLog(string strLogText)
        {
            Trace.WriteLine(strLogText, "ReportingGenerator");
        }
    }
}
