using DevExpress.XtraReports.UI;

namespace MEC.Reporting.Base
{
    // Report layouts that Report.GetReportType hands out for each REPORTTYPE; each is bound to the
    // DataSet the report generator fills for that report type.

    /// <summary>Emails blocked per direction (tabular).</summary>
    public class EmailBlocked : XtraReport { }

    /// <summary>Emails blocked per direction (graph).</summary>
    public class EmailsBlockedGraph : XtraReport { }

    /// <summary>Emails processed per direction and period (tabular).</summary>
    public class EmailDirection : XtraReport { }

    /// <summary>Emails processed per direction (graph).</summary>
    public class EmailDirectionGraph : XtraReport { }

    /// <summary>Emails blocked per spam filter and period (tabular).</summary>
    public class SpamFilterReport : XtraReport { }

    /// <summary>Emails blocked per spam filter (graph).</summary>
    public class SpamFilterGraph : XtraReport { }

    /// <summary>Emails sent, received and blocked per user.</summary>
    public class UserReport : XtraReport { }
}
