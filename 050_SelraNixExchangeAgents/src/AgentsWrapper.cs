using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using MEC.ExchangeAgents.Base;
using Microsoft.Exchange.Data.Common;
using Microsoft.Exchange.Data.Transport;

namespace SelraNix.ExchangeAgents
{
    // FileAPI.h: UINT GetTempFileName(LPCTSTR lpPathName, LPCTSTR lpPrefixString, UINT uUnique, LPTSTR lpTempFileName);
    internal class NativeMethods 
    {
        public static GFISCANSLib.IPropertyBag CreatePropertyHolder() { return GFISCANSLib.PropertyHolder.CreatePropertyHolder(); }

        public static class STGC { public const int STGC_DEFAULT = 0; }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern int GetTempFileName(string lpPathName, 
                                                 string lpPrefixString,
                                                 [MarshalAs(UnmanagedType.U4)]uint uUnique,
                                                 StringBuilder lpTempFileName);
                                                 
        private NativeMethods() {} // make NativeMethods a class you can not instantiate
    }

    /// <summary>
    /// Context managed by the MailSecurity submitted agent during its lifetime.
    /// It owns the Scan Engine instance, which is created when the Scan Engine needs
    /// to be started and torn down when the context is uninitialized.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", 
        "CA2001:AvoidCallingProblematicMethods",
        Justification = "Explicit checks are in place before the COM call")]
    public class ItemSourceContext
    {
        private const string CATEGORY = "FenroTia";

        private const int ScanEngineCreateAttempts = 3;
        private const int ScanEngineCreateRetryDelayMs = 250;
        // After an item creation failure, ensureScanEngine fails fast until this much time has
        // passed; otherwise every coming item would re-block for the retry budget.
        private const int ScanEngineCreateFailureCacheMs = 2000;
        // Bounded drain so a scan can not stall forever on a wedged Scan Engine.
        private const int ScanEngineDrainTimeoutMs = 20000;
        private const int ScanEngineAcquireAttempts = 3;

        // Unique-per-process identity given to each Scan Engine instance, used to
        // distinguish instances in the logs (scan failures are correlated with
        // create/retire/teardown by it).
        private static int s_scanEngineUsnSeed;
        private readonly ScanEngineFactory m_scanEngineFactory;

        private GFISCANSLib.IPropertyBag m_SEPropertyBag;
        // m_stateLock guards the instance state; m_createLock serializes the creation
        // of instances.
        private readonly object m_stateLock = new object();
        private readonly object m_createLock = new object();
        // The single current Scan Engine instance (engine + context handle). Acquired
        // per scan (acquireScanEngine) so a retired instance can be drained safely.
        private EngineInstance m_current;
        // Instances being replaced or discarded that may still have a scan using them.
        // Their engine/context is torn down only once the last user releases it.
        private readonly List<EngineInstance> m_retired = new List<EngineInstance>();
        // Shut down (uninitItemSourceContext): no new scan or creation generation may start
        private bool m_shutdown;
        // Instances claimed for COM teardown but not finished yet (between claimTearDownLocked
        // and finishTearDown): ensureScanEngine must not treat the stack as settled until these
        // drop, or a creation generation could init COM while a torn-down proxy is being released.
        private int m_tearingDown;
        // Last failure seen creating an instance, so callers in a failure burst fail fast
        private uint m_lastCreateFailureHr;
        private long m_lastCreateFailureTicks;

        public ItemSourceContext()
            : this(null)
        {
        }

        // Injectable factory allows an alternative Scan Engine implementation (e.g. for tests).
        public ItemSourceContext(ScanEngineFactory scanEngineFactory)
        {
            m_scanEngineFactory = scanEngineFactory ?? new ScanEngineFactory(CreateScanEngineComObject);
            Trace.WriteLine("ItemSourceContext()", CATEGORY);
        }

        [SuppressMessage("Microsoft.Reliability",
            "CA2000:Dispose objects before losing scope",
            Justification = "Disposing after the proxy is wrapped in the RCW would risk disconnecting the COM object.")]
        [SuppressMessage("Microsoft.Performance",
            "CA1806:DoNotIgnoreMethodResults",
            Justification = "Only the object's creation and the exception (if any)are of interest")]
        private static GFISCANSLib.IScanEngine CreateScanEngineComObject()
        {
            return new GFISCANSLib.ScanEngineClass();
        }

        // One instance of the Scan Engine plus its generation-specific context handle.
        private sealed class EngineInstance
        {
            public readonly GFISCANSLib.IScanEngine Engine;
            public readonly GFISCANSLib.IPropertyBag Bag;
            public readonly uint Context;
            // Unique identity of this instance, stable for its whole lifetime; lets
            // log entries be matched to a create/retire/teardown cycle.
            public readonly uint Usn;
            public int Users;
            public bool Retired;
            public bool TearDownClaimed;
            public bool Abandoned;

            public EngineInstance(GFISCANSLib.IScanEngine engine,
                                  GFISCANSLib.IPropertyBag bag,
                                  uint context,
                                  uint usn)
            {
                Engine = engine;
                Bag = bag;
                Context = context;
                Usn = usn;
            }
        }

        public static bool FAILED(uint code)
        {
            return ((code & 0x80000000) == 0x80000000);
        }

        public enum ErrorCodes : uint 
        {
            S_OK = 0x0,
            E_FAIL = 0x80004005,
            EVENT_E_INTERNALEXCEPTION = 0x80040205,
            RPC_E_SERVERFAULT = 0x80010105,

            /// <summary>
            /// Returned by the Scan Engine when the client was disconnected
            /// unexpectedly from an out-of-process Automation Server.
            /// </summary>
            RPC_E_DISCONNECTED = 0x80010108,

            /// <summary>
            /// RPC server unavailable.
            /// </summary>
            RPC_S_SERVER_UNAVAILABLE = 0x800706BA,

            /// <summary>
            /// COM automation proxy talking to out-of-process Scan Engine can return this when the scan engine becomes unavailable e.g. crash.
            /// </summary>
            RPC_S_CALL_FAILED = 0x800706BE,

            /// <summary>
            /// COM automation proxy talking to out-of-process Scan Engine can return this when the scan engine becomes unavailable e.g. crash.
            /// </summary>
            RPC_S_CALL_FAILED_DNE = 0x800706BF,
        }


        /// <summary>
        /// Initialize the Scan Engine.
        /// Callback interface. Not intended for casual consumption.
        /// </summary>
        /// <param name="pBag">IPropertyBag pointer</param>
        /// <returns>HRESULT as uint, see ErrorCodes for values we return.</returns>
        public uint initItemSourceContext(GFISCANSLib.IPropertyBag pBag)
        {
            Trace.WriteLine("initItemSourceContext()", CATEGORY);

            lock (m_stateLock)
            {
                m_SEPropertyBag = pBag;
                m_shutdown = false;
                m_lastCreateFailureTicks = 0;
            }

            return ensureScanEngine();
        }

        /// <summary>
        /// Uninitialze the Scan Engine.
        /// Callback interface. Not intended for casual consumption.
        /// </summary>
        public uint uninitItemSourceContext()
        {
            Trace.WriteLine("uninitItemSourceContext()", CATEGORY);

            var toTearDown = new List<EngineInstance>();
            int leaked;

            lock (m_stateLock)
            {
                m_shutdown = true;
                Monitor.PulseAll(m_stateLock);

                if (m_current != null)
                {
                    m_current.Retired = true;
                    m_retired.Add(m_current);
                    m_current = null;
                }

                leaked = claimDrainedLocked(toTearDown);
            }

            if (leaked > 0)
            {
                Trace.WriteLine("Uninitializing Scan Engine...deferred, " +
                    leaked + " scan(s) still in progress", CATEGORY);
            }

            uint ret = (uint)ErrorCodes.S_OK;

            foreach (EngineInstance inst in toTearDown)
            {
                uint hr = tearDownAndFinish(inst);
                if (FAILED(hr))
                {
                    ret = hr;
                }
            }

            return ret;
        }

        /// <summary>
        /// Scan an item. Invokes the Scan Engine against the input.
        /// </summary>
        /// <param name="pProperties">COM properties stream</param>
        /// <param name="pRawData">COM raw message data</param>
        /// <param name="pFlags">COM scan flags, of 0, or 1 if the raw data was modified</param>
        /// <returns>HRESULT as uint, see ErrorCodes for values we return.</returns>
        public uint processItem(System.Runtime.InteropServices.ComTypes.IStream pProperties,
                                System.Runtime.InteropServices.ComTypes.IStream pRawData,
                                out uint pFlags)
        {
            Trace.WriteLine("processItem", CATEGORY);

            pFlags = 0;

            uint hrGen;
            EngineInstance inst = acquireScanEngine(out hrGen);

            if (inst == null)
            {
                Trace.WriteLine("error getScanEngine...FAILED: " + hrGen.ToString("X"), CATEGORY);
                return hrGen;
            }

            uint hr;

            try
            {
                // A failure reported here may mean the Scan Engine died while scanning,
                // so retry only where the message can still be safely rescanned.
                hr = scanItem(inst, pProperties, pRawData, true, out pFlags);

                if (isScanEngineOutage(hr))
                {
                    Trace.WriteLine("error Failure reported,Scan Engine possibly unavailable " + hr.ToString("X"), CATEGORY);
                    Trace.WriteLine("Restarting Scan Engine...", CATEGORY);

                    uint firstFailure = hr;
                    pFlags = 0;

                    var instToRetire = inst;
                    inst = null;

                    try
                    {
                        retireScanEngine(instToRetire);
                    }
                    finally
                    {
                        releaseScanEngine(instToRetire);
                    }

                    uint hrCreate = ensureScanEngine();

                    if (FAILED(hrCreate))
                    {
                        Trace.WriteLine("error Restarting Scan Engine...FAILED: " + hrCreate.ToString("X"), CATEGORY);
                        return hrCreate;
                    }

                    Trace.WriteLine("Restarting Scan Engine...ok", CATEGORY);

                    if (!canRescan(pRawData))
                    {
                        Trace.WriteLine("error Scanning...not retried, " +
                            "the failed scan had already modified the message: " +
                            firstFailure.ToString("X"), CATEGORY);
                        return firstFailure;
                    }

                    inst = acquireScanEngine(out hrCreate);

                    if (inst == null)
                    {
                        Trace.WriteLine("error Restarting Scan Engine...Scan Engine not available after restart: " + hrCreate.ToString("X"), CATEGORY);
                        return hrCreate;
                    }

                    try
                    {
                        pRawData.Seek(0, (int)System.IO.SeekOrigin.Begin, IntPtr.Zero);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error Scanning...not retried, cannot rewind the message: " + e.Message, CATEGORY);
                        return firstFailure;
                    }

                    hr = scanItem(inst, pProperties, pRawData, false, out pFlags);
                }
            }
            finally
            {
                if (inst != null)
                {
                    releaseScanEngine(inst);
                }
            }

            if (FAILED(hr))
            {
                Trace.WriteLine("error Scanning...FAILED " + hr.ToString("X"), CATEGORY);
            }
            else
            {
                Trace.WriteLine("ScanResult " + pFlags, CATEGORY);
            }

            return hr;
        }

        private static uint scanItem(EngineInstance inst,
                                     System.Runtime.InteropServices.ComTypes.IStream pProperties,
                                     System.Runtime.InteropServices.ComTypes.IStream pRawData,
                                     bool firstAttempt,
                                     out uint pFlags)
        {
            pFlags = 0;

            try
            {
                Trace.WriteLine("ItemSourceContext::processItem,Scanning" + (firstAttempt ? "" : "[2]") + "...", CATEGORY);

                inst.Engine.Scan(pProperties,
                                 pRawData,
                                 inst.Context,
                                 ref pFlags);

                return 0;
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                return (uint)ce.ErrorCode;
            }
            catch (Exception e)
            {
                Trace.WriteLine("error ItemSourceContext::processItem,Scanning" + (firstAttempt ? "[1]" : "[2]")
                    + "...EXCEPTION: " + e.ToString(), CATEGORY);

                return firstAttempt
                    ? (uint)ErrorCodes.RPC_E_SERVERFAULT
                    : (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
            }
        }

        // Failures that indicate the out-of-process Scan Engine has become unavailable
        private static bool isScanEngineOutage(uint hr)
        {
            return hr == (uint)ErrorCodes.RPC_S_SERVER_UNAVAILABLE
                || hr == (uint)ErrorCodes.RPC_S_CALL_FAILED_DNE
                || hr == (uint)ErrorCodes.RPC_S_CALL_FAILED
                || hr == (uint)ErrorCodes.RPC_E_DISCONNECTED
                || hr == (uint)ErrorCodes.RPC_E_SERVERFAULT;
        }

        // Only rescan the message where it was not already written to: a message
        // written by the failed scan can not be safely scanned/rewritten again.
        private static bool canRescan(System.Runtime.InteropServices.ComTypes.IStream pRawData)
        {
            var rescannable = pRawData as MEC.ExchangeAgents.Base.IRescannableStream;
            return rescannable == null || !rescannable.HasBeenWrittenTo;
        }

        private EngineInstance acquireScanEngine(out uint hrgen)
        {
            hrgen = (uint)ErrorCodes.E_FAIL;

            for (int attempt = 1; attempt <= ScanEngineAcquireAttempts; attempt++)
            {
                lock (m_stateLock)
                {
                    if (m_current != null)
                    {
                        m_current.Users++;
                        hrgen = (uint)ErrorCodes.S_OK;
                        return m_current;
                    }

                    if (m_shutdown)
                    {
                        hrgen = (uint)ErrorCodes.E_FAIL;
                        return null;
                    }
                }

                hrgen = ensureScanEngine();

                if (FAILED(hrgen))
                {
                    return null;
                }
            }

            Trace.WriteLine("error getScanEngine...no Scan Engine instance after " +
                ScanEngineAcquireAttempts + " attempts", CATEGORY);

            hrgen = (uint)ErrorCodes.E_FAIL;
            return null;
        }

        private void releaseScanEngine(EngineInstance inst)
        {
            bool claimed;

            lock (m_stateLock)
            {
                inst.Users--;
                claimed = claimTearDownLocked(inst);
                Monitor.PulseAll(m_stateLock);
            }

            if (claimed)
            {
                tearDownAndFinish(inst);
            }
        }

        private void retireScanEngine(EngineInstance inst)
        {
            string message;

            lock (m_stateLock)
            {
                if (inst.Retired)
                {
                    message = "ItemSourceContext::initScanEngine,Scan Engine restarted by another thread";
                }
                else
                {
                    inst.Retired = true;

                    if (ReferenceEquals(m_current, inst))
                    {
                        m_current = null;
                    }

                    m_retired.Add(inst);
                    message = "Scan Engine instance (USN " + inst.Usn + ") retired, " + inst.Users + " scan(s) still using it";
                }
            }

            Trace.WriteLine(message, CATEGORY);
        }
        
        // Caller must hold m_stateLock.
        private bool claimTearDownLocked(EngineInstance inst)
        {
            if (inst.Retired && inst.Users == 0 && !inst.TearDownClaimed)
            {
                inst.TearDownClaimed = true;
                m_retired.Remove(inst);
                m_tearingDown++;
                return true;
            }

            return false;
        }

        // Timed out instances are excluded from the leak count (they are known
        // leaks, counting them would keep every generation's wait maxed).
        // Caller must hold m_stateLock.
        private int claimDrainedLocked(List<EngineInstance> toTearDown)
        {
            int leaked = 0;

            foreach (EngineInstance r in m_retired.ToArray())
            {
                if (claimTearDownLocked(r))
                {
                    toTearDown.Add(r);
                }
                else if (!r.Abandoned)
                {
                    leaked += r.Users;
                }
            }

            return leaked;
        }

        // Ensures the current Scan Engine instance exists, creating it if needed.
        // Serialized by m_createLock so racing callers share one instance instead of
        // racing each other's Init.
        private uint ensureScanEngine()
        {
            lock (m_createLock)
            {
                var toTearDown = new List<EngineInstance>();
                bool shutdown = false;
                int attempts = ScanEngineCreateAttempts;

                lock (m_stateLock)
                {
                    if (m_current != null)
                    {
                        return (uint)ErrorCodes.S_OK;
                    }

                    shutdown = m_shutdown;
                }

                if (shutdown)
                {
                    Trace.WriteLine("error Initializing Scan Engine...FAILED: item source context is shut down", CATEGORY);
                    return (uint)ErrorCodes.E_FAIL;
                }

                GFISCANSLib.IPropertyBag bag;
                long deadline;
                int leaked;
                bool shutdownNow;

                try
                {
                    lock (m_stateLock)
                    {
                        // Inside a failure burst (e.g. the Scan Engine is down) do not block
                        // the caller for another full attempt budget per item.
                        if (m_lastCreateFailureTicks != 0
                            && (DateTime.UtcNow.Ticks - m_lastCreateFailureTicks) / TimeSpan.TicksPerMillisecond < ScanEngineCreateFailureCacheMs)
                        {
                            attempts = 1;
                        }

                        bag = m_SEPropertyBag;

                        // Wait (bounded) for retired instances to drain before a fresh
                        // instance is created; no COM calls are made while holding the lock.
                        deadline = DateTime.UtcNow.Ticks + ScanEngineDrainTimeoutMs * TimeSpan.TicksPerMillisecond;
                        while (true)
                        {
                            leaked = claimDrainedLocked(toTearDown);
                            int tearingDown = m_tearingDown - toTearDown.Count;

                            if ((leaked == 0 && tearingDown == 0) || m_shutdown)
                            {
                                break;
                            }

                            if (DateTime.UtcNow.Ticks >= deadline)
                            {
                                foreach (EngineInstance r in m_retired)
                                {
                                    r.Abandoned = true;
                                }

                                break;
                            }

                            Monitor.Wait(m_stateLock, 100);
                        }

                        shutdownNow = m_shutdown;
                    }
                }
                catch (Exception)
                {
                    foreach (EngineInstance inst in toTearDown)
                    {
                        tearDownAndFinish(inst);
                    }

                    throw;
                }

                foreach (EngineInstance inst in toTearDown)
                {
                    tearDownAndFinish(inst);
                }

                if (shutdownNow)
                {
                    Trace.WriteLine("error Initializing Scan Engine...FAILED: item source context is shut down", CATEGORY);
                    return (uint)ErrorCodes.E_FAIL;
                }

                if (leaked > 0)
                {
                    Trace.WriteLine("Initializing Scan Engine...while " + leaked + " scan(s) still use a retired instance (drain timeout)", CATEGORY);
                }

                EngineInstance created;
                uint hrgen = createScanEngine(bag, attempts, out created);

                if (FAILED(hrgen))
                {
                    lock (m_stateLock)
                    {
                        m_lastCreateFailureHr = hrgen;
                        m_lastCreateFailureTicks = DateTime.UtcNow.Ticks;
                    }

                    return hrgen;
                }

                lock (m_stateLock)
                {
                    m_lastCreateFailureTicks = 0;

                    if (!m_shutdown && m_current == null)
                    {
                        m_current = created;
                        return (uint)ErrorCodes.S_OK;
                    }
                }

                // Created, but the context already moved on - tear it down (it never scanned)
                created.Retired = true;

                bool claimed;
                lock (m_stateLock)
                {
                    claimed = claimTearDownLocked(created);
                }

                if (claimed)
                {
                    tearDownAndFinish(created);
                }

                return (uint)ErrorCodes.E_FAIL;
            }
        }

        private uint createScanEngine(GFISCANSLib.IPropertyBag bag,
                                      int attempts,
                                      out EngineInstance inst)
        {
            inst = null;
            uint ret = (uint)ErrorCodes.E_FAIL;
            GFISCANSLib.IScanEngine se = null;

            Trace.WriteLine("Initializing Scan Engine...", CATEGORY);

            for (int attempt = 1; attempt <= attempts && se == null; attempt++)
            {
                try
                {
                    se = m_scanEngineFactory();

                    if (se == null)
                    {
                        ret = (uint)ErrorCodes.E_FAIL;
                    }
                }
                catch (COMException ce)
                {
                    ret = (uint)ce.ErrorCode;
                    Trace.WriteLine("error Initializing Scan Engine...COMException: " + ce.Message +
                        " (attempt " + attempt + " of " + attempts + ")", CATEGORY);
                }
                catch (Exception e)
                {
                    // Non-COM creation failures are not transient - do not retry
                    ret = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
                    Trace.WriteLine("error Initializing Scan Engine...EXCEPTION: " + e.ToString(), CATEGORY);
                    break;
                }

                if (se == null && attempt < attempts)
                {
                    System.Threading.Thread.Sleep(ScanEngineCreateRetryDelayMs * attempt);
                }
            }

            if (se == null)
            {
                Trace.WriteLine("error Initializing Scan Engine...FAILED to instantiate: " + ret.ToString("X"), CATEGORY);
                return ret;
            }

            uint context = 0;

            try
            {
                se.Init(bag, ref context);
            }
            catch (COMException ce)
            {
                ret = (uint)ce.ErrorCode;
                Trace.WriteLine("error Initializing Scan Engine...Init COMException: " + ce.Message, CATEGORY);
                releaseComProxy(se);
                return ret;
            }
            catch (Exception e)
            {
                ret = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
                Trace.WriteLine("error Initializing Scan Engine...Init EXCEPTION: " + e.ToString(), CATEGORY);
                releaseComProxy(se);
                return ret;
            }

            inst = new EngineInstance(se, bag, context, nextScanEngineUsn());

            Trace.WriteLine("ItemSourceContext::initScanEngine,__initScanEngine...ok (USN " + inst.Usn + ")", CATEGORY);

            return (uint)ErrorCodes.S_OK;
        }

        // Uninitializes and releases a torn-down instance, then tells waiting callers it is settled
        private uint tearDownAndFinish(EngineInstance inst)
        {
            try
            {
                return tearDownScanEngine(inst);
            }
            catch (Exception)
            {
                return (uint)ErrorCodes.E_FAIL;
            }
            finally
            {
                finishTearDown(inst);
            }
        }

        private void finishTearDown(EngineInstance inst)
        {
            lock (m_stateLock)
            {
                m_tearingDown--;
                Monitor.PulseAll(m_stateLock);
            }
        }

        // Uninitializes the instance's Scan Engine context and releases its COM proxy
        private uint tearDownScanEngine(EngineInstance inst)
        {
            uint ret = (uint)ErrorCodes.S_OK;

            Trace.WriteLine("Uninitializing Scan Engine... (USN " + inst.Usn + ")", CATEGORY);

            try
            {
                inst.Engine.Uninit(inst.Bag,
                                   inst.Context);
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                ret = (uint)ce.ErrorCode;
                Trace.WriteLine("error Uninitializing Scan Engine...COMException: " + ce.Message, CATEGORY);
            }
            catch (Exception e)
            {
                ret = (uint)ErrorCodes.E_FAIL;
                Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[2]: " + e.ToString(), CATEGORY);
            }

            if (!releaseComProxy(inst.Engine))
            {
                ret = (uint)ErrorCodes.E_FAIL;
            }

            Trace.WriteLine("ItemSourceContext::uninitScanEngine,...ok", CATEGORY);

            return ret;
        }

        // Release the Scan Engine COM reference deterministically rather than rely on
        // GC finalization. Reports success.
        private static bool releaseComProxy(object scanEngine)
        {
            try
            {
                if (scanEngine != null && System.Runtime.InteropServices.Marshal.IsComObject(scanEngine))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(scanEngine);
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[1]: " + e.Message, CATEGORY);
                return false;
            }
        }

        private static uint nextScanEngineUsn()
        {
            uint usn = (uint)System.Threading.Interlocked.Increment(ref s_scanEngineUsnSeed);

            // Skipping zero means a valid instance identity is never confused with
            // "never initialized".
            if (usn == 0)
            {
                usn = (uint)System.Threading.Interlocked.Increment(ref s_scanEngineUsnSeed);
            }

            return usn;
        }

        public delegate GFISCANSLib.IScanEngine ScanEngineFactory();
    }
}
