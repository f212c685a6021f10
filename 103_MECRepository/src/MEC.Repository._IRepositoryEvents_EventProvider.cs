/*
 * Connects managed handlers to a connection point on a COM object for its event interface. The
 * constructor only stores a weak reference to the container, so m_ConnectionPoint and
 * m_aEventSinkHelpers stay null until Init runs. Dispose runs Finalize and then suppresses the
 * finalizer.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;

namespace MEC.Repository
{

	internal sealed partial class _IRepositoryEvents_EventProvider : _IRepositoryEvents_Event, IDisposable
	{
		/// <summary>
		/// Weak so that the provider does not keep the COM container alive.
		/// </summary>
		private WeakReference m_wkConnectionPointContainer;

		private ArrayList m_aEventSinkHelpers;

		private IConnectionPoint m_ConnectionPoint;

		private void Init()
		{
			IConnectionPointContainer connectionPointContainer = (IConnectionPointContainer)m_wkConnectionPointContainer.Target;
			Guid guid = new Guid(new byte[] {
				154,
				64,
				193,
				225,
				47,
				26,
				108,
				76,
				185,
				121,
				57,
				71,
				10,
				15,
				46,
				107
			});
			IConnectionPoint ppCP = null;
			// The connection point found here is the one kept in m_ConnectionPoint.
			connectionPointContainer.FindConnectionPoint(ref guid, out ppCP);
			m_ConnectionPoint = ppCP;
			m_aEventSinkHelpers = new ArrayList();
		}

		public _IRepositoryEvents_EventProvider(object container)
		{
			m_wkConnectionPointContainer = new WeakReference((IConnectionPointContainer)container);
		}

		public void Dispose()
		{
			Finalize();
			GC.SuppressFinalize(this);
		}
	}
}
