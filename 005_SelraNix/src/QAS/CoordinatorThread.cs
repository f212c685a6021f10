/*
 * Runs one queued message per call through the plugin chain inside a transaction. It first checks
 * the shared stop event and the context, then takes a reader lock on the stop lock and opens the
 * transaction. While the item's action bitmasks are nonzero, it passes the item to each plugin in
 * list order. It then tests the final bitmasks against each plugin ID and throws on any hit, so a
 * failure aborts the transaction and a clean run commits it. A static counter shared by all
 * instances limits how many failures reach the host log.
 */
using System;
using System.Diagnostics;
using System.Collections;

using System.Threading;
using Microsoft.Win32;
using System.Xml.XPath;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using MEC;
using ML.Svc;

namespace QAS
{
    internal class CoordinatorThread
    {
        #region Attributes
        /// <summary>
        /// Caps host logging of failures. Counts 1 to 4 log the real error, count 5 logs a single
        /// LoggingStopped notice, and higher counts log nothing until a successful commit resets
        /// the counter to 0.
        /// </summary>
        protected const int _iMaxExceptionsLog = 5;
        /// <summary>
        /// Static, so every instance and thread shares it, which is why it is changed only through
        /// Interlocked.
        /// </summary>
        protected static int _iExceptionCount = 0;
        private const string _cat = "AntispamQASC";
        private const string _plugname = "AntispamQASC";
        protected ArrayList _pluginslist = null;
        /// <summary>
        /// Each message is processed while holding a reader lock on this object, so a thread
        /// holding its writer lock keeps processing from starting.
        /// </summary>
        protected ReaderWriterLock _stoplock = null;
        protected SelraNix.ML.QAS.Coordinator _coordinator = null;
        protected Item _item;

        /// <summary>
        /// Indicates to all thread instances to stop
        /// </summary>
        protected ManualResetEvent _evStop = null;
        private static Hashtable _hashRules = new Hashtable();
        protected IServiceHost _svcHost;
        private static ReaderWriterLock _cacheLock = new ReaderWriterLock();

        #endregion
        #region Construction 

        /// <summary>
        /// Stores the references it is given; the plugin list is the caller's ArrayList, so later
        /// changes to it are seen by this instance.
        /// </summary>
        public CoordinatorThread(SelraNix.ML.QAS.Coordinator coord,
                                 ReaderWriterLock StopLock,
                                 ReaderWriterLock pluginLock,
                                 ArrayList PluginsList,
                                 ManualResetEvent ev,
                                 IServiceHost host)
        {
            _coordinator = coord;
            _pluginslist = PluginsList;
            _stoplock = StopLock;
            _evStop = ev;
            _svcHost = host;
        }

        #endregion
        #region Thread function

