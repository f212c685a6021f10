using System.Diagnostics;

namespace MEC.Outlook.Core
{
    public static class Log
    {
        /// <summary>
        /// Writes the text to the trace listeners under the add-in core category.
        /// </summary>
        /// <param name="strLogText">The textual data to write</param>
        public static void Write(string strLogText)
        {
            Trace.WriteLine(strLogText, "OutlookAddInCore");
        }
    }
}
