using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using MEC.ExchangeAgents.Base;
using GFISCANSLib;

namespace SelraNix.ExchangeAgents
{
    /*
     * ItemSourceContext 
     */
    public class ItemSourceContext
    {
        private const string CATEGORY = "VelbeTia";

        public enum ErrorCodes : uint
        {
            S_OK = 0,
            E_FAIL = 0x80004005,
            EVENT_E_INTERNALEXCEPTION = 0x80040205,
            RPC_E_SERVERFAULT = 0x80010105,
            RPC_E_DISCONNECTED = 0x80010108,
            RPC_S_SERVER_UNAVAILABLE = 0x800706ba,
            RPC_S_CALL_FAILED = 0x800706be,
            RPC_S_CALL_FAILED_DNE = 0x800706bf
        }

        //
        // Factory method used to obtain a Scan Engine COM proxy.
        //

        public delegate IScanEngine ScanEngineFactory();

        //
        // Retry/backoff tunables
        //

        private const int ScanEngineCreateAttempts = 3;
        private const int ScanEngineCreateRetryDelayMs = 250;
        private const int ScanEngineCreateFailureCacheMs = 2000;
        private const int ScanEngineDrainTimeoutMs = 20 * 1000;

        // Attempts made by acquireScanEngine() to obtain a live instance.
        private const int ScanEngineAcquireAttempts = 3;

        // Monotonic USN used to correlate instance creation and teardown lines in the trace.
        private static int s_scanEngineUsnSeed;

        //
        // Data members
        //

        private readonly object m_stateLock = new object();   // current/retired instance state
        private readonly object m_createLock = new object();  // at most one create/recycle at a time

        private readonly ScanEngineFactory m_scanEngineFactory;

        private IPropertyBag m_SEPropertyBag;                 // last bag; used for recycling
        private EngineInstance m_current;                     // the live instance, or null
        private bool m_shutdown;                              // true once uninitItemSourceContext ran
        private readonly System.Collections.Generic.List<EngineInstance> m_retired =
            new System.Collections.Generic.List<EngineInstance>();
        private int m_tearingDown;                            // count of in-flight TearDown calls

        // Failure cache so callers don't re-pay the creation cost in a tight failure loop;
        // guarded by m_stateLock.
        private uint m_lastCreateFailureHr;
        private long m_lastCreateFailureTicks;

        /*
         * Constructor
         */
        public ItemSourceContext()
            : this(null)
        {
        }

        public ItemSourceContext(ScanEngineFactory scanEngineFactory)
        {
            m_scanEngineFactory =
                scanEngineFactory ?? new ScanEngineFactory(CreateScanEngineComObject);

            Trace.WriteLine("ItemSourceContext()", CATEGORY);
        }

        // Default factory: instantiate the Scan Engine COM class.
        private static IScanEngine CreateScanEngineComObject()
        {
            return new ScanEngineClass();
        }

        //
        // Utility functions
        //

        public static bool FAILED(uint code)
        {
            return (code & 0x80000000) == 0x80000000;
        }

        public uint initItemSourceContext(IPropertyBag pBag)
        {
            Trace.WriteLine("initItemSourceContext()", CATEGORY);

            lock (m_stateLock)
            {
                m_SEPropertyBag = pBag;
                m_shutdown = false;
                m_lastCreateFailureTicks = 0;   // fresh context; recreate immediately
            }

            return ensureScanEngine();
        }

        public uint uninitItemSourceContext()
        {
            Trace.WriteLine("uninitItemSourceContext()", CATEGORY);

            var toTearDown = new System.Collections.Generic.List<EngineInstance>();
            int residual = 0;

            lock (m_stateLock)
            {
                m_shutdown = true;
                Monitor.PulseAll(m_stateLock);  // wake any ensureScanEngine() drain wait

                if (m_current != null)
                {
                    m_current.Retired = true;
                    m_retired.Add(m_current);
                    m_current = null;
                }

                // Any user-free retired instances tear down immediately; instances still in
                // use by a slow in-flight scan are recorded as residual (deferred).
                residual = claimDrainedLocked(toTearDown);
            }

            if (residual > 0)
            {
                Trace.WriteLine(
                    "Uninitializing Scan Engine...deferred, " + residual +
                    " scan(s) still in progress",
                    CATEGORY);
            }

            uint ret = 0; // S_OK

            foreach (var inst in toTearDown)
            {
                uint hr = tearDownAndFinish(inst);

                if (FAILED(hr))
                {
                    ret = hr;
                }
            }

            return ret;
        }

