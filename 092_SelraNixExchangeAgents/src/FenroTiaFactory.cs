using System.Diagnostics;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Email;
using Microsoft.Exchange.Data.Transport.Routing;

namespace SelraNix.ExchangeAgents
{
    /// <summary>
    /// Describes a factory class for FenroTia objects, which can execute both on edge transport and hub transport servers
    /// </summary>
    public class FenroTiaFactory : RoutingAgentFactory
    {
        private const string CATEGORY = "FenroTia";
        private ItemSourceContext        m_itemsourcecontext;
        private MailRouteItemSourceContext m_mailrouteitemsourcecontext;
        private Settings m_settings = new Settings();

        /// <summary>
        /// Initializes the FenroTiaFactory class in charge of creating FenroTia object instances
        /// </summary> 
        public FenroTiaFactory()
        {
            Trace.WriteLine("FenroTiaFactory::FenroTiaFactory()", CATEGORY);

            m_settings.Init();
            init_item_ctx();
        }

        /// <summary>
        /// Returns a RoutingAgent instance initialized with the SmtpServer in its method parameter
        /// </summary>
        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            Trace.WriteLine("FenroTiaFactory::CreateAgent()", CATEGORY);

            FenroTia agent =
                new FenroTia(   server
                                           , m_itemsourcecontext
                                           , m_mailrouteitemsourcecontext
                                           , m_settings );

            return agent;
        }

        /// <summary>
        /// Uninitializes the item source context and closes the factory
        /// </summary>
        public override void Close()
        {
            m_itemsourcecontext.uninitItemSourceContext();
            base.Close();
        }

        private void init_item_ctx()
        {
            // initialize scan engine
            m_itemsourcecontext = new ItemSourceContext();
            GFISCANSLib.IPropertyBag scan_ctx = NativeMethods.CreatePropertyHolder();
            Trace.WriteLine("Property bag created", CATEGORY);
            object v = 1u;	//// set source id of 1 on the scan context
            scan_ctx.Write("http://schemas.landetro.com/selranix/item/sourceid", ref v);
            m_itemsourcecontext.initItemSourceContext(scan_ctx);
            Trace.WriteLine("Scan engine initialized (1)", CATEGORY);
            // MailRoute is only used on hub transport servers
            if (m_settings.IsHubTransportServer)
            {
                m_mailrouteitemsourcecontext = new MailRouteItemSourceContext();
                m_mailrouteitemsourcecontext.initItemSourceContext();
                Trace.WriteLine("Mail Route initialized", CATEGORY);
            }
            else
                Trace.WriteLine("EdgeServer, not using MailRoute", CATEGORY);
        }
    }
}
