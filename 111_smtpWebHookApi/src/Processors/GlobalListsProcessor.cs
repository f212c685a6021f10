using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.GBL;
using MailEssentials.ControlLists.GWL;
using MailEssentials.Logger;
using MimeKit;
using smtpWebHookApi.Enums;
using smtpWebHookApi.Models;

namespace smtpWebHookApi.Processors
{
    /// <summary>
    /// Inbound mail against the global whitelist and blocklist (ControlLists.sdf under
    /// SuitePath/Antispam/Data): a whitelisted sender is accepted, a blocked one is refused with 550.
    /// Entries of type 3 (SMTP sender) are checked against the envelope sender, 1 (MIME sender)
    /// against the From of the message, 5 (sender) against both. Outbound mail passes.
    /// </summary>
    public class GlobalListsProcessor : IEmailProcessor
    {
        private static readonly ILogger Log = LogManager.GetLogger("GlobalListsProcessor");
        private readonly EmailDirection direction;

        public GlobalListsProcessor(EmailDirection direction)
        {
            this.direction = direction;
        }

        public Task<ProcessorResult> Process(ScanEmailRequest request, EmailProcessingContext context)
        {
            var response = new ScanEmailResponse
            {
                Receipients = string.Join(";", request.Recipients),
                EmlFilePath = request.EmlFilePath,
                SmtpCode = SmtpErrorCodes.Success,
                SmtpMessage = SmtpErrorCodes.SuccessMessage
            };
            if (direction == EmailDirection.Incoming && !context.IsWhitelisted)
            {
                string smtpSender = request.Sender;
                string mimeSender = ReadFrom(request.EmlFilePath);
                string dataDir = Path.Combine(ConfigurationManager.AppSettings["SuitePath"] ?? AppDomain.CurrentDomain.BaseDirectory, "Antispam", "Data");
                CDBFactory factory = new CDBFactory(SetupType.ConfigurationUI);
                using (CGWL_DBHandler whitelist = factory.GetGlobalWhitelistDB())
                using (CGBL_DBHandler blocklist = factory.GetGlobalBlacklistDB())
                {
                    if (!whitelist.Init(dataDir) || !blocklist.Init(dataDir))
                        throw new InvalidOperationException("The control lists could not be opened in " + dataDir);
                    if (whitelist.GetAllGlobalWhitelist().Any(e => Listed(e.Email, e.Type, smtpSender, mimeSender)))
                    {
                        Log.Info("Sender {0} is whitelisted", smtpSender);
                        response.IsWhitelisted = true;
                        context.IsWhitelisted = true;
                    }
                    else if (blocklist.GetAllGlobalBlacklist().Any(e => Listed(e.Email, e.Type, smtpSender, mimeSender)))
                    {
                        Log.Info("Sender {0} is blocked", smtpSender);
                        response.IsRejected = true;
                        response.SmtpCode = SmtpErrorCodes.Rejected;
                        response.SmtpMessage = SmtpErrorCodes.BlockedSenderMessage;
                    }
                }
            }
            return Task.FromResult(new ProcessorResult { context = context, Response = response });
        }

        private static string ReadFrom(string emlFilePath)
        {
            if (string.IsNullOrEmpty(emlFilePath) || !File.Exists(emlFilePath))
                return null;
            using (FileStream stream = File.OpenRead(emlFilePath))
            {
                MailboxAddress from = MimeMessage.Load(stream).From.Mailboxes.FirstOrDefault();
                return from == null ? null : from.Address;
            }
        }

        private static bool Listed(string entry, int type, string smtpSender, string mimeSender)
        {
            return ((type == 3 || type == 5) && Matches(entry, smtpSender))
                || ((type == 1 || type == 5) && Matches(entry, mimeSender));
        }

        /// <summary>An address entry matches that address; a domain entry ("domain", "@domain", "*@domain") its domain, ".domain" or "*.domain" also its subdomains.</summary>
        private static bool Matches(string entry, string address)
        {
            if (string.IsNullOrWhiteSpace(entry) || string.IsNullOrWhiteSpace(address))
                return false;
            entry = entry.Trim();
            address = address.Trim();
            int at = entry.LastIndexOf('@');
            if (at > 0 && entry[0] != '*')
                return string.Equals(entry, address, StringComparison.OrdinalIgnoreCase);
            string domain = entry.Substring(at + 1);
            string addressDomain = address.Substring(address.LastIndexOf('@') + 1);
            if (domain.StartsWith("*."))
                domain = domain.Substring(1);
            if (domain.StartsWith("."))
                return addressDomain.EndsWith(domain, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(addressDomain, domain.Substring(1), StringComparison.OrdinalIgnoreCase);
            return string.Equals(addressDomain, domain, StringComparison.OrdinalIgnoreCase);
        }
    }
}
