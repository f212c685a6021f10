// Stand-in for the web report viewer and its toolbar of DevExpress XtraReports v11.2 (not served).
// The real viewer pages through a report's rendered layout in the browser. Here: the viewer writes its
// report as the stand-in's HTML export (the report's data as tables); the toolbar is an empty bar.
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Web
{
    public class ReportViewer : WebControl
    {
        public XtraReport Report { get; set; }

        public string LoadingPanelText { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (Report == null)
                return;
            using (MemoryStream html = new MemoryStream())
            {
                Report.ExportToHtml(html);
                writer.Write(Encoding.UTF8.GetString(html.ToArray()));
            }
        }
    }

    public class ReportToolbar : WebControl
    {
        public string ReportViewerID { get; set; }
    }
}
