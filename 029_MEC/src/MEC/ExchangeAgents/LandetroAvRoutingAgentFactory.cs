/*
 * Creates the routing agents and holds the state they all share: two ItemSourceContext instances,
 * the settings and the assembly resolver. Each context is initialized with its own property holder
 * carrying a different source id. The constructor initializes the contexts, then the settings,
 * then the resolver, whose search root is the installation path the settings supply. CreateAgent
 * hands the same contexts and settings to every agent. Close uninitializes both contexts before
 * unhooking the resolver.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;

namespace MEC.ExchangeAgents
{
    /// <summary>
    /// Agent Factory. The class is required in order to register Scanning engine
    /// with the EdgeTransport.
    /// </summary>
    public class LandetroAvRoutingAgentFactory : RoutingAgentFactory
    {
        //SourceID in bag 
        private ItemSourceContext m_itemsourcecontext151;
        private ItemSourceContext m_itemsourcecontext154;        

        //Settings
        Settings m_settings = new Settings();
        
        //Logging
        private const string CATEGORY = "LandetroAvRoutingAgent";

        //Assembly resolver
        private readonly LANDETROAssemblyResolver m_assemblyResolver = new LANDETROAssemblyResolver();

        public LandetroAvRoutingAgentFactory() : base()
        {
            // Each diagnostic step below is wrapped on its own, so a logging or reflection failure
            // never stops construction; values not obtained keep their placeholders.
            try { Trace.AutoFlush = true; } catch { }

            string asmLocation = "<unknown>";
            string asmVersion = "<unknown>";
            string fileVersion = "<unknown>";
            int pid = -1;
            try { pid = System.Diagnostics.Process.GetCurrentProcess().Id; }
            catch { }
            try
            {
                Assembly thisAsm = typeof(LandetroAvRoutingAgentFactory).Assembly;
                asmLocation = thisAsm.Location;
                asmVersion = thisAsm.GetName().Version != null ? thisAsm.GetName().Version.ToString() : "<null>";
                try { fileVersion = FileVersionInfo.GetVersionInfo(asmLocation).FileVersion ?? "<null>"; }
                catch { }
            }
            catch { }
            // Records process and build identity before any initialization, so a later failure in
            // the trace can be matched to the binary that was loaded.
            Trace.WriteLine(string.Format(
                "LandetroAvRoutingAgentFactory::ctor >> pid={0} asmVer={1} fileVer={2} loc={3}",
                pid, asmVersion, fileVersion, asmLocation), CATEGORY);
            try { Trace.Flush(); } catch { }

            try
            {
                Trace.WriteLine("LandetroAvRoutingAgentFactory::init_item_ctx >>", CATEGORY);
                System.Diagnostics.Stopwatch swT1 = System.Diagnostics.Stopwatch.StartNew();
                // A failure HRESULT from either context is only traced, not thrown; a context left
                // without an engine tries to create one again when an item is processed. Only an
                // exception here aborts construction.
                init_item_ctx();
                Trace.WriteLine(string.Format(
                    "LandetroAvRoutingAgentFactory::init_item_ctx << OK ({0}ms)", swT1.ElapsedMilliseconds), CATEGORY);
                try { Trace.Flush(); } catch { }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("FATAL LandetroAvRoutingAgentFactory::init_item_ctx FAILED: " + ex.ToString(), CATEGORY);
                try { Trace.Flush(); } catch { }
                throw;
            }

            try
            {
                Trace.WriteLine("LandetroAvRoutingAgentFactory::Settings.Init >>", CATEGORY);
                System.Diagnostics.Stopwatch swS = System.Diagnostics.Stopwatch.StartNew();
                m_settings.Init();
                Trace.WriteLine(string.Format(
                    "LandetroAvRoutingAgentFactory::Settings.Init << OK ({0}ms), path={1}",
                    swS.ElapsedMilliseconds, m_settings.InstallationPath), CATEGORY);
                try { Trace.Flush(); } catch { }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("FATAL LandetroAvRoutingAgentFactory::Settings.Init FAILED: " + ex.ToString(), CATEGORY);
                // Both contexts were initialized by the first step, so they are uninitialized
                // before the exception propagates and construction fails.
                m_itemsourcecontext151.uninitItemSourceContext();
                m_itemsourcecontext154.uninitItemSourceContext();
                try { Trace.Flush(); } catch { }
                throw;
            }

            try
            {
                // Runs after Settings.Init because the resolver's search root is InstallationPath.
                Trace.WriteLine("LandetroAvRoutingAgentFactory::AssemblyResolver.Init >>", CATEGORY);
                System.Diagnostics.Stopwatch swA = System.Diagnostics.Stopwatch.StartNew();
                //Init the assembly resolver
                m_assemblyResolver.Init(m_settings.InstallationPath);
                Trace.WriteLine(string.Format(
                    "LandetroAvRoutingAgentFactory::AssemblyResolver.Init << OK ({0}ms)", swA.ElapsedMilliseconds), CATEGORY);
                try { Trace.Flush(); } catch { }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("FATAL LandetroAvRoutingAgentFactory::AssemblyResolver.Init FAILED: " + ex.ToString(), CATEGORY);
                m_itemsourcecontext151.uninitItemSourceContext();
                m_itemsourcecontext154.uninitItemSourceContext();
                try { Trace.Flush(); } catch { }
                throw;
            }

            Trace.WriteLine("LandetroAvRoutingAgentFactory::ctor << OK", CATEGORY);
            try { Trace.Flush(); } catch { }
        }

        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            // EnsureRemoting runs on every CreateAgent call; every agent shares the two contexts
            // and the one settings object.
            m_settings.EnsureRemoting();
            return new LandetroAvRoutingAgent( server, m_itemsourcecontext151, m_itemsourcecontext154, m_settings);
        }

        /// <summary>
        /// destructor. note destructors are implemented by override Close()
        /// </summary>
        public override void Close()
        {
            // Uninitializing retires each context's current engine; an engine still used by a scan
            // is torn down by its last releaser, so engines may outlive this call.
            m_itemsourcecontext151.uninitItemSourceContext();
            m_itemsourcecontext154.uninitItemSourceContext();
            //Uninit the assembly resolver
            m_assemblyResolver.Unload();
            base.Close();
        }

        private void init_item_ctx()
        {
            m_itemsourcecontext151 = new ItemSourceContext();
            m_itemsourcecontext154 = new ItemSourceContext();

            Trace.WriteLine("Creating property holder for source 151 (MIME)...", CATEGORY);
            var property_bag151 = NativeMethods.CreatePropertyHolder();
            Trace.WriteLine("Property holder 151 created OK", CATEGORY);

            // Boxed as a uint so the bag receives an unsigned value; the same key is written to
            // each holder with a different id, which is what tells the two contexts apart.
            object id151 = (uint)151;
            property_bag151.Write("http://schemas.landetro.com/selranix/item/sourceid", ref id151);

            Trace.WriteLine("initItemSourceContext(151) >>", CATEGORY);
            try { Trace.Flush(); } catch { }
            var swCtx151 = System.Diagnostics.Stopwatch.StartNew();
            // Stores the bag in the context and tries to create its scan engine right away; the
            // returned code is only logged.
            uint hr151 = m_itemsourcecontext151.initItemSourceContext(property_bag151);
            Trace.WriteLine(string.Format("initItemSourceContext(151) << hr=0x{0} ({1}ms)",
                hr151.ToString("X8"), swCtx151.ElapsedMilliseconds), CATEGORY);
            try { Trace.Flush(); } catch { }

            Trace.WriteLine("Creating property holder for source 154 (TNEF)...", CATEGORY);
            var property_bag154 = NativeMethods.CreatePropertyHolder();
            Trace.WriteLine("Property holder 154 created OK", CATEGORY);

            object id154 = (uint)(154);
            property_bag154.Write("http://schemas.landetro.com/selranix/item/sourceid", ref id154);

            Trace.WriteLine("initItemSourceContext(154) >>", CATEGORY);
            try { Trace.Flush(); } catch { }
            var swCtx154 = System.Diagnostics.Stopwatch.StartNew();
            uint hr154 = m_itemsourcecontext154.initItemSourceContext(property_bag154);
            Trace.WriteLine(string.Format("initItemSourceContext(154) << hr=0x{0} ({1}ms)",
                hr154.ToString("X8"), swCtx154.ElapsedMilliseconds), CATEGORY);
            try { Trace.Flush(); } catch { }
        }
    }
}
