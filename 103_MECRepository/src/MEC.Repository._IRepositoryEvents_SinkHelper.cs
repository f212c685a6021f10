/*
 * Defines a sealed event sink for _IRepositoryEvents, hidden from type libraries, whose public
 * m_dwCookie starts at zero.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace MEC.Repository
{
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _IRepositoryEvents_SinkHelper : _IRepositoryEvents
	{
		public int m_dwCookie;

		internal _IRepositoryEvents_SinkHelper()
		{
			m_dwCookie = 0;
		}
	}
}
