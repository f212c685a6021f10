/*
 * Runs a database compaction through a JetManClass object and reports how it ended by setting one
 * entry of a shared ManualResetEvent array. The constructor stores the provider, data source and
 * event array. init and uninit pass through to IJetMan. runJob waits ten seconds, then calls
 * startCompact. terminateRunningJob calls terminateCompact on the same object.
 */
using System;
using System.Data.OleDb;
using System.Threading;

using LANDETRO.Common.JetMaintenance;

namespace SelraNix.ML.QSS.DalOleDb
{
    public class AsynchCompactionJob
    {
        /// <summary>
        /// Indexed by casting Job.enLongMaintJobEvents values, so the array must be long enough for
        /// the success, failure and complete indexes.
        /// </summary>
        ManualResetEvent[] m_jobEvents;
        string m_strProvider;
        string m_strDataSource;
        LANDETRO.Common.JetMaintenance.JetManClass m_jetMan;

        public AsynchCompactionJob(  ManualResetEvent[] jobEvents
                                   , string strProvider
                                   , string strDataSource)
        {
            m_jobEvents = jobEvents;
            m_strProvider = strProvider;
            m_strDataSource = strDataSource;
            // One instance serves every method through casts to IJetMan and IJetManAsynchCompact,
            // so terminateRunningJob reaches the object runJob is compacting.
            m_jetMan = new LANDETRO.Common.JetMaintenance.JetManClass();
        }

        public void init()
        {
            LANDETRO.Common.JetMaintenance.IJetMan jetMan = (LANDETRO.Common.JetMaintenance.IJetMan) m_jetMan;
            jetMan.init("");
        }

        public void uninit()
        {
            LANDETRO.Common.JetMaintenance.IJetMan jetMan = (LANDETRO.Common.JetMaintenance.IJetMan) m_jetMan;
            jetMan.uninit();
        }

        public void terminateRunningJob()
        {
            LANDETRO.Common.JetMaintenance.IJetManAsynchCompact jetMan = (LANDETRO.Common.JetMaintenance.IJetManAsynchCompact) m_jetMan;
            jetMan.terminateCompact();
        }

        [MTAThread]
        public void runJob()
        {
            LANDETRO.Common.JetMaintenance.IJetManAsynchCompact jetMan = null;

            try
            {
                // If the thread is aborted here, only the complete event is set and no compaction
                // starts.
                jetMan = (LANDETRO.Common.JetMaintenance.IJetManAsynchCompact) m_jetMan;
            }
            catch (ThreadAbortException ex)
            {
                System.Diagnostics.Trace.WriteLine( "ThreadAbortException..." + ex.Message);

                // Job was aborted. Time to wrap it up..
                m_jobEvents[(int)Job.enLongMaintJobEvents.kCompleteEventName].Set();
                return;
            }

            try
            {
				System.Diagnostics.Trace.WriteLine( "Compacting database...");

                // An abort during this pause sets the complete event, not the success or failure
                // event.
                Thread.Sleep(TimeSpan.FromSeconds(10.0D));
				jetMan.startCompact( m_strProvider
					               , m_strDataSource);

				System.Diagnostics.Trace.WriteLine( "Compacting database...ok");

				// Work done, signal the success event
				m_jobEvents[(int)Job.enLongMaintJobEvents.kOnSuccessEventName].Set();
			}
			catch(ThreadAbortException ex)
			{
				System.Diagnostics.Trace.WriteLine( "ThreadAbortException..." + ex.Message);

				// Job was aborted. Time to wrap it up..
				m_jobEvents[(int)Job.enLongMaintJobEvents.kCompleteEventName].Set();
			}
			catch(Exception ex)
			{
				// Success is set only after startCompact returns, so any other exception it throws
				// leads here.
				System.Diagnostics.Trace.WriteLine( "Error:Compacting database..." + ex.Message );

				// Work could not be done, signal the failure event
				m_jobEvents[(int)Job.enLongMaintJobEvents.kOnFailureEventName].Set();
			}
        }
    }
}
