/*
 * Wraps a native MIME library shipped as two DLLs, one per process bitness, and picks the matching
 * DLL on every call by checking pointer size. InitW turns a temp path into a context handle, which
 * CreateMimeMessage and Uninit then take.
 */
using System;
using System.Runtime.InteropServices;
using LANDETRO.MimeCOM;

namespace MEC.QAS
{
    public class MimeLibrary
    {
        #region 32 Bit Imports

        /// <summary>
        /// PreserveSig = false makes the runtime throw on a failing HRESULT and return the native
        /// out-parameter as the IMimeMessage result.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "CreateMimeMessage", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern IMimeMessage CreateMimeMessage32(IntPtr context);

        /// <summary>
        /// CharSet.Unicode marshals TempPath as a UTF-16 string, matching the W entry point.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "InitW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InitW32(string TempPath, out IntPtr context);

        [DllImport("mimecom.dll", EntryPoint = "Uninit", CallingConvention = CallingConvention.StdCall)]
        private static extern void Uninit32(IntPtr context);

        #endregion

        #region 64 Bit Imports
        [DllImport("mimecom_x64.dll", EntryPoint = "CreateMimeMessage", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern IMimeMessage CreateMimeMessage64(IntPtr context);

        [DllImport("mimecom_x64.dll", EntryPoint = "InitW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern void InitW64(string TempPath, out IntPtr context);

        [DllImport("mimecom_x64.dll", EntryPoint = "Uninit", CallingConvention = CallingConvention.StdCall)]
        private static extern void Uninit64(IntPtr context);
        #endregion

        public static IMimeMessage CreateMimeMessage(IntPtr context)
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so each process only
            // loads the DLL built for its own architecture.
            if (IntPtr.Size == 4)
            {
                return CreateMimeMessage32(context);
            }
            else
            {
                return CreateMimeMessage64(context);
            }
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
    }
}
