using DevExpress.XtraReports.UI;

namespace MEC.Reporting.Generator
{
    /// <summary>The layout of the user communication report (its designer file is not in the tree): the exported search result.</summary>
    public class UserCommunicationReport : XtraReport
    {
    }
}
