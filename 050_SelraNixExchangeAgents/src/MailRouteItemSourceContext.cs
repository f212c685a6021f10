using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using GFISCANSLib;
using MEC.ExchangeAgents.Base;

namespace SelraNix.ExchangeAgents
{
    public class MailRouteItemSourceContext
    {
        #region Constants

        private const string CATEGORY = "FenroTia";

        // Context-creation retry: a few attempts with a linear back-off ride out a scan engine server
        // that is still starting up.
        private const int ScanEngineCreateAttempts = 3;
        private const int ScanEngineCreateRetryDelayMs = 250;

        // How long a creation failure (every bounded retry exhausted) short-circuits further
        // instantiations to a single attempt. Stops a steady mail flow from each paying the full retry
        // budget; the next creation after this window gets a clean retry budget again.
        private const int ScanEngineCreateFailureCacheMs = 2000;

        // Max wait for items still scanning on retired instances to finish before a new instance is
        // created. On timeout the stale instances are abandoned rather than uninited (see Abandoned).
        private const int ScanEngineDrainTimeoutMs = 20000;
        private const int ScanEngineAcquireAttempts = 3;

        #endregion

        // Context-instance identity (USN): tags every context instance so log lines can tell instances apart.
        private static int s_scanEngineUsnSeed;

        #region Fields

        private readonly MailRouteWrapperFactory m_wrapperFactory;
        private EngineInstance m_current;
        private bool m_shutdown;
        private int m_tearingDown;
        private uint m_lastCreateFailureHr;
        private long m_lastCreateFailureTicks;

        private readonly object m_stateLock = new object();
        private readonly object m_createLock = new object();
        private readonly object m_tearDownLock = new object();
        private readonly List<EngineInstance> m_retired = new List<EngineInstance>();

        #endregion

        #region Public Enumerations

        /// <summary>
        /// Error codes
        /// </summary>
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

        /// <summary>
        /// SINK_CONTROL enum (Win32 and COM)
        /// </summary>
        public enum SINK_CONTROL : uint
        {
            SINK_CONTROL_NONE = 0,
            SINK_CONTROL_DELETE = 0x00000002,
            SINK_CONTROL_MODIFY = 0x00000008,
            SINK_CONTROL_NONDR = 0x00000010,
            SINK_CONTROL_MODIFY_RECIPS = 0x00000080,
            SINK_CONTROL_STAMPSCL = 0x00000100
        }

        /// <summary>
        /// FLAGS_PROCESS_RECIPIENTS enum (Win32 and COM)
        /// </summary>
        public enum FLAGS_PROCESS_RECIPIENTS : uint
        {
            list_no_further_action = 0x00000000,
            list_inspect = 0x00000001,
            message_process = 0x00000002
        }

        /// <summary>
        /// FLAGS_RECIPIENT enum (Win32 and COM)
        /// </summary>
        public enum FLAGS_RECIPIENT : uint
        {
            rcpt_no_further_action = 0x00000000,
            rcpt_type_smtp = 0x00000001,
            rcpt_type_exch = 0x00000002,
            rcpt_action_remove = 0x00000010,
            rcpt_action_submit_to_listserv = 0x00000020
        }

        /// <summary>
        /// MAIL_ROUTE_RECIPIENT struct (COM compatable)
        /// </summary>
        public struct RECIPIENT
        {
            public string address;
            public uint flag;
        };

        /// <summary>A recipient's flags as the agent hands them in and reads them back.</summary>
        public enum RECIPIENTFLAGS : uint
        {
            RECIPIENT_FLAG_NEW = FLAGS_RECIPIENT.rcpt_type_smtp,
            RECIPIENT_STRIP = FLAGS_RECIPIENT.rcpt_action_remove
        }

