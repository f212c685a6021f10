    /*
     * Routes each library call to either the 32-bit or the 64-bit native build of the same
     * library, chosen at run time by the process's pointer size. Callers obtain a context handle
     * from InitW, pass it to CreateMimeMessage to get message objects, and release it with Uninit.
     */
    using System;
    using System.Runtime.InteropServices;

namespace LANDETRO.MimeCOM
{

  /// <summary>
  /// Exposed methods of the MimeCOM library.
  /// </summary>
  public class Library
  {
     /// <summary>
     /// PreserveSig=false makes the marshaller treat the native return value as an HRESULT,
     /// throwing on failure and handing back the interface pointer as the managed result.
     /// </summary>
     [DllImport("mimecom.dll", EntryPoint="CreateMimeMessage", PreserveSig=false, CallingConvention=CallingConvention.StdCall)]
     [return: MarshalAs(UnmanagedType.Interface)]
       private static extern IMimeMessage CreateMimeMessage32(IntPtr context);

     /// <summary>
     /// The Unicode character set marshals TempPath as UTF-16, which the W-suffixed entry point
     /// expects.
     /// </summary>
     [DllImport("mimecom.dll", EntryPoint="InitMimeCOMW", CharSet=CharSet.Unicode, CallingConvention=CallingConvention.StdCall)]
       private static extern void InitW32(string TempPath, out IntPtr context);

     [DllImport("mimecom.dll", EntryPoint="UninitMimeCOM", CallingConvention=CallingConvention.StdCall)]
       private static extern void Uninit32(IntPtr context);


     // x64 libraries

     [DllImport("mimecom_x64.dll", EntryPoint = "CreateMimeMessage", PreserveSig = false, CallingConvention = CallingConvention.StdCall)]
     [return: MarshalAs(UnmanagedType.Interface)]
       private static extern IMimeMessage CreateMimeMessage64(IntPtr context);

     [DllImport("mimecom_x64.dll", EntryPoint = "InitMimeCOMW", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
       private static extern void InitW64(string TempPath, out IntPtr context);

     [DllImport("mimecom_x64.dll", EntryPoint = "UninitMimeCOM", CallingConvention = CallingConvention.StdCall)]
       private static extern void Uninit64(IntPtr context);



     /// <summary>
     /// Creates an instance of the MimeMessage and returns the @IMimeMessage interface
     /// </summary>
     static public IMimeMessage CreateMimeMessage( IntPtr context )
     {
       // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one; loading a DLL of the wrong
       // bitness would fail with BadImageFormatException.
       if(IntPtr.Size == 4)
       {
         return (CreateMimeMessage32( context ));
       }
       else
       {
         return (CreateMimeMessage64( context ));
       }
     }


     /// <summary>
     /// Call this function once to initialize the MimeCOM library
     /// </summary>
     static public void InitW( string TempPath, out IntPtr context )
     {
       // DllImport binds on first call, so only the DLL on the taken branch is ever loaded.
       if(IntPtr.Size == 4)
       {
         InitW32( TempPath, out context );
       }
       else
       {
         InitW64( TempPath, out context );
       }
     }


     /// <summary>
     /// Cleans up the MimeCOM library resources
     /// </summary>
     static public void Uninit( IntPtr context )
     {
       // The context passed here should be the one InitW returned through the same bitness branch.
       if(IntPtr.Size == 4)
       {
         Uninit32( context );
       }
       else
       {
         Uninit64( context );
       }
     }
 }
}
