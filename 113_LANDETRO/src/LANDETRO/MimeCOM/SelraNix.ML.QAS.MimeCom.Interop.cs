/*
 * Declares two COM interfaces, bound by GUID and called through IUnknown: one sets a header on a
 * MIME entity, the other loads a message from, or saves it to, a stream object.
 */
namespace LANDETRO.MimeCOM
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;

    [Guid("01F22852-0C09-4A4C-B41C-BBC6153078DB")]
    [TypeIdentifier]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMimeEntity
    {
        /// <summary>
        /// The header name marshals as an ANSI string and the value as a wide Unicode string.
        /// </summary>
        void SetHeader([In, MarshalAs(UnmanagedType.LPStr)] string Header, [In, MarshalAs(UnmanagedType.LPWStr)] string Value);
    }

    [ComImport]
    [Guid("ABEFDB43-5A60-4FE4-948D-D1D058BA8392")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMimeMessage
    {
        void Load([In, MarshalAs(UnmanagedType.IUnknown)] object pStream);

        void Save([In, MarshalAs(UnmanagedType.IUnknown)] object pStream, [In] bool bStuffDot);

    }
}
