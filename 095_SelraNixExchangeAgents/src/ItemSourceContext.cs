using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using MEC.ExchangeAgents.Base;
using Microsoft.Exchange.Data.Common;
using Microsoft.Exchange.Data.Transport.Email;
using Microsoft.Exchange.Data.Transport.Routing;
using LANDETROMailEssentials.Dkim;
using System.Xml.XPath; 

using GFISCANSLib;

namespace SelraNix.ExchangeAgents
{
	public class ItemSourceContext
	{
		private const string CATEGORY = "ZalmeZa";

		/// <summary>
		/// Scan Engine instantiation parameters. <see cref="createScanEngine"/>
		/// </summary>
		private const int ScanEngineCreateAttempts = 3;
		private const int ScanEngineCreateRetryDelayMs = 250;
		private const int ScanEngineCreateFailureCacheMs = 2000;
		private const int ScanEngineDrainTimeoutMs = 20000;
		private const int ScanEngineAcquireAttempts = 3;

		/// <summary>
		/// Identity counter for Scan Engine instances, shared by all item source contexts.
		/// </summary>
		private static int s_scanEngineUsnSeed;

		/// <summary>
		/// Indirection point for Scan Engine instantiation, replaceable in tests.
		/// </summary>
		private readonly ScanEngineFactory m_scanEngineFactory;

		public delegate IScanEngine ScanEngineFactory();

		private IPropertyBag m_SEPropertyBag;


		/// <summary>
		/// One Scan Engine COM proxy together with the context it was initialized with.
		/// Several scans may run concurrently on the same instance, hence the use count.
		///
		/// A retired instance is torn down - Uninit and release of the COM proxy - exactly
		/// once, by the thread that observes it retired without any remaining use.
		/// </summary>
		private sealed class EngineInstance
		{
			public readonly IScanEngine Engine;
			public readonly IPropertyBag Bag;
			public readonly uint Context;
			/// <summary>
			/// The instance's identity in traces, see <see cref="ItemSourceContext.nextScanEngineUsn"/>.
			/// </summary>
			public readonly uint Usn;
			public int Users;
			public bool Retired;
			public bool TearDownClaimed;
			// The last ensureScanEngine call gave up draining this instance while scans were
			// still using it. Its teardown then has to happen once <see cref="Users"/> reaches
			// zero (see releaseScanEngine), because the waiting call already returned.
			public bool Abandoned;

			public EngineInstance(IScanEngine engine, IPropertyBag bag, uint context, uint usn)
			{
				Engine = engine;
				Bag = bag;
				Context = context;
				Usn = usn;
			}
		}

		private EngineInstance m_current;
		private readonly object m_stateLock = new object();
		private readonly object m_createLock = new object();
		private readonly List<EngineInstance> m_retired = new List<EngineInstance>();
		private bool m_shutdown;
		/// <summary>
		/// Number of instances already claimed for teardown but not yet fully released by
		/// <see cref="tearDownAndFinish"/>. The drain condition in
		/// <see cref="ensureScanEngine"/> waits for this to fall to zero so that an instance
		/// can never be re-created while its previous incarnation is still being torn down.
		/// </summary>
		private int m_tearingDown;
		/// <summary>
		/// HRESULT and time of the last failed instantiation attempt. A recent failure limits
		/// the next instantiation to a single attempt instead of <see cref="ScanEngineCreateAttempts"/>.
		/// </summary>
		private uint m_lastCreateFailureHr;
		private long m_lastCreateFailureTicks;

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

		public enum ErrorCodes : uint
		{
			S_OK = 0,
			E_FAIL = 0x80004005,
			EVENT_E_INTERNALEXCEPTION = 0x80040205,
			RPC_E_SERVERFAULT = 0x80010105,
			RPC_E_DISCONNECTED = 0x80010108,
			RPC_S_SERVER_UNAVAILABLE = 0x800706BA,
			RPC_S_CALL_FAILED = 0x800706BE,
			RPC_S_CALL_FAILED_DNE = 0x800706BF
		};

