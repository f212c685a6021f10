/*
 * Wraps the native library autopatchchk.dll in a disposable managed class that owns one native
 * handle, kept in m_hPatch. A caller first runs Init to get the handle. It then calls one of three
 * CheckPatchUpdates overloads (no proxy, proxy, or proxy with user and password), which fills
 * NumberOfPatches, and next GetPatchField with a patch index and one of the field-name constants.
 * CancelRequest, GetPatchField and the three CheckPatchUpdates overloads throw when the handle is
 * zero. Deinit, Dispose and the finalizer hand the handle to APC_Deinit and reset it to zero, and
 * each failure is written to Trace under one category.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;


// Auto Patch Check Wrapper Class
namespace MEC.PatchService
{
    /// <summary>
    /// Passed unchanged to the native side as a 32-bit unsigned value; this class itself only ever
    /// passes Basic.
    /// </summary>
    public enum ApcAuthenticationScheme
    {
        Basic = 0x1,
        NTLM = 0x2,
        Digest = 0x8,
        Negotiate = 0xa
    };


    /// <summary>
    /// Deriving from MarshalByRefObject lets an instance be used by reference across application
    /// domain boundaries, so its handle stays in the domain that created it.
    /// </summary>
    public class AutoPatchCheck : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Category string given to every Trace.WriteLine call in this class.
        /// </summary>
        private const string CATEGORY = "AutoPatchCheck";

        // APC_Init
        [DllImport("autopatchchk.dll",
           CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint APC_Init(
            ref System.IntPtr hPatch,
            [MarshalAs(UnmanagedType.Bool)]
            bool allPatches);

        // APC_Deinit
        [DllImport("autopatchchk.dll",
           CharSet = CharSet.Auto, SetLastError = true)]
        private static extern void  APC_Deinit(System.IntPtr hPatch);

        // APC_CheckPatchUpdates
        [DllImport("autopatchchk.dll",
           CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint APC_CheckPatchUpdates(
            System.IntPtr hPatch,
            [In] [MarshalAs(UnmanagedType.LPStr)]
            string ProductID,
            [In] [MarshalAs(UnmanagedType.U4)]
            uint BuildNumber,
            [In] [Out] [MarshalAs(UnmanagedType.U4)]
            ref int NumberOfPatches);
        
        /// <summary>
        /// Shares the managed name CheckPatchUpdates, but EntryPoint binds it to the Ex export; C#
        /// picks this one by its six-argument shape. Strings go out as ANSI because the explicit
        /// LPStr overrides CharSet.Auto.
        /// </summary>
        [DllImport("autopatchchk.dll", EntryPoint = "APC_CheckPatchUpdatesEx",
           CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint APC_CheckPatchUpdates(
            System.IntPtr hPatch,
            [In] [MarshalAs(UnmanagedType.LPStr)]
            string ProductID,
            [In] [MarshalAs(UnmanagedType.U4)]
            uint BuildNumber,
            [In] [Out] [MarshalAs(UnmanagedType.U4)]
            ref int NumberOfPatches,
            [In] [MarshalAs(UnmanagedType.LPStr)]
            string ProxyServer,
            [In] [MarshalAs(UnmanagedType.U4)]
            uint ProxyPort);

        /// <summary>
        /// Binds to the Ex2 export, which adds proxy user, password and authentication scheme to
        /// the Ex call.
        /// </summary>
        [DllImport("autopatchchk.dll", EntryPoint = "APC_CheckPatchUpdatesEx2",
           CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint APC_CheckPatchUpdates(
            System.IntPtr hPatch,
            [In] [MarshalAs(UnmanagedType.LPStr)]
            string ProductID,
            [In] [MarshalAs(UnmanagedType.U4)]
            uint BuildNumber,
            [In] [Out] [MarshalAs(UnmanagedType.U4)]
            ref int NumberOfPatches,
            [In] [MarshalAs(UnmanagedType.LPStr)]
            string ProxyServer,
            [In] [MarshalAs(UnmanagedType.U4)]
            uint ProxyPort,
            [In] [MarshalAs(UnmanagedType.LPStr)]
            string ProxyUser,
            [In] [MarshalAs(UnmanagedType.LPStr)]
            string ProxyPass,
            [In] [MarshalAs(UnmanagedType.U4)]
            ApcAuthenticationScheme proxyAuthScheme);

        // APC_CancelRequest
        [DllImport("autopatchchk.dll",
           CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint APC_CancelRequest(System.IntPtr hPatch);

        /// <summary>
        /// Val is marshalled as a VARIANT in both directions; the native side writes the field
        /// value into it and the runtime turns it back into a managed object.
        /// </summary>
        [DllImport("autopatchchk.dll",
           CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint APC_GetPatchField(
            System.IntPtr hPatch,
            [In] [MarshalAs(UnmanagedType.U4)]
            uint PatchIdx,
            [MarshalAs(UnmanagedType.LPStr)]
            string FieldID,
            [In] [Out] [MarshalAs(UnmanagedType.Struct)]
            ref object Val); 

        // member vars
        private System.IntPtr m_hPatch = System.IntPtr.Zero;

        // ctor
        public AutoPatchCheck()
        { }

        /// <summary>
        /// Runs only if Dispose was not called, and releases a handle still held by this instance.
        /// </summary>
        ~AutoPatchCheck()
        {
            Dispose(false);
        }

        // Dispose.

        private void Dispose(bool disposing)
        {
            // Release any allocated resources here

            if (!m_disposed)
                if (m_hPatch != System.IntPtr.Zero )
                {
                    // Zeroing after APC_Deinit stops a later Dispose or the finalizer from
                    // releasing the same handle twice.
                    APC_Deinit(m_hPatch);
                    m_hPatch = System.IntPtr.Zero;
                }

            // Set even when no handle was held; Init clears it again once it gets a new handle.
            m_disposed = true;
        }

        // private members

        private bool m_disposed = false;

        // public methods

        public uint Init()
        {
            uint retVal;

            // Every exception here, including the already-initialized case, becomes a return value
            // of 1, so a second Init does not throw and keeps the existing handle.
            try
            {
                Trace.WriteLine("AutoPatchCheck::Init()", CATEGORY);

                if (m_hPatch != System.IntPtr.Zero)
                {
                    throw (new Exception("AutoPatchCheck already initialized"));
                }

                // The native call writes the handle straight into m_hPatch through ref, so a
                // failing call may still leave it zero.
                retVal = APC_Init(ref m_hPatch, false);
                
                Trace.WriteLine("AutoPatchCheck::Init() - APC_Init() returned", CATEGORY);
                Trace.WriteLine("ret=" + retVal + " hPatch=" + m_hPatch, CATEGORY);

                // If we get a valid handle then from here on out we need to account 
                // for calling deinit.
                if (m_hPatch != System.IntPtr.Zero)
                {
                    // Lets a handle obtained after an earlier Dispose be released again by the
                    // next Dispose.
                    m_disposed = false;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception during initialization: " + e, CATEGORY);
                return (1);
            }
            return (retVal);
        }

        public void Deinit()
        {
            // This check sits outside the try, so calling Deinit without a handle throws to the
            // caller, while errors from Dispose are only traced.
            if (m_hPatch == System.IntPtr.Zero)
            {
                throw (new Exception("AutoPatchCheck not initialized"));
            }

            try
            {
                // Dispose also suppresses finalization, so a handle from a later Init is released
                // only by another Deinit or Dispose call.
                Dispose();
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception during deinit: " + e, CATEGORY);
                return;
            }
            return;
        }

        public void CheckPatchUpdates(string ProductID, uint BuildNumber, ref int NumberOfPatches)
        {
            try {
                Trace.WriteLine("AutoPatchCheck::CheckPatchUpdates() - No proxy", CATEGORY);

                if (m_hPatch == System.IntPtr.Zero)
                {
                    throw (new Exception("AutoPatchCheck not initialized"));
                }
          
                uint retVal;
                // NumberOfPatches goes in and comes back through ref; its value after a nonzero
                // status is whatever the native side left.
                retVal = APC_CheckPatchUpdates(m_hPatch, ProductID, BuildNumber, ref NumberOfPatches);
                // Any nonzero status is treated as failure and reported with its number in the
                // exception text.
                if (retVal != 0)
                {
                    throw (new Exception("APC_CheckPatchUpdates failed: " + retVal));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception during cpatchupdates(3): " + e, CATEGORY);
                // A bare throw keeps the original stack trace after tracing.
                throw;
            }

            return;
        }

        public void CheckPatchUpdates(string ProductID, uint BuildNumber, ref int NumberOfPatches, 
                                      string ProxyServer, uint ProxyPort)
        {
            try {
                Trace.WriteLine("AutoPatchCheck::CheckPatchUpdates() - With proxy and no user", CATEGORY);

                if (m_hPatch == System.IntPtr.Zero)
                {
                    throw (new Exception("AutoPatchCheck not initialized"));
                }

                uint retVal;
                // Resolves to the Ex export because of the two extra proxy arguments.
                retVal = APC_CheckPatchUpdates(m_hPatch, ProductID, BuildNumber, ref NumberOfPatches,
                                                ProxyServer, ProxyPort);
                if (retVal != 0)
                {
                    throw (new Exception("APC_CheckPatchUpdates failed: " + retVal));
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception during cpatchupdates(4): " + e, CATEGORY);
                throw;
            }

            return;
        }

        public void CheckPatchUpdates(string ProductID, uint BuildNumber, ref int NumberOfPatches, 
                             string ProxyServer, uint ProxyPort, string ProxyUser, string ProxyPass)
        {
            try 
            {
                Trace.WriteLine("AutoPatchCheck::CheckPatchUpdates() - With proxy and with user", CATEGORY);

                if (m_hPatch == System.IntPtr.Zero)
                {
                    throw (new Exception("AutoPatchCheck not initialized"));
                }

                uint retVal;
                // Always passes Basic, so the other scheme values are never sent through this
                // class.
                retVal = APC_CheckPatchUpdates(m_hPatch, ProductID, BuildNumber, ref NumberOfPatches,
                                                ProxyServer, ProxyPort, ProxyUser, ProxyPass,
                                                ApcAuthenticationScheme.Basic);
                if (retVal != 0)
                {
                    throw (new Exception("APC_CheckPatchUpdates failed: " + retVal));
                }

            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception during cpatchupdates(7): " + e, CATEGORY);
                throw;
            }

            return;
        }

        /// <summary>
        /// Unlike the check methods, a nonzero native status is returned rather than thrown; only a
        /// missing handle raises an exception.
        /// </summary>
        public uint CancelRequest()
        {
            try 
            {
                if (m_hPatch == System.IntPtr.Zero)
                {
                    throw (new Exception("AutoPatchCheck not initialized"));
                }

                return APC_CancelRequest(m_hPatch);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception during cancelrequest: " + e, CATEGORY);
                // Rethrowing with throw e resets the stack trace to this method.
                throw e;
            }
        }

        public object GetPatchField(uint PatchIdx, string FieldID)
        {
            try 
            {
                if (m_hPatch == System.IntPtr.Zero)
                {
                    throw (new Exception("AutoPatchCheck not initialized"));
                }

                // A fresh object is passed in as the VARIANT input; the value the native call
                // writes replaces it.
                object o = new object();
                uint retVal = APC_GetPatchField(m_hPatch, PatchIdx, FieldID, ref o);
                if (retVal != 0)
                {
                    throw (new Exception("APC_GetPatchField failed: " + retVal));
                }
                // The returned object's runtime type follows the VARIANT type chosen by the native
                // side for that field.
                return (o);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception during getpatchfield: " + e, CATEGORY);
                throw e; 
            }
        }

        /// <summary>
        /// Field names passed as FieldID to GetPatchField; each must match the name the native side
        /// expects exactly, including its spelling.
        /// </summary>
        public const string APC_FIELD_PATCHLINK = "patchlink";
        public const string APC_FIELD_PATCHNAMEID = "patchnameid";
        public const string APC_FIELD_PATCHCREATIONDATE = "patchcreationdate";
        public const string APC_FIELD_KBLINK = "kblink";
        public const string APC_FIELD_MINBUILDNUMBER = "minbuildnumber";
        public const string APC_FIELD_MAXNUILDNUMBER = "maxnuildnumber";
        public const string APC_FIELD_INSTDESC = "instdesc";
        public const string APC_FIELD_PRODUCTID = "productid";
        public const string APC_FIELD_PATCHURL = "patchurl";


        // Dispose.

        public void Dispose()
        {
            // Passing true and then suppressing finalization means the finalizer will not run
            // again for this instance.
            Dispose(true); 
             System.GC.SuppressFinalize(this);
       }



    }   // AutoPatchCheck
        
}   // namespace      
