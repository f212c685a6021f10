/*
 * Processes one quarantined message per call to ProcessMessage, which takes a ProcessContext,
 * opens its transaction, builds an Item from the message's property bag and parses the item's
 * threat report XML. Rules named by the report are looked up in a static cache shared by all
 * instances, guarded by a ReaderWriterLock and emptied whenever the value read through
 * GetDBValue(1) changes. Each plugin in the shared list that the item's plugin-list property does
 * not already name gets the item and per-message rule copies, and its ID is then appended to that
 * property. Success commits the transaction and resets the shared error counter; any failure
 * aborts it, and failures are logged to the host only up to a fixed count.
 */
namespace SelraNix.ML.QAS
{
    using System;
    using System.Text;
    using System.Collections;
    using System.Threading;
    using System.Diagnostics;
    using System.IO;
    using global::ML.Svc;
    using MEC;
    using MEC.QAS;
    using MEC.ConfigurationServices;
    using SelraNix.ML.MiddleMan;

	/// <summary>
	/// The rule cache, its lock and the failure counter are static and shared by every instance;
	/// the locks, plugin list, stop event and host come in through the constructor.
	/// </summary>
	internal class CoordinatorThread
	{
      /// <summary>
      /// Count of failures across all instances since the last committed message, changed only
      /// through Interlocked. With _iMaxExceptionsLog at 5, failures 1 to 4 log their own
      /// exception, the 5th logs LoggingStopped, and later ones log nothing until a commit resets
      /// it to 0.
      /// </summary>
      protected static int _iExceptionCount = 0;
      protected const int _iMaxExceptionsLog = 5;
      private const string _cat = "QAS Coordinator";
      private const string _plugname = "QAS.Coordinator";
      
      /// <summary>
      /// Item property holding the plugins that already handled the message, as decimal IDs each
      /// followed by a semicolon, for example "3;7;".
      /// </summary>
      private static string CSEC_PROP_QAS_PLUGINLIST = ItemSchema.PROP_NAMESPACE + "qas/pluginlist";

      /// <summary> cache data to restore cache for the first message after reload and update on change
      /// </summary>
      private static int _iUSN = -1;
      /// <summary>
      /// Maps infringed rule ID to CachedRule; read under _cacheLock's reader lock and changed only
      /// while its writer lock is held.
      /// </summary>
      private static Hashtable _hashRules = new Hashtable();
      private static ReaderWriterLock _cacheLock = new ReaderWriterLock();

      //members
      protected Coordinator _coordinator = null;
      /// <summary>
      /// Held as a reader for the whole of one message's processing, so a holder of its writer lock
      /// waits until messages in progress finish.
      /// </summary>
      protected ReaderWriterLock _stoplock = null;
      protected ReaderWriterLock _pluginlock = null;
      protected ArrayList _pluginslist = null;
      protected Item _item = null;
      protected ManualResetEvent _evStop = null;
      protected IServiceHost _host;

      public CoordinatorThread(Coordinator coord,
         ReaderWriterLock StopLock,
         ReaderWriterLock pluginLock,
         ArrayList PluginsList,
         ManualResetEvent ev,
         IServiceHost host)
      {
         _coordinator = coord;
         _pluginslist = PluginsList;
         _stoplock = StopLock;
         _pluginlock = pluginLock;
         _evStop = ev;
         _host = host;
      } // CoordinatorThread

