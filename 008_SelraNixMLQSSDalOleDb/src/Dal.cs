/*
 * Provides data access to a quarantine store held in one database file reached through OLE DB,
 * sharing a single OleDbConnection among all callers. initQssDal reads timing settings and
 * required properties, opens the connection, loads a filter-field map and starts two timers: one
 * periodically compacts the database and may swap in a new file, the other increments a clock row
 * every hour. The query, insert, update and non-query methods take m_connection_rwl as readers for
 * at most 2500 ms, then lock the connection object so only one command runs at a time. Compaction
 * holds the writer lock so it can close and replace the connection. uninitQssDal stops the timers,
 * signals shutdown and waits for any compaction before closing the connection.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Timers;
using System.Configuration;
using System.Threading;
using System.Security.Cryptography;
using System.Globalization;

using System.Data;
using System.Data.Common;
using System.Data.OleDb;

using SelraNix.ML.QSS;
using SelraNix.ML.QSS.DAL.QuarItems;

using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS.DalOleDb
{
	/// <summary>
	/// Lock timeouts are reported as QRESULT_E_TIMEOUT, while errors raised by the database calls
	/// themselves propagate out of the data methods after the locks are released.
	/// </summary>
	public class Dal : SelraNix.ML.QSS.DAL.QuarItems.IQssDal
	{
		/// <summary>
		/// In the code shown it is used only to write debug info and error lines.
		/// </summary>
		private IMcx m_mcx;

		/// <summary>
		/// Provider and data source are kept from initQssDal so compaction can hand them to
		/// AsynchCompactionJob and derive the .bak and .new file names from the data source path.
		/// </summary>
		private string m_strProvider;
		private string m_strDataSource;
        /// <summary>
        /// Backing field for strConnection. Every connection opened after initQssDal reads its
        /// string from here, including the ones reopened after compaction.
        /// </summary>
        private string m_strConnection;
		/// <summary>
		/// Replaced by a new object after each compaction, and set to null when a reopen fails or
		/// by uninitQssDal. Because lock(m_connection) locks the object itself, callers take the
		/// reader lock first, so the instance they lock cannot be swapped underneath them.
		/// </summary>
		private OleDbConnection m_connection;
		/// <summary>
		/// Reader mode means "using the connection" and is held by many callers at once, even for
		/// writes to the database. Writer mode means "replacing the connection". Readers wait at
		/// most 2500 ms, so during a long compaction they get QRESULT_E_TIMEOUT instead of
		/// blocking.
		/// </summary>
		private ReaderWriterLock m_connection_rwl;
		/// <summary>
		/// Maps each filter PropertyName to its FilterField. composeQuarFilterCondition reads it on
		/// every call.
		/// </summary>
		private Hashtable m_FilterFieldsInfo;

		/// <summary>
		/// Fires onMaintenanceInterval repeatedly at the period set in initQssDal. Its Elapsed
		/// handler runs on a thread-pool thread and can overlap a compaction that is still running,
		/// which is what m_evtCompactionInProgress guards against.
		/// </summary>
		private System.Timers.Timer m_timer;
		/// <summary>
		/// Signaled by uninitQssDal; nothing in this class resets it. Compaction waits on it as
		/// events[0], and the clock update loop polls it to stop retrying.
		/// </summary>
		private ManualResetEvent m_evtShutdown;
		/// <summary>
		/// Busy flag for compaction: signaled means idle, reset means a run is under way.
		/// doDatabaseMaintenance tests and resets it under a lock on this object.
		/// </summary>
		private ManualResetEvent m_evtCompactionInProgress;
		/// <summary>
		/// Once initQssDal starts it, this timer fires onQssTimeUpdateInterval every hour.
		/// </summary>
		private System.Timers.Timer m_timerQssTimeUpdate;
		/// <summary>
		/// Busy flag for doQssTimeUpdate, using the same signaled-means-idle convention.
		/// uninitQssDal also waits on it for up to 2500 ms.
		/// </summary>
		private ManualResetEvent m_evtQssTimeUpdateInProgress;
		/// <summary>
		/// Setting this does not touch the open connection. The new value takes effect the next
		/// time doDatabaseCompaction opens a fresh connection.
		/// </summary>
		public string strConnection
		{
			get { return m_strConnection; }
			set	{ m_strConnection = value; }
		}
		
		/// <summary>
		/// Builds the locks, events and timers but opens nothing. The connection has no connection
		/// string until initQssDal runs, so initQssDal must come before any data method.
		/// </summary>
		public Dal()
		{			
			m_mcx = new LANDETRO.Common.ModuleContext.McxImpl();
			m_mcx.initContext(TRACERTYPE.CONTEXT_OPTION_MODULE_MASKING);

			m_strProvider = null;
			m_strDataSource = null;
			// Created empty so that m_connection is not null before initQssDal assigns a
			// connection string and opens it.
			m_connection = new OleDbConnection();			
			m_connection_rwl = new ReaderWriterLock();

			// Set compaction event to signaled state so that the initial attempt
			// (if any) will not be suppressed...
			m_evtCompactionInProgress = new ManualResetEvent(true);
			
			// Setup timer...
			m_timer = new System.Timers.Timer();

			m_evtShutdown = new ManualResetEvent(false);

			m_timerQssTimeUpdate = new System.Timers.Timer();

			// Set QSS time update event to signaled state so that the initial attempt
			// (if any) will not be suppressed...
			m_evtQssTimeUpdateInProgress = new ManualResetEvent(true);
		}

		/// <summary>
		/// Reads two timing settings from the application config, then requires four keys in
		/// dalProps and returns QRESULT_E_INVALIDARG at the first one missing; m_strProvider and
		/// m_strDataSource may already be set by then. Next it deletes the lock file, opens the
		/// connection, loads the filter-field map and starts both timers. An exception from Open
		/// leaves the method before either timer starts.
		/// </summary>
		public QSSRESULT initQssDal(IDictionary dalProps)
		{
			QSSRESULT retVal;			

			string strProvider;
			string strDataSource;			
			string strMetadataDir;
			string strMetadataLockFilename;
			string strMetadataLockPath;
			string connectionString;

			// Read config file for config data...
			int maintenanceInterval;
			int maintenanceIntervalMultiplier;
			
			try
			{
                // A missing key passes null to int.Parse, which throws, and a non-numeric value
                // also throws. Both cases fall back to the default in the catch block.
                maintenanceIntervalMultiplier = int.Parse(System.Configuration.ConfigurationSettings.AppSettings["DalOleDbMaintenanceIntervalMultiplier"]);
			}
			catch( Exception )
			{
				// 3600000 ms, so by default each unit of the interval setting is one hour.
				maintenanceIntervalMultiplier = 3600000;
			}
			
			try
			{
				maintenanceInterval = int.Parse(System.Configuration.ConfigurationSettings.AppSettings["DalOleDbMaintenanceInterval"]);
			}
			catch( Exception )
			{
				// The default of 4 units means that, with the default multiplier, compaction runs
				// every 4 hours.
				maintenanceInterval = 4;
			}
			
			// Zero or negative settings are raised to 1, so the timer period is never zero or
			// negative.
			if( maintenanceInterval < 1 )
			{
				maintenanceInterval = 1;
			}

            // The multiplier has a floor of 60000 ms, so the shortest possible period is 1 × 60000
            // ms, one minute.
            if (maintenanceIntervalMultiplier < 60000)
			{
                maintenanceIntervalMultiplier = 60000;
			}

			Trace.WriteLine("Maintenance interval: " + maintenanceInterval.ToString());
			Trace.WriteLine("Maintenance interval multiplier: " + maintenanceIntervalMultiplier.ToString());

			// Check for mandatory args...
			if( dalProps.Contains("http://qss/dal/provider") )
			{
				// Only the key's presence is checked. The cast throws InvalidCastException if the
				// value is not a string.
				strProvider = (string)dalProps["http://qss/dal/provider"];
				m_strProvider = strProvider;
			}
			else
			{
				return QSSRESULT.QRESULT_E_INVALIDARG;
			}

			if( dalProps.Contains("http://qss/dal/datasource") )			
			{
				strDataSource = (string)dalProps["http://qss/dal/datasource"];
				m_strDataSource = strDataSource;
			}
			else
			{
				return QSSRESULT.QRESULT_E_INVALIDARG;
			}


			if( dalProps.Contains("http://qss/dal/metadatadir") )			
			{
				strMetadataDir = (string)dalProps["http://qss/dal/metadatadir"];
			}
			else
			{
				return QSSRESULT.QRESULT_E_INVALIDARG;
			}

		    if( dalProps.Contains("http://qss/dal/metadatalockfilename") )			
			{
				strMetadataLockFilename = (string)dalProps["http://qss/dal/metadatalockfilename"];
			}
			else
			{
				return QSSRESULT.QRESULT_E_INVALIDARG;
			}

			// The parts are joined with a backslash, so directory "meta" and file "q.lck" give
			// "meta\q.lck". A directory that already ends in a backslash produces a doubled one.
			// File.Delete does not throw when the file is absent.
			strMetadataLockPath = strMetadataDir + "\\" + strMetadataLockFilename;

			// Nuke that lock file...
			File.Delete(strMetadataLockPath);

			// Compose the connection string...
			connectionString =
				"Provider=" + '"' + strProvider + '"' + ";" +
				"Data Source=" + strDataSource + ";" +
				"Mode=Share Deny None;" +
				"persist security info=False;" +
				"Extended Properties=;" +
				"Jet OLEDB:Engine Type=5;" +
				"Jet OLEDB:Database Locking Mode=1;" +
				"Jet OLEDB:Global Bulk Transactions=1;" +
				"Jet OLEDB:Global Partial Bulk Ops=2;" +				
				"Jet OLEDB:Encrypt Database=False;" +
				"Jet OLEDB:Create System Database=False;" +
				"Jet OLEDB:Don't Copy Locale on Compact=False;" +
				"Jet OLEDB:Compact Without Replica Repair=False;" +
				"Jet OLEDB:SFP=False;" +
				"Jet OLEDB:System database=;" +
				"Jet OLEDB:Registry Path=;";

			strConnection = connectionString;

			// Open connection...
			m_connection.ConnectionString = strConnection;
			// Opened directly, so any failure propagates to the caller before the filter map is
			// read or the timers start.
			m_connection.Open();

			// Read in the built-in store quarantine metadata's filter field information...
			try
			{
				m_mcx.logDebugInfo("initFilterFieldInfo...");
				// Failures are only logged. The out argument aliases m_FilterFieldsInfo and
				// initFilterFieldInfo sets it to null first, so both a throw and an early
				// QRESULT_E_INVALIDARG leave the field null.
				initFilterFieldInfo(out m_FilterFieldsInfo);
				m_mcx.logDebugInfo("initFilterFieldInfo...ok");
			}
			catch( Exception e )
			{
				m_mcx.logDebugError("initFilterFieldInfo...EXCEPTION[" + e.Message + "]");
			}

			// Initialize periodic maintenance mechanism...
			m_timer.Elapsed += new ElapsedEventHandler(this.onMaintenanceInterval);
			// The period in ms is interval × multiplier; with the defaults that is 4 × 3600000 =
			// 14,400,000 ms. The product is computed in int before the cast, so it must fit in
			// Int32, which allows up to 2,147,483,647 ms.
			m_timer.Interval = (double)(maintenanceInterval * maintenanceIntervalMultiplier);
			m_timer.Enabled = true;
			m_timer.Start();

			// Initialize periodic QSS time update mechanism...
			m_timerQssTimeUpdate.Elapsed += new ElapsedEventHandler(this.onQssTimeUpdateInterval);
			// Fixed one-hour period for the store clock increment; this one is not read from
			// config.
			m_timerQssTimeUpdate.Interval = (double)3600000;
			m_timerQssTimeUpdate.Enabled = true;
			m_timerQssTimeUpdate.Start();

			m_mcx.logDebugInfo(string.Format("CLR Version {0}",Environment.Version.ToString()));


			retVal = QSSRESULT.QRESULT_S_OK;
			return retVal;
		}

		/// <summary>
		/// The order matters. Stopping the timers prevents new runs. Setting m_evtShutdown makes a
		/// running compaction abort its job and ends the clock-update retry loop. Only after that
		/// is the connection closed. The method always returns QRESULT_S_OK.
		/// </summary>
		public QSSRESULT uninitQssDal()
		{
			// Clean up...
			m_mcx.logDebugInfo("Dal::uninitQssDal...");

			m_timer.Stop();
			m_timer.Enabled = false;
			
			m_timerQssTimeUpdate.Stop();
			m_timerQssTimeUpdate.Enabled = false;
			
			// Set the shutdown event...
			m_evtShutdown.Set();

			// Then wait for any and all access of the connection...
			m_mcx.logDebugInfo("Dal::uninitQssDal,Waiting...");
			// An infinite reader-lock wait blocks only while a writer holds the lock, so it
			// effectively waits for a running compaction to finish; other readers may still be
			// active.
			m_connection_rwl.AcquireReaderLock(Timeout.Infinite);
			m_mcx.logDebugInfo("Dal::uninitQssDal,Waiting...ok");

			// Then wait for any QSS Time Update to complete...
			m_mcx.logDebugInfo("Dal::uninitQssDal,Waiting on any pending QSS Time Update...");
			// The WaitOne result is ignored, so after 2500 ms the method continues even if a clock
			// update is still running.
			m_evtQssTimeUpdateInProgress.WaitOne(2500, false);
			m_mcx.logDebugInfo("Dal::uninitQssDal,Waiting on any pending QSS Time Update...ok");
			
			// Release the connection lock...
			m_connection_rwl.ReleaseReaderLock();

			// m_connection can already be null here after a failed reopen in doDatabaseCompaction.
			if( null != m_connection )
			{
				if( ConnectionState.Closed != m_connection.State )
				{
					m_connection.Close();
				}
				m_connection.Dispose();
				m_connection = null;
			}
			
			m_mcx.logDebugInfo("Dal::uninitQssDal...ok");

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Reads the row whose key is 'filterfields' from quarfiltersinfo. Its value column holds
		/// XML text, which is loaded into a FilterFields dataset, and each dataset row becomes a
		/// FilterField keyed by PropertyName. The result is assigned only once the map is complete.
		/// </summary>
		private QSSRESULT initFilterFieldInfo(out Hashtable FilterFieldInfo)
		{
			FilterFieldInfo = null;

			Hashtable retVal = new Hashtable();
			string strSelectQuery = null;
			DataSet dataSet = new DataSet();

			// Lookup filter key information...
			strSelectQuery = "SELECT * FROM quarfiltersinfo WHERE key = 'filterfields';";
			// The status is not checked. On a reader-lock timeout dataSet comes back null, the
			// Tables access below throws NullReferenceException, and initQssDal logs it.
			getDataSetFromQuery(strSelectQuery, out dataSet);

			// Check for required values...
			if( 0 == dataSet.Tables[0].Rows.Count )
			{
				return QSSRESULT.QRESULT_E_INVALIDARG;
			}

			// Convert blob back from Text...
			ASCIIEncoding encoding = new ASCIIEncoding();
			// The column value is cast to string, so a DBNull value throws InvalidCastException.
			string strValue = (string)dataSet.Tables[0].Rows[0]["value"];
			int nBytes;
			byte[] byteArray;
			// ASCIIEncoding turns each character above 127 into '?', so non-ASCII text in the
			// stored XML reaches ReadXml altered.
			nBytes = encoding.GetByteCount(strValue);
			byteArray = new byte[nBytes];
			encoding.GetBytes(strValue, 0, strValue.Length, byteArray, 0);

			// Convert the stream into an Xml object...
			MemoryStream stream = new MemoryStream(byteArray);
			FilterFields fieldsSchema = new FilterFields();
			fieldsSchema.ReadXml(stream);
			// If the first table of the typed dataset holds no field definitions, the method
			// returns with the map left null.
			if( 0 == fieldsSchema.Tables[0].Rows.Count )
			{
				return QSSRESULT.QRESULT_E_INVALIDARG;
			}

			// Create mappings...
			foreach( DataRow row in fieldsSchema.Tables[0].Rows)
			{
				// PropertyType is unboxed as int, so that column must be typed Int32, and
				// PropertyName and PropertyDbField must be non-null strings.
				FilterField ff = new FilterField((string)row["PropertyName"], (string)row["PropertyDbField"], (int)row["PropertyType"]);

				// Duplicate names keep the first definition: rows (A, f1) then (A, f2) map A to
				// f1.
				if( !retVal.ContainsKey((string)row["PropertyName"]) )
				{
					retVal[(string)row["PropertyName"]] = ff;
				}
			}

			FilterFieldInfo = retVal;
			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Returns QRESULT_E_TIMEOUT with dataReader set to null when the reader lock is not
		/// granted within 2500 ms, as getDataSetFromQuery does.
		/// </summary>
		public QSSRESULT getDataReader(string strSelectQuery, out IDataReader dataReader)
		{
			// Perform the requested query...
			OleDbCommand command;

			// Acquire reader lock...
			try
			{
				// AcquireReaderLock throws on timeout rather than returning false, and every
				// exception here is mapped to QRESULT_E_TIMEOUT.
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				dataReader = null;
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}

			command = new OleDbCommand();
			command.Connection = m_connection;
			command.CommandText = strSelectQuery;
			try
			{
				// Several callers can hold the reader lock at once, so this monitor lock on the
				// connection makes their commands run one at a time.
				lock(m_connection)
				{
					dataReader = command.ExecuteReader();
				}
			}
			finally
			{
				// Release reader lock...
				m_connection_rwl.ReleaseReaderLock();
			}
			
			// The caller owns the returned reader and must close it. Its rows are read after both
			// locks have been released.
			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Runs strSelectQuery through a temporary adapter into a new DataSet, whose result table
		/// gets the adapter's default name "Table". On timeout dataSet is null, which getQssTime
		/// checks for. Exceptions from Fill propagate after cleanup.
		/// </summary>
		public QSSRESULT getDataSetFromQuery(string strSelectQuery, out DataSet dataSet)
		{
			// Perform the requested query...
			OleDbCommand command;
			OleDbDataAdapter adapter;
			// Assigned up front because an out parameter must be set on every path; the timeout
			// path replaces it with null.
			dataSet = new DataSet();

			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				dataSet = null;
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}

			command = new OleDbCommand();
			adapter = new OleDbDataAdapter();
			command.CommandText = strSelectQuery;
			adapter.SelectCommand = command;
			command.Connection = m_connection;

			try
			{
				lock(m_connection)
				{
					// Fill leaves an already open connection open.
					adapter.Fill(dataSet);
				}
			}
			finally
			{
				// The DataSet stays valid after these are disposed because Fill has already copied
				// every row into it.
				adapter.Dispose();
				command.Dispose();
				// Release reader lock...
				m_connection_rwl.ReleaseReaderLock();
			}
			
			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Fills the caller's command into a table named "Table". The command must be an
		/// OleDbCommand, and its Connection is overwritten with the shared connection. It is not
		/// disposed here, so the caller keeps ownership.
		/// </summary>
		public QSSRESULT getDataSetFromCommand(IDbCommand command, out DataSet dataSet)	
		{
			// Perform the requested query...
			OleDbDataAdapter adapter;
			dataSet = new DataSet();

			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				dataSet = null;
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}
			

			adapter = new OleDbDataAdapter();
			adapter.SelectCommand = (OleDbCommand)command;
			command.Connection = m_connection;
			
			try
			{
				lock(m_connection)
				{
					adapter.Fill(dataSet, "Table");
				}
			}
			finally
			{
				adapter.Dispose();
				m_connection_rwl.ReleaseReaderLock();
			}

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Only creates the adapter; no lock is taken and no query runs. Because updateFromDataSet
		/// re-points its select command to the current connection, the adapter stays usable after
		/// compaction swaps m_connection.
		/// </summary>
		public QSSRESULT getAdapterForUpdate(string strSchemaQuery, out IDbDataAdapter dataAdapter)
		{
			dataAdapter = new OleDbDataAdapter(strSchemaQuery, m_connection);
			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// OleDbCommandBuilder attaches itself to the adapter and derives the insert, update and
		/// delete commands from its select query. It must exist before Update is called, even
		/// though the variable is never read. Returns QRESULT_E_TIMEOUT without updating when the
		/// 2500 ms reader-lock wait fails.
		/// </summary>
		public QSSRESULT updateFromDataSet(DataSet dataSet, IDbDataAdapter dataAdapter)
		{
			OleDbCommandBuilder builder = new OleDbCommandBuilder((OleDbDataAdapter)dataAdapter);

			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}

			try
			{
				// Set under the reader lock, so the adapter runs against the connection current
				// now rather than the one it was built with.
				dataAdapter.SelectCommand.Connection = m_connection;
				lock(m_connection)
				{
					// Update applies each added, modified and deleted row separately with no
					// transaction. If one row fails, the rows applied before it stay in the
					// database, and the exception propagates once the lock is released.
					dataAdapter.Update(dataSet);
				}
			}
			finally
			{
				// Release reader lock...
				m_connection_rwl.ReleaseReaderLock();
			}

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Success reports QRESULT_S_OK however many rows changed. Errors from ExecuteNonQuery
		/// propagate after the lock is released. doQssTimeUpdate relies on the timeout status to
		/// decide whether to retry.
		/// </summary>
		public QSSRESULT executeNonQuery(string strCommandText)
		{
			// Perform the requested non-query action...
			OleDbCommand command;
			command = new OleDbCommand();
			command.CommandText = strCommandText;

			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}

			try
			{
				command.Connection = m_connection;
				lock(m_connection)
				{
					command.ExecuteNonQuery();
				}
			}
			finally
			{
				command.Dispose();
				// Release reader lock...
				m_connection_rwl.ReleaseReaderLock();
			}
			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Blocks until no writer holds the lock, then releases immediately. It returns as soon as
		/// compaction ends but does not reserve the lock for the caller, so the caller's next
		/// acquire can still time out.
		/// </summary>
		public QSSRESULT waitWriteClearance()
		{
			// Wait for any writer lock to clear...
			m_connection_rwl.AcquireReaderLock(Timeout.Infinite);
	
			// Release reader lock...
			m_connection_rwl.ReleaseReaderLock();
			
			// Report success...
			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Increments the store clock once per call. The loop retries while executeNonQuery reports
		/// a reader-lock timeout, waits out any compaction between attempts, and stops early if
		/// shutdown was signaled. It returns QRESULT_S_OK whether the update ran, was skipped,
		/// failed or was abandoned.
		/// </summary>
		public QSSRESULT doQssTimeUpdate()
		{
			string strCommandText;

			// Verify if this action is already in progress...
			lock(m_evtQssTimeUpdateInProgress)
			{
				// WaitOne(0) tests the flag without blocking. Doing the test and the Reset inside
				// one lock makes them an atomic test-and-set, so two overlapping timer ticks
				// cannot both proceed.
				if( !m_evtQssTimeUpdateInProgress.WaitOne(0, false) )
				{
					m_mcx.logDebugInfo("QSS time update already in progress.");
					return QSSRESULT.QRESULT_S_OK;
				}
				m_evtQssTimeUpdateInProgress.Reset();
			}

			try
			{
				// Perform the requested non-query action...
				strCommandText = "UPDATE quarstoreclock SET quarstoretime = quarstoretime + 1";
				while( QSSRESULT.QRESULT_E_TIMEOUT == executeNonQuery(strCommandText) )
				{
					// Checked before waiting, so shutdown ends the retries. waitWriteClearance
					// itself waits without limit for the writer lock to clear.
					if( m_evtShutdown.WaitOne(0, false) )
					{
						break;
					}

					// Wait for Write Clearance, if any...
					waitWriteClearance();
				}
			}
			catch( Exception e )
			{
				m_mcx.logDebugError("Exception thrown during QSS Time Update: " + e.Message);
			}
			finally
			{
				// Alert event listener(s) that this action is over...
				lock(m_evtQssTimeUpdateInProgress)
				{
					// Set in finally so an exception cannot leave the flag reset. A flag stuck in
					// the reset state would make every later update skip and make uninitQssDal
					// wait its full 2500 ms.
					m_evtQssTimeUpdateInProgress.Set();
				}
			}
		
			// Report success...
			return QSSRESULT.QRESULT_S_OK;
		}
		/// <summary>
		/// Reads quarstoretime from the first row of quarstoreclock, so the table must hold at
		/// least one row or Rows[0] throws. A reader-lock timeout returns QRESULT_E_TIMEOUT with
		/// qssTime 0, and a null or DBNull value returns QRESULT_E_INVALIDARG with 0.
		/// </summary>
		public QSSRESULT getQssTime(out int qssTime)
		{
			QSSRESULT retVal = QSSRESULT.QRESULT_E_INVALIDARG;
			string strSelectQuery = "SELECT quarstoretime FROM quarstoreclock ;";
			DataSet dataSet = new DataSet();

			retVal = getDataSetFromQuery(strSelectQuery, out dataSet);
			if( null == dataSet )
			{
				qssTime = 0;
				return retVal;
			}

			object value = dataSet.Tables[0].Rows[0]["quarstoretime"];

			if( ( value != null ) && ( value != DBNull.Value ) )
			{
				Trace.WriteLine("quarstoretime type: " + value.GetType());
				// Unboxing needs an exact Int32. A value of any other numeric type throws
				// InvalidCastException, which the trace line above helps diagnose.
				qssTime = (System.Int32) value;
				retVal = QSSRESULT.QRESULT_S_OK;
			}
			else
			{
				qssTime = 0;
				retVal = QSSRESULT.QRESULT_E_INVALIDARG;
			}
		
			return retVal;
		}

		/* Other DAL-specific functions... */
		public void onQssTimeUpdateInterval(Object source, ElapsedEventArgs args)
		{
			// Called on a thread-pool thread by the hourly timer; the status is discarded.
			doQssTimeUpdate();
		}

		/// <summary>
		/// Compacts the database through AsynchCompactionJob on a worker thread while holding the
		/// writer lock for the whole run. If the job succeeded and the original file is over the size limit,
		/// it is archived under a dated name and the compacted copy is installed in its place.
		/// Finally the shared connection is reopened. On shutdown none of the install or reopen
		/// steps run and m_connection stays null.
		/// </summary>
		public void doDatabaseCompaction()
		{
			// With data source "q.mdb" these names are "q.mdb.bak" and "q.mdb.new". This method
			// only reads them: .new is copied into place on an install, and .bak is copied back
			// only if reopening fails.
			string strOriginalDataSource;							// Name of original active database...
			string strBackupDataSource;								// Name of original... after backup...
			string strCompactedDataSource;							// Name of WIP new database...
			strOriginalDataSource = m_strDataSource;			
			strBackupDataSource = strOriginalDataSource;
			strBackupDataSource += ".bak";
			strCompactedDataSource = strOriginalDataSource;
			strCompactedDataSource += ".new";

			// Initialize... 
			ManualResetEvent[] events = new ManualResetEvent[4]{m_evtShutdown,
														new ManualResetEvent(false),
														new ManualResetEvent(false),
														new ManualResetEvent(false)};
			// events[0] is the shared shutdown event, and the other three are fresh events handed
			// to the job; the traces label indexes 1 to 3 as success, failure and abandoned. -1
			// means no wait has finished, so an early return never matches kOnSuccessEventName and
			// installs nothing.
			int eventSignalIndex;
			eventSignalIndex = -1;										// Index of event causing handle_singleObject call to return...						
			// Set only when shutdown wins the wait. It suppresses both the install and the
			// reconnect, which leaves m_connection null for uninitQssDal.
			bool shutdownReceived = false;

			// Lock the connection for the duration...
			m_connection_rwl.AcquireWriterLock(Timeout.Infinite);

			// The writer lock waits for all current readers to finish. From then until release,
			// the 2500 ms reader wait in every other method times out.
			try
			{
				try
				{
				
					// Release connection-related resources held by the connection object...
					if( ( null != m_connection ) && ( ConnectionState.Closed != m_connection.State ) )
					{
						// Close, Dispose, ReleaseObjectPool and GC.Collect release this process's
						// pooled and unreferenced OLE DB resources before the job works on the
						// data source. A connection that is null or already closed skips all of
						// this.
						m_connection.Close();
						m_connection.Dispose();
						m_connection = null;

						// Clean out the connection pool...
						OleDbConnection.ReleaseObjectPool();
						GC.Collect();
					}
				
					// Create and initialize asynch compaction job...
					AsynchCompactionJob asynchJob;
					try
					{
						// The job receives all four events and signals its own outcome. If
						// construction or init throws, the handler below reopens the connection
						// and returns.
						asynchJob = new AsynchCompactionJob(events, m_strProvider, m_strDataSource);
						asynchJob.init();
					}
					catch( Exception e )
					{
						// Restore connection state if possible...
						Trace.WriteLine("Error:Initializing asynchJob...EXCEPTION:" + e.Message);

						// Restore connection (if possible...)
						try
						{
							Trace.WriteLine("Opening fresh connection...");

							m_connection = new OleDbConnection();
							m_connection.ConnectionString = strConnection;
							m_connection.Open();
						
							Trace.WriteLine("Opening fresh connection...ok");
						}
						catch( Exception )
						{
							Trace.WriteLine("Opening fresh connection...FAILED!!!");
							m_connection = null;
						}
						// Returning here still runs the outer finally blocks. They install nothing
						// (the job never succeeded), reopen the connection again and release the
						// writer lock.
						return;
					}

					// Run the job as a child thread... 
					Thread workerThread;
					// Runs as a background thread, so it does not keep the process alive at exit;
					// meanwhile the control thread blocks in WaitAny.
					workerThread = new Thread(new ThreadStart(asynchJob.runJob));
					workerThread.ApartmentState = ApartmentState.MTA;
					workerThread.IsBackground = true;

					Trace.WriteLine("Launching worker thread...");
					workerThread.Start();
					Trace.WriteLine("Launching worker thread...ok");

					// Wait until the job has completed successfully, failed, abandoned, or aborted...
					Trace.WriteLine("Control thread waiting...");
					// WaitAny has no timeout, so this thread and the writer lock stay held until
					// the job or shutdown signals. If several events are set, the lowest index is
					// returned.
					eventSignalIndex = WaitHandle.WaitAny(events);
					switch( eventSignalIndex )
					{
						// In the shutdown case the worker is aborted and the job terminated, but
						// the method still waits for the job's own outcome event before
						// continuing.
						case 0:
							Trace.WriteLine("Control thread waiting...Shutdown event received.");
							shutdownReceived = true;

							// Forceably terminate the asynchjob and its associated thread...
							workerThread.Abort();
							asynchJob.terminateRunningJob();

							// Drops the shutdown event so the second wait cannot return
							// immediately. The indexes shift down by one, so 0 now means success.
							// eventSignalIndex takes the shifted value, but shutdownReceived
							// already blocks the install.
							events = new ManualResetEvent[3]{events[1], events[2], events[3]};
							Trace.WriteLine("Control thread waiting...");
							// This wait also has no timeout, so uninitQssDal, waiting for the
							// writer lock, stays blocked until the job signals one of these
							// events.
							eventSignalIndex = WaitHandle.WaitAny(events);
							switch( eventSignalIndex )
							{
								case 0:
									Trace.WriteLine("Control thread waiting...Job Success event received.");
									break;

								case 1:
									Trace.WriteLine("Control thread waiting...Job Failure event received.");
									break;

								case 2:
									Trace.WriteLine("Control thread waiting...Job Abandoned event received.");
									break;

								default:
									Trace.WriteLine("Control thread waiting...Unrecognized event received.");
									break;
							}
							break;

						case 1:
							Trace.WriteLine("Control thread waiting...Job Success event received.");
							break;

						case 2:
							Trace.WriteLine("Control thread waiting...Job Failure event received.");
							break;

						case 3:
							Trace.WriteLine("Control thread waiting...Job Abandoned event received.");
							break;

						default:
							Trace.WriteLine("Control thread waiting...Unrecognized event received.");
							break;
					}
					Trace.WriteLine("Control thread waiting...ok");

					// Clean up the asynchjob and its associated thread...
					try
					{
						// Release asynch job resources...
						asynchJob.uninit();
					}
					catch( Exception e )
					{
						// Cleanup errors are only traced, so the install and reconnect steps still
						// run.
						Trace.WriteLine("Error:Uninitializing asynchJob...EXCEPTION:" + e.Message);
					}
				}
				finally
				{
					// The install runs only when the success index was returned without a
					// shutdown. Failure, abandonment, or an exception before the wait all skip it.
					if( ( false == shutdownReceived ) && ( (int)Job.enLongMaintJobEvents.kOnSuccessEventName == eventSignalIndex ) )
					{
						// Install the new database...
						FileInfo fileInfo1 = new FileInfo(strOriginalDataSource);
						// The threshold is 1024 × 1024 × 1024 × 1.7 ≈ 1,825,361,101 bytes. Only an
						// original larger than that is archived and replaced by the compacted
						// copy. A smaller one stays active, and the .new file is left where it is.
						if( fileInfo1.Length > (1024 * 1024 * 1024) * 1.7 )
						{
							DateTime date1 = DateTime.Now;
							String strYear, strMonth, strDay, strDate;
							int nCopy;
							String strCopyToFile, strCopyToFilePattern;
							
							// BEGIN: Compose destination pathname...

							strYear = date1.Year.ToString();
							strMonth = date1.Month.ToString();
							strDay = date1.Day.ToString();
							// Pads to two digits, so month 3 becomes "03" and day 9 becomes "09",
							// giving an eight-digit year-month-day stamp.
							if( 1 == strMonth.Length )
							{
								strMonth = strMonth.Insert(0, "0");
							}
							if( 1 == strDay.Length )
							{
								strDay = strDay.Insert(0, "0");
							}
							strDate = strYear;
							strDate+=strMonth;
							strDate+=strDay;

							// The archive name is the original path followed by "." and the stamp.
							strCopyToFilePattern = strOriginalDataSource;
							strCopyToFilePattern += ".";
							strCopyToFilePattern += strDate;

							strCopyToFile = strCopyToFilePattern;

							nCopy = 0;

							// While the name is taken, "(1)", "(2)" and so on are appended to the
							// same base. Each attempt restarts from the pattern, so suffixes never
							// pile up.
							while( true == File.Exists(strCopyToFile) )
							{
								nCopy++;
								strCopyToFile = strCopyToFilePattern;
								strCopyToFile += "(";
								strCopyToFile += nCopy.ToString();
								strCopyToFile += ")";
							}

							// END: Compose destination pathname...

							fileInfo1.MoveTo(strCopyToFile);
							
							// The move has freed the original path, so File.Copy without overwrite
							// can create it. Copying rather than moving leaves the .new file on
							// disk.
							Trace.WriteLine("Installing new active database from " + strCompactedDataSource + "...");
							File.Copy(strCompactedDataSource, strOriginalDataSource);
							Trace.WriteLine("Installing new active database from " + strCompactedDataSource + "...ok");
						}
					}

					// Restore connection (if possible...)
					if( false == shutdownReceived )
					{
						// Runs after success and failure alike, so the service gets its connection
						// back whether or not a new file was installed.
						try
						{
							Trace.WriteLine("Opening fresh connection...");

							m_connection = new OleDbConnection();
							m_connection.ConnectionString = strConnection;
							m_connection.Open();

							Trace.WriteLine("Opening fresh connection...ok");
						}
						catch( Exception )
						{
							// Try to restore using the backup...
							try
							{
								// Replace the active database with the backup...
								File.Delete(strOriginalDataSource);
								// Deletes the original and copies the .bak file into its place. If
								// this or the open fails, m_connection stays null until a later
								// compaction's reopen sets it again.
								File.Copy(strBackupDataSource, strOriginalDataSource);

								m_connection = new OleDbConnection();
								m_connection.ConnectionString = strConnection;
								m_connection.Open();
							}
							catch( Exception )
							{
								m_connection = null;
							}
						}
					}
				}
			}
			finally
			{
				// Release writer lock...
				Trace.WriteLine("Releasing RWL...");
				// Released in the outer finally, so early returns and exceptions never leave the
				// writer lock held. A held writer lock would make every reader time out
				// indefinitely.
				m_connection_rwl.ReleaseWriterLock();
				Trace.WriteLine("Releasing RWL...ok");
			}

			return;
		}

		/// <summary>
		/// dalProps is not read. The same test-and-set flag pattern as in doQssTimeUpdate stops
		/// overlapping timer ticks from starting a second compaction. Exceptions are logged, and
		/// the result is always QRESULT_S_OK.
		/// </summary>
		public QSSRESULT doDatabaseMaintenance(IDictionary dalProps)
		{
			// Verify if this action is already in progress...
			lock(m_evtCompactionInProgress)
			{
				if( !m_evtCompactionInProgress.WaitOne(0, false) )
				{
					m_mcx.logDebugInfo("Database compaction already in progress.");
					return QSSRESULT.QRESULT_S_OK;
				}
				m_evtCompactionInProgress.Reset();
			}

			try
			{
				// Perform maintenance here...
				doDatabaseCompaction();
			}
			catch( Exception e )
			{
				m_mcx.logDebugError("Exception thrown by database compaction: " + e.Message);
			}

			finally
			{
				// Alert event listener(s) that this action is over...
				lock(m_evtCompactionInProgress)
				{
					// Set in finally so a throwing compaction cannot leave the flag reset and
					// block all later runs.
					m_evtCompactionInProgress.Set();
				}
			}

			// Return the result of the compaction attempt...
			return QSSRESULT.QRESULT_S_OK;
		}

		public void onMaintenanceInterval(Object source, ElapsedEventArgs args)
		{
			// dalProps is not used, so null is passed.
			doDatabaseMaintenance(null);

			return;
		}

		/// <summary>
		/// Builds one WHERE fragment of the form "expression operator operand" for a mapped filter
		/// field and appends one positional OleDbParameter per call. The caller must therefore join
		/// conditions in the same order as ParametersCollection. Unknown fields, unhandled
		/// operators and unhandled field types return QRESULT_E_INVALIDARG, while a value that
		/// fails to parse throws. For UNIQUE it also adds a subquery to JoinsCollection.
		/// </summary>
		public QSSRESULT composeQuarFilterCondition(
				string strFilterField, FILTEROPERATORS FilterOperator,
				string FilterFieldValue,
				out string strCondition,
				ref ArrayList ParametersCollection,
				ref ArrayList JoinsCollection
				)
		{
			Trace.WriteLine("Dal::composeQuarFilterCondition...");

			strCondition = null;
			String strOperator;
			String strOperand;
			String strValue;

			// Hashtable lookup with the default comparer, so the field name must match
			// PropertyName exactly, including case.
			if( false == m_FilterFieldsInfo.Contains(strFilterField) )
			{
				Trace.WriteLine("Dal::composeQuarFilterCondition...gotcha");

				return QSSRESULT.QRESULT_E_INVALIDARG;
			}

			FilterField ptr = (FilterField)m_FilterFieldsInfo[strFilterField];
			
			// BEGIN: TimeValue hack...

			OleDbParameter Parameter;
			string strExpression;
			// FIELD_TIME wraps the column in TimeValue so that only its time of day is compared;
			// every other type uses the column name as stored.
			switch((FILTERFIELDTYPE)ptr.PropertyType)
			{
				case FILTERFIELDTYPE.FIELD_INTEGER:
				case FILTERFIELDTYPE.FIELD_TEXT:
				case FILTERFIELDTYPE.FIELD_DATETIME:
				default:
					strExpression = ptr.PropertyDbField;
					break;
				case FILTERFIELDTYPE.FIELD_TIME:
					strExpression = "TimeValue(" + ptr.PropertyDbField + ")";
					break;
			}
			// END: TimeValue hack...

			// BEGIN: Compose the operator string...

			Trace.WriteLine("Dal::composeQuarFilterCondition,Setting operator string...");
			switch( FilterOperator )
			{
				case FILTEROPERATORS.EQUAL:
					strOperator = "=";
					break;

				// Ordering operators apply only to integer and datetime fields. Text, time and any
				// other type fall back to "=", so GREATERTHAN on a FIELD_TIME field tests
				// equality.
				case FILTEROPERATORS.GREATERTHAN:
					switch((FILTERFIELDTYPE)ptr.PropertyType)
					{
						case FILTERFIELDTYPE.FIELD_INTEGER:
							strOperator = ">";
							break;

						case FILTERFIELDTYPE.FIELD_DATETIME:
							strOperator = ">";
							break;

						case FILTERFIELDTYPE.FIELD_TEXT:
						default:
							strOperator = "=";
							break;
					}
					break;

				case FILTEROPERATORS.GREATERTHANOREQUAL:
					switch((FILTERFIELDTYPE)ptr.PropertyType)
					{
						case FILTERFIELDTYPE.FIELD_INTEGER:
							strOperator = ">=";
							break;

						case FILTERFIELDTYPE.FIELD_DATETIME:
							strOperator = ">=";
							break;

						case FILTERFIELDTYPE.FIELD_TEXT:
						default:
							strOperator = "=";
							break;
					}
					break;

				case FILTEROPERATORS.LESSTHAN:
					switch((FILTERFIELDTYPE)ptr.PropertyType)
					{
						case FILTERFIELDTYPE.FIELD_INTEGER:
							strOperator = "<";
							break;

						case FILTERFIELDTYPE.FIELD_DATETIME:
							strOperator = "<";
							break;

						case FILTERFIELDTYPE.FIELD_TEXT:
						default:
							strOperator = "=";
							break;
					}
					break;

				case FILTEROPERATORS.LESSTHANOREQUAL:
					switch((FILTERFIELDTYPE)ptr.PropertyType)
					{
						case FILTERFIELDTYPE.FIELD_INTEGER:
							strOperator = "<=";
							break;

						case FILTERFIELDTYPE.FIELD_DATETIME:
							strOperator = "<=";
							break;

						case FILTERFIELDTYPE.FIELD_TEXT:
						default:
							strOperator = "=";
							break;
					}
					break;

				// LIKE is used only for text fields. It is padded with spaces because the pieces
				// are joined without separators; other types get "=".
				case FILTEROPERATORS.CONTAINS:
					switch((FILTERFIELDTYPE)ptr.PropertyType)
					{
						case FILTERFIELDTYPE.FIELD_TEXT:
							strOperator = " LIKE ";
							break;
						
						default:
							strOperator = "=";
							break;
					}
					break;

				// UNIQUE compares with "=" and also narrows the results through the subquery built
				// below.
				case FILTEROPERATORS.UNIQUE:
					strOperator = "=";
					break;

				default:
					return QSSRESULT.QRESULT_E_INVALIDARG;
			}
			Trace.WriteLine("Dal::composeQuarFilterCondition,Setting operator string...ok");

			// END: Compose the operator string...

			// BEGIN: Compose the value operand and parameter...

			Parameter = new OleDbParameter();
			switch((FILTERFIELDTYPE)ptr.PropertyType)
			{
				case FILTERFIELDTYPE.FIELD_INTEGER:
					strOperand = "?";
					strValue = FilterFieldValue;

					Parameter.OleDbType = OleDbType.UnsignedInt;
					// UInt32.Parse throws for any value that is not a non-negative integer; for
					// example, "-1" gives OverflowException, which leaves this method.
					Parameter.Value = UInt32.Parse(strValue);
					break;

				case FILTERFIELDTYPE.FIELD_TEXT:
					switch( FilterOperator )
					{
						case FILTEROPERATORS.CONTAINS:
							strOperand = "?";
							StringBuilder escapedValue = new StringBuilder();
							// Only for CONTAINS: the value is trimmed and each special character
							// is wrapped in brackets so it matches literally. For example,
							// "50%_off" becomes "%50[%][_]off%". Other operators pass the text
							// through untouched.
							foreach( char c in FilterFieldValue.Trim() )
							{
								if( "*[]?#!%_'`".IndexOf(c) >= 0 )
								{
									escapedValue.Append('[').Append(c).Append(']');
								}
								else
								{
									escapedValue.Append(c);
								}
							}
							strValue = "%" + escapedValue.ToString() + "%";

							break;

						default:
							strOperand = "?";
							strValue = FilterFieldValue;
							break;
					}

					Parameter.OleDbType = OleDbType.VarWChar;
					Parameter.Value = strValue;
					Trace.WriteLine("Dal::composeQuarFilterCondition,Setting parameter value:" + strValue);
					break;

				case FILTERFIELDTYPE.FIELD_DATETIME:
					strOperand = "?";
					strValue = FilterFieldValue;

					Parameter.OleDbType = OleDbType.DBTimeStamp;					
					// Parsed with invariant culture rules, so the month comes before the day
					// whatever the machine's locale. An unparsable value throws FormatException.
					Parameter.Value = DateTime.Parse(strValue, DateTimeFormatInfo.InvariantInfo);
					break;

				case FILTERFIELDTYPE.FIELD_TIME:
					// Wrapping the placeholder in TimeValue mirrors the wrapped column, so both
					// sides are reduced to the time of day.
					strOperand = "TimeValue(?)";
					strValue = FilterFieldValue;
					
					Parameter.OleDbType = OleDbType.DBTimeStamp;					
					Parameter.Value = DateTime.Parse(strValue, DateTimeFormatInfo.InvariantInfo);
					break;

				default:
					return QSSRESULT.QRESULT_E_INVALIDARG;
			}
			// END: Compose the value operand and parameter...

			if( FILTEROPERATORS.UNIQUE == FilterOperator )
			{
				Trace.WriteLine("Dal::composeQuarFilterCondition,FILTEROPERATORS.UNIQUE...");

				// The inner query yields one row per distinct (itemid, expression) pair in
				// quaritemthreats, and the outer query keeps itemids with exactly one such pair.
				// An item whose threats have values A and A is kept; one with A and B is dropped.
				string strJoin 
					= String.Format(
						"SELECT itemid FROM (SELECT itemid,{0} FROM quaritemthreats GROUP BY quaritemthreats.itemid,quaritemthreats.{1}) GROUP BY itemid HAVING Count(*) = 1",
						strExpression,
						strExpression
						);

				JoinsCollection.Add(strJoin);

					Trace.WriteLine("Dal::composeQuarFilterCondition,FILTEROPERATORS.UNIQUE...ok");
			}
			else
			{
				Trace.WriteLine("Dal::composeQuarFilterCondition,_NOT_ FILTEROPERATORS.UNIQUE");
			}

			// Set [output arguments]...
			strCondition = strExpression + strOperator + strOperand;
			// A parameter is added on every successful call, including UNIQUE, so each "?" in the
			// returned conditions has exactly one parameter.
			ParametersCollection.Add(Parameter);

			Trace.WriteLine("Dal::composeQuarFilterCondition...ok");

			return	QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Only creates an empty typed dataset; nothing is read from the database. The five methods
		/// below do the same for their own dataset types.
		/// </summary>
		public QSSRESULT getDataSetQuarItems(out DataSet dsQuarItems)
		{
			// Create a new, empty dataset...
			dsQuarItems = new DataSetQuarItems();
			return QSSRESULT.QRESULT_S_OK;
		}

		public QSSRESULT getDataSetQuarItemProps(out DataSet dsQuarItemProps)
		{
			// Create a new, empty dataset...
			dsQuarItemProps = new DataSetQuarItemProps();
			return QSSRESULT.QRESULT_S_OK;
		}

		public QSSRESULT getDataSetQuarItemParts(out DataSet dsQuarItemParts)
		{
			// Create a new, empty dataset...
			dsQuarItemParts = new DataSetQuarItemParts();
			return QSSRESULT.QRESULT_S_OK;
		}

		public QSSRESULT getDataSetQuarItemThreatParts(out DataSet dsQuarItemThreatParts)
		{
			// Create a new, empty dataset...
			dsQuarItemThreatParts = new DataSetQuarItemThreatParts();
			return QSSRESULT.QRESULT_S_OK;
		}

		public QSSRESULT getDataSetQuarItemThreats(out DataSet dsQuarItemThreats)
		{
			// Create a new, empty dataset...
			dsQuarItemThreats = new DataSetQuarItemThreats();
			return QSSRESULT.QRESULT_S_OK;
		}

		public QSSRESULT getDataSetQuarDiscardQueue(out DataSet dsQuarDiscardQueue)
		{
			// Create a new, empty dataset...
			dsQuarDiscardQueue = new DataSetQuarDiscardQueue();
			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Builds an adapter with only an InsertCommand, bound to whatever m_connection is at call
		/// time. Parameters bind by position to the "?" marks, so the column list, the marks and
		/// the Parameters.Add calls must stay in the same order.
		/// </summary>
		private OleDbDataAdapter getInsertDataAdapterQuarItems()
		{
			// Create an OleDbDataAdapter for only inserting into Quarantine Item Table...
			OleDbCommand command = new OleDbCommand();
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			
			command.CommandText 
				= "INSERT INTO quaritems(" +
				"itemid, " +
				"itempropsid, " +
				"itemrawbagfile, " +
				"itemrawdatafile, " +
				"itemrawdataencodetype" +
			"" +
			") VALUES (" +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?" +
			")";
			// insertQuarItems builds this after taking the reader lock, so compaction cannot swap
			// the bound connection before Update runs.
			command.Connection = m_connection;
			
			// A size of 255 caps the characters sent for these text parameters, while a size of 0
			// lets the value determine it.
			command.Parameters.Add(new OleDbParameter("itemid", OleDbType.VarWChar, 255, "itemid"));
			command.Parameters.Add(new OleDbParameter("itempropsid", OleDbType.VarWChar, 255, "itempropsid"));
			command.Parameters.Add(new OleDbParameter("itemrawbagfile", OleDbType.VarWChar, 255, "itemrawbagfile"));
			command.Parameters.Add(new OleDbParameter("itemrawdatafile", OleDbType.VarWChar, 255, "itemrawdatafile"));
			command.Parameters.Add(new OleDbParameter("itemrawdataencodetype", OleDbType.UnsignedInt, 0, "itemrawdataencodetype"));

			// Now create the adapter...
			adapter.InsertCommand = command;
			// Update(DataSet) looks for source table "Table". This mapping redirects it to the
			// dataset table quaritems and maps each column by name.
			adapter.TableMappings.AddRange( new DataTableMapping[]
				{new DataTableMapping("Table", "quaritems", 
				new DataColumnMapping[]
				{
					new DataColumnMapping("itemid", "itemid"),
					new DataColumnMapping("itempropsid", "itempropsid"),
					new DataColumnMapping("itemrawbagfile", "itemrawbagfile"),
					new DataColumnMapping("itemrawdatafile", "itemrawdatafile"),
					new DataColumnMapping("itemrawdataencodetype", "itemrawdataencodetype")
				})
				});
			
			return adapter;
		}

		/// <summary>
		/// Takes the reader lock, builds a fresh insert adapter, runs Update under the connection
		/// lock, then releases the lock and disposes the adapter. Because only an InsertCommand
		/// exists, the dataset may hold only added or unchanged rows; a modified or deleted row
		/// makes Update throw.
		/// </summary>
		public QSSRESULT insertQuarItems(DataSet dsQuarItems)
		{
			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}


			OleDbDataAdapter dataAdapter = getInsertDataAdapterQuarItems();
			
			try
			{
				lock(m_connection)
				{
					// Rows are inserted one at a time without a transaction. If one fails, earlier
					// rows stay inserted and the exception propagates after the finally block.
					dataAdapter.Update(dsQuarItems);
				}
			}
			finally
			{
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Follows the same pattern as the quaritems adapter, for quaritemprops. Timestamps go as
		/// DBTimeStamp and numeric identifiers as UnsignedInt or Integer. Keeping the column list,
		/// the "?" marks and the parameter order aligned is what makes each value land in its
		/// column.
		/// </summary>
		private OleDbDataAdapter getInsertDataAdapterQuarItemProps()
		{
			// Create an OleDbDataAdapter for only inserting into Quarantine Item Props Table...
			OleDbCommand command = new OleDbCommand();
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			
			command.CommandText 
				= "INSERT INTO QuarItemProps(" +
				"itemaddrcc, " +
				"itemaddrto, " +
				"itemdatabasename, " +
				"itemdeliverytime, " +
				"itemdeliverydatepart, " +
				"itemdeliverytimepart, " +
				"itemdisplaycc, " +
				"itemdisplayto, " +
				"itemfoldername, " +
				"itemid, " +
				"itemmailboxname, " +
				"itemmultiparttype, " +
				"itempartcount, " +
				"itempropsid, " +
				"itemreceivedbyaddrtype, " +
				"itemreceivedbyemailaddress, " +
				"itemreceivedbyname, " +
				"itemdisplaydstaddr, " +
				"itemscanresult, " +
				"itemscandirection, " +
				"itemsenderaddrtype, " +
				"itemsenderemailaddress, " +
				"itemsendername, " +
				"itemsentrepresentingaddrtype, " +
				"itemsentrepresentingemailaddress, " +
				"itemsentrepresentingname, " +
				"itemdisplaysrcaddr, " +
				"itemservername, " +
				"itemsourceclassid, " +
				"itemsourceid, " +
				"itemsubject, " +
				"itemsubmittime, " +
				"itemsubmitdatepart, " +
				"itemsubmittimepart, " +
				"itemthreatreport, " +
				"itemurlname, " +
				"itemtopthreatparentpluginid, " +
				"itemtopthreatpluginid, " +
				"itemtopthreaterror, " +
				"itemquarstoretime" +
			"" +
			") VALUES (" +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?" +
	"" +
			")";
			command.Connection = m_connection;
			
			// Long text columns use size 0, so the value length decides what is sent. Address
			// types are capped at 50 characters, and names and addresses at 255.
			command.Parameters.Add(new OleDbParameter("itemaddrcc", OleDbType.VarWChar, 0, "itemaddrcc"));
			command.Parameters.Add(new OleDbParameter("itemaddrto", OleDbType.VarWChar, 0, "itemaddrto"));
			command.Parameters.Add(new OleDbParameter("itemdatabasename", OleDbType.VarWChar, 255, "itemdatabasename"));
			// Delivery and submit times are each sent three times, as the full timestamp and as
			// separate date-part and time-part columns, all read from the row.
			command.Parameters.Add(new OleDbParameter("itemdeliverytime", OleDbType.DBTimeStamp, 0, "itemdeliverytime"));
			command.Parameters.Add(new OleDbParameter("itemdeliverydatepart", OleDbType.DBTimeStamp, 0, "itemdeliverydatepart"));
			command.Parameters.Add(new OleDbParameter("itemdeliverytimepart", OleDbType.DBTimeStamp, 0, "itemdeliverytimepart"));
			command.Parameters.Add(new OleDbParameter("itemdisplaycc", OleDbType.VarWChar, 0, "itemdisplaycc"));
			command.Parameters.Add(new OleDbParameter("itemdisplayto", OleDbType.VarWChar, 0, "itemdisplayto"));
			command.Parameters.Add(new OleDbParameter("itemfoldername", OleDbType.VarWChar, 0, "itemfoldername"));
			command.Parameters.Add(new OleDbParameter("itemid", OleDbType.VarWChar, 255, "itemid"));
			command.Parameters.Add(new OleDbParameter("itemmailboxname", OleDbType.VarWChar, 255, "itemmailboxname"));
			command.Parameters.Add(new OleDbParameter("itemmultiparttype", OleDbType.UnsignedInt, 0, "itemmultiparttype"));
			command.Parameters.Add(new OleDbParameter("itempartcount", OleDbType.Integer, 0, "itempartcount"));
			command.Parameters.Add(new OleDbParameter("itempropsid", OleDbType.VarWChar, 255, "itempropsid"));
			command.Parameters.Add(new OleDbParameter("itemreceivedbyaddrtype", OleDbType.VarWChar, 50, "itemreceivedbyaddrtype"));
			command.Parameters.Add(new OleDbParameter("itemreceivedbyemailaddress", OleDbType.VarWChar, 255, "itemreceivedbyemailaddress"));
			command.Parameters.Add(new OleDbParameter("itemreceivedbyname", OleDbType.VarWChar, 255, "itemreceivedbyname"));
			command.Parameters.Add(new OleDbParameter("itemdisplaydstaddr", OleDbType.VarWChar, 0, "itemdisplaydstaddr"));
			command.Parameters.Add(new OleDbParameter("itemscanresult", OleDbType.UnsignedInt, 0, "itemscanresult"));
			command.Parameters.Add(new OleDbParameter("itemscandirection", OleDbType.UnsignedInt, 0, "itemscandirection"));
			command.Parameters.Add(new OleDbParameter("itemsenderaddrtype", OleDbType.VarWChar, 50, "itemsenderaddrtype"));
			command.Parameters.Add(new OleDbParameter("itemsenderemailaddress", OleDbType.VarWChar, 255, "itemsenderemailaddress"));
			command.Parameters.Add(new OleDbParameter("itemsendername", OleDbType.VarWChar, 255, "itemsendername"));
			command.Parameters.Add(new OleDbParameter("itemsentrepresentingaddrtype", OleDbType.VarWChar, 50, "itemsentrepresentingaddrtype"));
			command.Parameters.Add(new OleDbParameter("itemsentrepresentingemailaddress", OleDbType.VarWChar, 255, "itemsentrepresentingemailaddress"));
			command.Parameters.Add(new OleDbParameter("itemsentrepresentingname", OleDbType.VarWChar, 255, "itemsentrepresentingname"));
			command.Parameters.Add(new OleDbParameter("itemdisplaysrcaddr", OleDbType.VarWChar, 0, "itemdisplaysrcaddr"));
			command.Parameters.Add(new OleDbParameter("itemservername", OleDbType.VarWChar, 255, "itemservername"));
			command.Parameters.Add(new OleDbParameter("itemsourceclassid", OleDbType.UnsignedInt, 0, "itemsourceclassid"));
			command.Parameters.Add(new OleDbParameter("itemsourceid", OleDbType.UnsignedInt, 0, "itemsourceid"));
			command.Parameters.Add(new OleDbParameter("itemsubject", OleDbType.VarWChar, 0, "itemsubject"));
			command.Parameters.Add(new OleDbParameter("itemsubmittime", OleDbType.DBTimeStamp, 0, "itemsubmittime"));
			command.Parameters.Add(new OleDbParameter("itemsubmitdatepart", OleDbType.DBTimeStamp, 0, "itemsubmitdatepart"));
			command.Parameters.Add(new OleDbParameter("itemsubmittimepart", OleDbType.DBTimeStamp, 0, "itemsubmittimepart"));
			command.Parameters.Add(new OleDbParameter("itemthreatreport", OleDbType.VarWChar, 0, "itemthreatreport"));
			command.Parameters.Add(new OleDbParameter("itemurlname", OleDbType.VarWChar, 0, "itemurlname"));
			command.Parameters.Add(new OleDbParameter("itemtopthreatparentpluginid", OleDbType.UnsignedInt, 0, "itemtopthreatparentpluginid"));
			command.Parameters.Add(new OleDbParameter("itemtopthreatpluginid", OleDbType.UnsignedInt, 0, "itemtopthreatpluginid"));
			command.Parameters.Add(new OleDbParameter("itemtopthreaterror", OleDbType.VarWChar, 0, "itemtopthreaterror"));
			command.Parameters.Add(new OleDbParameter("itemquarstoretime", OleDbType.UnsignedInt, 0, "itemquarstoretime"));
			
			// Now create the adapter...
			adapter.InsertCommand = command;
			adapter.TableMappings.AddRange( new DataTableMapping[]
				{new DataTableMapping("Table", "quaritemprops", 
				new DataColumnMapping[]
				{
					new DataColumnMapping("itemaddrcc", "itemaddrcc"),
					new DataColumnMapping("itemaddrto", "itemaddrto"),
					new DataColumnMapping("itemdatabasename", "itemdatabasename"),
					new DataColumnMapping("itemdeliverytime", "itemdeliverytime"),
					new DataColumnMapping("itemdeliverydatepart", "itemdeliverydatepart"),
					new DataColumnMapping("itemdeliverytimepart", "itemdeliverytimepart"),
					new DataColumnMapping("itemdisplaycc", "itemdisplaycc"),
					new DataColumnMapping("itemdisplayto", "itemdisplayto"),
					new DataColumnMapping("itemfoldername", "itemfoldername"),
					new DataColumnMapping("itemid", "itemid"),
					new DataColumnMapping("itemmailboxname", "itemmailboxname"),
					new DataColumnMapping("itemmultiparttype", "itemmultiparttype"),
					new DataColumnMapping("itempartcount", "itempartcount"),
					new DataColumnMapping("itempropsid", "itempropsid"),
					new DataColumnMapping("itemreceivedbyaddrtype", "itemreceivedbyaddrtype"),
					new DataColumnMapping("itemreceivedbyemailaddress", "itemreceivedbyemailaddress"),
					new DataColumnMapping("itemreceivedbyname", "itemreceivedbyname"),
					new DataColumnMapping("itemdisplaydstaddr", "itemdisplaydstaddr"),
					new DataColumnMapping("itemscanresult", "itemscanresult"),
					new DataColumnMapping("itemscandirection", "itemscandirection"),
					new DataColumnMapping("itemsenderaddrType", "itemsenderaddrType"),
					new DataColumnMapping("itemsenderemailaddress", "itemsenderemailaddress"),
					new DataColumnMapping("itemsendername", "itemsendername"),
					new DataColumnMapping("itemsentrepresentingaddrtype", "itemsentrepresentingaddrtype"),
					new DataColumnMapping("itemsentrepresentingemailaddress", "itemsentrepresentingemailaddress"),
					new DataColumnMapping("itemsentrepresentingname", "itemsentrepresentingname"),
					new DataColumnMapping("itemdisplaysrcaddr", "itemdisplaysrcaddr"),
					new DataColumnMapping("itemservername", "itemservername"),
					new DataColumnMapping("itemsourceclassid", "itemsourceclassid"),
					new DataColumnMapping("itemsourceid", "itemsourceid"),
					new DataColumnMapping("itemsubject", "itemsubject"),
					new DataColumnMapping("itemsubmittime", "itemsubmittime"),
					new DataColumnMapping("itemsubmitdatepart", "itemsubmitdatepart"),
					new DataColumnMapping("itemsubmittimepart", "itemsubmittimepart"),
					new DataColumnMapping("itemthreatreport", "itemthreatreport"),
					new DataColumnMapping("itemurlname", "itemurlname"),
					new DataColumnMapping("itemtopthreatparentpluginid", "itemtopthreatparentpluginid"),
					new DataColumnMapping("itemtopthreatpluginid", "itemtopthreatpluginid"),
					new DataColumnMapping("itemtopthreaterror", "itemtopthreaterror"),
					new DataColumnMapping("itemquarstoretime", "itemquarstoretime")
				})
				});
			
			return adapter;
		}

		/// <summary>
		/// Same lock, build, Update and dispose sequence as insertQuarItems, for the quaritemprops
		/// table.
		/// </summary>
		public QSSRESULT insertQuarItemProps(DataSet dsQuarItemProps)
		{
			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}


			OleDbDataAdapter dataAdapter = getInsertDataAdapterQuarItemProps();
			
			try
			{
				lock(m_connection)
				{
					dataAdapter.Update(dsQuarItemProps);
				}
			}
			finally
			{
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Insert-only adapter for quaritemparts. partrendering is sent as VarBinary, so its
		/// DataColumn is expected to hold byte arrays.
		/// </summary>
		private OleDbDataAdapter getInsertDataAdapterQuarItemParts()
		{
			// Create an OleDbDataAdapter for only inserting into Quarantine Item Parts Table...
			OleDbCommand command = new OleDbCommand();
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			
			command.CommandText 
				= "INSERT INTO quaritemparts(" +
				"itemid, " +
				"partcontentcodepage, " +
				"partcontentlength, " +
				"partcontenttype, " +
				"partdisplayname, " +
				"partfilename, " +
				"partid, " +
				"partindex, " +
				"partrawdatafile, " +
				"partrendering" +
			"" +
			") VALUES (" +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?" +
			")";
			command.Connection = m_connection;
			
			command.Parameters.Add(new OleDbParameter("itemid", OleDbType.VarWChar, 255, "itemid"));
			command.Parameters.Add(new OleDbParameter("partcontentcodepage", OleDbType.Integer, 0, "partcontentcodepage"));
			command.Parameters.Add(new OleDbParameter("partcontentlength", OleDbType.Integer, 0, "partcontentlength"));
			command.Parameters.Add(new OleDbParameter("partcontenttype", OleDbType.VarWChar, 50, "partcontenttype"));
			command.Parameters.Add(new OleDbParameter("partdisplayname", OleDbType.VarWChar, 255, "partdisplayname"));
			command.Parameters.Add(new OleDbParameter("partfilename", OleDbType.VarWChar, 255, "partfilename"));
			command.Parameters.Add(new OleDbParameter("partid", OleDbType.VarWChar, 255, "partid"));
			command.Parameters.Add(new OleDbParameter("partindex", OleDbType.Integer, 0, "partindex"));
			command.Parameters.Add(new OleDbParameter("partrawdatafile", OleDbType.VarWChar, 255, "partrawdatafile"));
			command.Parameters.Add(new OleDbParameter("partrendering", OleDbType.VarBinary, 0, "partrendering"));
			
			// Now create the adapter...			
			adapter.InsertCommand = command;
			adapter.TableMappings.AddRange( new DataTableMapping[]
				{new DataTableMapping("Table", "quaritemparts", 
				new DataColumnMapping[]
				{
					new DataColumnMapping("itemid", "itemid"),
					new DataColumnMapping("partcontentcodepage", "partcontentcodepage"),
					new DataColumnMapping("partcontentlength", "partcontentlength"),
					new DataColumnMapping("partcontenttype", "partcontenttype"),
					new DataColumnMapping("partdisplayname", "partdisplayname"),
					new DataColumnMapping("partfilename", "partfilename"),
					new DataColumnMapping("partid", "partid"),
					new DataColumnMapping("partindex", "partindex"),
					new DataColumnMapping("partrawdatafile", "partrawdatafile"),
					new DataColumnMapping("partrendering", "partrendering")
				})
				});
			
			return adapter;
		}

		/// <summary>
		/// Same sequence as insertQuarItems, targeting quaritemparts through its own adapter.
		/// </summary>
		public QSSRESULT insertQuarItemParts(DataSet dsQuarItemParts)
		{
			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}


			OleDbDataAdapter dataAdapter = getInsertDataAdapterQuarItemParts();
			
			try
			{
				lock(m_connection)
				{
					dataAdapter.Update(dsQuarItemParts);
				}
			}
			finally
			{
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Insert-only adapter for quaritemthreatparts with four positional parameters.
		/// parttopthreatdetail has size 0, so its full text is sent.
		/// </summary>
		private OleDbDataAdapter getInsertDataAdapterQuarItemThreatParts()
		{
			// Create an OleDbDataAdapter for only inserting into Quarantine Item Threat Parts Table...
			OleDbCommand command = new OleDbCommand();
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			
			command.CommandText 
				= "INSERT INTO quaritemthreatparts(" +
				"itemid, " +
				"partid, " +
				"parttopthreatpluginid, " +
				"parttopthreatdetail" +
			"" +
			") VALUES (" +
				"?, " +
				"?, " +
				"?, " +
				"?" +
			")";
			command.Connection = m_connection;
			
			command.Parameters.Add(new OleDbParameter("itemid", OleDbType.VarWChar, 255, "itemid"));
			command.Parameters.Add(new OleDbParameter("partid", OleDbType.VarWChar, 255, "partid"));
			command.Parameters.Add(new OleDbParameter("parttopthreatpluginid", OleDbType.Integer, 0, "parttopthreatpluginid"));
			command.Parameters.Add(new OleDbParameter("parttopthreatdetail", OleDbType.VarWChar, 0, "parttopthreatdetail"));
			
			// Now create the adapter...			
			adapter.InsertCommand = command;
			adapter.TableMappings.AddRange( new DataTableMapping[]
				{new DataTableMapping("Table", "quaritemthreatparts", 
				new DataColumnMapping[]
				{
					new DataColumnMapping("itemid", "itemid"),
					new DataColumnMapping("partid", "partid"),
					new DataColumnMapping("parttopthreatpluginid", "parttopthreatpluginid"),
					new DataColumnMapping("parttopthreatdetail", "parttopthreatdetail")
				})
				});
			
			return adapter;
		}

		/// <summary>
		/// Same sequence again for quaritemthreatparts. The reader lock is released before the
		/// adapter is disposed.
		/// </summary>
		public QSSRESULT insertQuarItemThreatParts(DataSet dsQuarItemThreatParts)
		{
			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}


			OleDbDataAdapter dataAdapter = getInsertDataAdapterQuarItemThreatParts();
			
			try
			{
				lock(m_connection)
				{
					dataAdapter.Update(dsQuarItemThreatParts);
				}
			}
			finally
			{
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Insert-only adapter for quaritemthreats. These are the rows that the UNIQUE subquery in
		/// composeQuarFilterCondition groups by itemid.
		/// </summary>
		private OleDbDataAdapter getInsertDataAdapterQuarItemThreats()
		{
			// Create an OleDbDataAdapter for only inserting into Quarantine Item Threats Table...
			OleDbCommand command = new OleDbCommand();
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			
			command.CommandText 
				= "INSERT INTO quaritemthreats(" +
				"itemid, " +
				"partid, " +
				"threatdetail, " +
				"threaterror, " +
				"threatid, " +
				"threatinfringedruleid, " +
				"threatparentpluginid, " +
				"threatpluginid, " +
				"threatpriority" +
			"" +
			") VALUES (" +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?, " +
				"?" +
			")";
			command.Connection = m_connection;
			
			command.Parameters.Add(new OleDbParameter("itemid", OleDbType.VarWChar, 255, "itemid"));
			command.Parameters.Add(new OleDbParameter("partid", OleDbType.VarWChar, 255, "partid"));
			command.Parameters.Add(new OleDbParameter("threatdetail", OleDbType.VarWChar, 0, "threatdetail"));
			command.Parameters.Add(new OleDbParameter("threaterror", OleDbType.VarWChar, 0, "threaterror"));
			command.Parameters.Add(new OleDbParameter("threatid", OleDbType.VarWChar, 255, "threatid"));
			command.Parameters.Add(new OleDbParameter("threatinfringedruleid", OleDbType.VarWChar, 0, "threatinfringedruleid"));
			command.Parameters.Add(new OleDbParameter("threatparentpluginid", OleDbType.Integer, 0, "threatparentpluginid"));
			command.Parameters.Add(new OleDbParameter("threatpluginid", OleDbType.Integer, 0, "threatpluginid"));
			command.Parameters.Add(new OleDbParameter("threatpriority", OleDbType.Integer, 0, "threatpriority"));
			
			// Now create the adapter...			
			adapter.InsertCommand = command;
			adapter.TableMappings.AddRange( new DataTableMapping[]
				{new DataTableMapping("Table", "quaritemthreats", 
				new DataColumnMapping[]
				{
					new DataColumnMapping("itemid", "itemid"),
					new DataColumnMapping("partid", "partid"),
					new DataColumnMapping("threatdetail", "threatdetail"),
					new DataColumnMapping("threaterror", "threaterror"),
					new DataColumnMapping("threatid", "threatid"),
					new DataColumnMapping("threatinfringedruleid", "threatinfringedruleid"),
					new DataColumnMapping("threatparentpluginid", "threatparentpluginid"),
					new DataColumnMapping("threatpluginid", "threatpluginid"),
					new DataColumnMapping("threatpriority", "threatpriority")
				})
				});
			
			return adapter;
		}

		/// <summary>
		/// Same sequence for quaritemthreats. An exception from Update still releases the lock and
		/// disposes the adapter.
		/// </summary>
		public QSSRESULT insertQuarItemThreats(DataSet dsQuarItemThreats)
		{
			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}


			OleDbDataAdapter dataAdapter = getInsertDataAdapterQuarItemThreats();
			
			try
			{
				lock(m_connection)
				{
					dataAdapter.Update(dsQuarItemThreats);
				}
			}
			finally
			{
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QRESULT_S_OK;
		}

		/// <summary>
		/// Insert-only adapter for quardiscardqueue. It carries the same identifying and file
		/// columns as the quaritems insert, without itemrawdataencodetype.
		/// </summary>
		private OleDbDataAdapter getInsertDataAdapterQuarDiscardQueue()
		{
			// Create an OleDbDataAdapter for only inserting into Quarantine Item Discard Queue Table...
			OleDbCommand command = new OleDbCommand();
			OleDbDataAdapter adapter = new OleDbDataAdapter();
			
			command.CommandText 
				= "INSERT INTO quardiscardqueue(" +
				"itemid, " +
				"itempropsid, " +
				"itemrawbagfile, " +
				"itemrawdatafile" +
			"" +
			") VALUES (" +
				"?, " +
				"?, " +
				"?, " +
				"?" +
			")";
			command.Connection = m_connection;
			
			command.Parameters.Add(new OleDbParameter("itemid", OleDbType.VarWChar, 255, "itemid"));
			command.Parameters.Add(new OleDbParameter("itempropsid", OleDbType.VarWChar, 255, "itempropsid"));
			command.Parameters.Add(new OleDbParameter("itemrawbagfile", OleDbType.VarWChar, 255, "itemrawbagfile"));
			command.Parameters.Add(new OleDbParameter("itemrawdatafile", OleDbType.VarWChar, 255, "itemrawdatafile"));
			
			// Now create the adapter...			
			adapter.InsertCommand = command;
			adapter.TableMappings.AddRange( new DataTableMapping[]
				{new DataTableMapping("Table", "quardiscardqueue", 
				new DataColumnMapping[]
				{
					new DataColumnMapping("itemid", "itemid"),
					new DataColumnMapping("itempropsid", "itempropsid"),
					new DataColumnMapping("itemrawbagfile", "itemrawbagfile"),
					new DataColumnMapping("itemrawdatafile", "itemrawdatafile")
				})
				});
			
			return adapter;
		}

		/// <summary>
		/// Same sequence for quardiscardqueue. A reader-lock timeout returns QRESULT_E_TIMEOUT
		/// before any adapter is built.
		/// </summary>
		public QSSRESULT insertQuarDiscardQueue(DataSet dsQuarDiscardQueue)
		{
			// Acquire reader lock...
			try
			{
				m_connection_rwl.AcquireReaderLock(2500);
			}
			catch( Exception )
			{
				return QSSRESULT.QRESULT_E_TIMEOUT;
			}

			OleDbDataAdapter dataAdapter = getInsertDataAdapterQuarDiscardQueue();
			
			try
			{
				lock(m_connection)
				{
					dataAdapter.Update(dsQuarDiscardQueue);
				}
			}
			finally
			{
				m_connection_rwl.ReleaseReaderLock();

				dataAdapter.Dispose();
			}

			return QSSRESULT.QRESULT_S_OK;
		}
	}
}
