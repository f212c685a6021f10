/*
 * Declares a COM interface, bound by its GUID, that managed code uses to read a native property
 * bag as name and value pairs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LANDETRO.ML.MiddleMan
{
	[ComImport, Guid("BC471988-55DC-47F4-8B68-52BD8943BC54"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMiddleManPropertyBagEnum
	{
		/// <summary>
		/// Members map to vtable slots in declaration order, so reordering them breaks calls.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Reset();

		/// <summary>
		/// The name arrives as a BSTR, and the value as a VARIANT converted to an object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
		void Next([MarshalAs(UnmanagedType.BStr)] out string pszPropName, [MarshalAs(UnmanagedType.Struct)] out object pVarPropValue);
	}
}
