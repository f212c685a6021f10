/*
 * Hosts the quarantine store as a remotable object. Init builds the module context and records the
 * store folders as context properties. It then loads the items and raw-data DALs from configured
 * assemblies and wires the discard queue, plug-in info, directory services, input, item
 * management, filter and audit components around them. Callers reach those components through the
 * get accessors, and UnInit stops the discard queue before the DALs it uses. Components raise
 * change notifications through QssEventManager, which calls TriggerQssEventDelta to invoke each
 * QssEventDelta subscriber.
 */
using System;
using System.IO;
using System.Configuration;
using System.Reflection;
using LANDETRO.Common.ModuleContext;
using MEC;
using ML.Remoting;
using MEC.ConfigurationServices;
using MEC.TicketManager.Base;
using SelraNix.ML.QSS.DAL;
using SelraNix.ML.QSS.SrcIDPlugins;


namespace SelraNix.ML.QSS
{
	public class QuarantineStoreServices : MarshalByRefObject, IRemotingComponent, IQuarantineStore
	{
		#region Fields...

		/// <summary>
		/// Static lock guarding _instance in both the constructor and CreateInstance.
		/// </summary>
		private static object			_classLock = typeof(QuarantineStoreServices);
		
		private QssEventDeltaHandler    m_qssEventDelta;
		private IMcx                    m_mcx                   = null;
		private QssContextManager       m_contextmanager        = null;
		private IItemsDal				m_itemsDal              = null;
		private IRawDataDAL         	m_rawDataDal            = null;
		private QssDiscardQueueManager	m_dqmanager             = null;
		private QssEventManager         m_eventManager          = null;
		private QssScanPlugInInfoManager m_scanplugininfomanager = null;
		private QuarInputImpl           m_quarInput             = null;
		private QuarManageItemImpl      m_manageItem            = null;
		private QssDirectoryServices    m_dirsvc                = null;
		private QuarFilterManagerImpl   m_filterManager         = null;
		private ITicketManager          m_ticketManager         = null;
		private string                  ITicketManagerUrl       = string.Empty;
        private QssSrcIDPluginsManager  m_srcIdPluginsManager   = null;
		private QuarAudit               m_quaraudit             = null;

		private static QuarantineStoreServices _instance;

		#endregion

        #region Events

        public event QssEventDeltaHandler QssEventDelta
        {
            // Subscribers are added without a lock: the combined delegate replaces the field only
            // if the field still holds the value read; if another thread changed it in between,
            // CompareExchange returns the newer value and the loop combines again, so no
            // concurrent add or remove is lost.
            add
            {
                QssEventDeltaHandler current = m_qssEventDelta;
                QssEventDeltaHandler eventComponent;
                do
                {
                    eventComponent = current;
                    QssEventDeltaHandler newEvent = (QssEventDeltaHandler)System.Delegate.Combine(eventComponent, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_qssEventDelta, newEvent, eventComponent);
                }
                while ((object)current != (object)eventComponent);
            }
            // Uses the same compare-and-swap retry as add, with Delegate.Remove; removing a
            // handler that is not subscribed leaves the list unchanged.
            remove
            {
                QssEventDeltaHandler current = m_qssEventDelta;
                QssEventDeltaHandler eventComponent;
                do
                {
                    eventComponent = current;
                    QssEventDeltaHandler newEvent = (QssEventDeltaHandler)System.Delegate.Remove(eventComponent, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_qssEventDelta, newEvent, eventComponent);
                }
                while ((object)current != (object)eventComponent);
            }
        }



        #endregion
        
	    public QuarantineStoreServices()
        {
            // The first instance constructed becomes the shared instance, whether CreateInstance
            // made it or it was built directly; later instances leave the shared one unchanged.
            lock (_classLock)
            {
                if (_instance == null)
                {
                    _instance = this;
                }
            }
        }

		public static QuarantineStoreServices CreateInstance()
		{
		    lock (_classLock)
		    {
		        if (_instance == null)
		        {
		            _instance = new QuarantineStoreServices();
		        }
		    }

		    return _instance;
		}