        /// <summary>
        /// Takes an untyped object so it can serve as a thread callback; it returns nothing and
        /// reports its outcome only through the transaction and msg.bSuccess.
        /// </summary>
        public void ProcessMessage(Object objContext)
        {
            Trace.WriteLine("ProcessMessage: >>", _cat);

            // A zero timeout polls the event without blocking; once stop is signaled, the message
            // is returned untouched and no transaction is opened.
            if (_evStop.WaitOne(0, false))
            {
                Trace.WriteLine("ProcessMessage: stop signaled, exiting", _cat);
                return;
            }

            // The as-cast gives null both for a null context and for a context of another type,
            // and both go down the same error path.
            SelraNix.ML.QAS.ProcessContext msg = objContext as SelraNix.ML.QAS.ProcessContext;
            if (msg == null)
            {
                Trace.WriteLine(string.Format("ERROR: ProcessMessage: context type is wrong[{0}]", objContext == null ? (object)"null" : objContext.GetType()), _cat);
                // A bad context counts toward the shared failure cap, but nothing is aborted
                // because no transaction exists yet.
                int iCount = Interlocked.Increment(ref _iExceptionCount);

                if (iCount < _iMaxExceptionsLog)
                    _svcHost.LogException(_cat, new SelraNix.ML.QAS.CoordinatorException(SelraNix.ML.QAS.CoordinatorErrorsEnum.MiddleManObjectCorrupt));
                else if (iCount == _iMaxExceptionsLog)
                    _svcHost.LogException(_cat, new SelraNix.ML.QAS.CoordinatorException(SelraNix.ML.QAS.CoordinatorErrorsEnum.LoggingStopped));

                return;
            }

            Trace.WriteLine("ProcessMessage: querying for IMiddleManRxMessage...", _cat);
            LANDETRO.ML.MiddleMan.IMiddleManPropertyBagEnum prop = null;

            // A missing payload is handled like a bad context: traced, counted and logged within
            // the cap, with no transaction.
            if (msg.Message == null)
            {
                Trace.WriteLine(string.Format("ERROR: ProcessMessage: item's type is wrong[{0}]", "null"), _cat);
                int iCount = Interlocked.Increment(ref _iExceptionCount);

                if (iCount < _iMaxExceptionsLog)
                    _svcHost.LogException(_cat, new SelraNix.ML.QAS.CoordinatorException(SelraNix.ML.QAS.CoordinatorErrorsEnum.MiddleManObjectCorrupt));
                else if (iCount == _iMaxExceptionsLog)
                    _svcHost.LogException(_cat, new SelraNix.ML.QAS.CoordinatorException(SelraNix.ML.QAS.CoordinatorErrorsEnum.LoggingStopped));

                return;
            }

            Trace.WriteLine("ProcessMessage: acquiring reader lock...", _cat);
            Item mItem = null;

            try
            {
                // On timeout ReaderWriterLock throws, and control jumps to the outer catch, which
                // only traces. No transaction is opened, the counter is untouched, and the finally
                // that releases the lock is never entered.
                _stoplock.AcquireReaderLock(TimeSpan.FromSeconds(1));

                try
                {
                    if (msg.bSubmitToFailed)
                        Trace.WriteLine("ProcessMessage: normal item...", _cat);
                    else
                        Trace.WriteLine("ProcessMessage: previously failed item...", _cat);

                    // The transaction starts before the Item is built, so any later failure,
                    // including in the Item constructor, reaches the catch that aborts it.
                    msg.BeginTrans();
                    Trace.WriteLine("ProcessMessage: transaction started", _cat);

                    // If Message does not implement this interface, prop is null and that null is
                    // passed to the Item constructor.
                    prop = msg.Message as LANDETRO.ML.MiddleMan.IMiddleManPropertyBagEnum;

                    mItem = new Item(prop);

                    Trace.WriteLine(string.Format("ProcessMessage: message-id[{0}]", mItem.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]), _cat);

                    // Bitmask whose bits are tested against plugin IDs after the plugins run. It
                    // stays 0 when the property is absent.
                    int actionsFlag = 0;
                    // "Global actions" (Item level actions) can only be executed if the value of this property is True
                    bool globalActionTriggered;
                    int globalActionsFlag = 0;

                    if (mItem.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] != null)
                    {
                        actionsFlag = Convert.ToInt32(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
                        Trace.WriteLine("Current actions flag: " + actionsFlag.ToString(), _cat);
                    }

                    // Convert.ToBoolean(null) is false and Convert.ToInt32(null) is 0, so a
                    // missing trigger or mask property means no global actions.
                    globalActionTriggered = Convert.ToBoolean(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION]);
                    globalActionsFlag = 0;
                    if (globalActionTriggered)
                    {
                        Trace.WriteLine("Global actions were triggered", _cat);
                        globalActionsFlag = Convert.ToInt32(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_GLOBAL_ACTION]);
                        Trace.WriteLine("Global actions flag: " + globalActionsFlag.ToString(), _cat);
                    }

