/*
 * Owns one shared COM scan engine and scans message streams with it, restarting the engine when a
 * scan fails with certain codes. initItemSourceContext stores the property bag that every engine
 * Init and Uninit receives, then starts the engine. processItem takes the engine, its context and
 * a generation stamp under a lock and scans; on the listed failure codes it tears the engine down,
 * starts a new one and scans once more from the start of the raw data. The stamp lets
 * initScanEngine tell whether the engine a caller saw is still current.
 */
using System;
using CalnoNor;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;


namespace MEC.ExchangeAgents
{
    public class ItemSourceContext
    {
        /// <summary>
        /// Trace category string
        /// </summary>
        const string CATEGORY = @"LandetroAvRoutingAgent";

        /// <summary>
        /// Guards the engine reference, its context and its stamp so they always change together;
        /// every read and write of those three fields happens under this lock.
        /// </summary>
        Object m_LockScanEngine = new Object();
        IScanEngine m_pScanEngine = null;
        uint m_ulScanEngineContext = 0;
        /// <summary>
        /// Generation stamp of the running engine: set from Environment.TickCount on each
        /// successful start and reset to 0 when the engine is torn down.
        /// </summary>
        uint m_ulScanEngineUsn = 0;
        /// <summary>
        /// Kept from initItemSourceContext and passed to both Init and Uninit of every engine
        /// instance.
        /// </summary>
        IPropertyBag m_SEPropertyBag = null;
        

        public ItemSourceContext()
        {
            Trace.WriteLine("ItemSourceContext()", CATEGORY);
        }

        public uint initItemSourceContext(IPropertyBag pBag)
        {
            Trace.WriteLine("initItemSourceContext()", CATEGORY);

            // This must be set before the first start, because __initScanEngine passes it to Init.
            m_SEPropertyBag = pBag;
            // With no engine present the stamp argument is not compared, so 0 always leads to a
            // start attempt here.
            return initScanEngine(0);
        }

        public uint uninitItemSourceContext()
        {
            return uninitScanEngine();
        }

        /// <summary>
        /// An HRESULT signals failure when its top bit is set: 0x80010105 fails, while 0 and any
        /// value below 0x80000000 succeed.
        /// </summary>
        public static bool FAILED(UInt32 code)
        {
            return ((code & 0x80000000u) == 0x80000000u);
        }

        /// <summary>
        /// Creates and initializes a new engine without touching the shared fields; the outputs are
        /// filled only on success, otherwise they stay null and 0 and the instance that was tried
        /// is released.
        /// </summary>
        private UInt32 __initScanEngine(	out IScanEngine ppScanEngine, 
				                        out UInt32 pulScanEngineContext, 
				                        out UInt32 pulScanEngineUsn)
        {
	        // Starting from a failure code means the creation loop below does not break on its
	        // first pass.
	        UInt32 hr = (uint)(ErrorCodes.E_FAIL);
	        ppScanEngine = null;
	        pulScanEngineContext = 0;
	        pulScanEngineUsn = 0;
	        IScanEngine pScanEngine = null;
	        UInt32 ulScanEngineContext = 0;

            Trace.WriteLine("ItemSourceContext::__initScanEngine", CATEGORY);

	        try
	        {
		        // prefill correct interface pointer type expected by Scanengine (unscannable extension)
                try
                {
                    ppScanEngine = new ScanEngineClass();
                    Marshal.ReleaseComObject(ppScanEngine);
                    ppScanEngine = null;
                }
                catch (COMException e)
                {
                    Trace.WriteLine("error Initializing Scan Engine...COMException: " + e.ToString(), CATEGORY);
                    hr = (UInt32)e.ErrorCode;
                }

                // Makes up to two attempts to create the instance that is then initialized; the
                // loop leaves early only when hr no longer signals failure.
                for (int i = 0; i < 2; i++)
                {
                    if (!FAILED(hr))
                        break;
                    try
                    {
                        pScanEngine = new ScanEngineClass();
                        hr = (UInt32)(ErrorCodes.S_OK);
                    }
                    catch (COMException e)
                    {
                        Trace.WriteLine("error Initializing Scan Engine...COMException: " + e.ToString(), CATEGORY);
                        hr = (UInt32)e.ErrorCode;
                    }
                }
	        }
	        catch (Exception e)
	        {
		        pScanEngine = null;
		        hr = (uint)(ErrorCodes.EVENT_E_INTERNALEXCEPTION);

                Trace.WriteLine("error Initializing Scan Engine...EXCEPTION: " + e.ToString(), CATEGORY);
	        }

	        // now initialize the scan engine.
	        try
	        {
		        // If no instance was created, pScanEngine is null here and the call throws, which
		        // the general catch turns into EVENT_E_INTERNALEXCEPTION. Init fills the context
		        // value that later Scan and Uninit calls need.
		        pScanEngine.Init(m_SEPropertyBag, ref ulScanEngineContext);
		        hr = (UInt32)(ErrorCodes.S_OK);
	        }
            catch (COMException e)
            {
                Trace.WriteLine("error Initializing Scan Engine...COMException: " + e.ToString(), CATEGORY);
                hr = (UInt32)e.ErrorCode;
            }
            catch (Exception e)
            {
                Trace.WriteLine("error Initializing Scan Engine...EXCEPTION: " + e.ToString(), CATEGORY);
                hr = (uint)(ErrorCodes.EVENT_E_INTERNALEXCEPTION);
            }

	        if (FAILED(hr))
	        {
		        if (pScanEngine != null)
		        {
			        try
			        {
				        // A failed engine is released at once so no COM reference is held for an
				        // instance that is never stored.
				        Marshal.ReleaseComObject(pScanEngine);
			        }
			        catch (Exception e)
			        {
                        Trace.WriteLine("error Initializing Scan Engine...EXCEPTION: " + e.ToString(), CATEGORY);
			        }
		        }
	        }
	        else
	        {	
		        ppScanEngine			= pScanEngine;
		        pulScanEngineContext	= ulScanEngineContext;
		        // Each successful start gets a fresh stamp from the tick count, which callers
		        // later hand back to initScanEngine to say which engine generation they saw.
		        pulScanEngineUsn		= (UInt32)System.Environment.TickCount;
	        }

	        return hr;
        }