		/// <summary>
		/// A null lease means the remoting infrastructure never expires this object while the host
		/// runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Initializes fields and plugins
		/// </summary>
		public bool Init(string ConfigDir)
		{
			m_mcx = new McxImpl();
			m_mcx.initContext(TRACERTYPE.TRACER_DEBUG);
			m_mcx.logDebugInfo("QuarantineStoreServices::Init::Data::"+ConfigDir);

			// ProductPath must be configured, because Path.Combine throws on a null argument;
			// QuarStorePath falls back to a QuarStoreFB folder under it.
			string ProductPath  			= ConfigurationSettings.AppSettings["ProductPath"];
			string BasePath     			= Path.Combine(ProductPath,"Temp");

			string QuarStorePath 			= ConfigurationSettings.AppSettings["QuarStorePath"];
			if (QuarStorePath== null) 
			{
				QuarStorePath = Path.Combine(ProductPath,"QuarStoreFB");
			}
			m_mcx.logDebugInfo("QuarantineStoreServices::Init::ProductPath::"+ProductPath);
			m_mcx.logDebugInfo("QuarantineStoreServices::Init::QuarStorePath::"+QuarStorePath);
	
			// Example: QuarStorePath S gives S\metadata, S\filters, S\rawdata and S\ticketman,
			// which are stored below as context properties for other components to read.
			string QuarStoreMetaDataDir		= Path.Combine(QuarStorePath,"metadata");
			string QuarStoreFiltersDir   	= Path.Combine(QuarStorePath,"filters");
			string QuarStoreRawDataDir		= Path.Combine(QuarStorePath,"rawdata");
            string QuarStoreTickerMan       = Path.Combine(QuarStorePath,"ticketman");

			m_mcx.setProp("http://mcx_prop/product/directory", ProductPath);
			m_mcx.setProp(QssSchema.MCXPROP_QSSQUARSTOREDIR,QuarStorePath);
			m_mcx.setProp(QssSchema.MCXPROP_QSSMETADATADIR,QuarStoreMetaDataDir);			
			m_mcx.setProp(QssSchema.MCXPROP_QSSFILTERSDIR,QuarStoreFiltersDir);
			m_mcx.setProp(QssSchema.MCXPROP_QSSRAWDATADIR,QuarStoreRawDataDir);
            m_mcx.setProp(QssSchema.MCXPROP_QSSTICKETSDIR, QuarStoreTickerMan);

			m_contextmanager = new QssContextManager(m_mcx);
			m_eventManager = new QssEventManager(m_mcx,this);

            // Instantiate and init DAL pieces
            m_mcx.logDebugInfo("QuarantineStoreServices::Init::ItemsDal");
            string itemsDalAssemblyPath = ConfigurationSettings.AppSettings["ItemsDalAssemblyPath"];
            string itemsDalClass = ConfigurationSettings.AppSettings["ItemsDalClass"];
            Assembly assembly = null;
            try
            {
                // A path without a colon has no drive letter and is taken as relative to
                // ProductPath, so dal\items.dll becomes ProductPath\dal\items.dll.
                if (itemsDalAssemblyPath.IndexOf(':') == -1)
                {
                    itemsDalAssemblyPath = Path.Combine(ProductPath, itemsDalAssemblyPath);
                }
                
                m_mcx.logDebugInfo("QssDalManager::initQss::Loading assembly..." + itemsDalAssemblyPath);
                assembly = Assembly.LoadFrom(itemsDalAssemblyPath);
            }
            catch (Exception e)
            {
                m_mcx.logDebugError("QuarantineStoreServices::Init::ItemsDal EXCEPTION " + e);
            }

            // The configured class must expose a public static parameterless
            // createItemsDalInstance, found by its exact name and invoked with a null target.
            try
            {
                m_mcx.logDebugInfo("QuarantineStoreServices:Init::Loading Class..." + itemsDalClass);
                Type type = assembly.GetType(itemsDalClass);
                MethodInfo m_info = type.GetMethod("createItemsDalInstance");
                m_itemsDal = (IItemsDal)m_info.Invoke(null, null);
                m_mcx.logDebugInfo("QuarantineStoreServices::Init::ItemsDal invoked");
            }
            catch (Exception e)
            {
                m_mcx.logDebugError("QuarantineStoreServices::Init::ItemsDal EXCEPTION " + e);
            }
            // Load errors above are only logged; if no DAL object resulted, this call throws and
            // Init stops before building the later components.
            m_itemsDal.initQssDal();
            m_mcx.logDebugInfo("QuarantineStoreServices::Init::ItemsDal...ok");


            m_mcx.logDebugInfo("QuarantineStoreServices::Init::RawDataDal");
            string rawdataDalAssemblyPath = ConfigurationSettings.AppSettings["RawDataDalAssemblyPath"];
            string rawdataDalClass = ConfigurationSettings.AppSettings["RawDataDalClass"];
            assembly = null;
            try
            {
                if (rawdataDalAssemblyPath.IndexOf(':') == -1)
                {
                    rawdataDalAssemblyPath = Path.Combine(ProductPath, rawdataDalAssemblyPath);
                }
                
                m_mcx.logDebugInfo("QssDalManager::Init::Loading assembly..." + rawdataDalAssemblyPath);
                assembly = Assembly.LoadFrom(rawdataDalAssemblyPath);
            }
            catch (Exception e)
            {
                m_mcx.logDebugError("QuarantineStoreServices::Init::RawDataDal EXCEPTION " + e);
            }

            try
            {
                Type type = assembly.GetType(rawdataDalClass);
                // This factory name starts with a capital C, unlike the items factory, and
                // GetMethod matches case exactly.
                MethodInfo m_info = type.GetMethod("CreateRawDataDalInstance");
                m_rawDataDal = (IRawDataDAL)m_info.Invoke(null, null);
                m_mcx.logDebugInfo("QuarantineStoreServices::Init::RawDataDal invoked");
            }
            catch (Exception e)
            {
                m_mcx.logDebugError("QuarantineStoreServices::Init::RawDataDal EXCEPTION " + e);
            }
            m_rawDataDal.initRawData();
            m_mcx.logDebugInfo("QuarantineStoreServices::Init::RawDataDal...ok");

            m_srcIdPluginsManager = new QssSrcIDPluginsManager (
                m_mcx,
                "QssSrcIDPlugs.xml",
                "createQssSrcIDPlugin",
                new DefaultSrcIDExt(), null);

            // Built after both DALs because it holds them; initDiscardQueueManager starts its
            // ten-minute timer at once.
            m_dqmanager = new QssDiscardQueueManager(m_mcx, m_itemsDal, m_rawDataDal);
            m_dqmanager.initDiscardQueueManager();

            m_scanplugininfomanager = new QssScanPlugInInfoManager(m_mcx);

			// Obtain directory services connection string from product.config
			string connStrDirSvc = "";
			try
			{
				connStrDirSvc = ConfigurationSettings.AppSettings["ConnStrDirSvc"];
				if (connStrDirSvc==null)
				{
					m_mcx.logDebugError("QuarantineStoreServices::Init::ConnStrDirSvc::Failed to obtain ConnStrDirSvc from product.config");
					connStrDirSvc = "";
				}
			}
			catch(Exception)
			{
				m_mcx.logDebugError("QuarantineStoreServices::Init::ConnStrDirSvc::Failed to obtain ConnStrDirSvc from product.config");
				connStrDirSvc = "";
			}

			// Only whether the connection string is set is logged, never its value.
			m_mcx.logDebugInfo("QuarantineStoreServices::Init::ConnStrDirSvc::"+(connStrDirSvc.Length > 0 ? "<set>" : "<empty>"));
			m_dirsvc = new QssDirectoryServices(m_mcx,connStrDirSvc);
			// The input and item-management components share this one context object, so both see
			// the same managers and DALs.
			QssCoreCtx qpProcessCtx = new QssCoreCtx(m_contextmanager,m_scanplugininfomanager,m_eventManager,m_itemsDal,m_rawDataDal,m_dqmanager,m_dirsvc);
			m_quarInput = new QuarInputImpl(m_mcx,m_scanplugininfomanager,m_eventManager,m_itemsDal,m_rawDataDal,m_dqmanager,m_dirsvc, m_srcIdPluginsManager, qpProcessCtx);
	        m_manageItem = new QuarManageItemImpl(m_mcx, m_contextmanager,m_scanplugininfomanager,m_eventManager,m_itemsDal,m_rawDataDal,m_dqmanager,m_dirsvc, qpProcessCtx, m_srcIdPluginsManager);
			// Needs the item manager built just above.
			m_filterManager = new QuarFilterManagerImpl(m_mcx,m_scanplugininfomanager,m_itemsDal,m_manageItem,m_dirsvc);
			m_filterManager.initQuarFilterManager();
	    
       
	        	
			m_quaraudit = new QuarAudit(m_mcx, ConfigDir);

            // Plug-ins are loaded only after all the components above are built.
            m_srcIdPluginsManager.loadPlugins();
			return true;
		}

