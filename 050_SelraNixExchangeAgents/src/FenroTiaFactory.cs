/*
 * Sets up a routing agent factory whose constructor does all the heavy setup once, in a fixed
 * order. It turns on trace autoflush, logs the process id and assembly identity, and preloads
 * native dependencies, where a failure is only logged. It then loads settings and builds the item
 * source contexts; a failure in either step is logged as fatal and rethrown, so construction
 * fails. CreateAgent hands each new FenroTia agent the same contexts and settings instance. Close
 * releases the item source context before the base class closes.
 */
using System;
using System.Diagnostics;

using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.Data.Transport.Smtp;
using Microsoft.Exchange.Data.Transport;

using GFISCANSLib;

namespace SelraNix.ExchangeAgents
{
    //Factory class for the Exchange 2007 and higher agent
    public class FenroTiaFactory : RoutingAgentFactory
    {
        /// <summary>
        /// Category attached to every trace line so this factory's output can be filtered as one
        /// group.
        /// </summary>
        private const string CATEGORY = "FenroTia";
		private ItemSourceContext m_itemsourcecontext = null;
		private MailRouteItemSourceContext m_mailrouteitemsourcecontext = null;
		/// <summary>
		/// Created empty at field initialization and filled by Init in the constructor; this one
		/// instance is shared by every agent the factory creates.
		/// </summary>
		private Settings m_settings = new Settings();

        /// <summary>
        /// Builds the contexts that all agents share; it must run after m_settings.Init because it
        /// reads IsHubTransportServer.
        /// </summary>
        private void init_item_ctx()
		{
            m_itemsourcecontext = new ItemSourceContext();
            IPropertyBag item_property_bag = NativeMethods.CreatePropertyHolder();
            Trace.WriteLine("Property bag created", CATEGORY);

            // Boxed as object because Write takes its value by ref; the trace text calls this
            // context 1.
            object auditsourceid = 1U;
            item_property_bag.Write("http://schemas.landetro.com/selranix/item/sourceid", ref auditsourceid);
            Trace.WriteLine("initItemSourceContext(1) >>", CATEGORY);
            // Flushes are wrapped so a failing trace listener cannot abort initialization.
            try { Trace.Flush(); } catch { }
            var sw_itemsource = Stopwatch.StartNew();
            uint hrItemSource = m_itemsourcecontext.initItemSourceContext(item_property_bag);
            // The returned code is logged as eight hex digits, so a result of 0 shows as
            // hr=0x00000000.
            Trace.WriteLine(string.Format("initItemSourceContext(1) << hr=0x{0} ({1}ms)", hrItemSource.ToString("X8"), sw_itemsource.ElapsedMilliseconds), CATEGORY);
            try { Trace.Flush(); } catch { }

			// Only hub transport servers get a mail route context; otherwise the field stays null
			// and agents receive null for it.
			if(m_settings.IsHubTransportServer)
			{
				// Mail route context
				m_mailrouteitemsourcecontext = new MailRouteItemSourceContext();
				var sw_route = Stopwatch.StartNew();
                m_mailrouteitemsourcecontext.initItemSourceContext();
                Trace.WriteLine(string.Format("Mail Route initialized ({0}ms)", sw_route.ElapsedMilliseconds), CATEGORY);
                try { Trace.Flush(); } catch { }
			}
			else
			{
				Trace.WriteLine("EdgeServer, not using MailRoute", CATEGORY);
				try { Trace.Flush(); } catch { }
			}
		}

