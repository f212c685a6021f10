/*
 * Keeps one shared COM scan engine alive and uses it to scan items. initItemSourceContext stores
 * the property bag and builds the engine. processItem takes a snapshot of the cached engine under
 * a lock and rebuilds it if none is cached. It then scans the item streams; on any of a listed set
 * of failure codes it tears the engine down, rebuilds it and scans once more. The engine
 * reference, its context value and a generation stamp are shared fields guarded by
 * m_LockScanEngine, and the stamp lets a thread see that another thread has already restarted the
 * engine.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using GFISCANSLib;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace SelraNix.ExchangeAgents
{
    /// <summary>
    /// P/Invoke declarations; the private constructor keeps the class from being instantiated.
    /// </summary>
    internal class NativeMethods
    { 
        /// <summary>
        /// PreserveSig=false makes the runtime turn a failing HRESULT from the native export into
        /// an exception and return the out interface as the method result.
        /// </summary>
        [DllImport("propbag_x64.dll", EntryPoint="CreatePropertyHolder", PreserveSig=false)] 
        public static extern IPropertyBag CreatePropertyHolder();


        /// <summary>
        /// The caller allocates the StringBuilder with room for the path the API writes, and the
        /// count it returns is marshalled as an unsigned 32-bit value.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="GetTempFileName", CharSet=CharSet.Auto)]
        [return: MarshalAs( UnmanagedType.U4 )] 
        public static extern int GetTempFileName(  
            string lpPathName,
            string lpPrefixString,
            [MarshalAs( UnmanagedType.U4 )]uint uUnique,
            System.Text.StringBuilder lpTempFileName );

        private NativeMethods()
        {
        }
    }

    public class ItemSourceContext
    {
        /// <summary>
        /// HRESULT values used as return codes; every failure value here has the high bit set,
        /// which is what FAILED tests.
        /// </summary>
        public enum ErrorCodes : uint
        {
            E_FAIL       = 0x80004005,
            S_OK         = 0x00000000,
            EVENT_E_INTERNALEXCEPTION  = 0x80040205,
            RPC_E_SERVERFAULT          = 0x80010105
        }

        private const string CATEGORY     = "FenroTia"; 

        
        /// <summary>
        /// Guards the engine reference, context and stamp so that fetching, rebuilding and
        /// releasing the engine never interleave.
        /// </summary>
        private object m_LockScanEngine   = new object(); 
        private IScanEngine     m_pScanEngine;
        /// <summary>
        /// Opaque value from the engine's Init, passed back to every Scan and to Uninit.
        /// </summary>
        private uint            m_ulScanEngineContext;
        /// <summary>
        /// Generation stamp taken from Environment.TickCount when an engine is built and reset to 0
        /// on release; compared for equality to detect a restart done by another thread.
        /// </summary>
        private uint            m_ulScanEngineUsn; 
        /// <summary>
        /// Handed to the engine's Init and Uninit, so it has to be set before the engine is built.
        /// </summary>
        private IPropertyBag    m_SEPropertyBag;


        public ItemSourceContext()
		{
            Trace.WriteLine("ItemSourceContext()", CATEGORY);
        }
     
        /// <summary>
        /// The bag is stored first because __initScanEngine reads m_SEPropertyBag; with no engine
        /// cached the stamp argument 0 is not consulted and a new engine is built.
        /// </summary>
        public uint initItemSourceContext( IPropertyBag pBag ) 
        {
            Trace.WriteLine("initItemSourceContext()", CATEGORY);

            m_SEPropertyBag   = pBag;

            return initScanEngine( 0 );
        }

        public uint uninitItemSourceContext()
        {
            return uninitScanEngine();
        }

        /// <summary>
        /// True when the severity bit is set: 0x80004005 &amp; 0x80000000 = 0x80000000, so E_FAIL
        /// fails, while 0 and any other value below 0x80000000 count as success.
        /// </summary>
        public static bool FAILED( uint code )  
        {
            return (0x80000000 == (code & 0x80000000));
        }

		/// <summary>
		/// Builds and initializes a standalone engine without touching the shared fields; callers
		/// store the outputs only when the result succeeds, and on failure the outputs stay null
		/// and 0.
		/// </summary>
		private uint __initScanEngine( out IScanEngine ppScanEngine, out uint pulScanEngineContext, out uint pulScanEngineUsn )
		{
			uint hr = (uint)ErrorCodes.E_FAIL;

			IScanEngine pScanEngine = null;

			ppScanEngine          = null;
			pulScanEngineContext  = 0;
			pulScanEngineUsn      = 0;


			uint nScanEngineContext = 0;

			Trace.WriteLine( "ItemSourceContext::__initScanEngine", CATEGORY );

			try
			{
				try 
				{ 
					pScanEngine  = new ScanEngineClass();
					hr = (uint)ErrorCodes.S_OK;
				} 
				catch(COMException com)
				{
					hr =(uint)com.ErrorCode;
				}

				// Construction is attempted at most three times in all: the first try plus up to
				// two retries, stopping at the first success.
				for(int i=0;i<2;i++)
				{
					if( !FAILED( hr ) ) break;
					try 
					{ 
						pScanEngine  = new ScanEngineClass();
						hr = (uint)ErrorCodes.S_OK;
					} 
					catch(COMException com)
					{
						hr =(uint)com.ErrorCode;
					}
				}
			}
			catch( Exception e )
			{
				pScanEngine = null;
				hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
				Trace.WriteLine( "error Initializing Scan Engine...EXCEPTION: "+ e.Message, CATEGORY );
			}
				
			// Init's outcome replaces the construction code; if every construction failed the
			// reference is null, the call throws, and the generic catch reports
			// EVENT_E_INTERNALEXCEPTION.
			try 
			{ 
				pScanEngine.Init( m_SEPropertyBag, ref nScanEngineContext );
				hr = 0;
			} 
			catch(COMException com)
			{
				hr =(uint)com.ErrorCode;
			}
			catch( Exception e ) 
			{
				Trace.WriteLine( "error Initializing Scan Engine...EXCEPTION: "+ e.Message, CATEGORY );
				hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
			} 
		
			if(FAILED(hr))
			{
				// Release the instance that failed Init so its COM reference is not left behind.
				if(pScanEngine!=null)
				{
					try
					{
						System.Runtime.InteropServices.Marshal.ReleaseComObject(pScanEngine);
					}
					catch( Exception e ) 
					{
						Trace.WriteLine( "error Initializing Scan Engine...EXCEPTION: "+ e.Message, CATEGORY );
					} 
				}
			}
			else
			{
				ppScanEngine = pScanEngine;
				pulScanEngineContext  = nScanEngineContext;   
				// A negative tick count wraps to a large unsigned value, which still works because
				// the stamp is only compared for equality.
				pulScanEngineUsn      = (uint)System.Environment.TickCount;
			}

			
			return hr;

		}

		/// <summary>
		/// Rebuilds under the lock only when no engine is cached or the caller's stamp equals the
		/// current one; otherwise it leaves the engine alone and returns E_FAIL. Example: two
		/// threads both saw stamp 5, the first restarts and the stamp becomes 9, and the second
		/// call with 5 takes the last branch. An exception leaves whatever code was set before it.
		/// </summary>
		private uint initScanEngine(ulong ulScanEngineUsn)
		{
			uint hr = (uint)ErrorCodes.E_FAIL;
			IScanEngine pScanEngine = null;

			uint nScanEngineContext;
			uint nScanEngineUsn;


			lock(m_LockScanEngine)
			{
				try 
				{ 


					if( m_pScanEngine == null ) 
					{
						Trace.WriteLine( "ItemSourceContext::initScanEngine,__initScanEngine...", CATEGORY );
						hr = __initScanEngine( out pScanEngine, out nScanEngineContext, out nScanEngineUsn );
						// The inverse of FAILED: success when the severity bit is clear.
						if( 0 == (hr & 0x80000000) )
						{
							Trace.WriteLine( "ItemSourceContext::initScanEngine,__initScanEngine...ok", CATEGORY );
							m_pScanEngine         = pScanEngine;
							m_ulScanEngineContext = nScanEngineContext;
							m_ulScanEngineUsn     = nScanEngineUsn;
						}
						else
						{
							Trace.WriteLine( "error ItemSourceContext::initScanEngine,__initScanEngine...FAILED: "+ hr.ToString("X"), CATEGORY );
						}
					}
					else if( ulScanEngineUsn == m_ulScanEngineUsn )
					{
						Trace.WriteLine( "ItemSourceContext::initScanEngine,__initScanEngine...", CATEGORY );
						hr = __initScanEngine( out pScanEngine, out nScanEngineContext, out nScanEngineUsn );
						if( 0 == (hr & 0x80000000) )
						{
							Trace.WriteLine( "ItemSourceContext::initScanEngine,__initScanEngine...ok", CATEGORY );
							m_pScanEngine         = pScanEngine;
							m_ulScanEngineContext = nScanEngineContext;
							m_ulScanEngineUsn     = nScanEngineUsn;
						}
						else
						{
							Trace.WriteLine( "error ItemSourceContext::initScanEngine,__initScanEngine...FAILED: "+ hr.ToString("X"), CATEGORY );
						}
					}
					else
					{
						Trace.WriteLine( "ItemSourceContext::initScanEngine,Scan Engine restarted by another thread", CATEGORY );
					}	
				} 
				catch(Exception ex) 
				{   
					Trace.WriteLine( "error ItemSourceContext::initScanEngine,__initScanEngine...FAILED: "+ ex.Message, CATEGORY );
				}
				return hr;
			}
		}

        /// <summary>
        /// Detaches the engine from the field before calling Uninit so concurrent getScanEngine
        /// calls see null. A failed Uninit still lets the release run, and context and stamp are
        /// zeroed even when nothing was cached. Returns 0 or the last failure recorded.
        /// </summary>
        private uint uninitScanEngine()
        {
            uint hr = 0;

            Trace.WriteLine("Uninitializing Scan Engine...", CATEGORY);

			IScanEngine pScanEngine = null;
			lock(m_LockScanEngine)
			{
				try 
				{ 

					if( m_pScanEngine != null )
					{
						pScanEngine = m_pScanEngine;
						m_pScanEngine = null;

						try
						{
							pScanEngine.Uninit( m_SEPropertyBag, m_ulScanEngineContext );            
						}
						catch(System.Runtime.InteropServices.COMException ec)
						{
							hr = (uint)ec.ErrorCode;
						} 
						catch( Exception e ) 
						{
							Trace.WriteLine( "error Uninitializing Scan Engine...EXCEPTION[0]: "+ e.Message, CATEGORY );
							hr = (uint)ErrorCodes.E_FAIL;
						}

						try
						{
							Marshal.ReleaseComObject( pScanEngine );
						}
						catch( Exception e ) 
						{
							Trace.WriteLine( "error Uninitializing Scan Engine...EXCEPTION[1]: "+ e.Message, CATEGORY );
							hr = (uint)ErrorCodes.E_FAIL;
						}     
            		
					}
					m_ulScanEngineContext = 0;
            		m_ulScanEngineUsn     = 0;

					Trace.WriteLine( "ItemSourceContext::uninitScanEngine,...ok", CATEGORY );
				} 
				catch( Exception e ) 
				{
					Trace.WriteLine( "error Uninitializing Scan Engine...EXCEPTION[2]: "+ e.Message, CATEGORY );
					hr = (uint)ErrorCodes.E_FAIL;
				}  
				return hr;
			}
        }

        /// <summary>
        /// Engine, context and stamp are read together under the lock so the stamp always belongs
        /// to the returned instance; with none cached it returns null with both outputs 0.
        /// </summary>
        private IScanEngine getScanEngine( out uint pulScanEngineContext, out uint pulScanEngineUsn )
        {
          

			pulScanEngineContext = 0;
			pulScanEngineUsn     = 0;
      			
			IScanEngine pScanEngine;
			lock(m_LockScanEngine)
			{
				try 
				{    
					pScanEngine           = null;
					if( m_pScanEngine != null )
					{
						pScanEngine           = m_pScanEngine;
						pulScanEngineContext  = m_ulScanEngineContext;
						pulScanEngineUsn      = m_ulScanEngineUsn;
					}
				} 
				catch( Exception e ) 
				{
					Trace.WriteLine( "error getScanEngine...EXCEPTION: "+ e.Message, CATEGORY );

					pScanEngine           = null;
					pulScanEngineContext  = 0;
					pulScanEngineUsn      = 0;
					return (null);
				} 
				return (pScanEngine);
			}
        }

        /// <summary>
        /// pProperties and pRawData go straight to Scan with the cached context, and pFlags
        /// receives the engine's result; returns 0 or an HRESULT.
        /// </summary>
        public uint processItem( 
            ComTypes.IStream pProperties, 
            ComTypes.IStream pRawData,
            out uint pFlags)
        {
            uint       hr = (uint)ErrorCodes.E_FAIL;
            pFlags        = 0;

            IScanEngine pScanEngine = null;

			uint        nScanEngineContext;
            uint        nScanEngineUsn;

            
 
            Trace.WriteLine( "ItemSourceContext::processItem", CATEGORY );

            
            // With no engine cached the stamp comes back as 0, and initScanEngine then sees a null
            // engine and builds one.
            pScanEngine = getScanEngine( out nScanEngineContext, out nScanEngineUsn );
            if( pScanEngine == null )
            {
                Trace.WriteLine( "getScanEngine...FAILED [NULL]", CATEGORY ); 

                Trace.WriteLine( "Restarting Scan Engine...", CATEGORY ); 
                hr = initScanEngine( nScanEngineUsn );
                // A failed rebuild ends the call only if no engine exists afterwards; if another
                // thread built one meanwhile, that engine is used.
                if( FAILED( hr ) && getScanEngine( out nScanEngineContext, out nScanEngineUsn ) == null )
                {
                    Trace.WriteLine( "error Restarting Scan Engine...FAILED: "+ hr.ToString("X"), CATEGORY ); 
                    return hr; 
                }

                pScanEngine = getScanEngine( out nScanEngineContext, out nScanEngineUsn );
                if( pScanEngine == null )
                {
                    Trace.WriteLine( "error: getScanEngine...FAILED", CATEGORY ); 
                    return (uint)ErrorCodes.E_FAIL;
                }
            }
            else
            {
                Trace.WriteLine( "ItemSourceContext::processItem,getScanEngine...ok", CATEGORY );  
            }

                      
            try
            {               
                Trace.WriteLine( "ItemSourceContext::processItem,Scanning...", CATEGORY );  
                pScanEngine.Scan( pProperties, pRawData, nScanEngineContext, ref pFlags );
                hr = 0;	
            }
            catch(System.Runtime.InteropServices.COMException com) 
            {
                hr = (uint)com.ErrorCode;                
            }
            catch( Exception e )  
            {
                Trace.WriteLine( "error ItemSourceContext::processItem,Scanning[1]...EXCEPTION: "+ e.ToString(), CATEGORY );
                // Mapping other exceptions to RPC_E_SERVERFAULT puts them in the restart list
                // below.
                hr = (uint)ErrorCodes.RPC_E_SERVERFAULT;
            }

            // These codes are treated as an unreachable engine and trigger one restart and rescan;
            // any other failure is returned without retry.
            if( hr == 0x800706BA ||
                hr == 0x800706BF ||
                hr == 0x800706BE ||
                hr == 0x80010108 ||
                hr == (uint)ErrorCodes.RPC_E_SERVERFAULT)
            {
                Trace.WriteLine( "error Failure reported,Scan Engine possibly unavailable "+ hr.ToString("X"), CATEGORY );

                Trace.WriteLine( "Restarting Scan Engine...", CATEGORY ); 

				lock(m_LockScanEngine)
				{
					// Tear down only if the stamp still matches the engine this call used, so a
					// newer engine from another thread is kept; the nested lock inside
					// uninitScanEngine works because Monitor locks are reentrant.
					hr = ( m_ulScanEngineUsn == nScanEngineUsn ) ? uninitScanEngine() : 0;
				}
				if( FAILED(hr) ) 
				{
					Trace.WriteLine( "Uninit scan engine...FAILED "+ hr.ToString("X"), CATEGORY );
				}

                // After a matching teardown the engine is null and this rebuilds it; with a stale
                // stamp it returns E_FAIL, and the check below then finds the other thread's
                // engine.
                hr = initScanEngine( nScanEngineUsn );
                if( FAILED(hr) && getScanEngine( out nScanEngineContext, out nScanEngineUsn ) == null )
                {
                    Trace.WriteLine( "error Restarting Scan Engine...FAILED "+ hr.ToString("X"), CATEGORY ); 
                }
                else
                {
                    Trace.WriteLine( "Restarting Scan Engine...ok", CATEGORY );    
               
                
                    // Take the rebuilt engine and its new context, then scan exactly once more; a
                    // second failure is returned as is.
                    pScanEngine = getScanEngine( out nScanEngineContext, out nScanEngineUsn );
                    try
                    {               
                        Trace.WriteLine( "ItemSourceContext::processItem,Scanning...", CATEGORY );  
                        pScanEngine.Scan( pProperties, pRawData, nScanEngineContext, ref pFlags );
                        hr = 0;	
                    }
                    catch(System.Runtime.InteropServices.COMException com) 
                    {
                        hr = (uint)com.ErrorCode;                
                    }
                    catch( Exception e ) 
                    {
                        Trace.WriteLine( "error ItemSourceContext::processItem,Scanning[2]...EXCEPTION: "+ e.Message, CATEGORY );
                        hr = (uint)ErrorCodes.EVENT_E_INTERNALEXCEPTION;
                    }
                }
            }
      
            if(FAILED(hr) ) 
            {
                Trace.WriteLine( "error Scanning...FAILED "+ hr.ToString("X"), CATEGORY );  
            }
            else 
            { 
                Trace.WriteLine( "ScanResult "+ pFlags, CATEGORY );  
            }
                        
            return hr;
        }
    }
}
