using System;
using MailEssentials.Logger;
using MEC.Configuration.Base;
using smtpWebHookApi.Models;

namespace smtpWebHookApi.Helpers
{
    /// <summary>
    /// Records each message passed through unscanned because the Microsoft 365 sync is stale: one
    /// e-mail log row per message, one error line per stale episode.
    /// </summary>
    public class Ms365StaleSyncReporter
    {
        private static readonly ILogger Log = LogManager.GetLogger("Ms365StaleSyncReporter");
        private readonly object sync = new object();
        private string reportedEpisode;

        public void Report(IRemotingHelper remotingHelper, Ms365GraphSyncState syncState, ScanEmailRequest request, DateTime nowUtc)
        {
            string episode = Ms365NotificationPolicy.GetStaleSyncEpisodeKey(syncState?.LastSuccessfulSyncUtc);
            lock (sync)
            {
                if (episode != reportedEpisode)
                {
                    reportedEpisode = episode;
                    Log.Error("Microsoft 365 sync is stale (last successful sync: {0}); inbound mail passes without scanning", episode);
                }
            }
            if (remotingHelper == null)
                return;
            remotingHelper.InsertMs365StaleSyncLogItem(new EmailLog
            {
                ScanDateTime = nowUtc,
                ReceivedDateTime = nowUtc,
                Sender = request?.Sender,
                Recipient = string.Join(";", request?.Recipients ?? new System.Collections.Generic.List<string>()),
                ScanResultString = "Passed without scanning: Microsoft 365 sync is stale"
            });
        }
    }
}
