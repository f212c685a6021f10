/*
 * Declares a COM error-log interface, matched by its GUID and called in IUnknown order, whose one
 * method takes a property name and its exception details.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using EXCEPINFO = System.Runtime.InteropServices.ComTypes.EXCEPINFO;

namespace MEC.Repository
{

	[ComImport]
	[Guid("3127CA40-446E-11CE-8135-00AA004BB851")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IErrorLog
	{
		/// <summary>
		/// The name crosses as a UTF-16 string pointer, and the exception record is passed by
		/// reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AddError([In][MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In] ref EXCEPINFO pExcepInfo);
	}
}
