/*
 * Declares COM interop types for a native pickup submitter, so managed code can create it and call
 * it through IPickupSubmitter. Each call takes an IPropertyBag, and the two submit methods also
 * take a source stream passed as a raw IUnknown. GetProp reads one named property back as a
 * VARIANT. IErrorLog is declared for passing error information by property name.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace PickupSMLib
{
	/// <summary>
	/// IUnknown-based: methods are bound by vtable slot in declaration order, so reordering or
	/// inserting members here breaks calls into the native object.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3127CA40-446E-11CE-8135-00AA004BB851")]
	public interface IErrorLog
	{
		/// <summary>
		/// The name is marshaled as a null-terminated UTF-16 string, and EXCEPINFO is passed by
		/// reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void AddError([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In] ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo);
	}

	/// <summary>
	/// Same rule: member order must match the native interface's vtable layout.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("61E7C872-403A-40C8-BF3D-76CAA5C0C2EB")]
	public interface IPickupSubmitter
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Init([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void Uninit([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void SubmitPickupStream([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag, [In, MarshalAs(UnmanagedType.IUnknown)] object pSrcStream);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void SubmitPickupStreamEx([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag, [In, MarshalAs(UnmanagedType.IUnknown)] object pSrcStream);

		[MethodImpl(MethodImplOptions.InternalCall)]
		void RefreshContext([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag);

		/// <summary>
		/// pVar crosses as a VARIANT in both directions, so the value the caller passes in may be
		/// replaced on return.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void GetProp([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object pVar);
	}

	/// <summary>
	/// Creatable coclass: new PickupSubmitterClass() creates the COM object for this CLSID, and
	/// each extern method forwards to the matching interface member, so the order of members here
	/// does not matter.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("C0CECEB5-4132-411A-861E-3E2BB044F154")]
	[ClassInterface(ClassInterfaceType.None)]
	public class PickupSubmitterClass : IPickupSubmitter, PickupSubmitter
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void GetProp([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropName, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object pVar);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Init([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void RefreshContext([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void SubmitPickupStream([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag, [In, MarshalAs(UnmanagedType.IUnknown)] object pSrcStream);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void SubmitPickupStreamEx([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag, [In, MarshalAs(UnmanagedType.IUnknown)] object pSrcStream);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Uninit([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag);
	}
}
