/*
 * Exposes a native MIME library through P/Invoke, with a 32-bit and a 64-bit DLL imported under
 * the same entry points. Each public method checks the process bitness at run time and forwards to
 * the matching import. InitW returns a context handle through its out parameter, and
 * CreateMimeMessage and Uninit take that same handle back.
 */
using System;
using System.Runtime.InteropServices;

namespace LANDETRO.MimeCOM
{
    /// <summary>
    /// A COM interface reached through IUnknown, so the runtime does no IDispatch late binding and
    /// calls its methods by vtable order.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("01F22852-0C09-4A4C-B41C-BBC6153078DB")]
    public interface IMimeEntity
    {
        /// <summary>
        /// The header name is marshalled as an ANSI string, not UTF-16, so characters outside the
        /// system code page do not reach the native side intact.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        HeaderCollectionClass GetHeader(
            [In, MarshalAs(UnmanagedType.LPStr)] string Name);
    }

    public class Library
    {
        #region 32bit Wrapper
        /// <summary>
        /// With PreserveSig false, a failing HRESULT is raised as an exception, and the native out
        /// parameter becomes the managed return value.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "CreateMimeMessage", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern IMimeMessage CreateMimeMessage32(IntPtr context);

        /// <summary>
        /// CharSet.Unicode passes TempPath as UTF-16, matching the wide-character entry point.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "InitMimeCOMW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void InitW32(string TempPath, out IntPtr context);

        [DllImport("mimecom.dll", EntryPoint = "UninitMimeCOM", CallingConvention = CallingConvention.StdCall)]
        private static extern void Uninit32(IntPtr context);
        #endregion

        #region 64bit
        [DllImport("mimecom_x64.dll", EntryPoint = "CreateMimeMessage", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern IMimeMessage CreateMimeMessage64(IntPtr context);

        [DllImport("mimecom_x64.dll", EntryPoint = "InitMimeCOMW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void InitW64(string TempPath,  out IntPtr context);

        [DllImport("mimecom_x64.dll", EntryPoint = "UninitMimeCOM", CallingConvention = CallingConvention.StdCall)]
        private static extern void Uninit64(IntPtr context);
        #endregion

        #region public API
        public static IMimeMessage CreateMimeMessage(IntPtr context)
        {
            // A pointer size of 4 bytes means a 32-bit process, which can only load the 32-bit
            // DLL; the other branch covers 64-bit processes.
            if (IntPtr.Size == 4)
            {
                return CreateMimeMessage32(context);
            }
            return CreateMimeMessage64(context);
        }

        public static void InitW(string TempPath, out IntPtr context)
        {
            if (IntPtr.Size == 4)
            {
                InitW32(TempPath, out context);
            }
            else
            {
                InitW64(TempPath, out context);
            }
        }

        public static void Uninit(IntPtr context)
        {
            if (IntPtr.Size == 4)
            {
                Uninit32(context);
            }
            else
            {
                Uninit64(context);
            }
        }
        #endregion
    }
}
