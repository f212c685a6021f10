namespace MEC.ReportingActivity
{
    /// <summary>
    /// Tells which queue a reporting item came from, normal or recovery.
    /// </summary>
    public enum ReportingItemSource
    {
        NormalQueue,
        RecoveryQueue
    }
}