        /// <summary>
        /// Starts or replaces the shared engine under the lock. With no engine, one is started;
        /// when the argument equals the current stamp, the caller saw the current engine and a new
        /// one replaces it; otherwise another thread already restarted it, nothing is started and
        /// hr stays E_FAIL. For example, with a current stamp of 900, a call with 900 starts a new
        /// engine while a call with 500 leaves it alone.
        /// </summary>
        private uint initScanEngine( UInt64 ulScanEngineUsn )
        {
	        uint hr = (uint)(ErrorCodes.E_FAIL);
	        IScanEngine pScanEngine = null;
	        UInt32 ulScanEngineContext = 0;
	        UInt32 ulScanEngineUsnTmp = 0;

	        // NOTE: We don't *have* to have a scan engine for the agent to work!
	        // so.. we might as well try and initialize it only once, exiting 
	        // with no additional attempts afterwards.. My reason for it is that
	        // initializing the Scan Engine may be extremely loaded (allocating memory,
	        // getting in the process of the incoming mail)

                lock (m_LockScanEngine)
                {
                    try
                    {
                        if (m_pScanEngine == null)
                        {
                            Trace.WriteLine("ItemSourceContext::initScanEngine,__initScanEngine...", CATEGORY);

                            hr = __initScanEngine(out pScanEngine, out ulScanEngineContext, out ulScanEngineUsnTmp);

                            if (FAILED(hr))
                            {
                                Trace.WriteLine("error ItemSourceContext::initScanEngine,__initScanEngine...FAILED: " + hr.ToString("X"), CATEGORY);
                            }
                            else
                            {
                                Trace.WriteLine("ItemSourceContext::initScanEngine,__initScanEngine...ok", CATEGORY);

                                // Reference, context and stamp are published together while still
                                // under the lock, so getScanEngine never returns a mix of old and
                                // new values.
                                m_pScanEngine = pScanEngine;
                                m_ulScanEngineContext = ulScanEngineContext;
                                m_ulScanEngineUsn = ulScanEngineUsnTmp;
                            }
                        }
                        else if (ulScanEngineUsn == m_ulScanEngineUsn)
                        {
                            Trace.WriteLine("ItemSourceContext::initScanEngine,__initScanEngine...", CATEGORY);

                            hr = __initScanEngine(out pScanEngine, out ulScanEngineContext, out ulScanEngineUsnTmp);

                            if (FAILED(hr))
                            {
                                Trace.WriteLine("error ItemSourceContext::initScanEngine,__initScanEngine...FAILED: " + hr.ToString("X"), CATEGORY);
                            }
                            else
                            {
                                Trace.WriteLine("ItemSourceContext::initScanEngine,__initScanEngine...ok", CATEGORY);

                                m_pScanEngine = pScanEngine;
                                m_ulScanEngineContext = ulScanEngineContext;
                                m_ulScanEngineUsn = ulScanEngineUsnTmp;
                            }
                        }
                        else
                        {
                            Trace.WriteLine("ItemSourceContext::initScanEngine,Scan Engine restarted by another thread", CATEGORY);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error ItemSourceContext::initScanEngine,__initScanEngine...Exception: " + e.ToString(), CATEGORY);
                        hr = (uint)(ErrorCodes.E_FAIL);
                    }
                }

	        return hr;
        }

        /// <summary>
        /// Calls Uninit, then releases the COM object, each in its own try so that a failing Uninit
        /// still leads to the release. The reference, context and stamp are cleared either way, so
        /// the next initScanEngine call takes its no-engine branch; the last failing step decides
        /// the returned code.
        /// </summary>
        private uint uninitScanEngine()
        {
	        uint hr = (uint)(ErrorCodes.S_OK);

            Trace.WriteLine("Uninitializing Scan Engine...", CATEGORY);

                lock (m_LockScanEngine)
                {
                    try
                    {
                        if (m_pScanEngine != null)
                        {
                            try
                            {
                                m_pScanEngine.Uninit(m_SEPropertyBag, m_ulScanEngineContext);
                            }
                            catch (COMException e)
                            {
                                Trace.WriteLine("error Uninitializing Scan Engine...COMException: " + e.ToString(), CATEGORY);
                                hr = (uint)e.ErrorCode;
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[0]: " + e.ToString(), CATEGORY);
                                hr = (uint)(ErrorCodes.E_FAIL);
                            }

                            try
                            {
                                Marshal.ReleaseComObject(m_pScanEngine);
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[1]: " + e.ToString(), CATEGORY);
                                hr = (uint)(ErrorCodes.E_FAIL);
                            }

                            m_pScanEngine = null;
                        }

                        m_ulScanEngineContext = 0;
                        m_ulScanEngineUsn = 0;

                        Trace.WriteLine("ItemSourceContext::uninitScanEngine,...ok", CATEGORY);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error Uninitializing Scan Engine...EXCEPTION[2]: " + e.ToString(), CATEGORY);
                        hr = (uint)(ErrorCodes.E_FAIL);
                    }
                }

	        return hr;
        }

        /// <summary>
        /// Returns a snapshot of the shared engine, context and stamp taken under the lock, or null
        /// with both outputs 0 when no engine is running; the caller then uses the reference
        /// outside the lock.
        /// </summary>
        private IScanEngine getScanEngine(out UInt32 pulScanEngineContext, out UInt32 pulScanEngineUsn)
        {
	        pulScanEngineContext = 0;
	        pulScanEngineUsn = 0;
	        IScanEngine pScanEngine = null;

                lock (m_LockScanEngine)
                {
                    try
                    {
                        if (m_pScanEngine != null)
                        {
                            pScanEngine = m_pScanEngine;
                            pulScanEngineContext = m_ulScanEngineContext;
                            pulScanEngineUsn = m_ulScanEngineUsn;
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error getScanEngine...EXCEPTION: " + e.ToString(), CATEGORY);
                        pScanEngine = null;
                        pulScanEngineContext = 0;
                        pulScanEngineUsn = 0;
                    }
                }

	        return pScanEngine;
        }

        /// <summary>
        /// Scans one item by passing pProperties, pRawData and the engine context to Scan, and
        /// pFlags carries the engine's result flags back. Returns S_OK or the failing HRESULT;
        /// pFlags stays 0 unless a Scan call set it.
        /// </summary>
        public uint processItem(IStream pProperties, IStream pRawData, out UInt32 pFlags)
        {
	        uint hr = (uint)(ErrorCodes.E_FAIL);
	        pFlags = 0;
	        IScanEngine pScanEngine = null;
	        UInt32 ulScanEngineContext = 0;
	        UInt32 ulScanEngineUsn = 0;

            Trace.WriteLine("ItemSourceContext::processItem", CATEGORY);

	        pScanEngine = getScanEngine(out ulScanEngineContext, out ulScanEngineUsn);

	        // No engine is running, so one is started and fetched again; the stamp passed is 0
	        // because getScanEngine zeroed it when it found no engine.
	        if (pScanEngine == null)
	        {
                Trace.WriteLine("getScanEngine...FAILED [NULL]", CATEGORY);
                Trace.WriteLine("Restarting Scan Engine...", CATEGORY);
                hr = initScanEngine(ulScanEngineUsn);
		        if (FAILED(hr) && getScanEngine(out ulScanEngineContext, out ulScanEngineUsn) == null)
		        {
                    Trace.WriteLine("error Restarting Scan Engine...FAILED: " + hr.ToString("X"), CATEGORY);
                    return hr;
		        }
		        else
		        {
			        pScanEngine = getScanEngine(out ulScanEngineContext, out ulScanEngineUsn);

			        if (pScanEngine == null)
			        {
                        Trace.WriteLine("error: getScanEngine...FAILED", CATEGORY);
				        return (uint)(ErrorCodes.E_FAIL);
			        }
		        }
	        }
            else
            {
                Trace.WriteLine("ItemSourceContext::processItem,getScanEngine...ok", CATEGORY);
            }


	        try
	        {
                Trace.WriteLine("ItemSourceContext::processItem,Scanning...", CATEGORY);

		        // The stamp captured together with this engine is kept so that a restart below can
		        // tell whether another thread has already replaced it.
		        pScanEngine.Scan(pProperties, pRawData, ulScanEngineContext, ref pFlags);

		        hr = (uint)(ErrorCodes.S_OK);
	        }
            catch (COMException e)
            {
                Trace.WriteLine("error ItemSourceContext::processItem,Scanning...COMException: " + e.ToString(), CATEGORY);
                hr = (uint)e.ErrorCode;
            }
            catch (Exception e)
            {
                Trace.WriteLine("error ItemSourceContext::processItem,Scanning[1]...EXCEPTION: " + e.ToString(), CATEGORY);
                // Any non-COM exception becomes RPC_E_SERVERFAULT, which is one of the codes that
                // trigger the restart below.
                hr = (uint)(ErrorCodes.RPC_E_SERVERFAULT);
            }

	        // Scan() call failure.. uninit and re-init the scan engine, then scan again
	        if (hr == 0x800706BA || hr == 0x800706BF || hr == 0x800706BE || hr == 0x80010108 || hr == (uint)ErrorCodes.RPC_E_SERVERFAULT)
	        {
                // Only the codes listed in the condition lead to a restart and a second scan; any
                // other result is returned after the first attempt.
                Trace.WriteLine("error Failure reported,Scan Engine possibly unavailable " + hr.ToString("X"), CATEGORY);
                Trace.WriteLine("Restarting Scan Engine...", CATEGORY);

		        // to make sure that scan engine is properly uninitialize
		        lock (m_LockScanEngine)
		        {
			        hr = (m_ulScanEngineUsn == ulScanEngineUsn) ? uninitScanEngine() : (uint)(ErrorCodes.S_OK);
		        }
		        // A failed Uninit is only traced; the restart goes ahead because uninitScanEngine
		        // clears the shared reference regardless.
		        if (FAILED(hr))
		        {
                    Trace.WriteLine("Uninit scan engine...FAILED " + hr.ToString("X"), CATEGORY);
		        }

		        // With the reference cleared, initScanEngine takes its no-engine branch; if
		        // another thread started an engine in between, the old stamp no longer matches and
		        // no second engine is started.
		        hr = initScanEngine(ulScanEngineUsn);
		        if (FAILED(hr) && getScanEngine(out ulScanEngineContext, out ulScanEngineUsn) == null)
		        {
                    Trace.WriteLine("error Restarting Scan Engine...FAILED " + hr.ToString("X"), CATEGORY);
		        }
		        else
		        {
                    Trace.WriteLine("Restarting Scan Engine...ok", CATEGORY);

			        // Engine, context and stamp are fetched afresh because the ones captured
			        // before the restart belong to the released instance.
			        pScanEngine = getScanEngine(out ulScanEngineContext, out ulScanEngineUsn);

			        try
			        {
                        Trace.WriteLine("ItemSourceContext::processItem,Scanning...", CATEGORY);

				        // If rescan, rewind the stream to the start
				        pRawData.Seek(0, 0, System.IntPtr.Zero);

				        // This is the only retry; whatever it returns is the final result.
				        pScanEngine.Scan(pProperties, pRawData, ulScanEngineContext, ref pFlags);

				        hr = (uint)(ErrorCodes.S_OK);
			        }
                    catch (COMException e)
                    {
                        Trace.WriteLine("error ItemSourceContext::processItem,Scanning...COMException: " + e.ToString(), CATEGORY);
				        hr = (uint)e.ErrorCode;
			        }
                    catch (Exception e)
                    {
                        Trace.WriteLine("error ItemSourceContext::processItem,Scanning[2]...EXCEPTION: " + e.ToString(), CATEGORY);
				        // Unlike the first attempt, a non-COM exception here maps to
				        // EVENT_E_INTERNALEXCEPTION.
				        hr = (uint)(ErrorCodes.EVENT_E_INTERNALEXCEPTION);
			        }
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

        #region ErrorCodes

        /// <summary>
        /// HRESULT values used as return codes; FAILED treats any of them with the top bit set as
        /// failure.
        /// </summary>
        public enum ErrorCodes : uint
        {
            E_FAIL = 0x80004005,
            S_OK = 0,
            EVENT_E_INTERNALEXCEPTION = 0x80040205,
            RPC_E_SERVERFAULT = 0x80010105
        }

        #endregion
    }
}
