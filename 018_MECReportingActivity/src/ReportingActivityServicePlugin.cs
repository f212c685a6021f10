/*
 * Hosts the reporting activity as a service plugin that drains a message queue with a pool of
 * background workers. Workers take turns waiting on the shared reader under a lock. Each message
 * is then handled inside a receive transaction: configuration is reloaded when it has changed, the
 * item goes to ReportingActivity, and the transaction is committed or aborted. Failed items have
 * their properties written back and are counted, a timer every ten minutes drains the recovery
 * reader through the same path, and the administrator is notified once when the count reaches a
 * configured limit. Errors put the plugin into a sixty-second sleep that pauses both workers and
 * recovery, and Init creates the workers that Start launches and Stop cancels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Runtime.Remoting;
using System.Threading;
using System.Timers;
using LANDETRO.ML.MiddleMan;
using MailEssentials.Configuration;
using MailEssentials.Logger;
using MailEssentials.NotificationServices;
using ML.Svc;
using Timer = System.Timers.Timer;

namespace MEC.ReportingActivity
{
    public class ReportingActivityServicePlugin : MarshalByRefObject, IServicePlugin
    {
        // logger
        private static readonly ILoggerEx Log = LogManager.GetLogger("ReportingActivity");

        /// <summary>
        /// Static locks, so configuration reloads and the over-limit notification are serialized
        /// across every plugin instance in the process.
        /// </summary>
        private static readonly object ConfigurationLock  = new object();
        private static readonly object ReportsNotWorkingLock  = new object();

        /// <summary>
        /// Filled by Init, started by Start and cancelled by Stop.
        /// </summary>
        private readonly List<BackgroundWorker> _workers          = new List<BackgroundWorker>();
        /// <summary>
        /// Held only while waiting on the queue, so one worker waits at a time while others process
        /// messages they already received.
        /// </summary>
        private readonly object                 _middlemanLock    = new object();
        private readonly ReportingActivity      _reportingActivity = new ReportingActivity();
        /// <summary>
        /// Given the same configuration as _reportingActivity; CheckConfiguration reloads when
        /// either of them reports it is unconfigured.
        /// </summary>
        private readonly HostResubmission _hostResubmission = new HostResubmission(null);
        private readonly RefreshContextHelper _refreshContext = new RefreshContextHelper();

        /// <summary>
        /// Set by Start; the recovery reader is drained by the timer and the main reader by the
        /// workers.
        /// </summary>
        private IMiddleManRxRecovery _middleManRxRecovery;
        private IMiddleManRx         _middleManRx;

        /// <summary>
        /// Last configuration applied to both components; compared with freshly loaded settings to
        /// skip unchanged reloads, and read for the enabled flag and the administrator address.
        /// </summary>
        private ReportingActivityConfiguration _activityConfiguration;

        internal RefreshContextHelper RefreshContext
        {
            get { return _refreshContext; }
        }

        // tune this in the config file
        private static int recoveryQueueItemLimit;
        /// <summary>
        /// Items written to recovery: raised only when a normal-queue item fails and lowered only
        /// when a recovery item succeeds, via Interlocked because workers and the timer change it
        /// concurrently.
        /// </summary>
        private static int recoveryQueueItemCount;

        // Pauses the Plugin
        private volatile bool _pluginAsleep;
        /// <summary>
        /// Time of the latest PutToSleep; each new error restarts the sleep window.
        /// </summary>
        private DateTime _sleepTime;

        /// <summary>
        /// Records the time and sets the flag under lock(this), the same lock IsAsleep uses, so the
        /// flag and time change together.
        /// </summary>
        private void PutToSleep()
        {
            lock (this)
            {
                this._sleepTime = DateTime.Now;
                if (!this._pluginAsleep)
                {
                    this._pluginAsleep = true;
                    Log.Info("Plugin entering sleep mode ...");
                }
            }
        }

        // This boolean ensures that only one notification is sent
        private static volatile bool reportsNotWorkingNotificationSent;

        /// <summary>
        /// Creates the shared recovery timer with a ten-minute interval that repeats, but leaves it
        /// stopped until Start.
        /// </summary>
        public ReportingActivityServicePlugin()
        {
            _pluginAsleep = false;
            msmqPollRecoveryQueueTimer = new Timer(TimeInterval);
            msmqPollRecoveryQueueTimer.Elapsed += new ElapsedEventHandler(MsmqPollRecoveryQueue);
            msmqPollRecoveryQueueTimer.AutoReset = true;
        }

        /// <summary>
        /// Tells callers whether to keep pausing. Once more than MaxSleep seconds have passed since
        /// the last PutToSleep it clears the flag and returns false; e.g. put to sleep at time T,
        /// it returns true until just past T plus 60 seconds.
        /// </summary>
        private bool IsAsleep()
        {
            lock (this)
            {
                if (!this._pluginAsleep)
                {
                    return false;
                }
                else
                {
                    var slept = ((DateTime.Now - _sleepTime).TotalSeconds > MaxSleep);
                    if (slept)
                    {
                        this._pluginAsleep = false;
                    }
                    return !slept;
                }
            }

        }

        #region Overrides of MarshalByRefObject

        /// <summary>
        /// Returning null gives the remoted object an unlimited lifetime, so it is not disconnected
        /// by lease expiry.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #endregion

        #region Implementation of IServicePlugin

        /// <summary>
        /// Loop run by each background worker until cancellation is requested. While asleep it
        /// rechecks the flag every second; otherwise it waits for a message and processes it after
        /// leaving the lock. A null message just loops back to the cancellation check, and any
        /// exception puts the plugin to sleep, which pauses every worker.
        /// </summary>
        private void MsmqWorkerProc(object sender, DoWorkEventArgs args)
        {
            var worker = (BackgroundWorker)sender;
            while (!worker.CancellationPending)
            {
                if (IsAsleep())
                {
                    Log.Info("Sleeping for 1000ms");
                    Thread.Sleep(1000);
                    continue;
                }

                try
                {
                    IMiddleManRxMessage msg;
                    lock (_middlemanLock)
                    {
                        Log.Info("Waiting for message ...");
                        msg = _middleManRx.StartWaitOnQueue();
                    }

                    if (msg == null)
                    {
                        continue;
                    }
                    ProcessQueueItem(msg);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception: {0}", ex);
                    this.PutToSleep();
                }
            }
        }

        private static Timer msmqPollRecoveryQueueTimer;

        /// <summary>
        /// Recovery timer interval in milliseconds (ten minutes); MaxSleep is in seconds.
        /// </summary>
        const int TimeInterval = 600000; 	//10 minutes
        const int MaxSleep = 60;

        /// <summary>
        /// Timer handler that resubmits recovery items through ProcessQueueItem. The timer is
        /// stopped while draining and the recovery reader is reset before reading. The loop ends on
        /// an empty reader, on Stop, or once an error has put the plugin to sleep, and the finally
        /// block restarts the timer unless Stop was called.
        /// </summary>
        private void MsmqPollRecoveryQueue(object sender, ElapsedEventArgs e)
        {
            var timer = (Timer) sender;
            Log.Info("MsmqPollRecoveryQueue() >>");
            Log.Info("Waking up recovery poll, trying to process recovery queue items");
            try
            {
                timer.Stop();

                _middleManRxRecovery.Reset();
                while (_stop != true)
                {
                    if (IsAsleep())
                    {
                        Log.Info("Plugin in sleep mode, recovery queue resubmitter stopping");
                        break;
                    }

                    var nextMessage = _middleManRxRecovery.GetNext();
                    if (nextMessage == null)
                    {
                        break;
                    }

                    var queueItem = new ReportingQueueItem
                                        {
                                            Message = nextMessage,
                                            Source = ReportingItemSource.RecoveryQueue
                                        };

                    ProcessQueueItem(queueItem);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception while processing recovery: {0}", ex);
                this.PutToSleep();
            }
            finally
            {
                if (timer.Enabled == false && !_stop)
                {
                    timer.Start();
                    Log.Info("Recovery Queue Timer was re-started...");
                }
                Log.Info("MsmqPollRecoveryQueue() <<");
            }
        }

        /// <summary>
        /// Accepts either a ReportingQueueItem from the recovery timer or a raw message from a
        /// worker; anything else is ignored. Configuration failures abort with 0 and return, and
        /// submission failures abort with 1. In both cases the SQL error numbers -2 and -1 are
        /// treated as a lost connection and put the plugin to sleep, while other SQL errors are
        /// only logged.
        /// </summary>
        private void ProcessQueueItem(object obj)
        {
            Log.Info("==========================================================");
            // default, may change if we are called from recovery poll below
            IMiddleManRxMessage msmqMessage = null;
            var msmqMessageSource = ReportingItemSource.NormalQueue;

            // are we called from the recovery poll or directly?
            var queueItem = obj as ReportingQueueItem;
            if (queueItem != null)
            {
                msmqMessage = queueItem.Message;
                msmqMessageSource = queueItem.Source;
            }
            else
            {
                msmqMessage = obj as IMiddleManRxMessage;
            }

            if (msmqMessage == null)
            {
                return;
            }

            // Every path below ends this transaction with a commit or an abort.
            msmqMessage.ReceiveTransBegin();

            try
            {
                // Check for reporting configuration changes
                CheckConfiguration();
            }
            catch (Exception ex)
            {
                msmqMessage.ReceiveTransAbort(0);

                Log.Error("Failed to apply configuration changes: {0}", ex);

                // Only an SqlException carried as the inner exception is inspected; a direct
                // SqlException is logged but causes no sleep.
                var sqlEx = ex.InnerException as SqlException;
                if (sqlEx != null)
                {
                    var num = sqlEx.Number;
                    if (num == -2 || num == -1)
                    {
                        Log.Info("Error due to loss of connection to sql server...sleeping...");
                        PutToSleep();
                    }
                    else
                    {
                        Log.Info("SQL Server error: {0}", sqlEx.Number);
                    }
                }
                return;
            }

            // When reporting is disabled the message is still committed, so it leaves the queue
            // without a report.
            try
            {
                // Reporting disabled?
                if (_activityConfiguration.IsEnabled == false)
                {
                    Log.Info("Reporting is not enabled.");
                }
                else
                {
                    SubmitQueueItem(msmqMessage, msmqMessageSource);
                }

                Log.Info("Removing message from queue");
                msmqMessage.ReceiveTransCommit();

                // A successful commit ends any sleep at once, without waiting out MaxSleep.
                _pluginAsleep = false;
            }
            catch (Exception ex)
            {
                msmqMessage.ReceiveTransAbort(1);

                Log.Error("Failed to submit message to reporting: {0}", ex);

                var sqlEx = ex.InnerException as SqlException;
                if (sqlEx != null)
                {
                    var num = sqlEx.Number;
                    if (num == -2 || num == -1)
                    {
                        Log.Info("Error due to loss of connection to sql server...sleeping...");
                        this.PutToSleep();
                    }
                    else
                    {
                        Log.Info("SQL Server error: {0}", sqlEx.Number);
                    }
                }
            }
        }

        /// <summary>
        /// Runs under the static ConfigurationLock before every item. It reloads settings only when
        /// the refresh context reports a change or either component is still unconfigured, and
        /// skips applying them when they equal the current ones. If ApplyConfiguration throws,
        /// _activityConfiguration keeps its old value.
        /// </summary>
        private void CheckConfiguration()
        {
            lock (ConfigurationLock)
            {
                var configurationChanged = false;
                if (RefreshContext.IsConfigurationChanged())
                {
                    configurationChanged = true;
                    Log.Info("Configuration altered ...");
                }

                if (_reportingActivity.IsConfigured == false ||
                    _hostResubmission.IsConfigured == false)
                {
                    configurationChanged = true;
                    Log.Info("Loading config for first time...");
                }

                if (configurationChanged == false)
                {
                    return;
                }

                // load new configuration
                var newConfiguration = ReportingActivityConfiguration.Load();
                
                // compare with old one
                if (newConfiguration.Equals(_activityConfiguration))
                {
                    return;
                }

                _reportingActivity.ApplyConfiguration(newConfiguration);
                _hostResubmission.ApplyConfiguration(newConfiguration);
                _activityConfiguration = newConfiguration;

                Log.Info("Configuration applied");
            }
        }

        /// <summary>
        /// Copies the message's properties into an Item, logs them and runs ProcessItem. On success
        /// it lowers the recovery count for recovery items and re-arms the administrator
        /// notification. On any failure it writes every item property back into the message, so
        /// values ProcessItem changed, such as the insertion try count, go with it. It then counts
        /// the failure, notifies once at the limit and rethrows for ProcessQueueItem to abort.
        /// </summary>
        private void SubmitQueueItem(IMiddleManRxMessage msmqMessage, ReportingItemSource msmqMessageSource)
        {
            var msmqMsgPropEnum = msmqMessage as IMiddleManPropertyBagEnum;
            var item = new MEC.Item(msmqMsgPropEnum);

            foreach (var key in item.Properties.Keys)
            {
                var value = item.Properties[key];
                Log.Info("PROP => [{0}] = '{1}' ({2})", key, value, value.GetType());
            }

            // Were we called from recovery or not?
            var fromRecoveryPoll = msmqMessageSource == ReportingItemSource.RecoveryQueue;

            try
            {
                // -- Start reporting stuff --
                _reportingActivity.ProcessItem(item);

                // count down items left
                if (fromRecoveryPoll)
                {
                    var cnt = Interlocked.Decrement(ref recoveryQueueItemCount);
                    Log.Info("Items pending in recovery queue: {0}", cnt);
                }
                // message has been resubmitted so notification will work next time around
                reportsNotWorkingNotificationSent = false;
            }
            catch
            {
                Log.Info("Something awful happened, submitting message to failure queue ...");

                // Put message into the recovery queue
                var recoveryMessage = (IMiddleManPropertyBag)msmqMessage;
                foreach (var key in item.Properties.Keys)
                {
                    var value = item.Properties[key];
                    recoveryMessage.Write(key.ToString(), ref value);
                }

                // increase our counter
                if (!fromRecoveryPoll)
                {
                    // Recovery items that fail again were counted already, so only normal-queue
                    // failures raise the count.
                    Interlocked.Increment(ref recoveryQueueItemCount);
                }
                Log.Info("Items posted to recovery queue: " + recoveryQueueItemCount);

                // Check that we're not over the limit
                lock (ReportsNotWorkingLock)
                {
                    // With the default limit, the notice goes out when the count reaches 10000 and
                    // not again until some item succeeds and clears the flag.
                    if ((recoveryQueueItemCount >= recoveryQueueItemLimit) && (!reportsNotWorkingNotificationSent))
                    {
                        Log.Info("Sending administrator notification...");
                        NotificationsHelper.SendNotificationReportsNotWorking(_activityConfiguration.AdministratorEmail);

                        reportsNotWorkingNotificationSent = true;
                    }
                }

                // re-throw original exception
                throw;
            }
        }

        private string _settingsdir;
        private bool _stop;
        private ML.Svc.IServiceHost _host;

        /// <summary>
        /// Reads settings and creates the worker pool but starts nothing. RecoveryQueueItemLimit
        /// falls back to 10000 when missing or not a number. reporting:maxMsmqReads gives 50
        /// workers when missing, int.Parse throws when it is not a number, and zero or less creates
        /// no workers.
        /// </summary>
        public bool Init(IServiceHost host)
        {
            Log.Info("ReportingActivityServicePlugin::Init >>");

            _host        = host;
            _settingsdir = host.GetConfigDir();

            // Applies the remoting settings from the process configuration file.
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

            var sRecoveryLimit = ConfigurationManager.AppSettings["RecoveryQueueItemLimit"];
            if (!int.TryParse(sRecoveryLimit, out recoveryQueueItemLimit))
            {
                recoveryQueueItemLimit = 10000;
            }

            Log.Info("RecoveryQueueItemLimit: [{0}]", recoveryQueueItemLimit);

            var threadCount = int.Parse(ConfigurationManager.AppSettings["reporting:maxMsmqReads"] ?? "50");
            Log.Info("reporting:maxMsmqReads - [{0}]", threadCount);

            for (; threadCount > 0; threadCount--)
            {
                var worker = new BackgroundWorker
                    {
                        WorkerSupportsCancellation = true
                    };
                worker.DoWork += MsmqWorkerProc;

                _workers.Add(worker);
            }

            Log.Info("ReportingActivityServicePlugin::Init <<");
            return true;
        }

        /// <summary>
        /// Opens both queue readers, then applies configuration; returns false only when the
        /// readers cannot be initialized. A configuration failure just puts the plugin to sleep and
        /// the workers start anyway; if ReportingActivity's setup was the part that failed, it
        /// stays unconfigured and CheckConfiguration loads again on the next message.
        /// </summary>
        public bool Start()
        {
            Log.Info("ReportingActivityServicePlugin::Start >>");
            _stop = false;

            Log.Info("Initializing MiddleMan ...");
            if (!MiddleManHelper.InitializeReader(out _middleManRx,
                                              out _middleManRxRecovery))
            {
                Log.Error("Failed to initialize MiddleMan");
                return false;
            }

            Log.Info("Loading configuration ...");
            var configuration = ReportingActivityConfiguration.Load();

            Log.Info("Applying configuration ...");
            try
            {
                _reportingActivity.ApplyConfiguration(configuration);
                _hostResubmission.ApplyConfiguration(configuration);
                _activityConfiguration = configuration;
            }
            catch (Exception ex)
            {
                Log.Info("Failed to setup reporting activty / host resubmission: [{0}]", ex);
                this.PutToSleep();
            }

            Log.Info("Starting background workers ...");
            // Workers begin waiting on the queue before the recovery timer and host resubmission
            // are started.
            _workers.ForEach(w => w.RunWorkerAsync());

            msmqPollRecoveryQueueTimer.Start();

            // start host re-submission worker
            _hostResubmission.Start();

            Log.Info("ReportingActivityServicePlugin::Start <<");
            return true;
        }

        /// <summary>
        /// Sets _stop first so a running recovery drain ends and its timer is not restarted. It
        /// then calls StopWaitOnQueue before asking workers to cancel; a worker finishes the
        /// message in hand and exits at its next loop check.
        /// </summary>
        public void Stop()
        {
            Log.Info("ReportingActivityServicePlugin::Stop >>");
            _stop = true;

            _hostResubmission.Stop();

            _middleManRx.StopWaitOnQueue();
            _workers.ForEach(w => w.CancelAsync());

            msmqPollRecoveryQueueTimer.Stop();

            Log.Info("ReportingActivityServicePlugin::Stop <<");
        }

        public string GetPluginName()
        {
            return "ReportingActivity";
        }

        #endregion
    }
}
