namespace smtpWebHookApi.Models
{
    /// <summary>The verdict the relay answers its client with (SmtpCode, SmtpMessage).</summary>
    public class ScanEmailResponse
    {
        public bool IsRejected { get; set; }
        public bool IsWhitelisted { get; set; }
        public bool Ms365PassThroughQuarantined { get; set; }
        /// <summary>Recipients still to deliver to, ";"-joined.</summary>
        public string Receipients { get; set; }
        public string EmlFilePath { get; set; }
        public int SmtpCode { get; set; }
        public string SmtpMessage { get; set; }
    }
}
