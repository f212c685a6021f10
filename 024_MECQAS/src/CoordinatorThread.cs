/*
 * Processes one queued quarantine item per call: it parses the item's threat report, resolves
 * every infringed rule through a static cache shared by all worker instances, and hands the item
 * and its rules to each configured plugin that has not already handled it. The whole run sits
 * inside a queue transaction that is committed on success and aborted on any failure. The cache is
 * emptied whenever the configuration USN read from the rule database changes. A static counter
 * shared by all instances throttles exception logging and is reset by every successful commit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using LANDETRO.ML.MiddleMan;
using MEC.QAS;
using MEC.ConfigurationServices;
using MEC.Exceptions;
using ML.Svc;

namespace MEC.QAS
{

	/// <summary>
	/// Worker whose ProcessMessage handles a single item; the stop lock, plugin list and stop event
	/// are supplied by the caller, and the rule cache fields at the bottom are static, so every
	/// instance shares them.
	/// </summary>
	class CoordinatorThread
	{
		const string	_cat = "QAS Coordinator";
	  const string	_plugname = "QAS.Coordinator";
		/// <summary>
		/// Failure counts 1 to 4 log their specific error, count 5 logs LoggingStopped once, and
		/// later failures are only traced until a successful commit resets the count.
		/// </summary>
		protected const int _iMaxExceptionsLog = 5;

		protected Coordinator			_coordinator;

		protected ArrayList				_pluginslist;
		protected ReaderWriterLock _stoplock;
		protected ReaderWriterLock _pluginlock;
		protected MEC.Item					_item;
		protected ManualResetEvent	_evStop;
    protected IServiceHost     _host = null;


		/// <summary>
		/// Static and updated only through Interlocked, so concurrent workers share one throttle.
		/// </summary>
		protected static int _iExceptionCount = 0;

		
		/// <summary>
		/// Only stores references to the objects it is given; no locks are taken and nothing is
		/// copied here.
		/// </summary>
		public CoordinatorThread( Coordinator	coord,
			ReaderWriterLock	StopLock, 
			ReaderWriterLock	pluginLock, 
			ArrayList				PluginsList,
			ManualResetEvent	ev,
      IServiceHost      host)
		{
			_coordinator	= coord;
			_pluginslist	= PluginsList;
			_stoplock			= StopLock;
			_pluginlock		= pluginLock;
			_evStop				= ev;
      _host         = host;
		}

		/// <summary>
		/// Item property holding the IDs of plugins that have already processed the item, each
		/// written as "ID;".
		/// </summary>
		private static string       CSEC_PROP_QAS_PLUGINLIST   = MEC.ItemSchema.PROP_NAMESPACE + "qas/pluginlist";

		/// <summary>
		/// calls IPlugin interface on  all loaded plugins to execute the enforcement policy.
		/// </summary>
		/// <param name="objContext"></param>
		public void ProcessMessage(object objContext)
		{
			// Polls the stop event with a zero timeout, so a pending shutdown makes the call
			// return before any lock or transaction is taken.
			Trace.WriteLine("ProcessMessage: >>", _cat);

			// WindowService stop signaled...
			if(_evStop.WaitOne(0,false))
			{
				Trace.WriteLine("ProcessMessage: stop signaled, exiting", _cat);
				return;
			}

			// A wrong or null context is traced and counted against the log throttle, and no
			// transaction is started.
			ProcessContext	proccont	= objContext as ProcessContext;
			if(proccont == null)
			{
				Trace.WriteLine(string.Format("ERROR: ProcessMessage: context type is wrong[{0}]", objContext == null ? "null" : objContext.GetType().ToString())	, _cat);

				int	iExc	= Interlocked.Increment(ref _iExceptionCount);
				if(iExc < _iMaxExceptionsLog)
					_host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.MiddleManObjectCorrupt));
				else if(iExc == _iMaxExceptionsLog)
					_host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));

				return;
			}

			Trace.WriteLine("ProcessMessage: querying for IMiddleManRxMessage...", _cat);
			if(proccont.Message == null )
			{
				Trace.WriteLine(string.Format("ERROR: ProcessMessage: item's type is wrong[{0}]", proccont.Message == null ? "null" : proccont.Message.GetType().ToString()), _cat);

				int	iExc	= Interlocked.Increment(ref _iExceptionCount);
				if(iExc < _iMaxExceptionsLog)
          _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.MiddleManObjectCorrupt));
				else if(iExc == _iMaxExceptionsLog)
          _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));

				return;
			}

			Trace.WriteLine("ProcessMessage: acquiring reader lock...", _cat);

			MEC.Item	item	= null;
			Hashtable	hashInfringingRules	= new Hashtable();

			try
			{
				// Waits at most one second; on timeout the exception reaches the outermost catch,
				// which only traces it, so the item is not processed and no transaction is opened.
				_stoplock.AcquireReaderLock(TimeSpan.FromSeconds(1));

				try
				{
          MEC.ConfigurationServices.IRule rule = null;

					if(proccont.bSubmitToFailed)
					{
						Trace.WriteLine("ProcessMessage: normal item...", _cat);
					}
					else
					{
						Trace.WriteLine("ProcessMessage: previously failed item...", _cat);
					}

					// Everything after this point runs inside the transaction; any exception below
					// reaches the catch that aborts it.
					proccont.BeginTrans();

					Trace.WriteLine("ProcessMessage: transaction started", _cat);

					IMiddleManPropertyBagEnum	itemprops	= proccont.Message as IMiddleManPropertyBagEnum;
					item	= new Item( itemprops );
					Trace.WriteLine(string.Format("ProcessMessage: message-id[{0}]", item.Properties[MEC.ItemSchema.PROPID_ItemMessageId]), _cat);


					// dump all rules in Cache if config has been modified since last reference to cache
					RemotingActivator remoteactivator	= new RemotingActivator();
          IRuleDb    rulesdb = (IRuleDb) remoteactivator.GetObject(typeof(IRuleDb));
					// The configuration USN decides whether the shared rule cache is still valid.
					int	iUSN	= (int) rulesdb.GetDBValue(Convert.ToInt32(IConfigurationDb.ConfigurationDBValues.qasUSN) );

					// _iUSN starts at -1, so the first call always takes this branch; if the
					// database reports -1, the cache is emptied on every call.
					if( (_iUSN != iUSN ) || (iUSN == -1) )
					{
						Trace.WriteLine("ProcessMessage: usn changed, clearing cache...", _cat);

						try
						{
							// A writer lock keeps other workers from reading rules while they are
							// disposed and the table is emptied.
							_cacheLock.AcquireWriterLock(-1);

							foreach(IDisposable iddisp in _hashRules.Values)
							{
								if(iddisp != null)
									iddisp.Dispose();
							}

							_hashRules.Clear();
							_iUSN	= iUSN;

							Trace.WriteLine(string.Format("ProcessMessage: cache cleaned"), _cat);
						}
						finally
						{
							_cacheLock.ReleaseWriterLock();
						}
					}


					// load thread report
					string	strReportXml	= (string) item.Properties[MEC.ItemSchema.PROPID_ItemThreatReport];
					Trace.WriteLine("ProcessMessage: loading threat report...", _cat);
					ThreatReport	threatreport	= new ThreatReport();

					// Control characters and invalid code points are replaced with spaces before
					// parsing, so the XML reader does not reject the report for them.
					StringReader	strread	= new StringReader(ValidateUnicodeString(strReportXml));

          try
          {
            XmlReaderSettings xmlsettings = new XmlReaderSettings();
            // The report is parsed with DTDs rejected and with no resolver, so no external
            // resources are loaded.
            xmlsettings.DtdProcessing = DtdProcessing.Prohibit;
            xmlsettings.XmlResolver = null;
            threatreport.ReadXml( XmlReader.Create(strread, xmlsettings) );
          }
          catch(Exception exTRErr)
          {
            Trace.WriteLine(string.Format("ERROR: failed to load threat report[{0}], exception[{1}]",
              strReportXml, exTRErr), _cat);

            int	iExc	= Interlocked.Increment(ref _iExceptionCount);
            if(iExc < _iMaxExceptionsLog)
              _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.PropertyDataCorrupt, exTRErr));
            else if(iExc == _iMaxExceptionsLog)
              _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));
            // Rethrowing sends the failure to the outer catch, which aborts the transaction and
            // counts the failure a second time.
            throw;
          }

          // load all infringed rules in report
   				if(threatreport.threat.Count == 0)
					{
						Trace.WriteLine(string.Format("ERROR: ProcessMessage: NO infringed rules are set -> angel in hell[{0}]", 
							strReportXml), _cat);

						// A quarantined item must name at least one rule; an empty report aborts
						// the transaction.
						throw new ApplicationException("An item without infringed rules found in quarantine");
					}

          // Holds the lock state from an upgrade so that the finally block can downgrade back to a
          // reader lock.
          LockCookie lc = new LockCookie();

					Trace.WriteLine("ProcessMessage: loading infringed rules...", _cat);

					try
					{
						// Lookups run under a reader lock; only a cache miss upgrades it to a
						// writer lock, and that happens at most once per call.
						_cacheLock.AcquireReaderLock(-1);

						foreach(ThreatReport.threatRow threatrow in threatreport.threat)
						{
							Trace.WriteLine(string.Format("ProcessMessage: loading rule from cache[{0}]...",
								threatrow.threatinfringedruleid), _cat);

							// lookup rule in cache
							CachedRule     cachedrule = (CachedRule)_hashRules[threatrow.threatinfringedruleid];

							if(cachedrule == null)
							{
								Trace.WriteLine(string.Format("ProcessMessage: cache miss, using config..."), _cat);

                // On a miss the rule is read from the configuration database, wrapped in a
                // CachedRule, stored under its ID and then closed; the wrapper stays in the cache
                // until the next USN change.
                rule = rulesdb.Read(threatrow.threatinfringedruleid);

                if(!_cacheLock.IsWriterLockHeld)
									lc	= _cacheLock.UpgradeToWriterLock(-1);

                cachedrule = (CachedRule)_hashRules[threatrow.threatinfringedruleid];
                if(cachedrule == null)
                  cachedrule = new CachedRule(rule);
				
								_hashRules[threatrow.threatinfringedruleid] = cachedrule;

                rule.Close();
							}
							Trace.WriteLine(string.Format("ProcessMessage: rule retrieved..."), _cat);

							// Each plugin receives a new CachedRule built from the cached one,
							// keyed by rule ID, so closing these after the plugin loop leaves the
							// cached entries intact.
							hashInfringingRules[threatrow.threatinfringedruleid]	= new CachedRule(cachedrule);
						}
					}
					catch(Exception exerr)
					{
						Trace.WriteLine(string.Format("ERROR: ProcessMessage: failed to load rule[{0}], err[{1}]", strReportXml, exerr.Message), _cat);

						int	iExc	= Interlocked.Increment(ref _iExceptionCount);
						if(iExc < _iMaxExceptionsLog)
              _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.PropertyDataCorrupt, exerr));
						else if(iExc == _iMaxExceptionsLog)
              _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));
						throw;
					}
					finally
					{
						// Undoes an upgrade made on a cache miss so that the single reader lock
						// acquired above can then be released.
						if(_cacheLock.IsWriterLockHeld)
							_cacheLock.DowngradeFromWriterLock(ref lc);

						_cacheLock.ReleaseReaderLock();
					}


					// list of plugins that already processed a message
          string strPlugListOnMsg = string.Empty;
          // A missing property leaves the list empty, and every plugin then runs.
          if(item.Properties[CSEC_PROP_QAS_PLUGINLIST] != null)
          {
            strPlugListOnMsg = item.Properties[CSEC_PROP_QAS_PLUGINLIST].ToString();
          }
					StringBuilder strProcessedPlugList = new StringBuilder(strPlugListOnMsg);


					// now call plugins to process items...
					Trace.WriteLine(string.Format("ProcessMessage: plugins that already processed the message[{0}], calling plugins...",
						strPlugListOnMsg == null ? string.Empty : strPlugListOnMsg), _cat);
					for(int j = 0; j < _pluginslist.Count; ++j)
					{
						PluginContext plugcont = (PluginContext)_pluginslist[j];

						// Plugin IDs are matched as whole "ID;" entries of the stored list; a
						// plugin found there is skipped, so an item that is retried does not reach
						// it twice.
						if( ((";" + strPlugListOnMsg).IndexOf( ";" + Convert.ToString( plugcont.pluginData.PluginID, 10 ) + ";") >= 0 ) && ( strPlugListOnMsg.Length > 0 ))
						{
              Trace.WriteLine(string.Format("ProcessMessage: plugin[{0}] already processed the message, skipping...", 
                plugcont.pluginData.StartupObject), _cat);
							continue;
						}

            IPlugin plugin    = plugcont.plugin;

						try
						{
              PluginFlags  flags = 0;

							// call process message...
              if(!plugin.ProcessItem(item, hashInfringingRules, ref flags))
								throw new ApplicationException(string.Format( "plugin [{0}] failed to process item", 
									plugin.GetType()));

							// Update the plugins processed list
							strProcessedPlugList.AppendFormat("{0};", plugcont.pluginData.PluginID);

              // The list is written back to the item after each successful plugin, so it already
              // includes that plugin when AbortTrans receives the item's properties.
              item.Properties[CSEC_PROP_QAS_PLUGINLIST] = strProcessedPlugList.ToString();

							// Control now by TPR property
							if(((int)flags & (int)PluginFlags.TPR) == (int)PluginFlags.TPR)
							{
								// Done with plugins and stopping
								Trace.WriteLine(string.Format("ProcessMessage: plugin[{0}] requested stop", plugin.GetType())	, _cat);
								// If a plugin sets the TPR flag, the remaining plugins are not
								// called, and the transaction is still committed.
								break;
							}
						}
						catch(Exception pluginexp)
						{
							// A false return value or an exception from the plugin is wrapped
							// here, which aborts the transaction for the whole item.
							throw new ApplicationException(string.Format("plugin [{0}] threw an exception [{1}]", 
								plugin.GetType(), pluginexp));

						}
					}

					Trace.WriteLine(string.Format("ProcessMessage: finished processing"), _cat);

					// dispose infringing rules
					foreach(IRule rule2 in hashInfringingRules.Values)
					{
						// Closes the per-call rule copies; the cached rules themselves are
						// disposed only when the cache is cleared.
						rule2.Close();
					}
					hashInfringingRules.Clear();


					Trace.WriteLine(string.Format("ProcessMessage: commiting transaction..."), _cat);

					// bSuccess is set only after the commit returns, so a failed commit leaves it
					// unset and leads to an abort.
					proccont.CommitTrans();
					proccont.bSuccess	= true;

					// A successful commit resets the shared throttle, so later failures are logged
					// again.
					Trace.WriteLine(string.Format("ProcessMessage: trans commited"), _cat);

					
					// clear out exceptions...
					Interlocked.Exchange(ref _iExceptionCount, 0);

				} // try
				catch(Exception exProcess)
				{
					Trace.WriteLine("ERROR: ProcessMessage: "+exProcess, _cat);

					// try to abort msmq transaction
					try
					{
						Trace.WriteLine(string.Format("ProcessMessage: aborting MSMQ transaction..."), _cat);
						// A failure while aborting is only traced, so it cannot stop the failure
						// count and log below.
						proccont.bSuccess	= false;
						proccont.AbortTrans(item != null ? item.Properties : new Hashtable());
						Trace.WriteLine(string.Format("ProcessMessage: aborting MSMQ transaction...ok"), _cat);
					}
					catch(Exception exAbortTrans)
					{
						Trace.WriteLine("ERROR: ProcessMessage: failed to abort MSMQ transaction: "+exAbortTrans, _cat);
					}

					int	iExc	= Interlocked.Increment(ref _iExceptionCount);
					if(iExc < _iMaxExceptionsLog)
            _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.PluginProcessingFailed, exProcess));
					else if(iExc == _iMaxExceptionsLog)
            _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));

					foreach(IRule rule3 in hashInfringingRules.Values)
						rule3.Close();
					hashInfringingRules.Clear();
				}

				finally
				{
					// The stop lock is released on every path once it has been acquired.
					_stoplock.ReleaseReaderLock();
				}

			} // try
			catch(Exception exStopLock)
			{
				// Reached on a stop-lock timeout or any other error not handled above; it is only
				// traced and never logged through the host.
				Trace.WriteLine(string.Format("ERROR: ProcessMessage, AcquireReaderLock[{0}]", exStopLock), _cat);
			}
		} // ProcessMessage



		private string ValidateUnicodeString(string s) 
		{			
			StringBuilder strBuild = new StringBuilder(s.Length); 			
			for(int i = 0, iSize = s.Length; i < iSize; i++)             
			{ 				
				char ch = s[i];				

				// High surrogate must be followed by low surrogate                 
				if(ch >= 0xD800 && ch <= 0xDBFF) 
				{ 					
					// A high surrogate at the end of the string, or one not followed by a low
					// surrogate, becomes a space.
					if(i + 1 < iSize) 					
					{ 						
						if(s[i + 1] < 0xDC00 || s[i + 1] > 0xDFFF)
							ch = ' ';                     
					} 
					else 						
						ch = ' '; 				

				} 
				// Allow valid range of 0x0020 to 0xFFFD. 				
				else if(ch < 0x0020 && ch != 0x0009 && ch != 0x000D && ch != 0x000A) 
					ch = ' ';
				// Low surrogate must not proceed high surrogate 
				else if(ch >= 0xDC00 && ch <= 0xDFFF) 
				{
					// A low surrogate at the start of the string, or one not preceded by a high
					// surrogate, becomes a space.
					if(i > 0) 
					{ 						
						if(s[i - 1] < 0xD800 || s[i - 1] > 0xDBFF)
							ch = ' ';                     
					} 
					else 						
						ch = ' '; 					
				} 
				else if(ch == 0xFFFF || ch == 0xFFFE) 
					ch = ' ';				
				else if(ch >= 0xFDD0 && ch <= 0xFDEF) 
					ch = ' ';

				strBuild.Append(ch); 
			}

			return strBuild.ToString();
		} // ValidateUnicodeString

		// 
		// threat/infringing rule cache
		//
		private static int	_iUSN	= -1;
		/// <summary>
		/// Maps an infringed rule ID to its CachedRule; entries are added by cache misses and
		/// removed only when the USN changes.
		/// </summary>
		private static Hashtable _hashRules		= new Hashtable();
		/// <summary>
		/// Guards _hashRules and _iUSN: a writer lock for clearing and for inserting on a miss,
		/// reader locks for lookups.
		/// </summary>
		private static ReaderWriterLock	_cacheLock	= new ReaderWriterLock();

	} // CoordinatorThread
}
