/*
 * Holds three scan flags and a source number, all set to defaults on creation, and renders them as
 * one line of text.
 */
namespace SelraNix.ExchangeAgents
{
    internal class ScanStatus
    {
        public bool ShouldScan { get; set; }
        public bool ScanSucceeded { get; set; }
        public bool IsRejectedAfterScan { get; set; }

        public uint SourceId { get; set; }

        public ScanStatus()
        {
            ShouldScan = false;
            ScanSucceeded = false;
            IsRejectedAfterScan = false;
            // SourceId starts at 2, not 0, until a caller assigns another value.
            SourceId = 2u;
        }

        public override string ToString()
        {
            // A fresh instance prints "ScanStatus [ShouldScan=False, ScanSucceeded=False,
            // IsRejectedAfterScan=False, SourceId=2]".
            return string.Format("ScanStatus [ShouldScan={0}, ScanSucceeded={1}, IsRejectedAfterScan={2}, SourceId={3}]",
                ShouldScan, ScanSucceeded, IsRejectedAfterScan, SourceId);
        }
    }
}