		public static bool FAILED(uint code) 
		{ 
			return ((code & 0x80000000) == 0x80000000); 
		}


		public uint initItemSourceContext(IPropertyBag pBag)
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

		public uint uninitItemSourceContext()
		{
			Trace.WriteLine("uninitItemSourceContext()", CATEGORY);

			List<EngineInstance> toTearDown = new List<EngineInstance>();
			int drainedUses;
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

				drainedUses = claimDrainedLocked(toTearDown);
			}

			if (drainedUses > 0)
			{
				Trace.WriteLine("Uninitializing Scan Engine...deferred, " + drainedUses + " scan(s) still in progress", CATEGORY);
			}

			uint hrLast = (uint)ErrorCodes.S_OK;
			foreach (EngineInstance inst in toTearDown)
			{
				uint hr = tearDownAndFinish(inst);
				if (FAILED(hr))
					hrLast = hr;
			}
			return hrLast;
		}

        
		public uint processItem(System.Runtime.InteropServices.ComTypes.IStream pProperties, System.Runtime.InteropServices.ComTypes.IStream pRawData, out uint pFlags)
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

			uint hRes;
			try
			{
				hRes = scanItem(inst, pProperties, pRawData, true, out pFlags);

				// For hard failures by a dedicated Scan Engine COM proxy we want to restart
				// the proxy by uninitializing and re-initializing again to improve resilience
				// and keep filtering until we could find out what was the issue with the proxy
				// in the first place.
				// As long as the last hr is an RPC (at the transport layer) error.
				if (isScanEngineOutage(hRes))
				{
					Trace.WriteLine("error Failure reported,Scan Engine possibly unavailable " + hRes.ToString("X"), CATEGORY);
					Trace.WriteLine("Restarting Scan Engine...", CATEGORY);

					uint hrScanFailure = hRes;
					pFlags = 0;

					// Release this thread's hold before counting users: the Wait loop in
					// ensureScanEngine must not be blocked by our own use of the retired
					// instance. finally releases the new instance acquired by the rescan.
					EngineInstance failedInst = inst;
					inst = null;
					try
					{
						retireScanEngine(failedInst);
					}
					finally
					{
						releaseScanEngine(failedInst);
					}

					uint hrInit = ensureScanEngine();
					if (FAILED(hrInit))
					{
						Trace.WriteLine("error Restarting Scan Engine...FAILED: " + hrInit.ToString("X"), CATEGORY);
						return hrInit;
					}

					Trace.WriteLine("Restarting Scan Engine...ok", CATEGORY);

					// Safety: a Scan Engine failure after opening the item stream does
					// not imply nothing was done to the message - depending on how far
					// the scan got, it may have modified properties or the message
					// context already. Rescanning the same stream would then operate on
					// modified state, so only rescan if the stream itself reports it was
					// not written to.
					if (!canRescan(pRawData))
					{
						Trace.WriteLine("error Scanning...not retried, the failed scan had already modified the message: " + hrScanFailure.ToString("X"), CATEGORY);
						return hrScanFailure;
					}

					inst = acquireScanEngine(out hrgen);
					if (inst == null)
					{
						Trace.WriteLine("error Restarting Scan Engine...Scan Engine not available after restart: " + hrgen.ToString("X"), CATEGORY);
						return hrgen;
					}

					try
					{
						pRawData.Seek(0, 0, IntPtr.Zero);
					}
					catch (Exception e)
					{
						Trace.WriteLine("error Scanning...not retried, cannot rewind the message: " + e.Message, CATEGORY);
						return hrScanFailure;
					}

					hRes = scanItem(inst, pProperties, pRawData, false, out pFlags);
				}
			}
			finally
			{
				if (inst != null)
					releaseScanEngine(inst);
			}

			if (FAILED(hRes))
			{
				Trace.WriteLine("error Scanning...FAILED " + hRes.ToString("X"), CATEGORY);
				return hRes;
			}