        /// <summary>The result flags of processItem.</summary>
        public enum ContextFlags : uint
        {
            CF_STRIP_MESSAGE = SINK_CONTROL.SINK_CONTROL_MODIFY_RECIPS,
            CF_DELETE_MESSAGE = SINK_CONTROL.SINK_CONTROL_DELETE
        }

        #endregion

        // Creation factory for the per-context gfiscan instance (keeps this class testable away from COM).
        public delegate IMailRouteWrapper MailRouteWrapperFactory();

        #region Constructor/destructor

        public MailRouteItemSourceContext()
            : this(null)
        {
        }

        public MailRouteItemSourceContext(MailRouteWrapperFactory wrapperFactory)
        {
            m_wrapperFactory = wrapperFactory ?? CreateMailRouteWrapperComObject;
            Trace.WriteLine("MailRouteItemSourceContext()", CATEGORY);
        }

        private static IMailRouteWrapper CreateMailRouteWrapperComObject()
        {
            return new MailRouteWrapperClass();
        }

        #endregion

        public static bool FAILED(uint code)
        {
            return (code & 0x80000000) == 0x80000000;
        }

        public uint initItemSourceContext()
        {
            Trace.WriteLine("MailRouteItemSourceContext::initItemSourceContext()", CATEGORY);

            lock (m_stateLock)
            {
                m_shutdown = false;
                m_lastCreateFailureTicks = 0;
            }

            return ensureScanEngine();
        }

        /// <summary>
        /// Shuts the context down. Instances still in use by in-flight item scans are not torn down here -
        /// the last scan's release tears them down.
        /// This method is reentrant
        /// </summary>
        /// <returns>0 if the Scan Engine could be uninitialized and released, an error code otherwise</returns>
        public uint uninitItemSourceContext()
        {
            Trace.WriteLine("MailRouteItemSourceContext::uninitItemSourceContext()", CATEGORY);

            List<EngineInstance> doneNow = new List<EngineInstance>();

            int inUse;
            lock (m_stateLock)
            {
                m_shutdown = true;
                Monitor.PulseAll(m_stateLock);

                if (m_current != null)
                {
                    // In-flight scans tear the instance down on their last release.
                    m_current.Retired = true;
                    m_retired.Add(m_current);
                    m_current = null;
                }

                inUse = claimDrainedLocked(doneNow);
            }

            if (inUse > 0)
            {
                Trace.WriteLine("Uninitializing Scan Engine...deferred, " + inUse + " item(s) still in progress", CATEGORY);
            }

            // Instances no in-flight scan uses tear down inline

            uint latestHr = 0;
            foreach (EngineInstance inst in doneNow)
            {
                uint teardownHr = tearDownAndFinish(inst);
                if (FAILED(teardownHr))
                {
                    latestHr = teardownHr;
                }
            }

            return latestHr;
        }

