/*
 * Periodically moves locally stored report entries to the central host in batches. A timer fires
 * every ResubmissionDelay milliseconds, or every hour until configured. Each tick stops the timer,
 * runs CheckForResubmission once ApplyConfiguration has been called, and restarts the timer unless
 * Stop was called. ApplyConfiguration loads the client's centralization settings and sets up the
 * Firebird data access factory that the batch reader uses. A batch is deleted locally only after
 * the host accepts it, and an interlocked flag keeps two checks from running at once.
 */
using System;
using System.Linq;
using MailEssentials.Logger;
using MailEssentials.Reporting;
using MailEssentials.Configuration.Model;

namespace MEC.ReportingActivity
{
    public class HostResubmission
    {
        /// <summary>
        /// 0 while idle and 1 while CheckForResubmission runs; only changed through
        /// Interlocked.CompareExchange.
        /// </summary>
        int _resubmissionStatus = 0;

        ReportingActivityConfiguration _activityConfiguration = null;
        readonly ICentralizedReportingClient _centralizedReporting;
        IReportingDataAccessLayerFactory _dalFactory = null;
        /// <summary>
        /// Set by Stop and read by the timer handler and the batch loop, so a running transfer ends
        /// after its current batch.
        /// </summary>
        bool _stop = false;

        internal bool IsConfigured
        {
            get
            {
                return _activityConfiguration != null;
            }
        }

        public void ApplyConfiguration(ReportingActivityConfiguration activityConfiguration)
        {
            Log.Info("ApplyConfiguration() >>");
            if (activityConfiguration == null)
            {
                throw new ArgumentNullException("activityConfiguration");
            }

            // An equal configuration is ignored, so repeated calls with the same settings do not
            // rebuild the factory, the backend or the timer.
            if (_activityConfiguration != null && _activityConfiguration.Equals(activityConfiguration)) return;

            _activityConfiguration = activityConfiguration;
            _centralizedReporting.LoadConfiguration(activityConfiguration);
            switch (_activityConfiguration.BackendType)
            {
                case ReportingBackendType.Disabled:
                    _dalFactory = null;
                    break;

                case ReportingBackendType.FirebirdDatabase:
                    var factory = ReportingDataAccessLayerFactory.UsingFirebird(_activityConfiguration.FirebirdDbPath);
                    // The backend is initialized before the factory is stored, so if
                    // InitializeBackend throws, the previous factory stays in place.
                    factory.InitializeBackend();
                    _dalFactory = factory;
                    break;
            }

            // Interval is in milliseconds, so ResubmissionDelay is compared as milliseconds. A
            // change restarts the timer, which also starts it if it was stopped.
            if (ResubmissionTimer.Interval != activityConfiguration.ResubmissionDelay)
            {
                Log.Info("Resubmission Delay: {0}", activityConfiguration.ResubmissionDelay);
                ResubmissionTimer.Stop();
                ResubmissionTimer.Interval = activityConfiguration.ResubmissionDelay;
                ResubmissionTimer.Start();
            }
            Log.Info("ApplyConfiguration() <<");
        }

        public void Start()
        {
            this._stop = false;
            ResubmissionTimer.Start();
        }

        public bool IsRunning { get { return this.ResubmissionTimer.Enabled; } }
        internal System.Timers.Timer ResubmissionTimer { get { return this._resubmissionTimer; } }

        public void Stop()
        {
            this.ResubmissionTimer.Stop();
            this._stop = true;
        }

        readonly System.Timers.Timer _resubmissionTimer;

        public HostResubmission(ICentralizedReportingClient centralizedReportingClient = null)
        {
            if (centralizedReportingClient == null) centralizedReportingClient = new CentralizedReportingClient();
            _centralizedReporting = centralizedReportingClient;

            // default resubmission delay 1 hr
            Log.Info("Initializing timer with default 1 hour delay");
            // 1 hour = 3,600,000 milliseconds.
            _resubmissionTimer = new System.Timers.Timer(TimeSpan.FromHours(1).TotalMilliseconds);

            _resubmissionTimer.Elapsed += (sender, args) =>
            {
                Log.Info("HostResubmission::resubmissionTimer_Elapsed() >> ");
                // Stopping the timer first means ticks never overlap, even when a transfer takes
                // longer than the interval.
                _resubmissionTimer.Stop();
                if (IsConfigured)
                {
                    try
                    {
                        CheckForResubmission();
                    }
                    catch (Exception ex)
                    {
                        Log.Error("resubmissionTimer_Elapsed " + ex.ToString());
                    }
                    finally
                    {
                        if (!_stop) _resubmissionTimer.Start();
                    }
                }
                else
                {
                    Log.Info("HostResubmission::resubmissionTimer_Elapsed() :: not configured ");
                    if (!_stop) _resubmissionTimer.Start();
                }
                Log.Info("HostResubmission::resubmissionTimer_Elapsed() << ");
            };
        } // ctor


        internal void CheckForResubmission()
        {
            Log.Info("HostResubmission::CheckForResubmission() >> ");
            // Atomically swaps 0 for 1. A non-zero previous value means another call is already
            // transferring, so this one returns at once.
            if (System.Threading.Interlocked.CompareExchange(ref _resubmissionStatus, 1, 0) != 0)
            {
                Log.Info("HostResubmission::CheckForResubmission() already running << ");
                return;
            }

            try
            {
                var configuration = this._activityConfiguration;
                // Transfers run only when the client may submit and the local backend is Firebird.
                // CanSubmit is checked again before each batch because the settings can change
                // during a run.
                if (_centralizedReporting.CanSubmit() && configuration.BackendType == ReportingBackendType.FirebirdDatabase)
                {
                    var batchsize = _activityConfiguration.ReportingBatchSize;

                    using (var reader = new ReportReader())
                    {
                        reader.Setup(c =>
                        {
                            c.UseBackendFactory(_dalFactory);
                        });

                        while (!_stop)
                        {
                            if (!_centralizedReporting.CanSubmit())
                            {
                                Log.Info("Not a centralization client. Resubmission aborted.");
                                Log.Info("HostResubmission::CheckForResubmission() << ");
                                break;
                            }

                            // Reads the first entries, up to batchsize of them; an empty result
                            // ends the loop because nothing is left to transfer.
                            var lastReport = reader.GetFirstReportEntries(batchsize, true);
                            if (lastReport.Count == 0)
                            {
                                break;
                            }
                            var sendingEntries = lastReport.Select(x => x.ReportEntry).ToArray();
                            Log.Info("Transferring a batch of {0} records...", sendingEntries.Length);
                            var res = _centralizedReporting.SaveOnHost(sendingEntries);
                            // Entries are deleted only after the host accepts the batch. On
                            // failure they stay stored, and the loop stops until the next timer
                            // tick.
                            if (res)
                            {
                                reader.DeleteTransferredReportEntries(lastReport);
                                Log.Info("Batch transfer complete.");
                            }
                            else
                            {
                                Log.Info("Batch transfer failed.");
                                break;
                            }
                        }
                    }

                }
            } // try
            catch (Exception ex)
            {
                Log.Info("Error: CheckForResubmission() - " + ex);
            }
            finally
            {
                // Resets the flag to 0 even when the transfer threw, so later ticks can run again.
                System.Threading.Interlocked.CompareExchange(ref _resubmissionStatus, 0, 1);
            }
            Log.Info("HostResubmission::CheckForResubmission() << ");
        }// CheckForResubmission()

        static readonly ILoggerEx Log = LogManager.GetLogger("ReportingActivity.HostResubmission");
    }
}
