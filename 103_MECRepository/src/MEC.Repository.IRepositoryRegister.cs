/*
 * Declares a dispatchable COM interface that registers a sink under a string ID: Register returns
 * a cookie through an out parameter, and Unregister takes a cookie of the same alias type.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace MEC.Repository
{

	[ComImport]
	[Guid("F5BF4757-1D1C-4EEF-8388-708510602293")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	public interface IRepositoryRegister
	{
		/// <summary>
		/// The ID crosses as a BSTR, and the cookie is aliased as ULONG_PTR but declared as a
		/// 32-bit uint.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Register([In][MarshalAs(UnmanagedType.Interface)] IRepositorySink pSink, [In][MarshalAs(UnmanagedType.BStr)] string ID, [ComAliasName("MEC.Repository.ULONG_PTR")] out uint pCookie);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void Unregister([In][ComAliasName("MEC.Repository.ULONG_PTR")] uint ulCookie);
	}
}