        /// <summary>
        /// Processes a mail item with error retry.
        /// Pins the Scan Engine instance for the whole attempt, so a concurrent restart or
        /// shutdown cannot tear it down from under the in-flight MailRoute object.
        /// </summary>
        /// <returns>0 on success, else an error code</returns>
        public uint processItem(string sender, ArrayList recipients, IStream pRawData, out uint pFlags)
        {
            Trace.WriteLine("MailRouteItemSourceContext::processItem", CATEGORY);

            pFlags = 0;

            uint code;
            EngineInstance inst = acquireScanEngine(out code);
            if (inst == null)
            {
                Trace.WriteLine("error getScanEngine...FAILED: " + code.ToString("X"), CATEGORY);
                return code;
            }

            object[] recipientsSnapshot = recipients != null ? recipients.ToArray() : null;

            try
            {
                code = processWithContext(inst, sender, recipients, pRawData, true, out pFlags);

                if (isScanEngineOutage(code))
                {
                    Trace.WriteLine("error Failure reported,Scan Engine possibly unavailable " + code.ToString("X"), CATEGORY);
                    Trace.WriteLine("Restarting Scan Engine...", CATEGORY);

                    uint failureHr = code;
                    pFlags = 0;
                    restoreRecipients(recipients, recipientsSnapshot);

                    // Retire the instance whose context this scan just lost. The teardown is deferred
                    // until every user has released it.
                    // Release our pin after retire so a possibly-last user redeems the retired instance.
                    EngineInstance usedInst = inst;
                    inst = null;

                    try
                    {
                        retireScanEngine(usedInst);
                    }
                    finally
                    {
                        releaseScanEngine(usedInst);
                    }

                    uint restartHr = ensureScanEngine();
                    if (FAILED(restartHr))
                    {
                        Trace.WriteLine("error Restarting Scan Engine...FAILED: " + restartHr.ToString("X"), CATEGORY);
                        return restartHr;
                    }
                    Trace.WriteLine("Restarting Scan Engine...ok", CATEGORY);

                    // A scan that failed part way may already have consumed or changed the message.
                    if (!canRescan(pRawData))
                    {
                        Trace.WriteLine("error Scanning...not retried, the failed scan had already modified the message: " + failureHr.ToString("X"), CATEGORY);
                        return failureHr;
                    }

                    inst = acquireScanEngine(out code);
                    if (inst == null)
                    {
                        Trace.WriteLine("error Restarting Scan Engine...Scan Engine not available after restart: " + code.ToString("X"), CATEGORY);
                        return code;
                    }

                    try
                    {
                        pRawData.Seek(0, (int)System.IO.SeekOrigin.Begin, System.IntPtr.Zero);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error Scanning...not retried, cannot rewind the message: " + e.Message, CATEGORY);
                        return failureHr;
                    }

                    code = processWithContext(inst, sender, recipients, pRawData, false, out pFlags);
                }
            }
            finally
            {
                if (inst != null)
                {
                    releaseScanEngine(inst);
                }
            }

            if (FAILED(code))
            {
                pFlags = 0;
                restoreRecipients(recipients, recipientsSnapshot);

                Trace.WriteLine("error Scanning...FAILED " + code.ToString("X"), CATEGORY);
            }
            else
            {
                Trace.WriteLine("ScanResult " + pFlags, CATEGORY);
            }

            return code;
        }

        private static void restoreRecipients(ArrayList recipients, object[] snapshot)
        {
            if (recipients == null || snapshot == null)
            {
                return;
            }

            recipients.Clear();
            recipients.AddRange(snapshot);
        }

