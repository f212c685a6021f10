/*
 * Turns one queued mail item into a reporting entry and stores it. ProcessItem reads the identity,
 * sender, recipients, size, direction and threat data from the item's property bag. It sends the
 * entry to the central host when submission is possible and falls back to the local report writer
 * otherwise. ApplyConfiguration must run first: it loads the central client's settings, builds the
 * SQL Server or Firebird backend and refreshes the local domain list that IsLocal checks. It marks
 * the activity configured only once the writer setup succeeds, and backend insertion failures are
 * counted in the item's own properties so a repeatedly failing item is eventually given up.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;

using LANDETRO.ML.MiddleMan;

using MailEssentials.Configuration;
using MailEssentials.Configuration.Model;
using MailEssentials.Logger;
using MailEssentials.NotificationServices;
using MailEssentials.Reporting;

using MEC.Configuration.Base;
using MEC.QAS;

namespace MEC.ReportingActivity
{
    public class ReportingActivity
    {
        // log file
        private static readonly ILoggerEx Log = LogManager.GetLogger("ReportingActivity");
        /// <summary>
        /// Separate log for insertion failures; ProcessItem writes the full exception, try count
        /// and message ID here, while the main log only points to it.
        /// </summary>
        private static readonly ILoggerEx LogReportingFailures = LogManager.GetLogger("ReportingFailures");

        // our helpers
        private readonly ReportWriter                   _reportWriter       = new ReportWriter();
        private readonly CentralizedReportingClient     _centralizedReporting = new CentralizedReportingClient();
        /// <summary>
        /// Domains counted as local; replaced as a whole by each ApplyConfiguration and read by
        /// IsLocal for the sender and every recipient.
        /// </summary>
        private readonly List<string>                   _localDomains       = new List<string>();
        /// <summary>
        /// Set once the administrator has been told that reports stopped working because of a
        /// schema mismatch, so repeated configuration attempts do not send the same notice again;
        /// cleared after a successful writer setup.
        /// </summary>
        private          bool                           _bRepNotifSent;
        private          ReportingActivityConfiguration _configuration;

        /// <summary>
        /// True once ApplyConfiguration has run to the end; a failed writer setup leaves
        /// _configuration as it was.
        /// </summary>
        internal bool IsConfigured
        {
            get { return _configuration != null; }
        }

        public ReportingActivity()
        {
            _bRepNotifSent = false;
        }

        protected bool IsLocal(string sUser)
        {
            int nAt = sUser.IndexOf('@');
            if (nAt == -1)
            {
                return false;
            }
            string sDom = sUser.Substring(nAt + 1);
            return _localDomains.Contains(sDom.ToLower());
        }

        /// <summary>
        /// Builds a ReportEntry from the item and hands it to a store. Returns without storing when
        /// the unique ID is missing or when there are no To or Cc addresses. On
        /// ReportingBackendFailedInsertion it rethrows the inner exception for an item's first
        /// three failures and swallows the fourth, so the caller treats the item as handled.
        /// </summary>
        public void ProcessItem(MEC.Item item)
        {
            Log.Info("ReportingActivity::ProcessItem >>");
            var report = new ReportEntry();

            // extract properties from the item
            var sId = (string)item.Properties[ItemSchema.PROPID_ItemUniqueEmailId] ?? string.Empty;
            if (string.IsNullOrEmpty(sId))
            {
                Log.Error("ProcessItem:: Unique email ID is missing :(");
                return;
            }
            // Guid.Parse throws on a malformed ID; that exception is not caught here and goes to
            // the caller.
            Guid id = Guid.Parse(sId);
            report.Id = id;
            Log.Info("ProcessItem:: ID {0}", id);

            report.MessageId = (string)item.Properties[ItemSchema.PROPID_ItemMessageId] ?? string.Empty;
            Log.Info("ProcessItem:: MessageID {0}", report.MessageId);

            report.Subject = (string)item.Properties[ItemSchema.PROPID_ItemSubject] ?? string.Empty;
            Log.Info("ProcessItem:: Subject {0}", report.Subject);

            report.Size = item.GetValue(ItemSchema.PROPID_ItemSize, 0L);
            Log.Info("ProcessItem:: Size {0}", report.Size);

            // parse sender address
            string sSender = item.GetValue(ItemSchema.PROPID_ItemSenderEmailAddress, string.Empty);
            // Falls back to the sender name property when the address property is empty.
            if (string.IsNullOrEmpty(sSender))
            {
                sSender = (string) item.Properties[ItemSchema.PROPID_ItemSenderName];
            }
            Log.Info("Sender Address - [{0}]", sSender);
            report.Sender = new ReportingEmailAddress(sSender, IsLocal(sSender));
            Log.Info("ProcessItem:: Sender {0}", report.Sender.Address);

            // The current local time is used when the item carries no scan time.
            report.ScanDateTime = (DateTime) (item.Properties[ItemSchema.PROPID_ItemScanDateTime] ?? DateTime.Now);
            Log.Info("ProcessItem:: Scan Date/Time {0}", report.ScanDateTime);

            report.Direction = item.GetValue(ItemSchema.PROPID_ItemScanDirection, MessageDirection.None);
            Log.Info("ProcessItem:: Direction {0}", report.Direction);

            // Every entry is stamped with this machine's host name in lower case.
            report.ServerName = Dns.GetHostName().ToLowerInvariant();
            Log.Info("ProcessItem:: Server Name {0}", report.ServerName);

            // parse the recipients
            string sAddrRaw = item.GetValue(ItemSchema.PROPID_ItemAddrTo, string.Empty).ToLower();
            // To and Cc are lower-cased and appended into one string before splitting.
            sAddrRaw += item.GetValue(ItemSchema.PROPID_ItemAddrCc, string.Empty).ToLower();

            Log.Info("ProcessItem:: Raw Address List {0}", sAddrRaw);

            // Items with no recipients produce no report at all.
            if (string.IsNullOrEmpty(sAddrRaw))
            {
                return;
            }

            // skip any 'X.400' encoded addresses
            if (sAddrRaw.StartsWith("smtp:"))
            {
                sAddrRaw = sAddrRaw.Replace("smtp:", "").Replace(';', ',');
            }
            // Each comma-separated piece becomes a recipient, with its local flag taken from
            // IsLocal.
            report.Recipients.AddRange(sAddrRaw.Split(',').Select(addr => new ReportingEmailAddress(addr, IsLocal(addr))));

            // xml threat report/analysis
            string sThreatRep = item.GetValue<string>(ItemSchema.PROPID_ItemThreatReport, null);

            var threats = new List<IThreatInfo>();
            // Without an XML threat report, a single spam threat is recorded, and only when both a
            // plugin ID and a block reason are present.
            if (string.IsNullOrEmpty(sThreatRep))
            {
                string reason        = item.GetValue<string>(ItemSchema.PROPID_ReportingBlockReason, null);
                var    pluginId       = item.GetValue(ItemSchema.PROPID_ReportingPluginId, ReportingAntispamPluginId.None);
                Log.Info("Reporting Info [{0} / '{1}']", pluginId, reason ?? "<na>");
                if (pluginId != ReportingAntispamPluginId.None &&
                    !string.IsNullOrEmpty(reason))
                {
                    threats.Add(new SpamThreatInfo
                                    {
                                        BlockReason = reason,
                                        IsTopThreat = true,
                                        PluginId    = pluginId
                                    });
                }

            }
            else
            {
                Log.Info("Parsing threat report ...");
                using (var threatReport = new ThreatReport())
                using (var reader = new StringReader(sThreatRep))
                {
                    // Read the XLM
                    threatReport.ReadXml(reader);

                    // Only the first threat in the report is marked as the top threat; later ones
                    // are added with the flag cleared.
                    bool top = true;
                    foreach (var threat in threatReport.threat)
                    {
                        threats.Add(new MalwareThreatInfo
                                        {
                                            BlockReason = threat.threatdetail,
                                            IsTopThreat = top,
                                            PluginId    = (ReportingMalwarePluginId) threat.threatpluginid,
                                        });
                        if (top)
                        {
                            top = false;
                        }
                    }
                }
                Log.Info("Parsing threat report ... done");
            }

            if (threats.Count > 0)
            {
                report.Threats.AddRange(threats);
            }

            try
            {
                // When central submission is available, a false result from SaveOnHost falls back
                // to the local writer; otherwise the entry is written locally straight away.
                if (_centralizedReporting.CanSubmit())
                {
                    if (!_centralizedReporting.SaveOnHost(report))
                    {
                        Log.Info("Storing locally...");
                        _reportWriter.Write(report);
                        Log.Info("Done.");
                    }
                }
                else
                {
                    _reportWriter.Write(report);
                }
            }
            catch (ReportingBackendFailedInsertion ex)
            {
                Log.Error("Failed to insert reporting data...See log file [ReportingFailures]");
                LogReportingFailures.Info("----------------------------------------------------------------------------");
                LogReportingFailures.Error("Failed to insert reporting data...");
                LogReportingFailures.Error("Error Message: {0}", ex.Message);
                LogReportingFailures.Error("Error: {0}", ex);
                // The try count lives in the item's property bag and reads as -1 when absent.
                // Traced: absent becomes 0, then 0 becomes 1, then 1 becomes 2, each time stored
                // and rethrown; when 2 is found it becomes 3, nothing is rethrown and the method
                // returns normally.
                var tries = item.GetValue(ItemSchema.PROPID_ReportingFailedQueueTries, -1);
                LogReportingFailures.Error("Number of tries: [{0}]", tries + 1);
                LogReportingFailures.Info("Email Message ID [{0}]", report.MessageId);
                if (++tries < 3)
                {
                    LogReportingFailures.Error("Setting tries to property bag");
                    item.Properties[ItemSchema.PROPID_ReportingFailedQueueTries] = tries;
                    LogReportingFailures.Error("Rethrowing error...");
					// Rethrowing lets the caller copy the updated try count back into the queued
					// message.
					throw ex.InnerException;
                }
                LogReportingFailures.Info("Removing email from queue");
            }
            Log.Info("ReportingActivity::ProcessItem <<");
        }

        /// <summary>
        /// Order matters: the central client and backend are set up before the writer is pointed at
        /// the backend, and _configuration is stored only after that succeeds. A backend type other
        /// than SQL Server or Firebird leaves the factory null.
        /// </summary>
        public void ApplyConfiguration(ReportingActivityConfiguration configuration)
        {
            Log.Info("ApplyConfiguration() >>");
            _centralizedReporting.LoadConfiguration(configuration);
            IReportingDataAccessLayerFactory currentFactory = null;
            switch (configuration.BackendType)
            {
                case ReportingBackendType.SqlServer:
                    var sqlFactory = ReportingDataAccessLayerFactory.UsingMsSql(configuration.SqlServerConnectionString);
                    sqlFactory.InitializeBackend();
                    currentFactory = sqlFactory;
                    break;
                case ReportingBackendType.Firebird:
                    var fbFactory = ReportingDataAccessLayerFactory.UsingFirebird(configuration.FirebirdDbPath);
                    fbFactory.InitializeBackend();
                    currentFactory = fbFactory;
                    break;
            }
            // Local domains are replaced before writer setup, so they change even if the setup
            // then throws.
            _localDomains.Clear();
            _localDomains.AddRange(configuration.LocalDomains);
            try
            {
                _reportWriter.Setup(c => { c.UseBackendFactory(currentFactory); });
                _bRepNotifSent = false;
            }
            catch (ReportingSchemaDoesNotMatchException)
            {
                // Only the first schema mismatch since the last successful setup notifies the
                // administrator; the exception is always rethrown.
                if (_bRepNotifSent == false)
                {
                    NotificationsHelper.SendNotificationReportsNotWorking(configuration.AdministratorEmail);
                    _bRepNotifSent = true;
                }
                Log.Info("SetupReportWriter() - throwing error");
                throw;
            }
            _configuration = configuration;
            Log.Info("ApplyConfiguration() <<");
        }
    }

    /// <summary>
    /// Wraps another exception with an empty message.
    /// </summary>
    public class ReportingActivityException : Exception
    {
        public ReportingActivityException(Exception internalException)
                :
            base(String.Empty, internalException)
        {
        }
    }
}