			Trace.WriteLine("ScanResult " + pFlags, CATEGORY);
			return hRes;
		}

		private static uint scanItem(EngineInstance inst, System.Runtime.InteropServices.ComTypes.IStream pProperties, System.Runtime.InteropServices.ComTypes.IStream pRawData, bool firstAttempt, out uint pFlags)
		{
			pFlags = 0;
			try
			{
				Trace.WriteLine("ItemSourceContext::processItem,Scanning" + (firstAttempt ? "" : "[2]") + "...", CATEGORY);
				inst.Engine.Scan(pProperties, pRawData, inst.Context, ref pFlags);
				return (uint)ErrorCodes.S_OK;
			}
			catch (COMException comEx)
			{
				return (uint)comEx.ErrorCode;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error ItemSourceContext::processItem,Scanning" + (firstAttempt ? "[1]" : "[2]") + "...EXCEPTION: " + e.ToString(), CATEGORY);
				return (uint)(firstAttempt ? ErrorCodes.RPC_E_SERVERFAULT : ErrorCodes.EVENT_E_INTERNALEXCEPTION);
			}
		}

		/// <summary>
		/// HRESULTs that indicate the engine itself went away, as opposed to an error inside
		/// the message: RPC transport errors or a terminated COM server.
		/// </summary>
		private static bool isScanEngineOutage(uint hr)
		{
			return hr == (uint)ErrorCodes.RPC_S_CALL_FAILED_DNE
				|| hr == (uint)ErrorCodes.RPC_S_CALL_FAILED
				|| hr == (uint)ErrorCodes.RPC_S_SERVER_UNAVAILABLE
				|| hr == (uint)ErrorCodes.RPC_E_DISCONNECTED
				|| hr == (uint)ErrorCodes.RPC_E_SERVERFAULT;
		}

		private static bool canRescan(System.Runtime.InteropServices.ComTypes.IStream pRawData)
		{
			IRescannableStream rescannable = pRawData as IRescannableStream;
			return rescannable == null || !rescannable.HasBeenWrittenTo;
		}

		/// <summary>
		/// Takes a use on the current Scan Engine instance, creating one first if there is
		/// none. Fails once the context has shut down or no instance could be obtained
		/// after <see cref="ScanEngineAcquireAttempts"/> attempts.
		/// </summary>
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

			Trace.WriteLine("error getScanEngine...no Scan Engine instance after " + ScanEngineAcquireAttempts + " attempts", CATEGORY);
			hrgen = (uint)ErrorCodes.E_FAIL;
			return null;
		}

		private void releaseScanEngine(EngineInstance inst)
		{
			bool doTearDown;
			lock (m_stateLock)
			{
				inst.Users--;
				doTearDown = claimTearDownLocked(inst);
				Monitor.PulseAll(m_stateLock);
			}
			if (doTearDown)
				tearDownAndFinish(inst);
		}

		private void retireScanEngine(EngineInstance inst)
		{
			string traceMessage;
			lock (m_stateLock)
			{
				if (inst.Retired)
				{
					// Another thread restarted the engine first.
					traceMessage = "ItemSourceContext::initScanEngine,Scan Engine restarted by another thread";
				}
				else
				{
					inst.Retired = true;
					if (object.ReferenceEquals(m_current, inst))
						m_current = null;
					m_retired.Add(inst);
					traceMessage = "Scan Engine instance (USN " + inst.Usn + ") retired, " + inst.Users + " scan(s) still using it";
				}
			}
			Trace.WriteLine(traceMessage, CATEGORY);
		}

		/// <summary>
		/// Decides whether the calling thread is the one that tears down a retired instance.
		/// Must be called with the state lock held; exactly one caller ever gets true.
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
		/// Claims every retired instance whose last use is gone. Instances still in use by
		/// scanning threads are left in the retired list, to be claimed by releaseScanEngine
		/// when their last use ends.
		/// Must be called with the state lock held; the number of scans still using
		/// instances that are not abandoned is returned so callers can decide to wait for them.
		/// </summary>
		private int claimDrainedLocked(List<EngineInstance> toTearDown)
		{
			int deferred = 0;
			foreach (EngineInstance inst in m_retired.ToArray())
			{
				if (claimTearDownLocked(inst))
				{
					toTearDown.Add(inst);
				}
				else if (!inst.Abandoned)
				{
					deferred += inst.Users;
				}
			}
			return deferred;
		}

		/// <summary>
		/// Ensures the item source context holds a live Scan Engine instance, creating one
		/// if the context was never initialized or its last instance was retired.
		/// The create lock admits one creator at a time.
		///
		/// Retired instances are drained before a new one is created. If draining takes too
		/// long, the stalled instances are abandoned and the new instance is created anyway;
		/// releaseScanEngine tears an abandoned instance down when its last use is gone.
		/// </summary>
		private uint ensureScanEngine()
		{
			lock (m_createLock)
			{
				IPropertyBag bag;
				List<EngineInstance> toTearDown = new List<EngineInstance>();
				int deferred;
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

				try
				{
					lock (m_stateLock)
					{
						if (m_lastCreateFailureTicks != 0)
						{
							long elapsedMs = (DateTime.UtcNow.Ticks - m_lastCreateFailureTicks) / TimeSpan.TicksPerMillisecond;
							if (elapsedMs < ScanEngineCreateFailureCacheMs)
								attempts = 1;
						}

						bag = m_SEPropertyBag;

						// Wait for the remaining uses and the teardown of retired instances to
						// finish, so that a re-created instance never overlaps with the
						// disposal of its predecessor.
						long drainDeadline = DateTime.UtcNow.Ticks + ((long)ScanEngineDrainTimeoutMs * TimeSpan.TicksPerMillisecond);
						while (true)
						{
							deferred = claimDrainedLocked(toTearDown);
							int finishing = m_tearingDown - toTearDown.Count;
							if ((deferred == 0 && finishing == 0) || m_shutdown)
								break;
							if (DateTime.UtcNow.Ticks >= drainDeadline)
							{
								foreach (EngineInstance inst in m_retired)
									inst.Abandoned = true;
								break;
							}
							Monitor.Wait(m_stateLock, 100);
						}
						shutdown = m_shutdown;
					}
				}
				catch (Exception)
				{
					// Claimed instances are off the retired list and would never be torn
					// down otherwise.
					foreach (EngineInstance inst in toTearDown)
						tearDownAndFinish(inst);
					throw;
				}

				foreach (EngineInstance inst in toTearDown)
					tearDownAndFinish(inst);

				if (shutdown)
				{
					Trace.WriteLine("error Initializing Scan Engine...FAILED: item source context is shut down", CATEGORY);
					return (uint)ErrorCodes.E_FAIL;
				}

				if (deferred > 0)
				{
					Trace.WriteLine("Initializing Scan Engine..."+ "while " + deferred + " scan(s) still use a retired instance (drain timeout)", CATEGORY);
				}

				EngineInstance inst2;
				uint hr = createScanEngine(bag, attempts, out inst2);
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
						m_current = inst2;
						return (uint)ErrorCodes.S_OK;
					}
				}

				// Raced with shutdown: discard the unused instance.
				inst2.Retired = true;
				bool doTearDown;
				lock (m_stateLock)
				{
					doTearDown = claimTearDownLocked(inst2);
				}
				if (doTearDown)
					tearDownAndFinish(inst2);
				return (uint)ErrorCodes.E_FAIL;
			}
		}

		/// <summary>
		/// Instantiates and initializes a Scan Engine COM proxy with the item source context's
		/// property bag. COM errors while instantiating are retried before giving up,
		/// see <see cref="ScanEngineCreateAttempts"/>.
		/// </summary>
		private uint createScanEngine(IPropertyBag bag, int attempts, out EngineInstance inst)
		{
			inst = null;
			uint hr = (uint)ErrorCodes.E_FAIL;
			IScanEngine scanEngine = null;
			Trace.WriteLine("Initializing Scan Engine...", CATEGORY);

			for (int attempt = 1; attempt <= attempts && scanEngine == null; attempt++)
			{
				try
				{
					scanEngine = m_scanEngineFactory();
					if (scanEngine == null)
						hr = (uint)ErrorCodes.E_FAIL;
				}
				catch (COMException comEx)
				{
					hr = (uint)comEx.ErrorCode;
					Trace.WriteLine("error Initializing Scan Engine...COMException: " + comEx.Message + " (attempt " + attempt + " of " + attempts + ")", CATEGORY);
				}
				catch (Exception e)
				{
					hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
					Trace.WriteLine("error Initializing Scan Engine...EXCEPTION: " + e.ToString(), CATEGORY);
					break;
				}
				if (scanEngine == null && attempt < attempts)
					Thread.Sleep(ScanEngineCreateRetryDelayMs * attempt);
			}

			if (scanEngine == null)
			{
				Trace.WriteLine("error Initializing Scan Engine...FAILED to instantiate: " + hr.ToString("X"), CATEGORY);
				return hr;
			}

			uint scanContext = 0;
			try
			{
				scanEngine.Init(bag, ref scanContext);
			}
			catch (COMException comEx)
			{
				hr = (uint)comEx.ErrorCode;
				Trace.WriteLine("error Initializing Scan Engine...Init COMException: " + comEx.Message, CATEGORY);
				releaseComProxy(scanEngine);
				return hr;
			}
			catch (Exception e)
			{
				hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
				Trace.WriteLine("error Initializing Scan Engine...Init EXCEPTION: " + e.ToString(), CATEGORY);
				releaseComProxy(scanEngine);
				return hr;
			}

			inst = new EngineInstance(scanEngine, bag, scanContext, nextScanEngineUsn());

			Trace.WriteLine("ItemSourceContext::initScanEngine,__initScanEngine...ok (USN " + inst.Usn + ")", CATEGORY);
			return (uint)ErrorCodes.S_OK;
		}

		/// <summary>
		/// Uninitializes an instance, releases its COM proxy and always records the instance
		/// as torn down. Never throws, so that releasing threads can call it from finally
		/// blocks; errors are reported through the returned HRESULT.
		/// </summary>
		private uint tearDownAndFinish(EngineInstance inst)
		{
			uint hr;
			try
			{
				hr = tearDownScanEngine(inst);
			}
			catch (Exception)
			{
				hr = (uint)ErrorCodes.E_FAIL;
			}
			finally
			{
				finishTearDown(inst);
			}
			return hr;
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
			uint hr = (uint)ErrorCodes.S_OK;

			Trace.WriteLine("Uninitializing Scan Engine... (USN " + inst.Usn + ")", CATEGORY);
			try
			{
				inst.Engine.Uninit(inst.Bag, inst.Context);
			}
			catch (COMException comEx)
			{
				hr = (uint)comEx.ErrorCode;
				Trace.WriteLine("error Uninitializing Scan Engine...COMException: " + comEx.Message, CATEGORY);
			}
			catch (Exception e)
			{
				hr = (uint)ErrorCodes.E_FAIL;
				Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[2]: " + e.ToString(), CATEGORY);
			}

			if (!releaseComProxy(inst.Engine))
			{
				hr = (uint)ErrorCodes.E_FAIL;
			}

			Trace.WriteLine("ItemSourceContext::uninitScanEngine,...ok", CATEGORY);
			return hr;
		}

		/// <summary>
		/// Releases the engine's COM proxy. Never throws; returns false if the release failed.
		/// </summary>
		private static bool releaseComProxy(object scanEngine)
		{
			try
			{
				if (scanEngine != null && Marshal.IsComObject(scanEngine))
					Marshal.ReleaseComObject(scanEngine);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[1]: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Hands out a new instance identity. Identities are never zero.
		/// </summary>
		private static uint nextScanEngineUsn()
		{
			uint usn = (uint)Interlocked.Increment(ref s_scanEngineUsnSeed);
			if (usn != 0)
				return usn;
			// The 32-bit counter wrapped exactly onto zero
			return (uint)Interlocked.Increment(ref s_scanEngineUsnSeed);
		}
	}
}
