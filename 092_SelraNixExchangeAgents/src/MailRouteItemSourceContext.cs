/*
 * Runs a mail-routing pass for one message through a COM wrapper. It hands over the sender and
 * recipients, asks which processing is needed, optionally scans the raw message and rewrites each
 * recipient's flags, and reports sink-control bits. A shared wrapper, built by
 * initItemSourceContext along with a context value and a TickCount stamp, supplies that context,
 * while processItem creates and releases its own wrapper for each call. Shared fields are guarded
 * by locking the instance. On a listed failure code processItem restarts the shared wrapper unless
 * another thread already has, then repeats the pass once on a new wrapper.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Collections;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using GFISCANSLib;

namespace SelraNix.ExchangeAgents
{
    public class MailRouteItemSourceContext
    {
		#region ENUM and STRUCT Definitions

        /// <summary>
        /// Same HRESULT values as the scan context; failures carry the high bit.
        /// </summary>
        public enum ErrorCodes : uint
        {
            E_FAIL       = 0x80004005,
            S_OK         = 0x00000000,
            EVENT_E_INTERNALEXCEPTION  = 0x80040205,
            RPC_E_SERVERFAULT          = 0x80010105
        }
        
        /// Defines attributes extent to each recipient processed by Route Agent(s)
        /// This may be used to tag the recipients with specific information
        [Flags]  
        public enum FLAGS_RECIPIENT : uint
        {
            rcpt_no_further_action       = 0x00000000,   // No further action on recipient
            rcpt_type_smtp               = 0x00000001,   // recipient originator of the mail is a SMTP client
            rcpt_type_exch               = 0x00000002,   // recipient originator of the mail is from Exchange
            rcpt_action_remove           = 0x00000010,   // flag to remove this recipient
            rcpt_action_submit_to_listserv   = 0x00000020,
        }

        // Defines flags to indicate special processing to be performed on the mail
        [Flags]  
        public enum FLAGS_PROCESS_RECIPIENTS : uint
        {
            list_no_further_action   = 0x00000000, // No further processing on mail
            list_inspect             = 0x00000001, // Check recipients for specific flags and tag them
            message_process          = 0x00000002, // Request for content level processing

        }

        /// <summary>
        /// Bits reported to the caller in pFlags; _processItem sets only DELETE and MODIFY_RECIPS.
        /// </summary>
        [Flags]
        public enum SINK_CONTROL : uint
        {
            SINK_CONTROL_NONE        = 0x00000000,
            SINK_CONTROL_DELETE      = 0x00000002,
            SINK_CONTROL_MODIFY      = 0x00000008,
            SINK_CONTROL_NONDR       = 0x00000010,
            SINK_CONTROL_MODIFY_RECIPS = 0x00000080,
			SINK_CONTROL_STAMPSCL      = 0x00000100
        }

        /// <summary>
        /// Element type expected in the recipients ArrayList; elements are boxed copies, so
        /// changing a flag means storing a new struct back into the list.
        /// </summary>
        public struct RECIPIENT
        {
            public string address;
            public uint   flag; 
        }

		#endregion



        private const string CATEGORY     = "FenroTia"; 

        #region PRIVATE members
        
        /// <summary>
        /// Context from the shared wrapper's Init, passed to CreateMailRouteObject and Uninit.
        /// </summary>
        private uint  m_ulScanEngineContext;
        /// <summary>
        /// TickCount stamp of the current shared wrapper, 0 when none; compared for equality to
        /// decide whether a restart is still needed.
        /// </summary>
        private uint  m_ulScanEngineUsn;

        private IMailRouteWrapper m_pScanEngine;

		#endregion

		
        public MailRouteItemSourceContext()
		{
            Trace.WriteLine("MailRouteItemSourceContext()", CATEGORY);
        }

        /// <summary>
        /// Severity-bit test: 0x80010105 &amp; 0x80000000 is nonzero, so it fails; 0 succeeds.
        /// </summary>
        public static bool FAILED( uint code )  
        {
            return (0x80000000 == (code & 0x80000000));
        }

        /// <summary>
        /// With no wrapper cached the stamp argument 0 is not consulted and a new shared wrapper is
        /// built.
        /// </summary>
        public uint initItemSourceContext() 
        {
            Trace.WriteLine("MailRouteItemSourceContext::initItemSourceContext()", CATEGORY);

			return initScanEngine(0);
        }

        public uint uninitItemSourceContext()
        {
            return uninitScanEngine();
        }

		/// <summary>
		/// Builds and initializes a standalone wrapper, trying construction up to three times;
		/// outputs are filled only when Init succeeds, the instance is released on failure, and a
		/// null instance makes Init throw and yields EVENT_E_INTERNALEXCEPTION.
		/// </summary>
		private uint __initScanEngine( out IMailRouteWrapper ppScanEngine, out uint pulScanEngineContext, out uint pulScanEngineUsn )
		{
			uint hr = (uint)ErrorCodes.E_FAIL;

			IMailRouteWrapper pScanEngine = null;

			ppScanEngine          = null;
			pulScanEngineContext  = 0;
			pulScanEngineUsn      = 0;


			uint nScanEngineContext = 0;

			Trace.WriteLine( "MailRouteItemSourceContext::__initScanEngine", CATEGORY );

			try
			{
				try 
				{ 
					pScanEngine  = new MailRouteWrapperClass();
					hr = (uint)ErrorCodes.S_OK;
				} 
				catch(COMException com)
				{
					hr =(uint)com.ErrorCode;
				}

				for(int i=0;i<2;i++)
				{
					if( !FAILED( hr ) ) break;
					try 
					{ 
						pScanEngine  = new MailRouteWrapperClass();     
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
				
			try 
			{ 
				pScanEngine.Init( ref nScanEngineContext );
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
				// A negative tick count wraps to a large unsigned value; the stamp is only
				// compared for equality.
				pulScanEngineUsn      = (uint)System.Environment.TickCount;
			}

			
			return hr;
		
		}

		/// <summary>
		/// With no wrapper cached it builds one. With a matching stamp it releases the current
		/// wrapper and builds a replacement. With a different stamp it returns S_OK because another
		/// thread already restarted; _processItem's check for S_OK depends on that.
		/// </summary>
		private uint initScanEngine(ulong ulScanEngineUsn)
		{
			
            uint hr = (uint)ErrorCodes.E_FAIL;
            IMailRouteWrapper pScanEngine = m_pScanEngine;

			uint nScanEngineContext;
			uint nScanEngineUsn;


			lock(this)
			{
				try 
					{ 

					if( pScanEngine == null ) 
					{
						Trace.WriteLine( "MailRouteItemSourceContext::initScanEngine,__initScanEngine...", CATEGORY );
						hr = __initScanEngine( out pScanEngine, out nScanEngineContext, out nScanEngineUsn );
						if( 0 == (hr & 0x80000000) )
						{
							Trace.WriteLine( "MailRouteItemSourceContext::initScanEngine,__initScanEngine...ok", CATEGORY );
							m_pScanEngine         = pScanEngine;
							m_ulScanEngineContext = nScanEngineContext;
							m_ulScanEngineUsn     = nScanEngineUsn;
						}
						else
						{
							Trace.WriteLine( "error MailRouteItemSourceContext::initScanEngine,__initScanEngine...FAILED: "+ hr.ToString("X"), CATEGORY );
						}
					}
					else if( ulScanEngineUsn == m_ulScanEngineUsn )
					{
						// uninitScanEngine locks this again, which the reentrant Monitor allows,
						// and zeroes the stamp before the rebuild.
						uninitScanEngine();
						Trace.WriteLine( "MailRouteItemSourceContext::initScanEngine,__initScanEngine...", CATEGORY );
						hr = __initScanEngine( out pScanEngine, out nScanEngineContext, out nScanEngineUsn );
						if( 0 == (hr & 0x80000000) )
						{
							Trace.WriteLine( "MailRouteItemSourceContext::initScanEngine,__initScanEngine...ok", CATEGORY );
							m_pScanEngine         = pScanEngine;
							m_ulScanEngineContext = nScanEngineContext;
							m_ulScanEngineUsn     = nScanEngineUsn;
						}
						else
						{
							Trace.WriteLine( "error MailRouteItemSourceContext::initScanEngine,__initScanEngine...FAILED: "+ hr.ToString("X"), CATEGORY );
						}
					}
					else
					{
						Trace.WriteLine( "MailRouteItemSourceContext::initScanEngine,Scan Engine restarted by another thread", CATEGORY );
						hr = (uint)ErrorCodes.S_OK;
					}	
				} 
				catch(Exception ex) 
				{   
					Trace.WriteLine("error: initScanEngine()...EXCEPTION: "+ex.Message, CATEGORY );
				}
				
				
			}
			return hr;
			
		}

        /// <summary>
        /// Detaches the shared wrapper before Uninit so getScanEngine sees null; the release runs
        /// even if Uninit failed, context and stamp are zeroed even with nothing cached, and the
        /// last failure code is returned.
        /// </summary>
        private uint uninitScanEngine()
        {
            uint hr = 0;

            Trace.WriteLine("Uninitializing Scan Engine...", CATEGORY);

			IMailRouteWrapper pScanEngine = null;
			lock(this)
			{
				try 
				{ 
					if( m_pScanEngine != null )
					{
						pScanEngine = m_pScanEngine;
						m_pScanEngine = null;

						try
						{
							pScanEngine.Uninit( m_ulScanEngineContext );            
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

					Trace.WriteLine( "MailRouteItemSourceContext::uninitScanEngine,...ok", CATEGORY );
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
        /// Reads wrapper, context and stamp together under the lock so they match; null and zeros
        /// when nothing is cached.
        /// </summary>
        private IMailRouteWrapper getScanEngine( out uint pulScanEngineContext, out uint pulScanEngineUsn )
        {
          

			pulScanEngineContext = 0;
			pulScanEngineUsn     = 0;
      			
			IMailRouteWrapper pScanEngine;
			lock(this)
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
					return null;
				} 

				return pScanEngine;
			}
        }

        /// <summary>
        /// The shared stamp is captured before any work so that a later restart can tell whether
        /// someone else already replaced the shared wrapper.
        /// </summary>
        public uint processItem(string sender, ArrayList recipients, ComTypes.IStream pRawData,
            out uint pFlags)
        {

            Trace.WriteLine("MailRouteItemSourceContext::processItem", CATEGORY);


            uint       hr = (uint)ErrorCodes.E_FAIL;
            pFlags        = 0;

			IMailRouteWrapper pScanEngine = null;

            uint        nScanEngineUsn = m_ulScanEngineUsn;
 				
			// Each call works on its own wrapper, released at the end of the method whatever the
			// outcome.
			pScanEngine = new MailRouteWrapperClass();

			if(pScanEngine==null) 
			{
			    Trace.WriteLine( "getScanEngine...FAILED [NULL]", CATEGORY ); 

                Trace.WriteLine( "Restarting Scan Engine...", CATEGORY ); 
                hr = initScanEngine( nScanEngineUsn );
                if( FAILED( hr ) )
                {
                    Trace.WriteLine( "error Restarting Scan Engine...FAILED: "+ hr.ToString("X"), CATEGORY ); 
                    return hr; 
                }
			} 
			else
			{
				Trace.WriteLine( "MailRouteItemSourceContext::processItem,getScanEngine...ok", CATEGORY );  
			}
			try
			{               
					Trace.WriteLine( "MailRouteItemSourceContext::processItem,Scanning...", CATEGORY );  
					// COM exceptions become their ErrorCode and any other exception becomes
					// RPC_E_SERVERFAULT, which is in the restart list below.
					hr = _processItem(pScanEngine, sender, recipients, pRawData, out pFlags );
			}
			catch(System.Runtime.InteropServices.COMException com) 
			{
				hr = (uint)com.ErrorCode;                
			}
			catch( Exception e )  
			{
				Trace.WriteLine( "error MailRouteItemSourceContext::processItem,Scanning[1]...EXCEPTION: "+ e.ToString(), CATEGORY );
				hr = (uint)ErrorCodes.RPC_E_SERVERFAULT;
			}

			// These codes are treated as an unreachable wrapper and trigger one restart and retry;
			// other failures are returned as they are.
			if( hr == 0x800706BA ||
                hr == 0x800706BF ||
                hr == 0x800706BE ||
                hr == 0x80010108 ||
                hr == (uint)ErrorCodes.RPC_E_SERVERFAULT
                )
            {
                Trace.WriteLine( "error Failure reported,Scan Engine possibly unavailable "+ hr.ToString("X"), CATEGORY );

                Trace.WriteLine( "Restarting Scan Engine...", CATEGORY ); 

				lock(this)
				{
					// Tear down only if the shared stamp still matches the one captured at the
					// start, so a newer wrapper from another thread survives.
					hr = ( m_ulScanEngineUsn == nScanEngineUsn ) ? uninitScanEngine() : 0;
				}
	            if( FAILED(hr) ) 
				{
					Trace.WriteLine( "Uninit scan engine...FAILED "+ hr.ToString("X"), CATEGORY );
				}

                // S_OK comes back both after a rebuild and when another thread had already
                // restarted, so the retry runs in either case.
                hr = initScanEngine( nScanEngineUsn );
                if( FAILED(hr) )
                {
                    Trace.WriteLine( "error Restarting Scan Engine...FAILED "+ hr.ToString("X"), CATEGORY ); 
                }
                else
                {
                    Trace.WriteLine( "Restarting Scan Engine...ok", CATEGORY );    
               
                
                    // The retry uses a fresh per-call wrapper; the release at the end of the
                    // method then frees this new one.
                    try { Marshal.ReleaseComObject( pScanEngine ); } catch( Exception ) {}
                    pScanEngine = new MailRouteWrapperClass();
                    try
                    {               
                        Trace.WriteLine( "MailRouteItemSourceContext::processItem,Scanning...", CATEGORY );  
                        hr = _processItem( pScanEngine, sender, recipients, pRawData, out pFlags );
                    }
                    catch(System.Runtime.InteropServices.COMException com) 
                    {
                        hr = (uint)com.ErrorCode;                
                    }
                    catch( Exception e ) 
                    {
                        Trace.WriteLine( "error MailRouteItemSourceContext::processItem,Scanning[2]...EXCEPTION: "+ e.Message, CATEGORY );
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

            try { Marshal.ReleaseComObject( pScanEngine ); } catch( Exception ) {}
			    
            return hr;
        }

        /// <summary>
        /// Drives one routing pass: create the route object with the shared context, set the sender
        /// as an SMTP originator, add every recipient, then act on the bits from ProcessRecipients.
        /// Once created, the route object is destroyed before each return and on exceptions, which
        /// are rethrown for processItem to turn into an HRESULT.
        /// </summary>
        private uint _processItem(IMailRouteWrapper scanengine, 
            string sender, ArrayList recipients,
            ComTypes.IStream pRawData,
            out uint pFlags)
        {
            Trace.WriteLine("MailRouteItemSourceContext::_processItem", CATEGORY);  
            
            pFlags = 0;
            
            try
            {
                // If creation fails, the shared wrapper is restarted with its current stamp, which
                // forces a release and rebuild, and the rest of the pass then runs on the shared
                // wrapper instead of the one passed in.
                scanengine.CreateMailRouteObject(m_ulScanEngineContext);
            }
            catch(Exception e)
            {
                Trace.WriteLine( "error: restarting mailroute: "+ e.ToString(), CATEGORY );  
                uint hr = initScanEngine(m_ulScanEngineUsn);
                if(hr==(uint)ErrorCodes.S_OK)
                {
					uint conctx,usn;
					scanengine = getScanEngine(out conctx, out usn);

					if(scanengine!=null)
						scanengine.CreateMailRouteObject(conctx);
					else
					{
						Trace.WriteLine( "error: scanengine null", CATEGORY );  
						return (uint)ErrorCodes.E_FAIL;
					}
				}
                else
                {
					Trace.WriteLine( "error: failed initScanEngine "+hr.ToString("x"), CATEGORY );  
					return (uint)ErrorCodes.E_FAIL;
                }
            }
            
            try
            {
            scanengine.SetSender(sender, (uint)FLAGS_RECIPIENT.rcpt_type_smtp);
            
			
			
			// Each element is unboxed as RECIPIENT; any other element type makes the cast throw,
			// which reaches the catch below.
			foreach( RECIPIENT recipient in recipients )
			{
				scanengine.AddRecipient(recipient.address, recipient.flag);
			}

			uint result = 0;
			scanengine.ProcessRecipients(ref result);
			Trace.WriteLine( "result: "+result, CATEGORY );  
			
			
			


				// Zero means nothing to do: the route object is destroyed and pFlags stays 0.
				if(result == (uint)FLAGS_PROCESS_RECIPIENTS.list_no_further_action)
				{
					Trace.WriteLine("rcpt_no_further_action", CATEGORY );  
					scanengine.DestroyMailRouteObject();
					return (uint)ErrorCodes.S_OK;
				}
				// The bits are tested independently, so a result of 3 runs both the message scan
				// and the recipient inspection; with bit 0x2 in result2 as well, pFlags ends as
				// 0x82, DELETE plus MODIFY_RECIPS.
				if ( 
					(result & (uint)FLAGS_PROCESS_RECIPIENTS.message_process)==(uint)FLAGS_PROCESS_RECIPIENTS.message_process 
					)
				{
					Trace.WriteLine("message_process", CATEGORY );  
					uint result2 = 0;
					scanengine.ProcessMessage(pRawData, ref result2);
					Trace.WriteLine("result2: "+result2, CATEGORY );  

					if ((result2 & (uint)SINK_CONTROL.SINK_CONTROL_DELETE) 
						== (uint)SINK_CONTROL.SINK_CONTROL_DELETE) 
					{
						pFlags |= (uint)SINK_CONTROL.SINK_CONTROL_DELETE;
					}
				
				}
				if( 
					(result & (uint)FLAGS_PROCESS_RECIPIENTS.list_inspect)==(uint)FLAGS_PROCESS_RECIPIENTS.list_inspect )
				{
					Trace.WriteLine("list_inspect", CATEGORY );  

					pFlags |= (uint)SINK_CONTROL.SINK_CONTROL_MODIFY_RECIPS;
				
					for(int i=0; i < recipients.Count ;i++ )
					{
						uint dwFlags = 0;
						// Flags are read by the same index used when the recipients were added,
						// and each entry is replaced with a new struct because the boxed original
						// cannot be changed in place.
						scanengine.GetRecipientFlags(System.Convert.ToUInt32(i), ref dwFlags);

						Trace.WriteLine("["+i+"]:" + dwFlags);

						RECIPIENT rcpt = new RECIPIENT();
						rcpt.address = ( (RECIPIENT) recipients[i]).address;
						rcpt.flag    = dwFlags;
						recipients[i] = rcpt;
					}
				}

				scanengine.DestroyMailRouteObject();
				return (uint)ErrorCodes.S_OK;
			}
			catch( Exception )
			{
				// Errors from destroying are swallowed so the original exception is the one
				// rethrown.
				try { scanengine.DestroyMailRouteObject(); } catch( Exception ) {}
				throw;
			}
		}

	}
}
