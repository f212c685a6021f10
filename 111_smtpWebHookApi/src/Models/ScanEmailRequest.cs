using System.Collections.Generic;

namespace smtpWebHookApi.Models
{
    /// <summary>What the SMTP relay posts for each message it received: the envelope and the saved .eml.</summary>
    public class ScanEmailRequest
    {
        /// <summary>SMTP envelope sender (MAIL FROM).</summary>
        public string Sender { get; set; }
        /// <summary>SMTP envelope recipients (RCPT TO).</summary>
        public List<string> Recipients { get; set; }
        public string EmlFilePath { get; set; }
        /// <summary>Address of the SMTP client that handed the message to the relay.</summary>
        public string RemoteIp { get; set; }
    }
}
