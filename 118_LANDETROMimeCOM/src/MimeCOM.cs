/*
 * Declares .NET bindings for a native MIME library, reached both as COM objects and through DLL
 * exports. Library.InitW yields an integer context, which is then handed to CreateMimeMessage and
 * finally to Uninit, so InitW has to run first. Entities, header collections and entity
 * collections are COM classes whose extern methods forward into the native objects. Header names
 * and content types cross the boundary as ANSI strings, while header values go as UTF-16.
 * Collections come back as .NET enumerators, so callers can walk them with foreach.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LANDETRO.MimeCOM
{
    /// <summary>
    /// Because this class is ComImport, `new` creates the COM object registered under this CLSID,
    /// and each extern member forwards to that object through its implemented interfaces.
    /// </summary>
    [Guid("6A65BD59-26B5-4147-9547-48CBF9861846")]
    [ComImport]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MimeEntityClassClass : IMimeEntity, MimeEntityClass
    {
        /// <summary>
        /// The content type is marshaled as ANSI, and the result is the new part's COM interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual IMimeEntity AddBodyPart([In][MarshalAs(UnmanagedType.LPStr)] string ContentType);
        /// <summary>
        /// The name is marshaled as LPStr and the value as LPWStr, so characters outside the ANSI
        /// code page survive only in the value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void AddHeader([In][MarshalAs(UnmanagedType.LPStr)] string Name, [In][MarshalAs(UnmanagedType.LPWStr)] string Value);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void SetHeader([In][MarshalAs(UnmanagedType.LPStr)] string Header, [In][MarshalAs(UnmanagedType.LPWStr)] string Value);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void RemoveHeader([In][MarshalAs(UnmanagedType.LPStr)] string Header);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void RemoveBodyPart([In] int index);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual HeaderCollectionClass GetHeader([In][MarshalAs(UnmanagedType.LPStr)] string Name);
        /// <summary>
        /// The returned collection is enumerable. GetEnumerator on it yields the entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public extern virtual HeaderCollectionClass GetHeaders();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        public extern virtual object GetData();
    }
    [Guid("1975AD4F-946A-4F7B-869B-C0B992C5B10C")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComImport]
    public class HeaderCollectionClassClass : IHeaderCollection, HeaderCollectionClass
    {

        /// <summary>
        /// The custom marshaler wraps the native IEnumVARIANT in a .NET IEnumerator, which is what
        /// lets foreach iterate the headers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public extern virtual IEnumerator GetEnumerator();
    }
    /// <summary>
    /// As an IUnknown-based interface it is called through the vtable, so its method order must
    /// match the native interface exactly.
    /// </summary>
    [ComImport]
    [Guid("A21AEBFB-2B98-45F3-AB32-8990E4CFF12E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHeaderCollection
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        IEnumerator GetEnumerator();
    }



[ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("A05C67B5-29F9-4F9E-976D-62894AE57FB5")]
    public class MimeEntityCollectionClassClass : IMimeEntityCollection, MimeEntityCollectionClass
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public extern virtual IEnumerator GetEnumerator();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public extern virtual void Remove([In] int index);
    }

    public class Library
    {
        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception, and the interface
        /// comes back as the return value. The context passed in is the one produced by InitW.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "CreateMimeMessage", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public static extern IMimeMessage CreateMimeMessage(int context);
        /// <summary>
        /// CharSet.Unicode passes the temp path as UTF-16. The out parameter receives the context
        /// that the other calls take.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "InitMimeCOMW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern void InitW(string TempPath, out int context);
        /// <summary>
        /// Takes the same context that InitW produced.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "UninitMimeCOM", CallingConvention = CallingConvention.StdCall)]
        public static extern void Uninit(int context);
    }
}