      public void ProcessMessage(object objContext)
      {         
         Trace.WriteLine("ProcessMessage: >>", _cat);
         
         //handling a stop in progress
         if (_evStop.WaitOne(0, false))
         {
            Trace.WriteLine("ProcessMessage: stop signaled, exiting", _cat);
            return;
         }

         ProcessContext context = objContext as ProcessContext;
         if (context == null)
         {
            Trace.WriteLine(string.Format("ERROR: ProcessMessage: context type is wrong[{0}]", objContext != null ? objContext.GetType() : null), _cat);

            //all the message is corrupt: log the exception only at fixed interval            
            int iExcept = Interlocked.Increment(ref _iExceptionCount);
            // Interlocked.Increment gives each failing thread a distinct count, so exactly one
            // thread logs LoggingStopped when the count reaches the limit; the same throttling is
            // used for every failure below.
            if (iExcept < _iMaxExceptionsLog)
               _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.MiddleManObjectCorrupt));            
            else if (iExcept == _iMaxExceptionsLog)
               _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));
            return;
         }

         Trace.WriteLine("ProcessMessage: querying for IMiddleManRxMessage...", _cat);
         if (context.Message == null)
         {
            Trace.WriteLine(string.Format("ERROR: ProcessMessage: item's type is wrong[{0}]", "null"), _cat);

            //all the message is corrupt: log the exception only at fixed interval
            int iExcept = Interlocked.Increment(ref _iExceptionCount);            
            if (iExcept < _iMaxExceptionsLog)
               _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.MiddleManObjectCorrupt));            
            else if (iExcept == _iMaxExceptionsLog)
               _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));
            return;
         }

         Trace.WriteLine("ProcessMessage: acquiring reader lock...", _cat);
         try
         {
            // If the lock is not granted within one second, the exception goes to the outermost
            // catch, which only traces it; no transaction is begun and bSuccess is not set.
            _stoplock.AcquireReaderLock(TimeSpan.FromSeconds(1));
            try
            {  // acquire reader lock to be able to release
               Item item = null;
               // local hashtable to store current rule set
               Hashtable hashRules = new Hashtable();
               try
               {
                  if (context.bSubmitToFailed)
                     Trace.WriteLine("ProcessMessage: normal item...", _cat);
                  else
                     Trace.WriteLine("ProcessMessage: previously failed item...", _cat);

                  //
                  //create m/m transaction
                  //
                  context.BeginTrans();
                  Trace.WriteLine("ProcessMessage: transaction started", _cat);

                  // MIDDLEMAN: get a reference to the enumerator
                  SelraNix.ML.MiddleMan.IMiddleManPropertyBagEnum enumprop = context.Message as SelraNix.ML.MiddleMan.IMiddleManPropertyBagEnum;

                  //
                  // create the item from the middleman object on the top
                  //
                  item = new Item(enumprop);
                  
                  Trace.WriteLine(string.Format("ProcessMessage: message-id[{0}]", item.Properties[ItemSchema.PROPID_ItemMessageId]), _cat);
                  
                  ConfigurationService cs = ConfigurationService.CreateInstance();
                  // The value is unboxed with an int cast, so GetDBValue(1) must return a boxed
                  // int or this throws and the message is aborted.
                  int iUSN = (int)cs.GetDBValue(1);
                  // USN changed?
                  if ((iUSN != _iUSN) || (iUSN == -1))
                  {
                     Trace.WriteLine("ProcessMessage: usn changed, clearing cache...", _cat);
                     try
                     {
                        // perform write lock
                        _cacheLock.AcquireWriterLock(-1);
                        
                        // dispose old rules
                        foreach (IDisposable rule in _hashRules.Values)
                        {
                           if (rule != null) rule.Dispose();
                        }
                        _hashRules.Clear();
                        _iUSN = iUSN;  // fix the last usn
                        
                        Trace.WriteLine("ProcessMessage: cache cleaned", _cat);
                     }
                     finally
                     {
                        _cacheLock.ReleaseWriterLock();
                     }
                  }

                  // get the threat report
                  string strThreatReport = (string)item.Properties[ItemSchema.PROPID_ItemThreatReport];

                  //
                  // load the threat report to the xml
                  //
                  
                  Trace.WriteLine("ProcessMessage: loading threat report...", _cat);
                  ThreatReport threatreport = new ThreatReport();
                  // The report is sanitized first so characters that break the XML reader do not
                  // make ReadXml fail; traces still show the original string.
                  StringReader reader = new StringReader(ValidateUnicodeString(strThreatReport));
                  try
                  {
                     threatreport.ReadXml(reader);
                  }
                  catch (Exception e)
                  {
                     Trace.WriteLine(string.Format("ERROR: failed to load threat report[{0}], exception[{1}]", strThreatReport, e.Message), _cat);
                     
                     //m/s message is not OK, log exception at fixed intevals
                     int iExcept = Interlocked.Increment(ref _iExceptionCount);                     
                     if (iExcept < _iMaxExceptionsLog)
                        _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.PropertyDataCorrupt, e));
                     else if (iExcept == _iMaxExceptionsLog)
                        _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));
                     
                     // Rethrown so the outer catch aborts the transaction.
                     throw;
                  }
                  
                  // A quarantined item must name at least one infringed rule; an empty report
                  // aborts the transaction like any other failure.
                  if (threatreport.threat.Count == 0)
                  {
                     Trace.WriteLine(string.Format("ERROR: ProcessMessage: NO infringed rules are set -> angel in hell[{0}]"
                                                   , strThreatReport), _cat);
                     throw new ApplicationException("An item without infringed rules found in quarantine");
                  }
                  
                  //
                  // loading rules
                  //

                  Trace.WriteLine("ProcessMessage: loading infringed rules...", _cat);
                  // The cookie records the reader lock given up by UpgradeToWriterLock, so the
                  // finally can downgrade back to a reader lock before releasing it. The upgrade
                  // happens at most once per message, on the first cache miss; the
                  // IsWriterLockHeld test stops a second upgrade from overwriting the cookie.
                  LockCookie lc = new LockCookie();
                  try
                  {
                     // perform read lock                  
                     _cacheLock.AcquireReaderLock(-1);
                     foreach (ThreatReport.threatRow threat in threatreport.threat)
                     {
                        Trace.WriteLine(string.Format("ProcessMessage: loading rule from cache[{0}]...", threat.threatinfringedruleid), _cat);
                        CachedRule cachedrule = (CachedRule)_hashRules[threat.threatinfringedruleid];
                        if (cachedrule == null)
                        {
                           Trace.WriteLine("ProcessMessage: cache miss, using config...", _cat);
                           IRule rule = cs.Read(threat.threatinfringedruleid);
                           
                           // UpgradeToWriterLock releases the reader lock before taking the writer
                           // lock, so other threads may touch the cache between the two.
                           if (!_cacheLock.IsWriterLockHeld)
                              lc = _cacheLock.UpgradeToWriterLock(-1);
                           cachedrule = (CachedRule)_hashRules[threat.threatinfringedruleid];
                           if (cachedrule == null)
                              cachedrule = new CachedRule(rule);
                           _hashRules[threat.threatinfringedruleid] = cachedrule;
                           
                           // The configuration rule is closed once wrapped, so the cache keeps
                           // only the CachedRule built from it.
                           rule.Close();
                        }
                        Trace.WriteLine("ProcessMessage: rule retrieved...", _cat);
                        // Each message gets its own CachedRule copy built from the cached one,
                        // keyed by rule ID; plugins receive these copies, and they are closed
                        // after the plugin loop while the cached entries remain.
                        hashRules[threat.threatinfringedruleid] = new CachedRule(cachedrule);
                     }
                  }
                  catch (Exception e)
                  {
                     Trace.WriteLine("ERROR: ProcessMessage: failed to load rule["
                                     + strThreatReport + "], err[" + e.Message + "]", _cat);
                     
                     //probably m/s is not OK, log exception at fixed interval
                     int iExcept = Interlocked.Increment(ref _iExceptionCount);                     
                     if (iExcept < _iMaxExceptionsLog)
                        _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.PropertyDataCorrupt, e));
                     else if (iExcept == _iMaxExceptionsLog)
                        _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));
                     
                     throw;
                  }
                  finally
                  {
                     // After an upgrade the thread holds the writer lock rather than a reader
                     // lock, so it must downgrade first; ReleaseReaderLock then releases the
                     // restored reader lock.
                     if (_cacheLock.IsWriterLockHeld)
                     {
                        _cacheLock.DowngradeFromWriterLock(ref lc);
                     }
                     _cacheLock.ReleaseReaderLock();
                  }

                  // set the plugins that already processed this item
                  string strAlreadyProcessed = string.Empty;
                  if (item.Properties[CSEC_PROP_QAS_PLUGINLIST] != null)
                     strAlreadyProcessed = item.Properties[CSEC_PROP_QAS_PLUGINLIST].ToString();
                  StringBuilder strbuilder = new StringBuilder(strAlreadyProcessed);
                  Trace.WriteLine(string.Format("ProcessMessage: plugins that already processed the message[{0}], calling plugins...", strAlreadyProcessed), _cat);
                  
                  for (int ii = 0; ii < _pluginslist.Count; ii++)
                  {
                     PluginContext plugcontext = (PluginContext)_pluginslist[ii];
                     // Skips a plugin when its PluginID is a whole "ID;" entry of the stored
                     // list; with an empty list nothing is skipped.
                     if ((";" + strAlreadyProcessed).IndexOf(";" + System.Convert.ToString(plugcontext.pluginData.PluginID, 10) + ";") >= 0
                        && strAlreadyProcessed.Length > 0)
                     {
                        Trace.WriteLine(string.Format("ProcessMessage: plugin[{0}] already processed the message, skipping...",
                                                      plugcontext.pluginData.StartupObject), _cat);
                     }
                     else
                     {
                        IPlugin plugin = plugcontext.plugin;
                        try
                        {
                           //let the plugin do all its work
                           PluginFlags flagPlugin = (PluginFlags)0;
                           // Plugins start with no flags set; a false return is turned into an
                           // exception so the whole message is rolled back.
                           if (!plugin.ProcessItem(item, hashRules, ref flagPlugin))
                              throw new ApplicationException(string.Format("plugin [{0}] failed to process item", plugin.GetType()));

                           // store that this plugin is was aleardy proecessed
                           strbuilder.AppendFormat("{0};", plugcontext.pluginData.PluginID);
                           // The property is rewritten after every plugin that succeeds, so it
                           // names all finished plugins when a later plugin fails and AbortTrans
                           // receives item.Properties.
                           item.Properties[CSEC_PROP_QAS_PLUGINLIST] = strbuilder.ToString();

                           //update status depending on flags retrurned
                           if ((flagPlugin & PluginFlags.STOP_PROCESSING) == PluginFlags.STOP_PROCESSING)
                           {
                              Trace.WriteLine(string.Format("ProcessMessage: plugin[{0}] requested stop"
                                                            , plugin.GetType()), _cat);
                              // STOP_PROCESSING skips the remaining plugins, but the message is
                              // still committed.
                              break;
                           }
                        }
                        catch (Exception e)
                        {
                           // Any plugin failure, including the false return above, becomes an
                           // ApplicationException naming the plugin type, which the catch below
                           // handles by aborting.
                           throw new ApplicationException(string.Format("plugin [{0}] threw an exception [{1}]", plugin.GetType(), e.Message));
                        }
                     }
                  }
                  Trace.WriteLine("ProcessMessage: finished processing", _cat);
                  
                  //clean up, dispose rules. This needed to prevent leaking of memory
                  foreach (IRule rule in hashRules.Values)
                     rule.Close();

                  // The per-message rule copies are closed before the commit.
                  Trace.WriteLine("ProcessMessage: commiting transaction...", _cat);
                  context.CommitTrans();
                  context.bSuccess = true;
                  Trace.WriteLine("ProcessMessage: trans commited", _cat);
                  // Only a committed message resets the failure counter, so detailed logging
                  // resumes after any success.
                  Interlocked.Exchange(ref _iExceptionCount, 0);
               }
               catch (Exception e)
               {
                  Trace.WriteLine("ERROR: ProcessMessage: " + e.Message, _cat);                  
                  // Abort the inprepare transaction
                  try
                  {
                     Trace.WriteLine("ProcessMessage: aborting MSMQ transaction...", _cat);
                     // bSuccess is cleared before the abort so it stays false even if AbortTrans
                     // throws.
                     context.bSuccess = false;
                     context.AbortTrans(item != null ? item.Properties : new Hashtable());
                     Trace.WriteLine("ProcessMessage: aborting MSMQ transaction...ok", _cat);
                  }
                  catch (Exception eabort)
                  {
                     // A failed abort is only traced; the original error is still counted and
                     // logged below.
                     Trace.WriteLine(string.Format("ERROR: ProcessMessage: failed to abort MSMQ transaction: {0}", eabort.Message), _cat);
                  }
                  
                  //probably m/s is not OK, log exception at fixed interval
                  int iExcept = Interlocked.Increment(ref _iExceptionCount);                  
                  if (iExcept < _iMaxExceptionsLog)
                     _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.PluginProcessingFailed, e));
                  else if (iExcept == _iMaxExceptionsLog)
                     _host.LogException(_plugname, new CoordinatorException(CoordinatorErrorsEnum.LoggingStopped));

                  foreach (IRule rule in hashRules.Values)
                     rule.Close();
               }
            }
            finally
            {
               // Always released, since the reader lock was granted before this try was entered.
               _stoplock.ReleaseReaderLock();
            }
         }
         catch (Exception e)
         {
            Trace.WriteLine(string.Format("ERROR: ProcessMessage, AcquireReaderLock[{0}]", e.Message), _cat);
         }
      } // ProcessMessage

      private string ValidateUnicodeString(string s)
      {
         // This function is required to work around a possible compatibility issue
         // between the .NET CLR (C#) and Java used in HTTPS. The same issue is present
         // in all of other ICAP's but with .NET this had to be included as it can
         // break the XML serializer.
         
         StringBuilder stringBuilder = new StringBuilder(s.Length);
         for (int index = 0, length = s.Length; index < length; index++)
         {
            char nextChr = s[index];
         
            // Check for High Surrogate:
            if ((nextChr >= 0xD800) && (nextChr <= 0xDBFF))
            {
               // A high surrogate counts as paired only when the next char is a low surrogate; at
               // the end of the string or before any other char it becomes a space.
               if (index + 1 < s.Length)
               {
                  // Check for Low Surrogate:
                  if ((s[index + 1] < 0xDC00) || (s[index + 1] > 0xDFFF))
                  {
                     // High Surrogate not followed by a 
                     // valid Low Surrogate.
                     nextChr = ' ';
                  }
               }
               else
               {
                  // High surrogate as the last character of the string.
                  nextChr = ' ';
               }
            }
            // Allow certain control characters:
            else if ((nextChr < 0x20) && (nextChr != 0x9) && (nextChr != 0xA) && (nextChr != 0xD))
            {
               // Replace with a space.
               nextChr = ' ';
            }
            // Check for Low Surrogate:
            else if ((nextChr >= 0xDC00) && (nextChr <= 0xDFFF))
            {
               // A low surrogate is checked against the char before it in s, not in the output
               // being built.
               if (index > 0)
               {
                  // Check for High Surrogate:
                  if ((s[index - 1] < 0xD800) || (s[index - 1] > 0xDBFF))
                  {
                     // Low Surrogate not preceded by a valid High Surrogate.
                     nextChr = ' ';
                  }
               }
               else
               {
                  // Low Surrogate as the first character in the string.
                  nextChr = ' ';
               }
            }
            // Check for invalid characters:
            else if ((nextChr == 0xFFFF) || (nextChr == 0xFFFE))
            {
               nextChr = ' ';
            }
            else if ((nextChr >= 0xFDD0) && (nextChr <= 0xFDEF))
            {
               nextChr = ' ';
            }
            
            // Exactly one char is appended per input char, so the result has the same length as s.
            stringBuilder.Append(nextChr);
         }
         
         return stringBuilder.ToString();
      } // ValidateUnicodeString
	} // CoordinatorThread
} // SelraNix.ML.QAS