        //Constructor
        public FenroTiaFactory()
            : base()
        {
            // Ensure trace output is visible to tracing tools immediately
            try { System.Diagnostics.Trace.AutoFlush = true; } catch { }

            // Identify the executing assembly
            string asmLocation = "<unknown>";
            string asmVersion = "<unknown>";
            string asmFileVersion = "<unknown>";
            int pid = -1;
            // Each identity lookup is wrapped so a failure leaves its "<unknown>" placeholder
            // instead of stopping the constructor.
            try { pid = Process.GetCurrentProcess().Id; } catch { }
            try
            {
                System.Reflection.Assembly asm = typeof(FenroTiaFactory).Assembly;
                asmLocation = asm.Location;
                asmVersion = asm.GetName().Version != null ? asm.GetName().Version.ToString() : "<null>";
                try
                {
                    // Nested try so a file version lookup failure keeps the location and assembly
                    // version already read.
                    asmFileVersion = FileVersionInfo.GetVersionInfo(asmLocation).FileVersion ?? "<null>";
                }
                catch { }
            }
            catch { }

            Trace.WriteLine(
                string.Format("FenroTiaFactory::ctor >> pid={0} asmVer={1} fileVer={2} loc={3}",
                    pid, asmVersion, asmFileVersion, asmLocation),
                CATEGORY);
            try { Trace.Flush(); } catch { }

            // Pre-load native dependencies
            try
            {
                Trace.WriteLine("FenroTiaFactory::PreloadNativeDependencies >>", CATEGORY);
                var swPre = Stopwatch.StartNew();
                // A failure here is logged as a warning and construction continues.
                SubmittedAgentNativeLoader.PreloadNativeDependencies();
                Trace.WriteLine(string.Format("FenroTiaFactory::PreloadNativeDependencies << OK ({0}ms)", swPre.ElapsedMilliseconds), CATEGORY);
                try { Trace.Flush(); } catch { }
            }
            catch (Exception pex)
            {
                // Soft-fail: log and keep going
                Trace.WriteLine("warning: PreloadNativeDependencies failed: " + pex.Message, CATEGORY);
                try { Trace.Flush(); } catch { }
            }

            try
            {
                Trace.WriteLine("FenroTiaFactory::Settings.Init >>", CATEGORY);
                var swInit = Stopwatch.StartNew();
                // Must run before init_item_ctx, which reads IsHubTransportServer from these
                // settings.
                m_settings.Init();
                Trace.WriteLine(string.Format("FenroTiaFactory::Settings.Init << OK ({0}ms)", swInit.ElapsedMilliseconds), CATEGORY);
                try { Trace.Flush(); } catch { }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("FATAL FenroTiaFactory::Settings.Init FAILED: " + ex.ToString(), CATEGORY);
                try { Trace.Flush(); } catch { }
                // Rethrowing keeps the original stack and makes the constructor fail, so no
                // factory exists with settings that were not loaded.
                throw;
            }
            try
            {
                Trace.WriteLine("FenroTiaFactory::init_item_ctx >>", CATEGORY);
                var swCtx = Stopwatch.StartNew();
                init_item_ctx();
                Trace.WriteLine(string.Format("FenroTiaFactory::init_item_ctx << OK ({0}ms)", swCtx.ElapsedMilliseconds), CATEGORY);
                try { Trace.Flush(); } catch { }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("FATAL FenroTiaFactory::init_item_ctx FAILED: " + ex.ToString(), CATEGORY);
                try { Trace.Flush(); } catch { }
                throw;
            }
            Trace.WriteLine("FenroTiaFactory::ctor << OK", CATEGORY);
            try { Trace.Flush(); } catch { }
        }

        /// <summary>
        /// Each call builds a new agent that shares the factory's contexts and settings, so that
        /// state lives as long as the factory.
        /// </summary>
        public override RoutingAgent CreateAgent(SmtpServer server)
        {					
			Trace.WriteLine("FenroTiaFactory::CreateAgent()", CATEGORY);			

			return new FenroTia(server, m_itemsourcecontext, m_mailrouteitemsourcecontext, m_settings);
		}

        public override void Close()
        {			
			// Releases the item source context set up in init_item_ctx before the base class
			// closes.
			m_itemsourcecontext.uninitItemSourceContext();
            base.Close();
        }
    }
}