		public ITicketManager GetTicketManagerInstance()
		{
			ITicketManager tm = null;
			
			try
			{	
				m_mcx.logDebugInfo("Get Ticket Manager instance");

				// tm is always null at this check, so every call activates a new remote proxy; on
				// any failure the error is logged and null is returned.
				if (tm == null)
				{
					RemotingActivator ra = new RemotingActivator();
					tm = (ITicketManager)ra.GetObject(typeof(ITicketManager));
				}

				m_mcx.logDebugInfo("Ticket manager instance retrieved.");
			}
			catch (Exception e)
			{
				m_mcx.logDebugError(e.ToString());				
			}
			return tm;
		}

        public void UnInit()
        {
            try
            {
                m_mcx.logDebugInfo("QuarantineStoreServices::UnInit...");

                // The discard manager stops first and waits up to 10 s for a running pass, so no
                // pass is still using the DALs when they are uninitialized below; an exception in
                // any step skips the remaining steps, but the context is still uninitialized.
                m_dqmanager.uninitDiscardQueueManager();
                m_filterManager.uninitQuarFilterManager();
                m_rawDataDal.uninitRawData();
                m_itemsDal.uninitQssDal();
                m_srcIdPluginsManager.uninitPlugins();
                    
                m_mcx.logDebugInfo("QuarantineStoreServices::UnInit...ok");
            }
            catch (Exception e)
            {
                m_mcx.logDebugInfo("QuarantineStoreServices::UnInit...Failed::" + e);
            }

            m_mcx.uninitContext();
        }

