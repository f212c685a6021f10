using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace MEC.Repository
{
	/// <summary>The repository's own interface: hands the properties of a component's new version (a property bag) to
	/// the repository under the component's repository id.</summary>
	public interface IRepository
	{
		void Publish([In][MarshalAs(UnmanagedType.BStr)] string ID, [In][MarshalAs(UnmanagedType.Interface)] IPropertyBag Data);
	}

	/// <summary>OLE IPropertyBag as the repository's type library imports it (Read in its remote form).</summary>
	public interface IPropertyBag
	{
		void RemoteRead([In][MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [MarshalAs(UnmanagedType.Struct)] ref object pVar, [In][MarshalAs(UnmanagedType.Interface)] IErrorLog pErrorLog, [In] uint varType, [In][MarshalAs(UnmanagedType.IUnknown)] object pUnkObj);

		void Write([In][MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In][MarshalAs(UnmanagedType.Struct)] ref object pVar);
	}

	/// <summary>The repository's event interface (it declares no events).</summary>
	[Guid("E1C1409A-1A2F-4C6C-B979-39470A0F2E6B")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _IRepositoryEvents
	{
	}

	public interface _IRepositoryEvents_Event
	{
	}

	internal sealed partial class _IRepositoryEvents_EventProvider
	{
		/// <summary>Unadvises every sink and releases the connection point.</summary>
		private void Finalize()
		{
			Monitor.Enter(this);
			try
			{
				if (m_ConnectionPoint != null)
				{
					foreach (_IRepositoryEvents_SinkHelper helper in m_aEventSinkHelpers)
						m_ConnectionPoint.Unadvise(helper.m_dwCookie);
					m_aEventSinkHelpers.Clear();
					Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Monitor.Exit(this);
			}
		}
	}
}
