using System;
using System.Collections.Generic;
using System.Linq;
using MEC.Configuration.Base;
using smtpWebHookApi.Enums;
using smtpWebHookApi.Models;

namespace smtpWebHookApi.Helpers
{
    /// <summary>
    /// Inbound or outbound: the organisation's domains are those the relay delivers to (the recipient
    /// patterns of the remotes in smtprelay.ini, read through the back end). A sender in them sends
    /// out; else a recipient in them receives; else the direction is unknown.
    /// </summary>
    public class EmailDirectionHelper
    {
        private readonly Func<string> readRelayConfig;

        public EmailDirectionHelper()
            : this(() => GlobalObjects.GetRemotingHelperInstance().ReadSMTPRelayConfig())
        {
        }

        public EmailDirectionHelper(Func<string> readRelayConfig)
        {
            this.readRelayConfig = readRelayConfig;
        }

        public EmailDirection DetermineEmailDirection(ScanEmailRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Sender) || request.Recipients == null || request.Recipients.Count == 0)
                return EmailDirection.Unknown;

            List<string> localDomains = SmtpRelayScopeHelper.DeriveScopeDomainsFromRecipientPatterns(
                SmtpRelayScopeHelper.ParseRemotesFromIni(readRelayConfig()));

            if (SmtpRelayScopeHelper.IsAnyRecipientInDomains(new[] { request.Sender }, localDomains))
                return EmailDirection.Outgoing;
            if (SmtpRelayScopeHelper.IsAnyRecipientInDomains(request.Recipients.Where(r => !string.IsNullOrWhiteSpace(r)), localDomains))
                return EmailDirection.Incoming;
            return EmailDirection.Unknown;
        }
    }
}
