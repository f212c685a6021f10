/*
 * Wraps one COM ScanEngine per instance; it is started on demand, shared by callers and rebuilt
 * when a scan fails with one of a set of codes. InitItemSourceContext stores the property bag used
 * for every engine Init and Uninit, then starts the engine. ProcessItem fetches the current engine
 * through GetScanEngine, starts one if none is stored, scans the two streams and, on a listed
 * failure code, uninitializes, restarts and rescans once. CallInitScanEngine does the construction
 * and Init, stamping each new engine with a tick-count value that InitScanEngine compares against
 * the stored one. Results are HRESULT-style uint codes tested by FAILED.
 */
using System;
using System.Runtime.InteropServices;
using CalnoNor;
using MailEssentials.Utilities.NativeWrappers;
using System.Runtime.InteropServices.ComTypes;

namespace MEC.ExInfoStore
{
    /// <summary>
    /// Item Source ScanEngine Context
    /// </summary>
    class ItemSourceContext
    {
        /// <summary>
        /// Static, so every instance, including both contexts of an ItemSourceController,
        /// serializes engine start, stop and lookup on one lock, while each keeps its own engine
        /// fields.
        /// </summary>
        static object PADLOCK = new object();
        IScanEngine scanEngine;
        /// <summary>
        /// Context value returned by the engine's Init; it must be passed back to Scan and Uninit
        /// of that same engine.
        /// </summary>
        uint scanEngineContext;
        /// <summary>
        /// Tick-count stamp taken when the stored engine was created; InitScanEngine compares a
        /// fresh stamp with it.
        /// </summary>
        uint scanEngineUsn;
        /// <summary>
        /// Set by InitItemSourceContext and passed to every engine Init and Uninit, so
        /// InitItemSourceContext must run before the first engine start.
        /// </summary>
        CalnoNor.IPropertyBag propertyBag;

        /// <summary>
        /// Init Item Source Context
        /// </summary>
        internal uint InitItemSourceContext(CalnoNor.IPropertyBag pPropertyBag)
        {
            Log.Info("InitItemSourceContext >>>");
            propertyBag = pPropertyBag;
            // Returns the HRESULT of the startup; 0 means an engine is stored.
            return InitScanEngine(0);
        }


        /// <summary>
        /// Uninit ScanEngine
        /// </summary>
        internal uint UninitItemSourceContext()
        {
            return UninitScanEngine();
        }

