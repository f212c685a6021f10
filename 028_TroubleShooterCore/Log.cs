// The collector's debug log and the small string helpers its actions use.
using System;
using System.Diagnostics;
using System.Net;

namespace TroubleShooter.Core
{
	/// <summary>Writes the collector's log lines to the trace listeners, with time and level.</summary>
	public static class Log
	{
		public static void Info(string message) { Write("INFO", message); }
		public static void Warn(string message) { Write("WARN", message); }
		public static void Error(string message) { Write("ERROR", message); }

		private static void Write(string level, string message)
		{
			Trace.WriteLine(string.Format("{0:s} {1} {2}", DateTime.Now, level, message));
		}
	}

	public static class StringExt
	{
		/// <summary>One "[name] :: [value]" line of an action's output file.</summary>
		public static string InfoLine(object name, object value)
		{
			return string.Format("[{0,-32}] :: [{1}]", name, value);
		}

		/// <summary>The last count characters of text (all of it when shorter).</summary>
		public static string GetLast(string text, int count)
		{
			if (text == null || count >= text.Length)
				return text;
			return text.Substring(text.Length - count);
		}
	}

	/// <summary>The web client of the HTTPS upload: settable timeout, unbuffered request stream, pre-authentication.</summary>
	public class ExtendedWebClient : WebClient
	{
		public int Timeout { get; set; }
		public bool AllowWriteStreamBuffering { get; set; }
		public bool PreAuthenticate { get; set; }
		public bool UnsafeAuthenticatedConnectionSharing { get; set; }

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest request = base.GetWebRequest(address);
			request.Timeout = Timeout;
			request.PreAuthenticate = PreAuthenticate;
			HttpWebRequest http = request as HttpWebRequest;
			if (http != null)
			{
				http.AllowWriteStreamBuffering = AllowWriteStreamBuffering;
				http.UnsafeAuthenticatedConnectionSharing = UnsafeAuthenticatedConnectionSharing;
			}
			return request;
		}

		/// <summary>Fetches the plain page first, so that the connection is set up before the upload.</summary>
		public void RequestSafeFix(Uri address)
		{
			DownloadData(address);
		}
	}
}
