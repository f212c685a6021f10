/*
 * Routes message creation, setup and teardown to the native library that matches the process
 * bitness: mimecom.dll in a 32-bit process, mimecom_x64.dll otherwise. InitW produces the context
 * handle that CreateMimeMessage and Uninit take, so a context comes from InitW before it is passed
 * to the other two.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using LANDETRO.MimeCOM;

namespace LANDETRO.MimeCOM
{
    public class Library
    {
        /// <summary>
        /// PreserveSig = false turns a failing HRESULT from the native export into an exception,
        /// and the interface comes back as the return value.
        /// </summary>
        [DllImport("mimecom.dll", EntryPoint = "CreateMimeMessage", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        [return: MarshalAs((UnmanagedType.Interface))]
        static extern IMimeMessage CreateMimeMessage32(IntPtr context);
        [DllImport("mimecom.dll", EntryPoint = "InitMimeCOMW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern void InitW32([MarshalAs((UnmanagedType.LPWStr))] string TempPath, out IntPtr context);
        [DllImport("mimecom.dll", EntryPoint = "UninitMimeCOM", CallingConvention = CallingConvention.StdCall)]
            static extern void Uninit32(IntPtr context);

        [DllImport("mimecom_x64.dll", EntryPoint = "CreateMimeMessage", CallingConvention = CallingConvention.StdCall, PreserveSig = false)]
        [return: MarshalAs((UnmanagedType.Interface))]
        static extern IMimeMessage CreateMimeMessage64(IntPtr context);
        [DllImport("mimecom_x64.dll", EntryPoint = "InitMimeCOMW", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        static extern void InitW64([MarshalAs((UnmanagedType.LPWStr))] string TempPath, out IntPtr context);
        [DllImport("mimecom_x64.dll", EntryPoint = "UninitMimeCOM", CallingConvention = CallingConvention.StdCall)]
            static extern void Uninit64(IntPtr context);

        public static IMimeMessage CreateMimeMessage(IntPtr context)
        {
            // IntPtr.Size is 4 only in a 32-bit process; a 64-bit process (size 8) falls through
            // to the x64 library, and the same test picks the library in InitW and Uninit.
            if(4 == IntPtr.Size)
            return CreateMimeMessage32(context);
            return CreateMimeMessage64(context);
        }
        public static void InitW(string TempPath, out IntPtr context)
        {
            if (4 == IntPtr.Size)
                InitW32(TempPath, out context);
            else
                InitW64(TempPath, out context);
        }
        public static void Uninit(IntPtr context)
        {
            if (4 == IntPtr.Size)
                Uninit32(context);
            else
                Uninit64(context);
        }
    }
}