        /*
         * Process item
         */
        public uint processItem(IStream pProperties, IStream pRawData,
             out uint pFlags)
        {
            Trace.WriteLine("processItem", CATEGORY);

            pFlags = 0;

            uint hr = 0;

            EngineInstance inst = acquireScanEngine(out hr);

            if (inst == null)
            {
                Trace.WriteLine("error getScanEngine...FAILED: " + hr.ToString("X"), CATEGORY);
                return hr;
            }

            try
            {
                hr = scanItem(inst, pProperties, pRawData, true, out pFlags);

                // Scan-Outage Recovery: if the scan could not run at all, the Scan Engine is
                // likely offline/crashed. Rebuild the proxy and retry once - but only if
                // pRawData has not been written to, since the engine may have partially
                // modified it, and rewinding and rescanning a rewritable stream would
                // double-apply any modification.

                if (isScanEngineOutage(hr))
                {
                    Trace.WriteLine(
                        "error Failure reported,Scan Engine possibly unavailable " + hr.ToString("X"),
                        CATEGORY);

                    Trace.WriteLine("Restarting Scan Engine...", CATEGORY);

                    uint scanEngineHr = hr;
                    pFlags = 0;

                    EngineInstance failed = inst;
                    inst = null;

                    try
                    {
                        retireScanEngine(failed);
                    }
                    finally
                    {
                        releaseScanEngine(failed);
                    }

                    uint restartHr = ensureScanEngine();

                    if (FAILED(restartHr))
                    {
                        Trace.WriteLine(
                            "error Restarting Scan Engine...FAILED: " + restartHr.ToString("X"),
                            CATEGORY);

                        return restartHr;
                    }

                    Trace.WriteLine("Restarting Scan Engine...ok", CATEGORY);

                    if (!canRescan(pRawData))
                    {
                        Trace.WriteLine(
                            "error Scanning...not retried, the failed scan had already modified the message: " +
                            scanEngineHr.ToString("X"),
                            CATEGORY);

                        return scanEngineHr;
                    }

                    inst = acquireScanEngine(out hr);

                    if (inst == null)
                    {
                        Trace.WriteLine(
                            "error Restarting Scan Engine...Scan Engine not available after restart: " +
                            hr.ToString("X"),
                            CATEGORY);

                        return hr;
                    }

                    try
                    {
                        pRawData.Seek(0, (int)STREAM_SEEK.STREAM_SEEK_SET, IntPtr.Zero);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(
                            "error Scanning...not retried, cannot rewind the message: " +
                            ex.Message,
                            CATEGORY);

                        return scanEngineHr;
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
                Trace.WriteLine(
                    "error Scanning...FAILED " + hr.ToString("X"),
                    CATEGORY);
            }
            else
            {
                Trace.WriteLine(
                    "ScanResult " + pFlags,
                    CATEGORY);
            }

            return hr;
        }

        private static uint scanItem(EngineInstance inst, IStream pProperties, IStream pRawData,
            bool firstAttempt, out uint pFlags)
        {
            pFlags = 0;

            try
            {
                Trace.WriteLine(
                    "ItemSourceContext::processItem,Scanning" + (firstAttempt ? "" : "[2]") + "...",
                    CATEGORY);

                inst.Engine.Scan(pProperties, pRawData, inst.Context, ref pFlags);

                return 0; // S_OK
            }
            catch (COMException ce)
            {
                // uint reserves the 0x80000000 bit rather than making the value negative
                return (uint)ce.ErrorCode;
            }
            catch (Exception e)
            {
                Trace.WriteLine(
                    "error ItemSourceContext::processItem,Scanning" + (firstAttempt ? "[1]" : "[2]") + "...EXCEPTION: " + e,
                    CATEGORY);

                unchecked
                {
                    return (uint)(firstAttempt
                        ? ErrorCodes.EVENT_E_INTERNALEXCEPTION
                        : ErrorCodes.E_FAIL);
                }
            }
        }

        //
        // Helper functions
        //

        // Only HRESULTs indicating that the engine server appears to be gone or faulted
        // trigger a recycle + rescan.
        private static bool isScanEngineOutage(uint hr)
        {
            return hr == (uint)ErrorCodes.RPC_S_SERVER_UNAVAILABLE    // engine process absent/faulted
                || hr == (uint)ErrorCodes.RPC_S_CALL_FAILED_DNE       // server process absent at call time
                || hr == (uint)ErrorCodes.RPC_S_CALL_FAILED           // server died swallowing the in-flight call
                || hr == (uint)ErrorCodes.RPC_E_DISCONNECTED          // interface disconnected
                || hr == (uint)ErrorCodes.RPC_E_SERVERFAULT;          // server exception propagated to client
        }

        // A scan may be retried on a freshly created engine only if pRawData is still
        // pristine. Streams implementing IRescannableStream report whether they have been
        // written to; any other stream is assumed to be rescannable.
        private static bool canRescan(IStream pRawData)
        {
            IRescannableStream rescannable = pRawData as IRescannableStream;

            return rescannable == null || !rescannable.HasBeenWrittenTo;
        }

        //
        // Engine lifecycle
        //

        /*
         * Returns the live instance with its user count already incremented (so the caller
         * cannot race a teardown), recreating it if necessary. The caller must releaseScanEngine()
         * exactly once when done. On failure returns null and sets hrgen.
         */
        private EngineInstance acquireScanEngine(out uint hrgen)
        {
            hrgen = (uint)ErrorCodes.E_FAIL;

            for (int attempt = 1; attempt <= ScanEngineAcquireAttempts; ++attempt)
            {
                lock (m_stateLock)
                {
                    if (m_current != null)
                    {
                        m_current.Users++;
                        hrgen = (uint)ErrorCodes.S_OK;
                        return m_current;
                    }
                    else if (m_shutdown)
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

            Trace.WriteLine(
                "error getScanEngine...no Scan Engine instance after " + ScanEngineAcquireAttempts +
                " attempts",
                CATEGORY);

            hrgen = (uint)ErrorCodes.E_FAIL;

            return null;
        }

        // Drops a user reference taken by acquireScanEngine(); the last user of a retired
        // instance tears it down.
        private void releaseScanEngine(EngineInstance inst)
        {
            bool claimed;

            lock (m_stateLock)
            {
                inst.Users--;

                claimed = claimTearDownLocked(inst);

                Monitor.PulseAll(m_stateLock);  // wake any ensureScanEngine() drain wait

            }

            if (claimed)
            {
                tearDownAndFinish(inst);
            }
        }

        // Moves the instance off the current slot; teardown waits for its last user.
        private void retireScanEngine(EngineInstance inst)
        {
            string retiredTrace = null;

            lock (m_stateLock)
            {
                if (inst.Retired)
                {
                    // Another thread already retired (and usually recycled) this instance
                    retiredTrace = "ItemSourceContext::initScanEngine,Scan Engine restarted by another thread";
                }
                else
                {
                    inst.Retired = true;

                    if (object.ReferenceEquals(m_current, inst))
                    {
                        m_current = null;
                    }

                    m_retired.Add(inst);

                    retiredTrace =
                        "Scan Engine instance (USN " + inst.Usn + ") retired, " + inst.Users + " scan(s) still using it";
                }
            }

            Trace.WriteLine(retiredTrace, CATEGORY);
        }

        // Atomically claims a retired, user-free instance for teardown (idempotent);
        // caller must hold m_stateLock. Claimed instances count toward m_tearingDown so
        // ensureScanEngine()'s drain wait also covers their teardown.
        private bool claimTearDownLocked(EngineInstance inst)
        {
            if (inst.Retired && inst.Users == 0 && !inst.TearDownClaimed)
            {
                inst.TearDownClaimed = true;

                m_retired.Remove(inst);

                ++m_tearingDown;

                return true;
            }

            return false;
        }

        // Claims every user-free retired instance for teardown; returns the number of scans
        // still using instances that are left behind as deferred residual. Instances given
        // up on after a drain timeout are marked Abandoned and excluded from the residual.
        // Caller must hold m_stateLock.
        private int claimDrainedLocked(System.Collections.Generic.List<EngineInstance> toTearDown)
        {
            int residual = 0;

            foreach (EngineInstance inst in m_retired.ToArray())
            {
                if (claimTearDownLocked(inst))
                {
                    toTearDown.Add(inst);
                }
                else if (!inst.Abandoned)
                {
                    residual += inst.Users;
                }
            }

            return residual;
        }

        /*
         * Ensures the current instance is live: no-op if one exists, otherwise drains and tears
         * down retired instances and creates a fresh one. Serialized via m_createLock; the
         * teardown runs outside the state lock and the drain wait (up to 20s) releases it
         * while waiting, so concurrent scans keep flowing meanwhile.
         */
        private uint ensureScanEngine()
        {
            lock (m_createLock)
            {
                var toTearDown = new System.Collections.Generic.List<EngineInstance>();
                int residual = 0;
                int attempts = ScanEngineCreateAttempts;
                bool shutdown;
                IPropertyBag bag;

                lock (m_stateLock)
                {
                    if (m_current != null)
                    {
                        return (uint)ErrorCodes.S_OK;
                    }
                    else if (m_shutdown)
                    {
                        Trace.WriteLine(
                            "error Initializing Scan Engine...FAILED: item source context is shut down",
                            CATEGORY);

                        return (uint)ErrorCodes.E_FAIL;
                    }
                }

                try
                {
                    lock (m_stateLock)
                    {
                        if (m_lastCreateFailureTicks != 0)
                        {
                            if (((DateTime.UtcNow.Ticks - m_lastCreateFailureTicks) / TimeSpan.TicksPerMillisecond)
                                < ScanEngineCreateFailureCacheMs)
                            {
                                attempts = 1;
                            }
                        }

                        bag = m_SEPropertyBag;

                        long drainDeadlineTicks = DateTime.UtcNow.Ticks
                            + (ScanEngineDrainTimeoutMs * TimeSpan.TicksPerMillisecond);

                        while (true)
                        {
                            residual = claimDrainedLocked(toTearDown);

                            // Tear-downs still in flight from a previous retirement (the
                            // uninit's or an earlier recycle) also gate the handoff
                            int tearingDown = m_tearingDown - toTearDown.Count;

                            if ((residual == 0 && tearingDown == 0) || m_shutdown)
                            {
                                break;
                            }

                            if (DateTime.UtcNow.Ticks >= drainDeadlineTicks)
                            {
                                // Give up on the stragglers rather than hold the create
                                // gate forever. They stay retired; their release/teardown
                                // still runs when they return.
                                foreach (EngineInstance stuck in m_retired)
                                {
                                    stuck.Abandoned = true;
                                }
                                break;
                            }

                            Monitor.Wait(m_stateLock, 100);
                        }

                        shutdown = m_shutdown;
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

                // uninitItemSourceContext() may have run while the drain loop was waiting.
                if (shutdown)
                {
                    Trace.WriteLine(
                        "error Initializing Scan Engine...FAILED: item source context is shut down",
                        CATEGORY);

                    return (uint)ErrorCodes.E_FAIL;
                }

                if (residual > 0)
                {
                    Trace.WriteLine(
                        "Initializing Scan Engine...while " + residual +
                        " scan(s) still use a retired instance (drain timeout)",
                        CATEGORY);
                }

                EngineInstance fresh;

                uint hr = createScanEngine(bag, attempts, out fresh);

                if (FAILED(hr))
                {
                    lock (m_stateLock)
                    {
                        m_lastCreateFailureHr = hr;
                        m_lastCreateFailureTicks = DateTime.UtcNow.Ticks;
                    }

                    return hr;
                }

                lock (m_stateLock)
                {
                    m_lastCreateFailureTicks = 0;

                    if (!m_shutdown && m_current == null)
                    {
                        m_current = fresh;
                        return (uint)ErrorCodes.S_OK;
                    }
                }

                // Shut down (or someone installed an instance) while we were creating ours
                fresh.Retired = true;

                bool claimed;

                lock (m_stateLock)
                {
                    claimed = claimTearDownLocked(fresh);
                }

                if (claimed)
                {
                    tearDownAndFinish(fresh);
                }

                return (uint)ErrorCodes.E_FAIL;
            }
        }

        // Instantiates the Scan Engine via the factory and Init()s it with the source context,
        // retrying the instantiation with backoff before giving up.
        // Caller must hold m_createLock.
        private uint createScanEngine(IPropertyBag bag, int attempts, out EngineInstance inst)
        {
            inst = null;

            uint hr = (uint)ErrorCodes.E_FAIL;

            IScanEngine scanEngine = null;

            Trace.WriteLine("Initializing Scan Engine...", CATEGORY);

            for (int attempt = 1; attempt <= attempts && scanEngine == null; ++attempt)
            {
                try
                {
                    scanEngine = m_scanEngineFactory();

                    if (scanEngine == null)
                    {
                        hr = (uint)ErrorCodes.E_FAIL;
                    }
                }
                catch (COMException ce)
                {
                    hr = (uint)ce.ErrorCode;

                    Trace.WriteLine(
                        "error Initializing Scan Engine...COMException: " + ce.Message +
                        " (attempt " + attempt + " of " + attempts + ")",
                        CATEGORY);
                }
                catch (Exception e)
                {
                    hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;

                    Trace.WriteLine(
                        "error Initializing Scan Engine...EXCEPTION: " + e.ToString(),
                        CATEGORY);

                    break;
                }

                if (scanEngine == null && attempt < attempts)
                {
                    // Linear backoff: 250ms after attempt 1, 500ms after attempt 2
                    Thread.Sleep(ScanEngineCreateRetryDelayMs * attempt);
                }
            }

            if (scanEngine == null)
            {
                Trace.WriteLine(
                    "error Initializing Scan Engine...FAILED to instantiate: " + hr.ToString("X"),
                    CATEGORY);

                return hr;
            }

            uint context = 0;

            try
            {
                scanEngine.Init(bag, ref context);
            }
            catch (COMException ce)
            {
                hr = (uint)ce.ErrorCode;

                Trace.WriteLine(
                    "error Initializing Scan Engine...Init COMException: " + ce.Message,
                    CATEGORY);

                releaseComProxy(scanEngine);

                return hr;
            }
            catch (Exception e)
            {
                hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;

                Trace.WriteLine(
                    "error Initializing Scan Engine...Init EXCEPTION: " + e.ToString(),
                    CATEGORY);

                releaseComProxy(scanEngine);

                return hr;
            }

            inst = new EngineInstance(scanEngine, bag, context, nextScanEngineUsn());

            Trace.WriteLine(
                "ItemSourceContext::initScanEngine,__initScanEngine...ok (USN " + inst.Usn + ")",
                CATEGORY);

            return (uint)ErrorCodes.S_OK;
        }

        // Uninit + release + bookkeeping; catches everything so a faulted engine can never
        // leak a thrown exception into a scan that otherwise succeeded.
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
                --m_tearingDown;

                Monitor.PulseAll(m_stateLock);  // wake any ensureScanEngine() drain wait
            }
        }

        private uint tearDownScanEngine(EngineInstance inst)
        {
            uint hr = 0; // -> S_OK

            Trace.WriteLine(
                "Uninitializing Scan Engine... (USN " + inst.Usn + ")",
                CATEGORY);

            try
            {
                inst.Engine.Uninit(inst.Bag, inst.Context);
            }
            catch (COMException ce)
            {
                hr = (uint)ce.ErrorCode;

                Trace.WriteLine(
                    "error Uninitializing Scan Engine...COMException: " + ce.Message,
                    CATEGORY);
            }
            catch (Exception e)
            {
                hr = (uint)ErrorCodes.E_FAIL;

                Trace.WriteLine(
                    "error Uninitializing Scan Engine...EXCEPTION[2]: " + e.ToString(),
                    CATEGORY);
            }

            if (!releaseComProxy(inst.Engine))
            {
                hr = (uint)ErrorCodes.E_FAIL;
            }

            Trace.WriteLine(
                "ItemSourceContext::uninitScanEngine,...ok",
                CATEGORY);

            return hr;
        }

        // returns whether the (assumed) COM proxy could be released without error
        private static bool releaseComProxy(object scanEngine)
        {
            try
            {
                if (scanEngine != null && Marshal.IsComObject(scanEngine))
                {
                    Marshal.ReleaseComObject(scanEngine);
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(
                    "error Uninitializing Scan Engine...EXCEPTION[1]: " + e.Message,
                    CATEGORY);

                return false;
            }
        }

        private static uint nextScanEngineUsn()
        {
            uint usn = (uint)Interlocked.Increment(ref s_scanEngineUsnSeed);

            return usn == 0 ? (uint)Interlocked.Increment(ref s_scanEngineUsnSeed) : usn;
        }

        // One generation of the Scan Engine COM proxy plus its source context. Replacements
        // are created while retired instances are drained by their last in-flight scan.
        private sealed class EngineInstance
        {
            public readonly IScanEngine Engine;
            public readonly IPropertyBag Bag;
            public readonly uint Context;
            public readonly uint Usn;

            public int Users;
            public bool Retired;
            public bool TearDownClaimed;
            public bool Abandoned;   // given up on by a drain timeout

            public EngineInstance(IScanEngine engine, IPropertyBag bag, uint context, uint usn)
            {
                Engine = engine;
                Bag = bag;
                Context = context;
                Usn = usn;
            }
        }
    }
}
