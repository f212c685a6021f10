/*
 * Bundles core services behind IQssCoreCtx. The constructor receives the context manager, the scan
 * plug-in info manager, the event manager, the items and raw-data DALs, the discard-queue manager
 * and the directory services, and the read-only properties hand them back unchanged. The ticket
 * manager is the one service not passed in. It is fetched through a remoting activator the first
 * time QuarTicketManager is read, and the same reference is reused after that.
 */
using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS
{
	/// <summary>
	/// Container of QuarService core services.
	/// </summary>
    public class QssCoreCtx : IQssCoreCtx
    {
		

		#region private members
		SelraNix.ML.QSS.DAL.IItemsDal m_ItemsDal;
		SelraNix.ML.QSS.DAL.IRawDataDAL m_RawDataDal;
		private QssContextManager m_QssContextManager;
		private QssScanPlugInInfoManager m_QssScanPlugInInfoManager;
		private QssEventManager m_QssEventManager;
		private QssDiscardQueueManager m_QssDiscardQueueManager;
		private QssDirectoryServices m_QssDirectoryServices;
		private MEC.TicketManager.Base.ITicketManager m_quarTicketManager;
		/// <summary>
		/// Lazy getter behind QuarTicketManager. The null check means the remote object is
		/// requested only while none is cached, and a fresh activator is built just for that
		/// request.
		/// </summary>
		private MEC.TicketManager.Base.ITicketManager m_QuarTicketManager
		{
			get
			{
				if (m_quarTicketManager == null)
				{
					MEC.RemotingActivator remotingActivator = new MEC.RemotingActivator();
					m_quarTicketManager = (MEC.TicketManager.Base.ITicketManager)remotingActivator.GetObject(typeof(MEC.TicketManager.Base.ITicketManager));
				}
				return m_quarTicketManager;
			}
		}

		
		#endregion

		#region ctor
		/// <summary>
		/// Stores each argument as given with no null checks, so a null passed here comes back out
		/// of the matching property.
		/// </summary>
		public QssCoreCtx(QssContextManager qssContextManager, QssScanPlugInInfoManager qssScanPlugInInfoManager, QssEventManager qssEventManager,
			SelraNix.ML.QSS.DAL.IItemsDal itemsDal, SelraNix.ML.QSS.DAL.IRawDataDAL rawDataDal, QssDiscardQueueManager qssDiscardQueueManager,
			QssDirectoryServices qssDirectoryServices)
		{
			m_QssContextManager = qssContextManager;
			m_QssScanPlugInInfoManager = qssScanPlugInInfoManager;
			m_QssEventManager = qssEventManager;
			m_ItemsDal = itemsDal;
			m_RawDataDal = rawDataDal;
			m_QssDiscardQueueManager = qssDiscardQueueManager;
			m_QssDirectoryServices = qssDirectoryServices;
		}
		#endregion

		#region IQssCoreCtx Members

		public IQssContextManager QssContextManager
		{
			get
			{
				return m_QssContextManager;
			}
		}

		public IQssScanPlugInInfoManager QssScanPlugInInfoManager
		{
			get
			{
				return m_QssScanPlugInInfoManager;
			}
		}

		public IQssEventManager QssEventManager
		{
			get
			{
				return m_QssEventManager;
			}
		}

		public SelraNix.ML.QSS.DAL.IItemsDal ItemsDal
		{
			get
			{
				return m_ItemsDal;
			}
		}

		public SelraNix.ML.QSS.DAL.IRawDataDAL RawDataDal
		{
			get
			{
				return m_RawDataDal;
			}
		}

		public IQssDiscardQueueManager QssDiscardQueueManager
		{
			get
			{
				return m_QssDiscardQueueManager;
			}
		}

		public IQssDirectoryServices QssDirectoryServices
		{
			get
			{
				return m_QssDirectoryServices;
			}
		}

		public MEC.TicketManager.Base.ITicketManager QuarTicketManager
		{
			get
			{
				return m_QuarTicketManager;
			}
		}

		#endregion

		
	}
}
