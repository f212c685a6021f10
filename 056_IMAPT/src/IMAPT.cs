/*
 * Wraps native objects in managed IDisposable classes. Each constructor takes a native block from
 * Module1.@new, passes it to a Module1 routine and keeps the returned pointer in a private field.
 * Every public method then forwards that pointer and its marshalled arguments to other Module1
 * routines. Strings cross as HGlobal buffers: ANSI for server, user and password, and UTF-16 for
 * the folder path. Each buffer is freed once the native call returns. In IMAPScan and MAPIScan,
 * Dispose(true) runs the matching Module1 routine, frees the block and nulls the field.
 */
namespace IMAPT;

#pragma warning disable CS0105
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

public partial class IMAPTTest : IDisposable
{
    /// <summary>
    /// Native instance used by every method; it stays null when the block from Module1.@new is
    /// null.
    /// </summary>
    private unsafe CIMAPTest* m_imaptest;

    public IMAPTTest()
    {
        unsafe
        {
            CIMAPTest* cIMAPTestPtr = (CIMAPTest*)Module1.@new(0x224U);
            try
            {
                // A null block is not passed on, so the field stays null, and later methods pass
                // that null pointer unchanged.
                if (cIMAPTestPtr == null)
                {
                    this.m_imaptest = null;
                }
                else
                {
                    this.m_imaptest = Module1.ka(cIMAPTestPtr);
                }
            }
            catch
            {
                // If the routine throws, the raw block is released before rethrowing so it is not
                // leaked; m_imaptest is left unassigned.
                Module1.delete((void*)cIMAPTestPtr);
                throw;
            }
        }
    }

    public unsafe uint StartTest(string lpszServer, string lpszUser, string lpszPassword, int iPort, [MarshalAs(UnmanagedType.U1)] bool bUseSSL)
    {
        System.IntPtr hglobalAnsi = Marshal.StringToHGlobalAnsi(lpszServer);
        System.IntPtr hglobal = Marshal.StringToHGlobalAnsi(lpszUser);
        System.IntPtr ptrHGlobalAnsiPassword = Marshal.StringToHGlobalAnsi(lpszPassword);
        // The native side takes the SSL choice as an int: 1 for true, 0 for false.
        int flag = bUseSSL ? 1 : 0;
        uint result = (uint)Module1.lo(m_imaptest, (sbyte*)hglobalAnsi.ToPointer(), (sbyte*)hglobal.ToPointer(), (sbyte*)ptrHGlobalAnsiPassword.ToPointer(), iPort, flag);
        // The three ANSI buffers live only for the duration of the lo call, so any pointer the
        // native side keeps to them afterwards would dangle.
        Marshal.FreeHGlobal(hglobalAnsi);
        Marshal.FreeHGlobal(hglobal);
        Marshal.FreeHGlobal(ptrHGlobalAnsiPassword);
        return result;
    }

    public unsafe string GetLastError()
    {
        sbyte* ptr = Module1.lm(this.m_imaptest);
        // The returned char pointer is copied into a new managed string as ANSI text; IntPtr.Zero
        // yields null.
        return Marshal.PtrToStringAnsi((IntPtr)((void*)ptr));
    }

    public unsafe uint CancelTest()
    {
        return (uint)Module1.lp(this.m_imaptest);
    }

    public unsafe uint SetProductFolder(string lpszFolder)
    {
        // Unlike the ANSI strings in StartTest, the folder is marshalled as UTF-16 to match the
        // ushort* parameter.
        System.IntPtr nativeUStringForCppManagedString = Marshal.StringToHGlobalUni(lpszFolder);
        uint result = (uint)Module1.ln(this.m_imaptest, (ushort*)((void*)nativeUStringForCppManagedString));
        Marshal.FreeHGlobal(nativeUStringForCppManagedString);
        return result;
    }

    public void Dispose()
    {
        this.Dispose(true);
        // Cleanup already ran, so the finalizer is skipped.
        GC.SuppressFinalize(this);
    }
}

public class IMAPScan : IDisposable
{
    private unsafe CIMAPScan* m_imapscan;

    public unsafe IMAPScan()
    {
        CIMAPScan* ptr = (CIMAPScan*)Module1.@new(4U);
        try
        {
            if (ptr == null)
            {
                this.m_imapscan = null;
            }
            else
            {
                this.m_imapscan = Module1.ou(ptr);
            }
        }
        catch
        {
            Module1.delete((void*)ptr);
            throw;
        }
    }

    private unsafe void DestroyNative()
    {
        CIMAPScan* ptr = this.m_imapscan;
        if (ptr != null)
        {
            Module1.ov(ptr);
            Module1.delete((void*)ptr);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool ScanNow(string lpszServer, string lpszUser, string lpszPassword, int iPort, [MarshalAs(UnmanagedType.U1)] bool bUseSSL)
    {
        System.IntPtr nativeStringForCppManagedString = Marshal.StringToHGlobalAnsi(lpszServer);
        System.IntPtr ptrHGlobalAnsiUser = Marshal.StringToHGlobalAnsi(lpszUser);
        System.IntPtr ptrHGlobalAnsiPassword = Marshal.StringToHGlobalAnsi(lpszPassword);
        int flag = bUseSSL ? 1 : 0;
        // The native result is marshalled back as a one-byte bool, per the return attribute.
        bool result = Module1.ow(this.m_imapscan, (sbyte*)nativeStringForCppManagedString.ToPointer(), (sbyte*)ptrHGlobalAnsiUser.ToPointer(), (sbyte*)ptrHGlobalAnsiPassword.ToPointer(), iPort, flag);
        Marshal.FreeHGlobal(nativeStringForCppManagedString);
        Marshal.FreeHGlobal(ptrHGlobalAnsiUser);
        Marshal.FreeHGlobal(ptrHGlobalAnsiPassword);
        return result;
    }

    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Only explicit disposal releases native memory; with disposing false, nothing is freed.
        if (disposing)
        {
            CIMAPScan* ptr = this.m_imapscan;
            if (ptr != null)
            {
                // ov runs on the object before its memory is released, and the field is then
                // nulled so a repeated Dispose skips this block.
                Module1.ov(ptr);
                Module1.delete((void*)ptr);
                this.m_imapscan = null;
            }
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public class MAPIScan : IDisposable
{
    private unsafe CMAPIScan* m_mapiscan;

    public unsafe MAPIScan()
    {
        CMAPIScan* ptr = (CMAPIScan*)Module1.@new(4U);
        try
        {
            if (ptr == null)
            {
                this.m_mapiscan = null;
            }
            else
            {
                this.m_mapiscan = Module1.om(ptr);
            }
        }
        catch
        {
            Module1.delete((void*)ptr);
            throw;
        }
    }

    private unsafe void DestroyNative()
    {
        CMAPIScan* ptr = this.m_mapiscan;
        if (ptr != null)
        {
            Module1.oo(ptr);
            Module1.delete((void*)ptr);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool ScanNow()
    {
        // Uses no connection arguments, unlike IMAPScan.ScanNow; the result returns as a one-byte
        // bool.
        return Module1.op(m_mapiscan);
    }

    protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            CMAPIScan* ptr = this.m_mapiscan;
            if (ptr != null)
            {
                // Same teardown order as IMAPScan: oo first, then the block is freed, then the
                // pointer is nulled.
                Module1.oo(ptr);
                Module1.delete((void*)ptr);
                this.m_mapiscan = null;
            }
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public class Bayesian
{

}