        /// <summary>
        /// Init/Restart ScanEngine
        /// </summary>
        uint InitScanEngine(ulong pUSN)
        {
            uint hr = 0x80004005u;
            IScanEngine pScanEngine = null;
            uint pContext = 0;
            uint pUSNInst = 0;

            lock (PADLOCK)
            {
                Log.Info("ItemSourceContext::InitScanEngine >> Entered lock and Init Scan Engine");

                // A new engine is always created first, even when one is already stored; the
                // branches below decide whether to keep it.
                hr = CallInitScanEngine(out pScanEngine, out pContext, out pUSNInst);

                try
                {
                    // First start, or after UninitScanEngine cleared the field. The new engine is
                    // stored on success; on failure the fields stay untouched and scanEngine
                    // remains null.
                    if (scanEngine == null)
                    {
                        Log.Info("ItemSourceContext::InitScanEngine >> Scan Engine is null. Scan Engine will be initialized");

                        if (!FAILED(hr))
                        {
                            scanEngine = pScanEngine;
                            scanEngineContext = pContext;
                            scanEngineUsn = pUSNInst;

                            Log.Info("ItemSourceContext::InitScanEngine >> Init Scan Engine successful");
                        }
                        else
                        {
                            Log.Error(string.Format("ItemSourceContext::InitScanEngine >> Failure during Scan Engine Init: {0}", hr.ToString("X")));
                        }
                    }
                    else// compare the update sequence number
                    {
                        // Stamps match only when both come from the same TickCount reading; then
                        // the new engine's fields overwrite the stored ones.
                        if (pUSNInst == scanEngineUsn)
                        {
                            Log.Info("ItemSourceContext::InitScanEngine >> Matching USN detected. Scan Engine will be re-initialized to get new USN");

                            if (!FAILED(hr))
                            {
                                scanEngine = pScanEngine;
                                scanEngineContext = pContext;
                                scanEngineUsn = pUSNInst;

                                Log.Info("ItemSourceContext::InitScanEngine >> Init Scan Engine successfll");
                            }
                            else
                            {
                                Log.Error(string.Format("ItemSourceContext::InitScanEngine >> Failure during Scan Engine Init: {0}", hr.ToString("X")));
                            }
                        }
                        else if (!FAILED(hr) && pScanEngine != null)
                        {
                            // Another engine is already stored with a different stamp, so the
                            // freshly created one is uninitialized with its own context and
                            // released, and the stored one stays in use. hr still reports the new
                            // engine's startup result.
                            try { pScanEngine.Uninit(propertyBag, pContext); }
                            catch (Exception Ex)
                            {
                                Log.Error(string.Format("ItemSourceContext::InitScanEngine >> Exception encountered on Uninitializing unused Scan Engine: {0}", Ex));
                            }

                            try { Marshal.ReleaseComObject(pScanEngine); }
                            catch (Exception Ex)
                            {
                                Log.Error(string.Format("ItemSourceContext::InitScanEngine >> Exception encountered on Releasing unused Scan Engine: {0}", Ex));
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    Log.Error(string.Format("ItemSourceContext::InitScanEngine >> Exception during Scan Engine Init: {0}", Ex));
                    // Any exception in the bookkeeping above becomes the generic failure code,
                    // whatever CallInitScanEngine returned.
                    hr = 0x80004005u;
                }

                return hr;
            }

        }

        uint CallInitScanEngine(out IScanEngine pScanEngine, out uint pContext, out uint pUSN)
        {
            // Starts as a failure code so the loop below makes its first pass.
            uint hr = 0x80004005u;

            pScanEngine = null;
            pContext = 0;
            pUSN = 0;

            IScanEngine pScanEngineTmp = null;
            uint pContextTmp = 0;

            Log.Info("ItemSourceContext::CallInitScanEngine >> Starting Scan Engine Init");

            // Makes up to three attempts to create the COM object; the loop exits as soon as a
            // construction succeeds and sets hr to 0.
            for (int x = 0; x < 3; x++)
            {
                if (!FAILED(hr))
                    break;

                try
                {
                    pScanEngineTmp = new ScanEngine();
                    hr = 0u;
                }
                catch (COMException cex)
                {
                    Log.Error(string.Format("ItemSourceContext::CallInitScanEngine >> COMException encountered on calling new Scan Engine: {0}", cex));
                    // pScanEngineTmp keeps its previous value here, which is null because
                    // construction threw before any assignment.
                    hr = (uint)cex.ErrorCode;
                }
                catch (Exception Ex)
                {
                    pScanEngineTmp = null;
                    hr = 0x80040205u;
                    Log.Error(string.Format("ItemSourceContext::CallInitScanEngine >> Internal Exception encountered: {0}", Ex));
                }
            }

            try
            {
                // If all three constructions failed, pScanEngineTmp is null, so this call throws
                // NullReferenceException, caught below as 0x80040205. Otherwise hr becomes 0 or
                // the Init error, replacing the construction result.
                pScanEngineTmp.Init(propertyBag, out pContextTmp);
                hr = 0u;
            }
            catch (COMException cex)
            {
                Log.Error(string.Format("ItemSourceContext::CallInitScanEngine >> COMException encountered on calling init Scan Engine: {0}", cex));
                hr = (uint)cex.ErrorCode;
            }
            catch (Exception Ex)
            {
                Log.Error(string.Format("ItemSourceContext::CallInitScanEngine >> Exception encountered on calling init Scan Engine: {0}", Ex));
                hr = 0x80040205u;
            }

            // On failure the engine is released and the out values stay null and 0, so callers see
            // no engine.
            if (FAILED(hr))
            {
                if (pScanEngineTmp != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(pScanEngineTmp);
                    }
                    catch (Exception Ex)
                    {
                        Log.Error(string.Format("ItemSourceContext::CallInitScanEngine >> Exception encountered on release Scan Engine: {0}", Ex));
                    }
                }
            }
            else
            {
                pScanEngine = pScanEngineTmp;
                pContext = pContextTmp;

                // The stamp is the millisecond TickCount cast to uint, e.g. a TickCount of -1
                // becomes 0xFFFFFFFF. Engines created while TickCount reads the same value get
                // equal stamps.
                pUSN = (uint)Environment.TickCount;
            }

            return hr;
        }

        /// <summary>
        /// Uninit ScanEngine
        /// </summary>
        uint UninitScanEngine()
        {
            // hr ends as the last error seen: a COMException from Uninit sets its code, and a
            // failed release then overwrites it with the generic failure code.
            uint hr = 0u;

            Log.Info("InitScanEngine >> Entered lock and Uninitializing Scan Engine");

            lock (PADLOCK)
            {
                try
                {
                    if (scanEngine != null)
                    {
                        // The engine is uninitialized with the bag and context it was started with
                        // before its COM reference is released.
                        try { scanEngine.Uninit(propertyBag, scanEngineContext); }
                        catch (COMException cex)
                        {
                            Log.Error(string.Format("ItemSourceContext::UninitScanEngine >> COMException encountered on Uninitializing Scan Engine: {0}", cex));
                            hr = (uint)cex.ErrorCode;
                        }

                        try { Marshal.ReleaseComObject(scanEngine); }
                        catch (Exception Ex)
                        {
                            Log.Error(string.Format("ItemSourceContext::UninitScanEngine >> Exception encountered on Releasing Scan Engine: {0}", Ex));
                            hr = 0x80004005u;
                        }

                        // Clearing the field makes the next InitScanEngine take its first-start
                        // branch.
                        scanEngine = null;
                    }

                    scanEngineContext = 0;
                    scanEngineContext = 0;

                    Log.Info("ItemSourceContext::UninitScanEngine >> Uninitializing Scan Engine successful");
                }
                catch (Exception Ex)
                {
                    Log.Error(string.Format("ItemSourceContext::UninitScanEngine >> Exception encountered on Uninitializing Scan Engine: {0}", Ex));
                    hr = 0x80004005u;
                }

                return hr;
            }
        }

        /// <summary>
        /// Get ScanEngine
        /// </summary>
        IScanEngine GetScanEngine(out uint pContext, out uint pUSN)
        {
            // With no engine stored, returns null with context and stamp 0, which ProcessItem
            // takes as the signal to start one.
            pContext = 0;
            pUSN = 0;

            IScanEngine pScanEngine = null;

            lock (PADLOCK)
            {
                try
                {
                    if (scanEngine != null)
                    {
                        // The reference is handed out and then used by the caller outside the
                        // lock.
                        pScanEngine = scanEngine;
                        pContext = scanEngineContext;
                        pUSN = scanEngineUsn;
                    }
                }
                catch (Exception Ex)
                {
                    Log.Error(string.Format("ItemSourceContext::GetScanEngine >> Exception encountered on getting Scan Engine: {0}", Ex));

                    pScanEngine = null;
                    pContext = 0;
                    pUSN = 0;
                }

                return pScanEngine;
            }
        }

        /// <summary>
        /// Process item
        /// </summary>
        internal uint ProcessItem(IStream pProperties, IStream pRawData, out uint pFlags)
        {
            uint hr = 0x80004005u;

            pFlags = 0;

            IScanEngine pScanEngine = null;
            uint pContext = 0;
            uint pUSNInst = 0;

            Log.Info("ItemSourceContext::ProcessItem >> Starting Process Item");

            pScanEngine = GetScanEngine(out pContext, out pUSNInst);

            if (pScanEngine == null)
            {
                Log.Warn("ItemSourceContext::ProcessItem >> Scan Engine is null. Restarting Scan Engine");

                // Starts an engine on the first scan or after a failed restart. If another caller
                // stored one meanwhile, InitScanEngine discards the new engine and the lookup
                // below returns the stored one.
                hr = InitScanEngine(pUSNInst);

                if (FAILED(hr))
                {
                    Log.Error(string.Format("ItemSourceContext::ProcessItem >> Failure during Scan Engine Init: {0}", hr.ToString("X")));

                    return hr;
                }

                pScanEngine = GetScanEngine(out pContext, out pUSNInst);

                if (pScanEngine == null)
                {
                    Log.Error("ItemSourceContext::ProcessItem >> Exception encountered on getting Scan Engine");

                    // Startup reported success but no engine is stored, so the generic failure
                    // code is returned.
                    return 0x80004005u;
                }
            }
            else
            {
                Log.Info("ItemSourceContext::ProcessItem >> Getting Scan Engine successful");
            }

            try
            {
                Log.Info("ItemSourceContext::ProcessItem >> Scanning...");
                // pFlags receives the engine's result flags; hr becomes 0 only if Scan returns
                // without throwing.
                pScanEngine.Scan(pProperties, pRawData, pContext, out pFlags);
                hr = 0u;
            }
            catch (COMException cex)
            {
                Log.Error(string.Format("ItemSourceContext::ProcessItem >> COMException encountered on Scan: {0}", cex));
                hr = (uint)cex.ErrorCode;
            }
            catch (Exception Ex)
            {
                Log.Error(string.Format("ItemSourceContext::ProcessItem >> Exception encountered on Scan: {0}", Ex));
                // A non-COM exception maps to 0x80010105, one of the codes in the restart test
                // below, so such an exception also leads to a restart and a second scan.
                hr = 0x80010105u;
            }

            // These codes are treated as a lost engine, whether they come from a COMException or
            // from the mapping above. Any other failure code is returned without a retry.
            if (hr == 0x800706BAu || hr == 0x800706BFu || hr == 0x800706BEu || hr == 0x80010108u || hr == 0x80010105u)
            {
                Log.Error(string.Format("ItemSourceContext::ProcessItem >> Scan Engine possibly unavailable. Restarting Scan Engine: {0}", hr.ToString("X")));

                // Uninit runs first so scanEngine is null, and InitScanEngine then takes its
                // first-start branch and stores the new engine. The uninit result is only logged
                // before hr is overwritten.
                hr = UninitScanEngine();

                if (FAILED(hr))
                {
                    Log.Error(string.Format("ItemSourceContext::ProcessItem >> Failure during Scan Engine Uninit: {0}", hr.ToString("X")));
                }

                hr = InitScanEngine(pUSNInst);

                if (FAILED(hr))
                {
                    Log.Error(string.Format("ItemSourceContext::ProcessItem >> Failure during Scan Engine Restart: {0}", hr.ToString("X")));
                }
                else
                {
                    Log.Info("ItemSourceContext::CallInitScanEngine >> Restarting Scan Engine successful");

                    pScanEngine = GetScanEngine(out pContext, out pUSNInst);

                    try
                    {
                        Log.Info("ItemSourceContext::ProcessItem >> Scanning [second try]...");

                        // The first scan may have moved the raw-data stream. Seeking to offset 0
                        // from origin 0, the stream start, lets the second scan read the whole
                        // item again.
                        pRawData.Seek(0, 0, IntPtr.Zero);

                        pScanEngine.Scan(pProperties, pRawData, pContext, out pFlags);

                        hr = 0u;
                    }
                    catch (COMException cex)
                    {
                        Log.Error(string.Format("ItemSourceContext::CallInitScanEngine >> COMException encountered on second try Scan: {0}", cex));
                        hr = (uint)cex.ErrorCode;
                    }
                    catch (Exception Ex)
                    {
                        Log.Error(string.Format("ItemSourceContext::CallInitScanEngine >> Exception encountered on second try Scan: {0}", Ex));
                        // Non-COM exceptions on the second try map to 0x80040205, which is not in
                        // the restart list; there is no third attempt.
                        hr = 0x80040205u;
                    }
                }
            }

            if (FAILED(hr))
            {
                Log.Error(string.Format("ItemSourceContext::ProcessItem >> Failure during Scanning item: {0}", hr.ToString("X")));

                return hr;
            }

            Log.Info(string.Format("ItemSourceContext::ProcessItem >> Scan Result: {0}", pFlags));

            return hr;
        }


        /// <summary>
        /// Tests only the high bit, as the HRESULT FAILED macro does: 0x80004005 fails, while 0 and
        /// 1 succeed.
        /// </summary>
        internal static bool FAILED(uint code)
        {
            return ((code & 0x80000000) == 0x80000000);
        } 
    }
}
