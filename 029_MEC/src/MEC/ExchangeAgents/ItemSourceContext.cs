using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using CalnoNor;

namespace MEC.ExchangeAgents
{
    public class ItemSourceContext
    {
        public enum ErrorCodes : uint
        {
            S_OK = 0,
            E_FAIL = 0x80004005,
            EVENT_E_INTERNALEXCEPTION = 0x80040205,
            RPC_E_SERVERFAULT = 0x80010105,
            RPC_E_DISCONNECTED = 0x80010108,
            RPC_S_SERVER_UNAVAILABLE = 0x800706BA,
            RPC_S_CALL_FAILED = 0x800706BE,
            RPC_S_CALL_FAILED_DNE = 0x800706BF,/* remote procedure call failed and did not execute */
        };

        private const string CATEGORY = "LandetroAvRoutingAgent";

        // Scan engine creation is retried with a short backoff so a transient failure
        // does not leave the context without an engine.
        private const int ScanEngineCreateAttempts = 3;
        private const int ScanEngineCreateRetryDelayMs = 250; // between attempts, scaled by attempt number
        private const int ScanEngineCreateFailureCacheMs = 2000; // after a recent failure only a single attempt is made

        /// <summary>
        /// Bound on the wait for scans still running on retired engine instances before
        /// a new instance is initialized.
        /// </summary>
        private const int ScanEngineDrainTimeoutMs = 20000;

        /// <summary>
        /// Bounds the outer re-acquire loop.
        /// </summary>
        private const int ScanEngineAcquireAttempts = 3;

        // Instance serial number, written next to every engine log line.
        private static int s_scanEngineUsnSeed;

        private readonly ScanEngineFactory m_scanEngineFactory;
        private IPropertyBag m_SEPropertyBag;
        private EngineInstance m_current;
        private bool m_shutdown;

        // Number of claimed instances whose Uninit is still running.
        private int m_tearingDown;
        private uint m_lastCreateFailureHr;
        private long m_lastCreateFailureTicks;

        private readonly object m_stateLock = new object();
        private readonly object m_createLock = new object();
        private readonly List<EngineInstance> m_retired = new List<EngineInstance>();

        /// <summary>
        /// Creates the scan engine; can be replaced, e.g. by unit tests.
        /// </summary>
        public delegate IScanEngine ScanEngineFactory();

        public ItemSourceContext() : this(null)
        {
        }

        public ItemSourceContext(ScanEngineFactory scanEngineFactory)
        {
            m_scanEngineFactory = scanEngineFactory ?? CreateScanEngineComObject;
            Trace.WriteLine("ItemSourceContext()", CATEGORY);
        }

        private static IScanEngine CreateScanEngineComObject()
        {
            return new ScanEngineClass();
        }

        public static bool FAILED(uint code)
        {
            return (0x80000000 == (code & 0x80000000));
        }

        public uint initItemSourceContext(IPropertyBag pBag)
        {
            Trace.WriteLine("initItemSourceContext()", CATEGORY);

            lock (m_stateLock)
            {
                m_SEPropertyBag = pBag;
                m_shutdown = false;
                // A failure recorded earlier must not limit the first attempt.
                m_lastCreateFailureTicks = 0;
            }

            return ensureScanEngine();
        }

        public uint uninitItemSourceContext()
        {
            Trace.WriteLine("uninitItemSourceContext()", CATEGORY);

            List<EngineInstance> toTearDown = new List<EngineInstance>();

            int scansStillRunning = 0;

            lock (m_stateLock)
            {
                m_shutdown = true;
                Monitor.PulseAll(m_stateLock); // wake acquires blocked on a drain

                if (m_current != null)
                {
                    m_current.Retired = true;
                    m_retired.Add(m_current);
                    m_current = null;
                }

                // Instances still in use are torn down by their last releaser.
                scansStillRunning = claimDrainedLocked(toTearDown);
            }

            if (scansStillRunning > 0)
            {
                Trace.WriteLine("Uninitializing Scan Engine...deferred, " + scansStillRunning +
                    " scan(s) still in progress", CATEGORY);
            }

            uint overall = 0;
            foreach (EngineInstance instance in toTearDown)
            {
                uint hr = tearDownAndFinish(instance);
                if (FAILED(hr))
                {
                    overall = hr;
                }
            }
            return overall;
        }

