namespace smtpWebHookApi.Models
{
    /// <summary>What one processor gives back: its verdict and the context for the next one.</summary>
    public class ProcessorResult
    {
        public EmailProcessingContext context { get; set; }
        public ScanEmailResponse Response { get; set; }
    }
}
