/*
 * Builds the ZalmeZa routing agents and owns the state they share. The constructor first creates
 * two item source contexts, one tagged with source id 2 and one with 4, and then loads the
 * settings. A failure in either step is traced and rethrown, and a settings failure releases both
 * contexts first. It then starts a background sweep of leftover DKIM status files. Each
 * CreateAgent call hands the same two contexts and settings object to a new agent, and Close
 * releases the contexts before the base cleanup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Win32;

using System.Security.Principal;

using GFISCANSLib;

using MEC;

namespace SelraNix.ExchangeAgents
{
	public class ZalmeZaFactory : RoutingAgentFactory
	{
		const string CATEGORY = "ZalmeZa";
		private Settings m_settings = new Settings();
		private ItemSourceContext m_itemsourcecontext2;
		private ItemSourceContext m_itemsourcecontext4;

		public ZalmeZaFactory()
		{
			try { Trace.AutoFlush = true; } catch {}

			/* ---------- assembly identity ---------- */
			string  loc = "<unknown>";
			string  asmVer = "<unknown>";
			string  fileVer= "<unknown>";
			int     pid    = -1;

			// Each identity lookup is guarded, so a failure leaves its "<unknown>" or -1
			// placeholder in the log line instead of stopping startup.
			try { pid = Process.GetCurrentProcess().Id; } catch {}

			try
			{
				var asm = typeof(ZalmeZaFactory).Assembly;
				loc     = asm.Location;
				asmVer  = (asm.GetName().Version != null) ? asm.GetName().Version.ToString() : "<null>";
				try { fileVer = System.Diagnostics.FileVersionInfo.GetVersionInfo(loc).FileVersion ?? "<null>"; } catch {}
			}
			catch {}

			Trace.WriteLine(string.Format(
				"ZalmeZaFactory::ctor >> pid={0} asmVer={1} fileVer={2} loc={3}",
				pid,
				asmVer,
				fileVer,
				loc
			), CATEGORY);
			try { Trace.Flush(); } catch {}

			/* ---------- init stuff in try/catch so we at least see the exception ---------- */
			try
			{
				Trace.WriteLine("ZalmeZaFactory::init_item_ctx >>", CATEGORY);
				var swCtx = Stopwatch.StartNew();
				init_item_ctx();
				Trace.WriteLine(string.Format("ZalmeZaFactory::init_item_ctx << OK ({0}ms)", swCtx.ElapsedMilliseconds), CATEGORY);
				try { Trace.Flush(); } catch {}
			}
			catch (Exception e)
			{
				Trace.WriteLine("FATAL ZalmeZaFactory::init_item_ctx FAILED: " + e.ToString(), CATEGORY);
				try { Trace.Flush(); } catch {}
				throw;
			}

			try
			{
				Trace.WriteLine("ZalmeZaFactory::Settings.Init >>", CATEGORY);
				var swS = Stopwatch.StartNew();
				m_settings.Init();
				Trace.WriteLine(string.Format("ZalmeZaFactory::Settings.Init << OK ({0}ms)", swS.ElapsedMilliseconds), CATEGORY);
				try { Trace.Flush(); } catch {}
			}
			catch (Exception e)
			{
				Trace.WriteLine("FATAL ZalmeZaFactory::Settings.Init FAILED: " + e.ToString(), CATEGORY);
				// init_item_ctx has already succeeded, so both contexts exist and are released
				// here before rethrowing; Close can never be called on a factory whose constructor
				// threw.
				m_itemsourcecontext2.uninitItemSourceContext();
				m_itemsourcecontext4.uninitItemSourceContext();
				try { Trace.Flush(); } catch {}
				throw;
			}

			// The sweep runs on a pool thread so the constructor does not wait on file I/O; its
			// own catch keeps exceptions off that thread.
			ThreadPool.QueueUserWorkItem(state => DeleteLeftoverDkimStatusFiles());

			Trace.WriteLine("ZalmeZaFactory::ctor << OK", CATEGORY);
			try { Trace.Flush(); } catch {}
		}

		/// <summary>
		/// Clear the shared DKIM status temp folder of leftover *.dkim files.
		/// Runs only as NETWORK SERVICE.
		/// </summary>
		private static void DeleteLeftoverDkimStatusFiles()
		{
			try
			{
				using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
				{
					// Under any other account the sweep is skipped; a null user SID counts as a
					// mismatch.
					if (identity.User == null || !identity.User.IsWellKnown(WellKnownSidType.NetworkServiceSid))
					{
						return;
					}
				}

				string folder = Path.Combine(Path.GetTempPath(), "LANDETRO-ME-dkim-status");

				// A missing folder, or one that is a reparse point such as a junction, is left
				// alone, so deletion does not follow a link out of the temp folder.
				if (!Directory.Exists(folder)
					|| (File.GetAttributes(folder) & FileAttributes.ReparsePoint) != 0)
				{
					return;
				}

				int deleted = 0;
				int failed = 0;
				string firstError = null;

				// Only top-level *.dkim files are enumerated; each failed delete is counted, and
				// only the first error text is kept for the warning.
				foreach (string file in Directory.EnumerateFiles(folder, "*.dkim"))
				{
					try
					{
						File.Delete(file);
						deleted++;
					}
					catch (Exception fex)
					{
						failed++;
						if (firstError == null)
						{
							firstError = file + ": " + fex.Message;
						}
					}
				}

				Trace.WriteLine(string.Format(
					"DeleteLeftoverDkimStatusFiles: deleted {0} file(s) from {1}",
					deleted, folder), CATEGORY);

				if (failed > 0)
				{
					Trace.WriteLine(string.Format(
						"warning: DeleteLeftoverDkimStatusFiles: {0} file(s) not deleted, first: {1}",
						failed, firstError), CATEGORY);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("warning: DeleteLeftoverDkimStatusFiles: " + e.Message, CATEGORY);
			}
		}

		public override RoutingAgent CreateAgent(SmtpServer server)
		{
			Trace.WriteLine("ZalmeZaFactory::CreateAgent()", CATEGORY);

			// Every agent receives the same two context instances and settings object, so they are
			// shared across agents.
			ZalmeZa agent = new ZalmeZa(server, m_itemsourcecontext2, m_itemsourcecontext4, m_settings);

			return agent;
		}

		public override void Close()
		{
			// Releases both native contexts before base cleanup; agents created earlier still hold
			// references to them.
			m_itemsourcecontext2.uninitItemSourceContext();
			m_itemsourcecontext4.uninitItemSourceContext();
			base.Close();
		}

		private void init_item_ctx()
		{
			m_itemsourcecontext2 = new ItemSourceContext();
			m_itemsourcecontext4 = new ItemSourceContext();

			// Each context gets its own property bag carrying only the source id under a fixed
			// schema key.
			GFISCANSLib.IPropertyBag pb2 = NativeMethods.CreatePropertyHolder();
			Trace.WriteLine("Property bag created", CATEGORY);
			object sourceId2 = 2u;
			pb2.Write("http://schemas.landetro.com/selranix/item/sourceid", ref sourceId2);

			Trace.WriteLine("initItemSourceContext(2) >>", CATEGORY);
			try { Trace.Flush(); } catch {}
			var swInit2 = Stopwatch.StartNew();

			// The returned status is written to the trace as eight hex digits, for example 0
			// becomes 0x00000000.
			uint hrInit2 = m_itemsourcecontext2.initItemSourceContext(pb2);

			Trace.WriteLine(string.Format("initItemSourceContext(2) << hr=0x{0} ({1}ms)", hrInit2.ToString("X8"), swInit2.ElapsedMilliseconds), CATEGORY);
			try { Trace.Flush(); } catch {}

			GFISCANSLib.IPropertyBag pb4 = NativeMethods.CreatePropertyHolder();
			Trace.WriteLine("Property bag created", CATEGORY);
			object sourceId4 = 4u;
			pb4.Write("http://schemas.landetro.com/selranix/item/sourceid", ref sourceId4);

			Trace.WriteLine("initItemSourceContext(4) >>", CATEGORY);
			try { Trace.Flush(); } catch {}
			var swInit4 = Stopwatch.StartNew();

			// Same steps as above with source id 4, giving agents a second, separately initialised
			// context.
			uint hrInit4 = m_itemsourcecontext4.initItemSourceContext(pb4);

			Trace.WriteLine(string.Format("initItemSourceContext(4) << hr=0x{0} ({1}ms)", hrInit4.ToString("X8"), swInit4.ElapsedMilliseconds), CATEGORY);
			try { Trace.Flush(); } catch {}
		}
	}
}
