namespace MEC.ExchangeAgents
{
    #region Using Directives
    using CalnoNor;
    using System;
    using System.Diagnostics;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Routing;
    #endregion 

    public class LandetroAvRoutingAgentFactory : RoutingAgentFactory
    {
        #region Member Fields
        private ItemSourceContext m_itemsourcecontext151;
        private ItemSourceContext m_itemsourcecontext154;
        private Settings m_settings = new Settings();
        private readonly LANDETROAssemblyResolver m_assemblyResolver = new LANDETROAssemblyResolver();
        private const string CATEGORY = "LandetroAvRoutingAgent";
        #endregion

        public LandetroAvRoutingAgentFactory()
        {
            Trace.WriteLine("LandetroAvRoutingAgentFactory::LandetroAvRoutingAgentFactory()", CATEGORY);
            init_item_ctx();
            try
            {
                m_settings.Init();
                m_settings.Alk = Guid.NewGuid().ToString();
                m_assemblyResolver.Init(m_settings.InstallationPath);
            }
            catch
            {
                m_itemsourcecontext151.uninitItemSourceContext();
                m_itemsourcecontext154.uninitItemSourceContext();
                throw;
            }
            Trace.WriteLine("Session ALK: " + m_settings.Alk, CATEGORY);
        }

        public override RoutingAgent CreateAgent(SmtpServer server)
        {
            return new LandetroAvRoutingAgent(server, m_itemsourcecontext151, m_itemsourcecontext154, m_settings);
        }

        public override void Close()
        {
            m_itemsourcecontext151.uninitItemSourceContext();
            m_itemsourcecontext154.uninitItemSourceContext();
            m_assemblyResolver.Unload();
            base.Close();
        }

        private void init_item_ctx()
        {
            m_itemsourcecontext151 = new ItemSourceContext();
            m_itemsourcecontext154 = new ItemSourceContext();

            IPropertyBag ipb = NativeMethods.CreatePropertyHolder();
            Trace.WriteLine("Property bag created", CATEGORY);
            object sourceId151 = (System.UInt32)151;
            ipb.Write("http://schemas.landetro.com/selranix/item/sourceid", ref sourceId151);
            m_itemsourcecontext151.initItemSourceContext(ipb);
            Trace.WriteLine("Scan engine initialized (151)", CATEGORY);

            IPropertyBag ipb1 = NativeMethods.CreatePropertyHolder();
            Trace.WriteLine("Property bag created", CATEGORY);
            object sourceId154 = (System.UInt32)154;
            ipb1.Write("http://schemas.landetro.com/selranix/item/sourceid", ref sourceId154);
            m_itemsourcecontext154.initItemSourceContext(ipb1);
            Trace.WriteLine("Scan engine initialized (154)", CATEGORY);
        }
    }
}
