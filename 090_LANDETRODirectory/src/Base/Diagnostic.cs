using System.Diagnostics;
using LANDETRO.Directory.Base.Utility;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Debugging class
    /// </summary>
    public static class Diagnostic
    {
        /// <summary>
        /// Send text to debug listeners
        /// </summary>
        /// <param name="text">Text to send to debug logs</param>
        /// <param name="cat">Category of text to send</param>
        public static void Debug(string text, string cat)
        {
            Trace.WriteLine(text, cat);
        }

        /// <summary>
        /// Send text to debug listeners
        /// </summary>
        /// <param name="text">Text to send to debug logs</param>
        /// <param name="cat">Category of text to send</param>
        /// <param name="args">Parameters to be passed into text scheme</param>
        public static void Debug(string text, string cat, params string[] args)
        {
            Debug(string.Format(text, args), cat);
        }

        /// <summary>
        /// Send error to debug listeners
        /// </summary>
        /// <param name="text">Text to send to debug logs</param>
        /// <param name="cat">Category of text to send</param>
        public static void DebugError(string text, string cat)
        {
            Trace.WriteLine(string.Format("{0}: {1}", "Error", text), cat);
        }

        /// <summary>
        /// Send error to debug listeners
        /// </summary>
        /// <param name="text">Text to send to debug logs</param>
        /// <param name="cat">Category of text to send</param>
        /// <param name="args">Parameters to be passed into text scheme</param>
        public static void DebugError(string text, string cat, params string[] args)
        {
            DebugError(string.Format(text, args), cat);
        }

        /// <summary>
        /// Send warning to debug listeners
        /// </summary>
        /// <param name="text">Text to send to debug logs</param>
        /// <param name="cat">Category of text to send</param>
        public static void DebugWarning(string text, string cat)
        {
            Trace.WriteLine(string.Format("{0}: {1}", "Warning", text), cat);
        }

        /// <summary>
        /// Send warning to debug listeners
        /// </summary>
        /// <param name="text">Text to send to debug logs</param>
        /// <param name="cat">Category of text to send</param>
        /// <param name="args">Parameters to be passed into text scheme</param>
        public static void DebugWarning(string text, string cat, params string[] args)
        {
            DebugWarning(string.Format(text, args), cat);
        }
    }
}
