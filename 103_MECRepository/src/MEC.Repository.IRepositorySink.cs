/*
 * Declares a COM sink interface, called in IUnknown order, of the kind that
 * IRepositoryRegister.Register accepts.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

namespace MEC.Repository
{

	[ComImport]
	[Guid("69237885-BB2F-4EE1-B4BB-4B416B3C33FB")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IRepositorySink
	{
		/// <summary>
		/// Both methods receive the same IPropertyBag interface as their only input and return
		/// nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AcquireResources([In][MarshalAs(UnmanagedType.Interface)] IPropertyBag Properties);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void ReleaseResources([In][MarshalAs(UnmanagedType.Interface)] IPropertyBag Properties);
	}
}