        #region Component Accessors


		public IQuarInput getQuarInput()
		{
			m_mcx.logDebugInfo("QuarantineStoreServices::getQuarInput...");
			return ((IQuarInput)m_quarInput);
		}

		public IQuarManageItem getQuarManageItem()
		{
			m_mcx.logDebugInfo("QuarantineStoreServices::getQuarManageItem...");
			return ((IQuarManageItem)m_manageItem);
		}

		public IQuarMaintenance getQuarMaintenance()
		{
			// Always returns null, because no maintenance component is created.
			return null;
		}

		public IQuarFilterManager getQuarFilterManager()
		{
			m_mcx.logDebugInfo("QuarantineStoreServices::getQuarFilterManager...");
			return ((IQuarFilterManager)m_filterManager);
		}

		public ITicketManager getQuarTicketManager()
		{
			m_mcx.logDebugInfo("QuarantineStoreServices::getQuarTicketManager...");
			// The proxy is cached after the first success; a null result leaves the field null, so
			// the next call tries again.
			if (m_ticketManager == null)
				m_ticketManager = GetTicketManagerInstance();
			return m_ticketManager;
		}

		public IQuarAudit getQuarAudit()
		{
			m_mcx.logDebugInfo("QuarantineStoreServices::getQuarAudit...");
			return ((IQuarAudit)m_quaraudit);
		}

        #endregion

        internal void TriggerQssEventDelta()
        {
            if (m_qssEventDelta != null)
            {
                QssEventDeltaHandler eventDelegate = null;

                // GetInvocationList returns a copy, so removing a subscriber inside the loop does
                // not disturb iteration; each subscriber runs in its own try, so one that throws
                // is logged and unsubscribed while the rest are still called.
                foreach (Delegate del in m_qssEventDelta.GetInvocationList())
                {
                    try
                    {
                        eventDelegate = (QssEventDeltaHandler)del;
                        eventDelegate();
                    }
                    catch (Exception e)
                    {
                        m_mcx.logDebugInfo(e.ToString());
                        m_mcx.logDebugInfo("Removing QssEventDelta subscriber.");
                        this.QssEventDelta -= eventDelegate;
                    }
                }
            }
        } 

	}
}
