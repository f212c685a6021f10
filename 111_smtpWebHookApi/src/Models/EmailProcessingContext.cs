namespace smtpWebHookApi.Models
{
    /// <summary>State handed from one processor of the chain to the next.</summary>
    public class EmailProcessingContext
    {
        public bool Ms365QuarantinePassThrough { get; set; }
        /// <summary>Set once a processor found the message whitelisted; later processors let it pass.</summary>
        public bool IsWhitelisted { get; set; }
    }
}
