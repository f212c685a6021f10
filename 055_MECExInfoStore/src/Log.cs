/*
 * Sends the scanner's diagnostic text to System.Diagnostics.Trace. General messages, plain or
 * prefixed with "Error: " or "Warning: ", go to the scan category. Per-item failures go to a
 * separate failures category, so listeners can filter them apart.
 */
using System;
using System.Diagnostics;

namespace MEC.ExInfoStore
{
    internal static class Log
    {
        private const string CAT = "ExInfoStore.Scan";
        /// <summary>
        /// Listeners can enable or filter this category separately from CAT, because only
        /// InfoFailure writes to it.
        /// </summary>
        private const string CAT_ITEM_SCAN = "ExInfoStore.Scan.Failures";

        public static void Info(String logText)
        {
            Trace.WriteLine(logText, CAT);
        }

        public static void Error(String logText)
        {
            Trace.WriteLine(String.Format("Error: {0}", logText), CAT);
        }

        public static void Warn(String logText)
        {
            Trace.WriteLine(String.Format("Warning: {0}", logText), CAT);
        }

        public static void InfoFailure(String logText)
        {
            Trace.WriteLine(logText, CAT_ITEM_SCAN);
        }
    }
}
