/*
 * Sends reporting trace text to Debug output, which is emitted only in builds defining DEBUG.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace MEC.Reporting.Utilities
{
    [ExcludeFromCodeCoverage()]
    internal static class Log
    {
        public static void SaveToLog(string strLogText)
        {
            Debug.WriteLine(strLogText);
        }
    }
}
