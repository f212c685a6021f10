/*
 * Declares a COM scan-engine interface, bound by its GUID, whose calls the runtime forwards to
 * native code. A caller first calls Init with a property bag to get a context number. It passes
 * that number to each Scan call and hands it back to Uninit when done.
 */
namespace CalnoNor
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;

    [ComImport, Guid("BF1F2D3D-97EB-4495-83F4-3D63A86E3BA7"), TypeIdentifier]
    public interface IScanEngine
    {
        // Methods
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Init([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag, out uint pContext);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Uninit([In, MarshalAs(UnmanagedType.Interface)] IPropertyBag pBag, [In] uint ulContext);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Scan([In, MarshalAs(UnmanagedType.Interface)] IStream pProperties, [In, MarshalAs(UnmanagedType.Interface)] IStream pRawData, [In] uint ulContext, out uint pFlags);
    }
}
