using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace BackEnd.Tests.Xml2Gui
{
	/// <summary>
	/// Mono's WinForms needs an X display. When the tests run without one (no DISPLAY), this
	/// starts a private Xvfb for the test run and points DISPLAY at it; it is stopped when the
	/// test domain unloads. Under xvfb-run it does nothing.
	/// </summary>
	public static class TestDisplay
	{
		static readonly object gate = new object();
		static Process xvfb;

		public static void Ensure()
		{
			lock (gate)
			{
				if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
					return;
				for (int n = 93; n < 120; n++)
				{
					if (File.Exists("/tmp/.X" + n + "-lock"))
						continue;
					try
					{
						xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + n + " -nolisten tcp -screen 0 1024x768x24") { UseShellExecute = false });
					}
					catch (Exception)
					{
						return; // no Xvfb here: the WinForms tests fail with Mono's own message
					}
					for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + n) && !xvfb.HasExited; i++)
						Thread.Sleep(50);
					if (xvfb.HasExited)
						continue;
					Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
					AppDomain.CurrentDomain.DomainUnload += (s, e) => Stop();
					AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
					return;
				}
			}
		}

		static void Stop()
		{
			// TERM (not Kill) so that Xvfb removes its lock file.
			try { if (xvfb != null && !xvfb.HasExited) Process.Start("kill", "-TERM " + xvfb.Id).WaitForExit(); } catch { }
		}
	}
}