                    // Plugins run only if some action bit is set. Otherwise the transaction is
                    // committed straight away.
                    if (actionsFlag > 0 || globalActionsFlag > 0)
                    {
                        SelraNix.ML.QAS.IPlugin plug = null;
                        bool bErrors = false;

                        // Plugins run in list order and share the same Item, so each sees the
                        // property changes made by the ones before it.
                        for (int i = 0; i < _pluginslist.Count; i++)
                        {
                            SelraNix.ML.QAS.PluginContext info = (SelraNix.ML.QAS.PluginContext)(_pluginslist[i]);

                            if (info.plugin == null)
                            {
                                Trace.WriteLine(string.Format("ERROR: Plugin[{0}] Id[{1}] cannot process any messages...", info.pluginData.StartupObject, info.pluginData.PluginID), _cat);
                                continue;
                            }

                            Trace.WriteLine(string.Format("ProcessMessage: Plugin[{0}] Id[{1}] is going to process the message...", info.pluginData.StartupObject, info.pluginData.PluginID), _cat);

                            plug = info.plugin;

                            try
                            {
                                SelraNix.ML.QAS.PluginFlags flag = (SelraNix.ML.QAS.PluginFlags)0;

                                // A false return marks the item as failed but does not stop the
                                // loop; later plugins still run.
                                if (plug.ProcessItem(mItem, (Hashtable)null, ref flag) == false)
                                {
                                    bErrors = true;

                                    Trace.WriteLine(string.Format("ERROR: Process failed for plugin[{0}]", plug.GetType()), _cat);
                                }

                                // Re-read after each plugin only for tracing; the failure decision
                                // uses the values read again after the loop.
                                actionsFlag = Convert.ToInt32(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
                                Trace.WriteLine("Current actions flag: " + actionsFlag.ToString(), _cat);

                                // "Global actions" (Item level actions) can only be executed if the value of this property is True
                                globalActionTriggered = Convert.ToBoolean(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION]);
                                if (globalActionTriggered)
                                {
                                    globalActionsFlag = Convert.ToInt32(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_GLOBAL_ACTION]);
                                    Trace.WriteLine("Global actions triggered -> Global actions flag: " + globalActionsFlag.ToString(), _cat);
                                }

                                // A Stop flag skips the remaining plugins, but the bitmask check
                                // after the loop still runs and can still fail the item.
                                if ((flag & SelraNix.ML.QAS.PluginFlags.Stop) == SelraNix.ML.QAS.PluginFlags.Stop)
                                {
                                    Trace.WriteLine(string.Format("ProcessMessage: plugin[{0}] requested stop", plug.GetType()), _cat);
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Rethrown with only the plugin type and message text. This leaves
                                // the loop at once and reaches the catch that aborts the
                                // transaction.
                                throw new ApplicationException(string.Format("plugin [{0}] threw an exception [{1}]",
                                                            plug.GetType(),
                                                            ex.Message));
                            }
                        }
                        //check action state
                        actionsFlag = Convert.ToInt32(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION]);
                        Trace.WriteLine("Current actions flag (after traversing actions): " + actionsFlag.ToString(), _cat);

                        // "Global actions" (Item level actions) can only be executed if the value of this property is True
                        globalActionTriggered = Convert.ToBoolean(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION]);
                        // Reset so that a mask value read inside the loop does not count when the
                        // trigger is now false.
                        globalActionsFlag = 0;
                        if (globalActionTriggered)
                        {
                            Trace.WriteLine("Global actions were triggered", _cat);
                            globalActionsFlag = Convert.ToInt32(mItem.Properties[ItemSchema.MES_ACTIONS_PROP_GLOBAL_ACTION]);
                            Trace.WriteLine("Global actions flag: " + globalActionsFlag.ToString(), _cat);
                        }

                        //try to see if actionFlag was set for some action
                        for (int i = 0; i < _pluginslist.Count; i++)
                        {
                            // Every entry is checked, including those whose plugin instance is
                            // null and which were skipped above.
                            SelraNix.ML.QAS.PluginContext info = (SelraNix.ML.QAS.PluginContext)(_pluginslist[i]);

                            //Check if plugin has a value for this action and error was set for this action
                            if ((actionsFlag & info.pluginData.PluginID) == info.pluginData.PluginID)
                            {
                                bErrors = true;
                                Trace.WriteLine(string.Format("Item failed to be processed by pluginID [{0}] during Current actions", info.pluginData.PluginID), _cat);
                            }
                            // Global mask bits count only while the trigger property is true.
                            if ((globalActionTriggered) && ((globalActionsFlag & info.pluginData.PluginID) == info.pluginData.PluginID))
                            {
                                bErrors = true;
                                Trace.WriteLine(string.Format("Item failed to be processed by pluginID [{0}] during Global actions", info.pluginData.PluginID), _cat);
                            }
                        }

