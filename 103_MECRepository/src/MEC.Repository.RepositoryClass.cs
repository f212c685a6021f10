/*
 * Declares a COM-creatable class matched by its GUID whose methods are all extern, so their work
 * runs inside the COM object rather than in managed code. It takes the Register and Unregister
 * pair from IRepositoryRegister and adds Publish.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace MEC.Repository
{

	/// <summary>
	/// The string is a null-separated list of event source interfaces, here only
	/// _IRepositoryEvents.
	/// </summary>
	[ComSourceInterfaces("MEC.Repository._IRepositoryEvents\0\0")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("A66755C4-1123-4CFC-B312-C4B7E9852A68")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComImport]
	public class RepositoryClass : IRepository, Repository, _IRepositoryEvents_Event, IRepositoryRegister
	{
		/// <summary>
		/// Publish takes an ID as a BSTR and a property bag as an interface pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Publish([In][MarshalAs(UnmanagedType.BStr)] string ID, [In][MarshalAs(UnmanagedType.Interface)] IPropertyBag Data);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Register([In][MarshalAs(UnmanagedType.Interface)] IRepositorySink pSink, [In][MarshalAs(UnmanagedType.BStr)] string ID, [ComAliasName("MEC.Repository.ULONG_PTR")] out uint pCookie);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Unregister([In][ComAliasName("MEC.Repository.ULONG_PTR")] uint ulCookie);
	}
}