        /// <summary>
        /// Runs one scan pass with a fresh gfiscan wrapper bound to the acquired engine context,
        /// releasing the wrapper's COM proxy on every exit path.
        /// </summary>
        private uint processWithContext(EngineInstance inst, string sender, ArrayList recipients, IStream pRawData, bool firstAttempt, out uint pFlags)
        {
            pFlags = 0;
            IMailRouteWrapper scanengine = null;

            try
            {
                Trace.WriteLine("MailRouteItemSourceContext::processItem,Scanning" + (firstAttempt ? "" : "[2]") + "...", CATEGORY);

                scanengine = m_wrapperFactory();
                if (scanengine == null)
                {
                    Trace.WriteLine("error MailRouteItemSourceContext::processItem,wrapper not created", CATEGORY);
                    return (uint)ErrorCodes.RPC_E_SERVERFAULT;
                }

                try
                {
                    scanengine.CreateMailRouteObject(inst.Context);
                }
                catch (Exception te)
                {
                    Trace.WriteLine("error MailRouteItemSourceContext::processItem,CreateMailRouteObject: " + te.Message, CATEGORY);
                    return (uint)ErrorCodes.RPC_E_SERVERFAULT;
                }

                return runMailRoute(scanengine, sender, recipients, pRawData, out pFlags);
            }
            catch (COMException com)
            {
                pFlags = 0;
                return (uint)com.ErrorCode;
            }
            catch (Exception e)
            {
                pFlags = 0;
                Trace.WriteLine("error MailRouteItemSourceContext::processItem,Scanning" + (firstAttempt ? "[1]" : "[2]") + "...EXCEPTION: " + e, CATEGORY);
                return firstAttempt
                    ? (uint)ErrorCodes.RPC_E_SERVERFAULT
                    : (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
            }
            finally
            {
                releaseComProxy(scanengine);
            }
        }

        /// <summary>
        /// Drives one MailRouteWrapper pass: set sender, add recipients, process, read back per-recipient
        /// responses. Always destroys the gfiscan object on the way out; returns the scan result code.
        /// </summary>
        private static uint runMailRoute(IMailRouteWrapper scanengine, string sender, ArrayList recipients, IStream pRawData, out uint pFlags)
        {
            pFlags = 0;

            try
            {
                scanengine.SetSender(sender, (uint)FLAGS_RECIPIENT.rcpt_type_smtp);

                foreach (object myRecipient in recipients)
                {
                    scanengine.AddRecipient(((RECIPIENT)myRecipient).address, ((RECIPIENT)myRecipient).flag);
                }

                uint code = 0;
                scanengine.ProcessRecipients(ref code);
                Trace.WriteLine("result: " + code, CATEGORY);

                if (code == (uint)FLAGS_PROCESS_RECIPIENTS.list_no_further_action)
                {
                    Trace.WriteLine("rcpt_no_further_action", CATEGORY);
                    return 0;
                }

                if (((uint)FLAGS_PROCESS_RECIPIENTS.message_process == (code & (uint)FLAGS_PROCESS_RECIPIENTS.message_process)))
                {
                    Trace.WriteLine("message_process", CATEGORY);

                    uint code2 = 0;
                    scanengine.ProcessMessage(pRawData, ref code2);
                    Trace.WriteLine("result2: " + code2, CATEGORY);

                    if ((uint)FLAGS_PROCESS_RECIPIENTS.message_process == (code2 & (uint)FLAGS_PROCESS_RECIPIENTS.message_process))
                    {
                        //message is unsafe
                        pFlags |= (uint)SINK_CONTROL.SINK_CONTROL_DELETE;
                    }
                }

                if (((uint)FLAGS_PROCESS_RECIPIENTS.list_inspect == (code & (uint)FLAGS_PROCESS_RECIPIENTS.list_inspect)))
                {
                    Trace.WriteLine("list_inspect", CATEGORY);
                    pFlags |= (uint)SINK_CONTROL.SINK_CONTROL_MODIFY_RECIPS;

                    for (int index = 0; index < recipients.Count; index++)
                    {
                        uint status = 0;
                        scanengine.GetRecipientFlags(Convert.ToUInt32(index), ref status);
                        Trace.WriteLine("[" + index + "]:" + status, CATEGORY);

                        RECIPIENT newRecipient;
                        newRecipient = (RECIPIENT)recipients[index];
                        newRecipient.flag = status;

                        recipients[index] = newRecipient;
                    }
                }

                return 0;
            }
            finally
            {
                try
                {
                    scanengine.DestroyMailRouteObject();
                }
                catch (Exception de)
                {
                    Trace.WriteLine("error MailRouteItemSourceContext::processItem,DestroyMailRouteObject: " + de.Message, CATEGORY);
                }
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
        /// Safe-rescan predicate: a retry is allowed unless the source stream reports that it has
        /// already been written to. Streams that do not implement IRescannableStream can always be rescanned.
        /// </summary>
        private static bool canRescan(IStream pRawData)
        {
            IRescannableStream guard = pRawData as IRescannableStream;
            return guard == null || !guard.HasBeenWrittenTo;
        }

        private EngineInstance acquireScanEngine(out uint hrgen)
        {
            hrgen = 0x80004005;

            for (int attempt = 1; attempt <= ScanEngineAcquireAttempts; attempt++)
            {
                lock (m_stateLock)
                {
                    if (m_current != null)
                    {
                        m_current.Users++;
                        hrgen = 0;
                        return m_current;
                    }

                    if (m_shutdown)
                    {
                        hrgen = 0x80004005;
                        return null;
                    }
                }

                hrgen = ensureScanEngine();
                if (FAILED(hrgen))
                {
                    return null;
                }
            }

            Trace.WriteLine("error getScanEngine...no Scan Engine instance after " + ScanEngineAcquireAttempts + " attempts", CATEGORY);
            hrgen = 0x80004005;
            return null;
        }

        private void releaseScanEngine(EngineInstance inst)
        {
            bool mustTearDown;

            lock (m_stateLock)
            {
                inst.Users--;
                mustTearDown = claimTearDownLocked(inst);
                Monitor.PulseAll(m_stateLock);
            }

            if (mustTearDown)
            {
                tearDownAndFinish(inst);
            }
        }

        private void retireScanEngine(EngineInstance inst)
        {
            string summary;

            lock (m_stateLock)
            {
                if (inst.Retired)
                {
                    summary = "MailRouteItemSourceContext::initScanEngine,Scan Engine restarted by another thread";
                }
                else
                {
                    inst.Retired = true;
                    if (m_current == inst)
                    {
                        m_current = null;
                    }
                    m_retired.Add(inst);

                    summary = "Scan Engine context (USN " + inst.Usn + ") retired, " + inst.Users + " item(s) still using it";
                }
            }

            Trace.WriteLine(summary, CATEGORY);
        }

        /// <summary>
        /// A retired context instance is torn down by its last user. Caller holds m_stateLock.
        /// </summary>
        private bool claimTearDownLocked(EngineInstance inst)
        {
            if (!inst.Retired || inst.Users != 0 || inst.TearDownClaimed)
            {
                return false;
            }

            inst.TearDownClaimed = true;
            m_retired.Remove(inst);
            m_tearingDown++;
            return true;
        }

        /// <summary>
        /// Claims every retired instance that has drained to zero users and counts the users that are
        /// still in flight. Caller holds m_stateLock.
        /// </summary>
        private int claimDrainedLocked(List<EngineInstance> toTearDown)
        {
            int inUse = 0;

            foreach (EngineInstance retiredInst in m_retired.ToArray())
            {
                if (claimTearDownLocked(retiredInst))
                {
                    toTearDown.Add(retiredInst);
                }
                else if (!retiredInst.Abandoned)
                {
                    inUse += retiredInst.Users;
                }
            }

            return inUse;
        }

        /// <summary>
        /// Brings the context onto a live gfiscan instance and publishes it. Concurrent callers are
        /// single-flighted by m_createLock, so the engine is instantiated (and any failure-cache window
        /// decided) exactly once per demand, not once per caller.
        /// </summary>
        private uint ensureScanEngine()
        {
            lock (m_createLock)
            {
                List<EngineInstance> toTearDown = new List<EngineInstance>();
                int inUse;
                int attempts = ScanEngineCreateAttempts;
                bool shutdown;

                // Single-flighted: whoever holds m_createLock either installs a live instance or fails,
                // so a current instance here is live and there is nothing to create.
                lock (m_stateLock)
                {
                    if (m_current != null)
                    {
                        return 0;
                    }

                    shutdown = m_shutdown;
                }

                if (shutdown)
                {
                    Trace.WriteLine("error Initializing Scan Engine...FAILED: item source context is shut down", CATEGORY);
                    return 0x80004005;
                }

                try
                {
                    lock (m_stateLock)
                    {
                        // A creation that just exhausted every bounded retry short-circuits this one
                        // to a single attempt for ScanEngineCreateFailureCacheMs
                        if (m_lastCreateFailureTicks != 0 && (DateTime.UtcNow.Ticks - m_lastCreateFailureTicks) / TimeSpan.TicksPerMillisecond < ScanEngineCreateFailureCacheMs)
                        {
                            attempts = 1;
                        }

                        // The pass re-runs until no retired instance is in use and no teardown is
                        // in progress, shutdown starts, or the drain limit is reached.
                        long drainLimitTicks = DateTime.UtcNow.Ticks + (ScanEngineDrainTimeoutMs * TimeSpan.TicksPerMillisecond);
                        while (true)
                        {
                            inUse = claimDrainedLocked(toTearDown);

                            if ((inUse == 0 && m_tearingDown == toTearDown.Count) || m_shutdown)
                            {
                                break;
                            }

                            if (DateTime.UtcNow.Ticks >= drainLimitTicks)
                            {
                                // Stale instances in use longer than the cap are abandoned: their late
                                // finishers only drop their proxy instead of uniniting under a running scan
                                foreach (EngineInstance stale in m_retired)
                                {
                                    stale.Abandoned = true;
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
                    // Claimed instances must not be stranded unreleased if the wait loop faults; the
                    // creation is then not attempted, but the drained instances are still cleaned up
                    foreach (EngineInstance drainedInst in toTearDown)
                    {
                        tearDownAndFinish(drainedInst);
                    }

                    throw;
                }

                foreach (EngineInstance inst in toTearDown)
                {
                    tearDownAndFinish(inst);
                }

                if (shutdown)
                {
                    Trace.WriteLine("error Initializing Scan Engine...FAILED: item source context is shut down", CATEGORY);
                    return 0x80004005;
                }

                if (inUse > 0)
                {
                    Trace.WriteLine("Initializing Scan Engine...while " + inUse + " item(s) still use a retired instance (drain timeout)", CATEGORY);
                }

                EngineInstance newInst = null;
                uint createHr = createScanEngine(attempts, out newInst);
                if (FAILED(createHr))
                {
                    lock (m_stateLock)
                    {
                        m_lastCreateFailureHr = createHr;
                        m_lastCreateFailureTicks = DateTime.UtcNow.Ticks;
                    }

                    return createHr;
                }

                lock (m_stateLock)
                {
                    m_lastCreateFailureTicks = 0;

                    if (!m_shutdown && m_current == null)
                    {
                        m_current = newInst;
                        return 0;
                    }
                }

                // Shutdown won the race against a fresh creation: tear the new instance down
                // instead of publishing it.
                newInst.Retired = true;

                bool mustTearDown;
                lock (m_stateLock)
                {
                    mustTearDown = claimTearDownLocked(newInst);
                }

                if (mustTearDown)
                {
                    tearDownAndFinish(newInst);
                }

                return 0x80004005;
            }
        }

        private uint createScanEngine(int attempts, out EngineInstance inst)
        {
            inst = null;
            uint latestHr = 0x80004005;
            IMailRouteWrapper engine = null;

            Trace.WriteLine("MailRouteItemSourceContext::__initScanEngine", CATEGORY);

            for (int attempt = 1; attempt <= attempts && engine == null; attempt++)
            {
                try
                {
                    engine = m_wrapperFactory();
                    if (engine == null)
                    {
                        latestHr = 0x80004005;
                    }
                }
                catch (COMException e)
                {
                    latestHr = (uint)e.ErrorCode;
                    Trace.WriteLine("error Initializing Scan Engine...COMException: " + e.Message + " (attempt " + attempt + " of " + attempts + ")", CATEGORY);
                }
                catch (Exception e)
                {
                    latestHr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
                    Trace.WriteLine("error Initializing Scan Engine...EXCEPTION: " + e, CATEGORY);
                    break;
                }

                // Give a starting scan engine server time to come up before retrying.
                if (engine == null && attempt < attempts)
                {
                    System.Threading.Thread.Sleep(ScanEngineCreateRetryDelayMs * attempt);
                }
            }

            if (engine == null)
            {
                Trace.WriteLine("error Initializing Scan Engine...FAILED to instantiate: " + latestHr.ToString("X"), CATEGORY);
                return latestHr;
            }

            uint context = 0;
            try
            {
                engine.Init(ref context);
            }
            catch (COMException e)
            {
                latestHr = (uint)e.ErrorCode;
                Trace.WriteLine("error Initializing Scan Engine...Init COMException: " + e.Message, CATEGORY);
                releaseComProxy(engine);
                return latestHr;
            }
            catch (Exception e)
            {
                latestHr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
                Trace.WriteLine("error Initializing Scan Engine...Init EXCEPTION: " + e, CATEGORY);
                releaseComProxy(engine);
                return latestHr;
            }

            inst = new EngineInstance(engine, context, nextScanEngineUsn());
            Trace.WriteLine("MailRouteItemSourceContext::initScanEngine,__initScanEngine...ok (USN " + inst.Usn + ")", CATEGORY);
            return 0;
        }

        private uint tearDownAndFinish(EngineInstance inst)
        {
            lock (m_tearDownLock)
            {
                try
                {
                    return tearDownScanEngine(inst);
                }
                catch (Exception)
                {
                    return 0x80004005;
                }
                finally
                {
                    finishTearDown(inst);
                }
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
            uint latestError = 0;

            bool lastInstance;
            lock (m_stateLock)
            {
                // Only the last remaining instance (no current, no other retired, only this teardown) may uninit.
                lastInstance = m_current == null && m_retired.Count == 0 && m_tearingDown == 1;
            }

            // Uninit the gfiscan context only for the last instance. Releasing the COM proxy further
            // down is always performed.
            if (lastInstance)
            {
                Trace.WriteLine("Uninitializing Scan Engine... (USN " + inst.Usn + ")", CATEGORY);
                try
                {
                    inst.Engine.Uninit(inst.Context);
                }
                catch (COMException e)
                {
                    latestError = (uint)e.ErrorCode;
                    Trace.WriteLine("error Uninitializing Scan Engine...COMException: " + e.Message, CATEGORY);
                }
                catch (Exception e)
                {
                    latestError = 0x80004005;
                    Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[2]: " + e, CATEGORY);
                }
            }
            else
            {
                Trace.WriteLine("Releasing retired Scan Engine instance (USN " + inst.Usn + ") without uninit, another instance still holds the context", CATEGORY);
            }

            if (!releaseComProxy(inst.Engine))
            {
                latestError = 0x80004005;
            }

            Trace.WriteLine("MailRouteItemSourceContext::uninitScanEngine,...ok", CATEGORY);
            return latestError;
        }

        private static bool releaseComProxy(object comObject)
        {
            try
            {
                if (comObject != null && Marshal.IsComObject(comObject))
                {
                    Marshal.ReleaseComObject(comObject);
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
            uint usn = unchecked((uint)Interlocked.Increment(ref s_scanEngineUsnSeed));

            // Wrap-around can land on 0; 0 is reserved to mean "no usn", so step over it
            return usn != 0 ? usn : unchecked((uint)Interlocked.Increment(ref s_scanEngineUsnSeed));
        }

        /// <summary>
        /// One published context instance: its gfiscan wrapper plus the context value it was created with.
        /// Retirement is never a release - a retired instance is torn down only when its last in-flight
        /// user has released it.
        /// </summary>
        private sealed class EngineInstance
        {
            public readonly IMailRouteWrapper Engine;
            public readonly uint Context;
            public readonly uint Usn;
            public int Users;
            public bool Retired;
            public bool TearDownClaimed;

            /// <summary>
            /// Set when a drain timeout gives up on this instance's in-flight scans; its users are then
            /// no longer counted as in use.
            /// </summary>
            public bool Abandoned;

            public EngineInstance(IMailRouteWrapper engine, uint context, uint usn)
            {
                Engine = engine;
                Context = context;
                Usn = usn;
            }
        }
    }
}
