/*
 * Forwards event-delta triggers to the QuarantineStoreServices instance given at construction,
 * which then invokes its QssEventDelta subscribers.
 */
using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS
{
	/// <summary>
	/// Summary description for QssEventManager.
	/// </summary>
	public class QssEventManager : IQssEventManager
	{
		QuarantineStoreServices m_qss = null;
		private IMcx m_mcx = null;

		public QssEventManager(IMcx mcx, QuarantineStoreServices qss)
		{
			m_mcx = mcx;
			m_qss = qss;
		}

		public void TriggerQssEventDelta()
		{
			m_qss.TriggerQssEventDelta();
		}
	}
}