                        if (bErrors == true)
                        {
                            // Throwing sends control to the catch below, which aborts the
                            // transaction with the item's properties.
                            throw new ApplicationException(string.Format("Item with message-id[{0}] will be stored in the Recovery queue", mItem.Properties[ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID]));
                        }
                    }
                    else
                    {
                        Trace.WriteLine("ProcessMessage: No actions defined!", _cat);
                    }

                    Trace.WriteLine("ProcessMessage: finished processing", _cat);

                    Trace.WriteLine("ProcessMessage: commiting transaction...", _cat);
                    // bSuccess is set only after CommitTrans returns. If the commit throws, the
                    // catch sets it false and tries to abort.
                    msg.CommitTrans();
                    msg.bSuccess = true;
                    Trace.WriteLine("ProcessMessage: trans commited", _cat);

                    // A successful message resets the shared counter, so detailed failure logging
                    // starts again from count 1.
                    Interlocked.Exchange(ref _iExceptionCount, 0);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ERROR: ProcessMessage: " + e.Message, _cat);

                    //abort the MSMQ transaction (message will go back in the MSMQ incoming queue)
                    try
                    {
                        // Cleared before aborting, so it is false even if AbortTrans itself
                        // throws.
                        msg.bSuccess = false;
                        if (mItem != null)
                        {
                            Trace.WriteLine("ProcessMessage: aborting MSMQ transaction...", _cat);
                            // Passes the item's current properties, including changes made by
                            // plugins, along with the abort. Without an Item, an empty Hashtable
                            // is passed instead.
                            msg.AbortTrans(mItem.Properties);
                            Trace.WriteLine("ProcessMessage: aborting MSMQ transaction...ok", _cat);
                        }
                        else
                            msg.AbortTrans(new Hashtable());
                    }
                    catch (Exception eAbort)
                    {
                        // A failed abort is only traced; the original error is still counted and
                        // logged below.
                        Trace.WriteLine("ERROR: ProcessMessage: failed to abort MSMQ transaction: " + eAbort.Message, _cat);
                    }

                    // Each failure after the lock was taken counts toward the shared cap, whatever
                    // its cause.
                    int iCount = Interlocked.Increment(ref _iExceptionCount);

                    if (iCount < _iMaxExceptionsLog)
                        _svcHost.LogException(_cat, new SelraNix.ML.QAS.CoordinatorException(SelraNix.ML.QAS.CoordinatorErrorsEnum.PluginProcessingFailed, e));
                    else if (iCount == _iMaxExceptionsLog)
                        _svcHost.LogException(_cat, new SelraNix.ML.QAS.CoordinatorException(SelraNix.ML.QAS.CoordinatorErrorsEnum.LoggingStopped));
                }
                finally
                {
                    // Reached only after the lock was acquired, so every acquisition is matched by
                    // exactly one release.
                    _stoplock.ReleaseReaderLock();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("ERROR: ProcessMessage, AcquireReaderLock[{0}]", e.Message), _cat);
            }
        }

        #endregion
        private string ValidateUnicodeString(string s)
        {
            StringBuilder result = new StringBuilder(s.Length);
            for (int i = 0, c = s.Length; i < c; i++)
            {
                char w = s[i];
                // check if it's a HI surrogate and it doesn't already have a LO (since we want to process a HI first)
                if (w >= 0xD800 && w <= 0xDBFF)
                {
                    // check High & Next in HI
                    if (i + 1 < c)
                    {
                        // A high surrogate survives only when the next input character is a low
                        // surrogate; at the end of the string it is always replaced.
                        if (s[i + 1] < 0xDC00 || s[i + 1] > 0xDFFF) // not a LO
                            w = ' ';
                    }
                    else
                    {
                        // this is the only surrogate pair, but has no next & HI is still at end or missing LO
                        w = ' ';
                    }
                }
                // check for ASCII control characters in the range between 0-32 excluding tab, CRLF
                else if (w < ' ' && w != '\t' && w != '\r' && w != '\n')
                {
                    // Control characters below 0x20 are replaced, except tab, carriage return and
                    // line feed.
                    w = ' ';
                }
                // check if it's a lone LO surrogat
                else if (w >= 0xDC00 && w <= 0xDFFF)
                {
                    // check prev in HI & Cur in LO
                    if (i > 0)
                    {
                        // The previous character is read from the input, not the result. A high
                        // surrogate is kept whenever a low surrogate follows it, so both halves of
                        // a valid pair are kept.
                        if (s[i - 1] < 0xD800 || s[i - 1] > 0xDBFF) // not a HI
                            w = ' ';
                    }
                    else
                    {
                        // this is the only surrogate pair, but has no previous and LO is still first or missing HI
                        w = ' ';
                    }

                }
                else if (w == 0xFFFF || w == 0xFFFE) // illegal characters (this is primarily for IS but should work anywhere)
                {
                    // U+FFFE and U+FFFF are replaced.
                    w = ' ';
                }
                else if (w >= 0xFDD0 && w <= 0xFDEF) // noncharacters
                {
                    // The noncharacter block U+FDD0 to U+FDEF is replaced.
                    w = ' ';
                }
                // Exactly one character is appended per input character, so positions in the
                // result match positions in s.
                result.Append(w);
            }
            return result.ToString();
        }
    }
}