        public uint processItem(
            System.Runtime.InteropServices.ComTypes.IStream pProperties,
            System.Runtime.InteropServices.ComTypes.IStream pRawData,
            out uint pFlags)
        {
            Trace.WriteLine("processItem", CATEGORY);

            pFlags = 0;

            uint hrgen;
            EngineInstance inst = acquireScanEngine(out hrgen);
            if (inst == null)
            {
                Trace.WriteLine("error getScanEngine...FAILED: " + hrgen.ToString("X"), CATEGORY);
                return hrgen;
            }

            uint hr;

            try
            {
                hr = scanItem(inst, pProperties, pRawData, true, out pFlags);

                if (isScanEngineOutage(hr))
                {
                    Trace.WriteLine("error Failure reported,Scan Engine possibly unavailable "
                        + hr.ToString("X"), CATEGORY);
                    Trace.WriteLine("Restarting Scan Engine...", CATEGORY);

                    // Captured before the release below, which may tear this instance down.
                    uint scanHr = hr;

                    pFlags = 0;

                    // Retire the failed instance; it is torn down once no scan uses it.
                    EngineInstance bad = inst;
                    inst = null;
                    try
                    {
                        retireScanEngine(bad);
                    }
                    finally
                    {
                        releaseScanEngine(bad);
                    }

                    uint restartHr = ensureScanEngine();
                    if (FAILED(restartHr))
                    {
                        Trace.WriteLine("error Restarting Scan Engine...FAILED: " + restartHr.ToString("X"), CATEGORY);
                        return restartHr;
                    }
                    Trace.WriteLine("Restarting Scan Engine...ok", CATEGORY);

                    // A message the failed scan already modified is not scanned again.
                    if (!canRescan(pRawData))
                    {
                        Trace.WriteLine("error Scanning...not retried, the failed scan had already modified the message: "
                            + scanHr.ToString("X"), CATEGORY);
                        return scanHr;
                    }

                    uint retryHrgen;
                    inst = acquireScanEngine(out retryHrgen);
                    if (inst == null)
                    {
                        Trace.WriteLine("error Restarting Scan Engine...Scan Engine not available after restart: "
                            + retryHrgen.ToString("X"), CATEGORY);
                        return retryHrgen;
                    }

                    // The scanner reads this stream forward from its current position, which
                    // the failed scan has advanced: without the rewind the retry would see
                    // nothing of the message.
                    try
                    {
                        pRawData.Seek(0, 0, System.IntPtr.Zero);
                    }
                    catch (System.Exception ex)
                    {
                        Trace.WriteLine("error Scanning...not retried, cannot rewind the message: " + ex.Message, CATEGORY);
                        return scanHr;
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

        /// <summary>
        /// Drives one Scan. A COM failure returns its HRESULT; any other exception is mapped
        /// to an error code, on the first attempt to one that triggers an engine restart.
        /// </summary>
        private static uint scanItem(EngineInstance inst,
            System.Runtime.InteropServices.ComTypes.IStream pProperties,
            System.Runtime.InteropServices.ComTypes.IStream pRawData, bool firstAttempt, out uint pFlags)
        {
            pFlags = 0;
            try
            {
                Trace.WriteLine("ItemSourceContext::processItem,Scanning"
                    + (firstAttempt ? "" : "[2]") + "...", CATEGORY);
                inst.Engine.Scan(pProperties, pRawData, inst.Context, ref pFlags);
                return (uint)ErrorCodes.S_OK;
            }
            catch (COMException ex)
            {
                return (uint)ex.ErrorCode;
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("error ItemSourceContext::processItem,Scanning"
                    + (firstAttempt ? "[1]" : "[2]") + "...EXCEPTION: " + ex.ToString(), CATEGORY);
                return (uint)(firstAttempt
                    ? ErrorCodes.RPC_E_SERVERFAULT          // retried with a fresh engine
                    : ErrorCodes.EVENT_E_INTERNALEXCEPTION);
            }
        }

        private static bool isScanEngineOutage(uint hr)
        {
            return hr == (uint)ErrorCodes.RPC_S_SERVER_UNAVAILABLE
                || hr == (uint)ErrorCodes.RPC_S_CALL_FAILED_DNE
                || hr == (uint)ErrorCodes.RPC_S_CALL_FAILED
                || hr == (uint)ErrorCodes.RPC_E_DISCONNECTED
                || hr == (uint)ErrorCodes.RPC_E_SERVERFAULT;
        }

        /// <summary>
        /// False only for a stream that reports it has been written to.
        /// </summary>
        private static bool canRescan(System.Runtime.InteropServices.ComTypes.IStream pRawData)
        {
            MEC.ExchangeAgents.Base.IRescannableStream rescannable =
                pRawData as MEC.ExchangeAgents.Base.IRescannableStream;
            return rescannable == null || !rescannable.HasBeenWrittenTo;
        }

        /// <summary>
        /// Acquires an in-flight ref on the current instance, creating one if there is none.
        /// </summary>
        private EngineInstance acquireScanEngine(out uint hrgen)
        {
            hrgen = (uint)ErrorCodes.E_FAIL;

            // Each pass either takes a ref or creates an instance; the loop is bounded.
            for (int pass = 1; pass <= ScanEngineAcquireAttempts; pass++)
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
                // Current now exists; loop to take a ref on it.
            }

            Trace.WriteLine("error getScanEngine...no Scan Engine instance after "
                + ScanEngineAcquireAttempts + " attempts", CATEGORY);
            hrgen = (uint)ErrorCodes.E_FAIL;
            return null;
        }

        /// <summary>
        /// Releases an in-flight ref taken by acquireScanEngine. A retired instance that is
        /// now unused is torn down.
        /// </summary>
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

        /// <summary>
        /// Retires an instance so no new refs are taken on it. Only one caller wins the
        /// retire; the rest find the flag already set.
        /// </summary>
        private void retireScanEngine(EngineInstance inst)
        {
            string logMessage;
            lock (m_stateLock)
            {
                if (inst.Retired)
                {
                    logMessage = "ItemSourceContext::initScanEngine,Scan Engine restarted by another thread";
                }
                else
                {
                    inst.Retired = true;
                    if (object.ReferenceEquals(m_current, inst))
                    {
                        m_current = null;
                    }
                    m_retired.Add(inst);
                    logMessage = "Scan Engine instance (USN " + inst.Usn + ") retired, "
                        + inst.Users + " scan(s) still using it";
                }
            }

            Trace.WriteLine(logMessage, CATEGORY);
        }

        /// <summary>
        /// Marks an instance for out-of-lock teardown if it is retired and unused. Caller
        /// holds <see cref="m_stateLock"/>.
        /// </summary>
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

        /// <summary>
        /// Claims every retired instance that has drained and returns how many scans still
        /// run on the others. Caller holds <see cref="m_stateLock"/>.
        /// </summary>
        private int claimDrainedLocked(List<EngineInstance> toTearDown)
        {
            int scansStillRunning = 0;
            foreach (EngineInstance other in m_retired.ToArray())
            {
                if (claimTearDownLocked(other))
                {
                    toTearDown.Add(other);
                }
                else if (!other.Abandoned)
                {
                    scansStillRunning += other.Users;
                }
            }

            return scansStillRunning;
        }

        /// <summary>
        /// Ensures a current instance exists. Creation is serialized by createLock. Drained
        /// instances are torn down first, with a bounded wait for scans still running;
        /// after a recent failure only a single creation attempt is made.
        /// </summary>
        private uint ensureScanEngine()
        {
            lock (m_createLock)
            {
                List<EngineInstance> toTearDown = new List<EngineInstance>();
                bool shutdown = false;
                int attempts = ScanEngineCreateAttempts;
                int scansStillRunning = 0;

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

                IPropertyBag bag;

                try
                {
                    lock (m_stateLock)
                    {
                        if (m_lastCreateFailureTicks != 0)
                        {
                            long elapsedMs = (DateTime.UtcNow.Ticks - m_lastCreateFailureTicks) / TimeSpan.TicksPerMillisecond;
                            if (elapsedMs < ScanEngineCreateFailureCacheMs)
                            {
                                attempts = 1;
                            }
                        }

                        bag = m_SEPropertyBag;

                        // Wait for scans on retired instances and for running Uninits to finish.
                        long deadline = DateTime.UtcNow.Ticks + ScanEngineDrainTimeoutMs * TimeSpan.TicksPerMillisecond;
                        while (true)
                        {
                            scansStillRunning = claimDrainedLocked(toTearDown);
                            int tearingDown = m_tearingDown - toTearDown.Count;
                            if ((scansStillRunning == 0 && tearingDown == 0) || m_shutdown)
                            {
                                break;
                            }
                            if (DateTime.UtcNow.Ticks >= deadline)
                            {
                                foreach (EngineInstance old in m_retired)
                                {
                                    old.Abandoned = true;
                                }
                                break;
                            }
                            Monitor.Wait(m_stateLock, 100);
                        }
                        shutdown = m_shutdown;
                    }
                }
                catch (System.Exception)
                {
                    foreach (EngineInstance late in toTearDown)
                    {
                        tearDownAndFinish(late);
                    }
                    throw;
                }

                // Uninit outside the state lock.
                foreach (EngineInstance tearDown in toTearDown)
                {
                    tearDownAndFinish(tearDown);
                }

                if (shutdown)
                {
                    Trace.WriteLine("error Initializing Scan Engine...FAILED: item source context is shut down", CATEGORY);
                    return (uint)ErrorCodes.E_FAIL;
                }

                if (scansStillRunning > 0)
                {
                    Trace.WriteLine("Initializing Scan Engine...while " + scansStillRunning +
                        " scan(s) still use a retired instance (drain timeout)", CATEGORY);
                }

                EngineInstance instance;
                uint hr = createScanEngine(bag, attempts, out instance);
                if (FAILED(hr))
                {
                    lock (m_stateLock)
                    {
                        m_lastCreateFailureHr = hr;
                        m_lastCreateFailureTicks = DateTime.UtcNow.Ticks;
                    }
                    return hr;
                }

                // Publish unless shut down meanwhile or a current instance already exists.
                lock (m_stateLock)
                {
                    m_lastCreateFailureTicks = 0;
                    if (!m_shutdown && m_current == null)
                    {
                        m_current = instance;
                        return (uint)ErrorCodes.S_OK;
                    }
                }

                // Not published: discard the instance just initialized.
                instance.Retired = true;
                bool selfClaim;
                lock (m_stateLock)
                {
                    selfClaim = claimTearDownLocked(instance);
                }
                if (selfClaim)
                {
                    tearDownAndFinish(instance);
                }

                return (uint)ErrorCodes.E_FAIL;
            }
        }

        private uint createScanEngine(IPropertyBag bag, int attempts, out EngineInstance inst)
        {
            inst = null;
            uint hr = (uint)ErrorCodes.E_FAIL;

            System.Diagnostics.Debug.Assert((bag != null), "bag==null");

            IScanEngine scanEngine = null;

            Trace.WriteLine("Initializing Scan Engine...", CATEGORY);

            for (int attempt = 1; attempt <= attempts && scanEngine == null; attempt++)
            {
                try
                {
                    scanEngine = m_scanEngineFactory();

                    if (scanEngine == null)
                    {
                        hr = (uint)ErrorCodes.E_FAIL;
                    }
                }
                catch (COMException ex)
                {
                    hr = (uint)ex.ErrorCode;
                    Trace.WriteLine("error Initializing Scan Engine...COMException: "
                        + ex.Message + " (attempt " + attempt + " of " + attempts + ")", CATEGORY);
                }
                catch (System.Exception ex)
                {
                    hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
                    Trace.WriteLine("error Initializing Scan Engine...EXCEPTION: "
                        + ex.ToString(), CATEGORY);
                    break;
                }

                if (scanEngine == null && attempt < attempts)
                {
                    System.Threading.Thread.Sleep(ScanEngineCreateRetryDelayMs * attempt);
                }
            }

            if (scanEngine == null)
            {
                Trace.WriteLine("error Initializing Scan Engine...FAILED to instantiate: " + hr.ToString("X"), CATEGORY);
                return hr;
            }

            uint context = 0;

            try
            {
                scanEngine.Init(bag, ref context);
            }
            catch (COMException ex)
            {
                hr = (uint)ex.ErrorCode;
                Trace.WriteLine("error Initializing Scan Engine...Init COMException: " + ex.Message, CATEGORY);
                releaseComProxy(scanEngine);
                return hr;
            }
            catch (System.Exception ex)
            {
                hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
                Trace.WriteLine("error Initializing Scan Engine...Init EXCEPTION: " + ex.ToString(), CATEGORY);
                releaseComProxy(scanEngine);
                return hr;
            }

            Debug.Assert((context != 0), "context==0");

            inst = new EngineInstance(scanEngine, bag, context, nextScanEngineUsn());

            Trace.WriteLine("ItemSourceContext::initScanEngine,__initScanEngine...ok (USN " + inst.Usn + ")", CATEGORY);
            return (uint)ErrorCodes.S_OK;
        }

        /// <summary>
        /// Wraps tearDownScanEngine so that a thrown failure still releases the
        /// teardown count - a leaked count would block every future Init.
        /// </summary>
        private uint tearDownAndFinish(EngineInstance inst)
        {
            try
            {
                return tearDownScanEngine(inst);
            }
            catch (System.Exception)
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

        private uint tearDownScanEngine(EngineInstance inst)
        {
            uint hr = 0;
            Trace.WriteLine("Uninitializing Scan Engine... (USN " + inst.Usn + ")", CATEGORY);

            try
            {
                inst.Engine.Uninit(inst.Bag, inst.Context);
            }
            catch (COMException ex)
            {
                hr = (uint)ex.ErrorCode;
                Trace.WriteLine("error Uninitializing Scan Engine...COMException: " + ex.Message, CATEGORY);
            }
            catch (System.Exception ex)
            {
                hr = (uint)ErrorCodes.E_FAIL;
                Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[2]: " + ex.ToString(), CATEGORY);
            }

            if (!releaseComProxy(inst.Engine))
            {
                hr = (uint)ErrorCodes.E_FAIL;
            }

            Trace.WriteLine("ItemSourceContext::uninitScanEngine,...ok", CATEGORY);
            return hr;
        }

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
            catch (System.Exception ex)
            {
                Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[1]: " + ex.Message, CATEGORY);
                return false;
            }
        }

        private static uint nextScanEngineUsn()
        {
            uint usn = (uint)Interlocked.Increment(ref s_scanEngineUsnSeed);
            // Skip 0 on wrap-around.
            return usn != 0 ? usn : (uint)Interlocked.Increment(ref s_scanEngineUsnSeed);
        }

        /// <summary>
        /// One initialized scan engine and its context. Retired and Users==0 means it is
        /// Uninited outside the lock; Abandoned marks a retired instance the drain wait
        /// gave up on.
        /// </summary>
        private sealed class EngineInstance
        {
            public readonly IScanEngine Engine;
            public readonly IPropertyBag Bag;
            public readonly uint Context;
            public readonly uint Usn;
            public int Users;
            public bool Retired;
            public bool TearDownClaimed;
            public bool Abandoned;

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
