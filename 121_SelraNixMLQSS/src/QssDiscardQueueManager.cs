/*
 * Removes quarantined items whose records sit in a discard queue, and closes monitored streams
 * that have gone idle. Callers queue work through the DAL with queueDiscardItemRequest and
 * queueDiscardVPartRequest. A System.Timers.Timer fires onGarbageCollectionInterval every ten
 * minutes. Each pass first drops streams idle for over a minute, then reads the queued ids and
 * runs doDiscardItem on each id that has no registered stream. Two events coordinate the timer
 * thread with shutdown: m_evtDiscardInProgress is signaled while no pass runs, and
 * m_evtShutdownPending stops a pass between items.
 */
using System;
using System.IO;
using System.Timers;
using System.Threading;
using System.Collections;
using SelraNix.ML.QSS.DAL;
using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS
{

	/// <summary>
	/// Summary description for QssDiscardQueueManager.
	/// </summary>
	public class QssDiscardQueueManager : IQssDiscardQueueManager
	{
		private IMcx                m_mcx               = null;
		private IItemsDal           m_itemsDal          = null;
		private IRawDataDAL         m_rawdataDal        = null;
        private System.Timers.Timer m_timer             = null;
        /// <summary>
        /// Created signaled and signaled whenever no pass is running; a pass resets it at its start
        /// and sets it at its end, so shutdown can wait on it and an overlapping timer callback can
        /// detect a running pass.
        /// </summary>
        private ManualResetEvent	m_evtDiscardInProgress;
		/// <summary>
		/// Set only by uninitDiscardQueueManager; the discard loop polls it with a zero timeout so
		/// a pass stops between items.
		/// </summary>
		private ManualResetEvent	m_evtShutdownPending;
		/// <summary>
		/// Maps item id to its QssMonitoredStream; every access locks the table itself, because
		/// timer callbacks run on thread-pool threads.
		/// </summary>
		private Hashtable           m_monitoredStreams  = null;



		public string RawDataDir
		{
			// Read from the context on each access; QuarantineStoreServices.Init sets this
			// property to the rawdata folder under the quarantine store path.
			get
			{	
				object	value;
				m_mcx.getProp(QssSchema.MCXPROP_QSSRAWDATADIR,out value);
				return (string)value;	
			}
		}

		
		public QssDiscardQueueManager(IMcx mcx, SelraNix.ML.QSS.DAL.IItemsDal itemsdal, SelraNix.ML.QSS.DAL.IRawDataDAL rawdataDal)
		{
            m_mcx = mcx;
            m_itemsDal = itemsdal;
            m_rawdataDal = rawdataDal;
            m_timer = new System.Timers.Timer();
            m_evtDiscardInProgress = new ManualResetEvent(true);
			m_evtShutdownPending = new ManualResetEvent(false);
			m_monitoredStreams = new Hashtable();
		}


		public QSSRESULT initDiscardQueueManager()
		{
            m_timer.Elapsed    += new ElapsedEventHandler(onGarbageCollectionInterval);
            // The timer is created in the constructor but starts only here; 600000 ms gives one
            // pass every ten minutes.
            m_timer.Interval    = 600000;
            m_timer.Enabled     = true;
            m_timer.Start();
            return QSSRESULT.QSS_OK;
		}

		public QSSRESULT uninitDiscardQueueManager()
		{
            // The timer stops before shutdown is signaled so that no new pass starts; a running
            // pass sees the shutdown event between items, and the wait below gives it 10000 ms (10
            // s) to finish; with no pass running the event is already signaled and the wait
            // returns at once.
            m_timer.Stop();
            m_timer.Enabled = false;
			m_evtShutdownPending.Set();
			if(m_evtDiscardInProgress.WaitOne(10000,false)==false)
			{
				m_mcx.logDebugError("QssDiscardQueueManager::uninitDiscardQueueManager...A garbage collection operation which was in progress at the time of shutdown did not respond within 10s.");
				m_mcx.logDebugError("QssDiscardQueueManager::uninitDiscardQueueManager...The Discard Queue Manager will shut down anyway, but this could cause instability during shutdown.");
            }
            return QSSRESULT.QSS_OK;
		}

		public void registerMonitoredStream(QssMonitoredStream stm)
		{
			lock(m_monitoredStreams)
			{
				// A second registration for the same item id is ignored, so the first stream stays
				// in the table.
				if(m_monitoredStreams.ContainsKey(stm.itemId)==false)
				{
					m_monitoredStreams.Add(stm.itemId,stm);
				}
			}
		}

		public bool isRegisteredMonitoredStream(string itemId)
		{
			lock(m_monitoredStreams)
			{
				if (m_monitoredStreams.ContainsKey(itemId)==true)
				{
					return true;
				}
			}
			return false;
		}

		public void unregisterMonitoredStream(QssMonitoredStream stm)
		{
			lock(m_monitoredStreams)
			{
				if(m_monitoredStreams.ContainsKey(stm.itemId)==true)
				{
					m_monitoredStreams.Remove(stm.itemId);
				}
			}
		}

		public QSSRESULT queueDiscardItemRequest(string itemId)
		{
			m_mcx.logDebugInfo("QssDiscardQueueManager::queueDiscardItemRequest...");
			QSSRESULT qres = QSSRESULT.QSS_EFAIL;
			
			// Any exception from the DAL becomes QSS_EFAIL, so callers only ever see a result
			// code.
			try
			{
				qres = m_itemsDal.moveItemToDiscardQueue(itemId);
			}
			catch (Exception e)
			{
				qres = QSSRESULT.QSS_EFAIL;
				m_mcx.logDebugInfo("QssDiscardQueueManager::queueDiscardItemRequest...EXCEPTION "+e.ToString());
			}

			
			if (QSSRESULT.QSS_OK == qres)
			{
				m_mcx.logDebugInfo("QssDiscardQueueManager::queueDiscardItemRequest...ok");
			}
			else
			{
				m_mcx.logDebugError("QssDiscardQueueManager::queueDiscardItemRequest...FAILED,QSSRESULT["+qres+"]");
			}

			return qres;
		}

		public QSSRESULT queueDiscardVPartRequest(string vPartId, string fileName)
		{
			// The itemrawdatafile key is the one doDiscardItem reads from the discard record to
			// find the file it deletes.
			Hashtable discardRow = new Hashtable();
			discardRow["itemid"] = vPartId;
			discardRow["itemrawdatafile"] = fileName;
            try
            {
                m_mcx.logDebugInfo("QssDiscardQueueManager::queueDiscardPartRequest::Persisting QuarDiscardQueue record...");
                m_itemsDal.insertDiscardItem(discardRow);
                m_mcx.logDebugInfo("QssDiscardQueueManager::queueDiscardPartRequest::Persisting QuarDiscardQueue record...ok");
            }
            catch (Exception e)
            {
                m_mcx.logDebugError("QssDiscardQueueManager::queueDiscardPartRequest::Persisting QuarDiscardQueue record...EXCEPTION");
                m_mcx.logDebugError("QssDiscardQueueManager::queueDiscardPartRequest::PartId=" + vPartId);
                m_mcx.logDebugError("QssDiscardQueueManager::queueDiscardPartRequest::Persisting QuarDiscardQueue record..." + e.ToString());
                return QSSRESULT.QSS_EFAIL;
            }  

            return QSSRESULT.QSS_OK;
		}

		public void onGarbageCollectionInterval(Object source, ElapsedEventArgs args)
		{
            m_mcx.logDebugInfo("Performing garbage collection...");
			// The lock makes the test and the reset one step, so two overlapping timer callbacks
			// cannot both start a pass; WaitOne(0) returns false while another pass holds the
			// event reset.
			lock(m_evtDiscardInProgress)
			{
				if (m_evtDiscardInProgress.WaitOne(0,false)==false)
				{
					// Still in progress
					m_mcx.logDebugInfo("Garbage collection already in progress.");
					return;
				}
				m_evtDiscardInProgress.Reset();
			}

			ArrayList inactiveStreams = new ArrayList();		
			ArrayList discardItems = new ArrayList();
			int i=0;
			IDictionaryEnumerator en=null;			
			// Idle streams are found and removed from the table under the lock, but they are
			// closed only after the lock is released, so a slow Close does not block register or
			// lookup calls.
			lock(m_monitoredStreams)
			{
				en = m_monitoredStreams.GetEnumerator();
				en.Reset();
				while (en.MoveNext())
				{
					QssMonitoredStream qms = (QssMonitoredStream)en.Value;
					DateTime now = DateTime.Now;
					TimeSpan ts = now.Subtract(qms.lastActivity);
					// A stream counts as idle once its last activity is more than 60000 ms old: at
					// 61 s, 61000 > 60000 and it is closed, but at exactly 60 s it stays.
					if (ts.TotalMilliseconds>60000)
					{

						inactiveStreams.Add(qms);
					}
				}

				for (i=0;i<inactiveStreams.Count;i++)
				{
					QssMonitoredStream tmpStm = (QssMonitoredStream)inactiveStreams[i];
					m_monitoredStreams.Remove(tmpStm.itemId);
				}
			}
			for (i=0;i<inactiveStreams.Count;i++)
			{
				QssMonitoredStream tmpStm = (QssMonitoredStream)inactiveStreams[i];
				if (tmpStm.isClosed==false)
				{
					try
					{
						tmpStm.Close();
					}
					catch(Exception closeEx)
					{
						m_mcx.logDebugError("onGarbageCollectionInterval...Close EXCEPTION "+closeEx.ToString());
					}
				}
			}
			inactiveStreams.Clear();

			try
			{
				// The queue yields item ids as strings; an id that still has a registered stream
				// is skipped on this pass.
				m_itemsDal.getQuarDiscardQueue(out discardItems);
				for (i=0; i<discardItems.Count;i++)
				{	
					if (m_evtShutdownPending.WaitOne(0,false))
					{
						break;
					}
					if (isRegisteredMonitoredStream((string)discardItems[i])==false)
					{
						// A failure on one item is logged, and the loop goes on with the next id.
						try
						{
							doDiscardItem((string)discardItems[i]);
						}
						catch(Exception excep)
						{
							m_mcx.logDebugError("doDiscardItem...EXCEPTION");
							m_mcx.logDebugError("doDiscardItem..."+excep.ToString());
						}
					}
				}
			}
			catch(Exception e)
			{
				m_mcx.logDebugError("onGarbageCollectionInterval...EXCEPTION");
				m_mcx.logDebugError(e.ToString());
			}

            // Forces a full CLR garbage collection after every pass, before the in-progress event
            // is set again.
            GC.Collect();
			
			lock(m_evtDiscardInProgress)
			{
				m_evtDiscardInProgress.Set();
			}
			m_mcx.logDebugInfo("Performing garbage collection...ok");

			return;
		}

		/// <summary>
		/// Removes only the metadata records through the DAL and leaves the raw data file in place;
		/// exceptions are logged, not thrown.
		/// </summary>
		public void purgeItemRecords(string itemId)
		{
			m_mcx.logDebugInfo("Purging item / satellite records...");
			try
			{
				m_itemsDal.doQuarDiscardItemMetaData(itemId);
				m_mcx.logDebugInfo("Purging item / satellite records...ok");
			}
			catch(Exception e)
			{
				m_mcx.logDebugError("Purging item / satellite records...EXCEPTION "+e.ToString());				
			}
		}
		
		public void doDiscardItem(string itemId)
		{
			m_mcx.logDebugInfo("Discarding item "+itemId+"...");
			string  QuarStoreItemFilePath = null;
			string QuarItemFileName = null;
			Hashtable itemData = null;
			try
			{
				m_mcx.logDebugInfo("Querying filename...");
				// If the lookup throws, an empty table is used instead, so the file name is null
				// and the code below falls through to deleteRawData.
				m_itemsDal.getQuarDiscardItem(itemId, out itemData);
				m_mcx.logDebugInfo("Querying filename...ok");
			}
			catch(Exception e)
			{	
				itemData = new Hashtable();
				m_mcx.logDebugError("Querying filename...EXCEPTION "+e.ToString());
			}

			m_mcx.logDebugInfo("Composing filepath...");
			QuarStoreItemFilePath = this.RawDataDir;
			QuarItemFileName = (string)itemData["itemrawdatafile"];
			// Example: RawDataDir P\rawdata and file a.bin give P\rawdata\a.bin; with no file name
			// the path ends in the separator and goes unused.
			QuarStoreItemFilePath	+=	"\\";
			QuarStoreItemFilePath	+=	QuarItemFileName;
			m_mcx.logDebugInfo("Composing filepath...ok["+QuarStoreItemFilePath+"]");

			try
			{
				// A non-blank file name means the file lies directly in the rawdata folder;
				// otherwise the raw-data DAL deletes the data by item id.
				if (QuarItemFileName!=null && QuarItemFileName.Trim()!="")
				{
					if (File.Exists(QuarStoreItemFilePath)==true)
					{
						m_mcx.logDebugInfo("Discarding file...");
						File.Delete(QuarStoreItemFilePath);
						m_mcx.logDebugInfo("Discarding file...ok");
					}
					else
					{
						m_mcx.logDebugInfo("Item file does not exist.");
					}
				}
				else
				{	
					m_mcx.logDebugInfo("Calling RawDataDal to delete File...");					
					m_rawdataDal.deleteRawData(itemId);
				}
				// Metadata removal has its own catch, so its failure is only logged; a failed file
				// delete jumps to the outer catch instead and skips metadata removal.
				try
				{
					m_mcx.logDebugInfo("Discarding satellite records...");
					m_itemsDal.doQuarDiscardItemMetaData(itemId);
					m_mcx.logDebugInfo("Discarding satellite records...ok");
				}
				catch(Exception e)
				{
					m_mcx.logDebugError("Discarding satellite records...EXCEPTION "+e.ToString());
				}
				m_mcx.logDebugInfo("Discarding item "+itemId+"...ok");
			}
			catch(Exception e)
			{
				m_mcx.logDebugError("Discarding file...EXCEPTION "+e.ToString());				
			}
	
		}

	}

}
