/*
 * Shows a report built earlier by another page. The data and the report Type are read from Session
 * under "GeneratedReport" and "ReportType" plus the Guid in the "id" query value. Page_Load
 * localizes the page and hides the viewer when no data is cached. GetReport creates an instance of
 * the stored type and binds it to that data.
 */
namespace MEC.Reporting.UI
{
	using System;
	using System.Text;
	using System.Diagnostics;


	public class viewreport : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		protected DevExpress.XtraReports.Web.ReportToolbar Rt;
		protected System.Web.UI.HtmlControls.HtmlInputButton BtnBack;
        protected System.Web.UI.WebControls.Label LbNoDataToDisplay;
		protected DevExpress.XtraReports.Web.ReportViewer ReportViewerGenerated;
		protected System.Web.UI.WebControls.Label LbError;
	
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if(!IsPostBack)
			{
				MailEssentials.StringsProvider.MEStringsProvider sp = new MailEssentials.StringsProvider.MEStringsProvider();
				sp.BeginInit();
				sp.EndInit();

                ReportViewerGenerated.LoadingPanelText= sp.GetString("/monitor_aspx.lblLoading");
                BtnBack.Value = sp.GetString("/viewreport_aspx.Btnback");

				// Guid.Parse throws when "id" is missing or not a valid Guid.
				Guid gId = Guid.Parse(Request.QueryString["id"]);
				if(Session["GeneratedReport"+gId] == null)
				{
					System.Diagnostics.Trace.WriteLine("GeneratedReport is null", "Reporting");
					
                    LbNoDataToDisplay.Text = sp.GetString("/viewreport_aspx.LbNoDataToDisplay");
					LbNoDataToDisplay.Visible= true;
					
					ReportViewerGenerated.Enabled = false;
					ReportViewerGenerated.Visible = false;
    			}

			}	
		}

        public DevExpress.XtraReports.UI.XtraReport GetReport
        {
            get
            {
                Guid gId = Guid.Parse(Request.QueryString["id"]);
                object ds = Session["GeneratedReport" + gId];

                Type type;
                if (Session["ReportType" + gId] == null)
                {
                    type = null;
                }
                else
                {
                    type = (Type)Session["ReportType" + gId];
                }

                // The data and the type are both required; without either, an empty XtraReport is
                // returned, so the viewer still receives a report object.
                if (ds != null && type != null)
                {
                    DevExpress.XtraReports.UI.XtraReport report = Activator.CreateInstance(type) as DevExpress.XtraReports.UI.XtraReport;
                    if (ds != null)
                    {
                        report.DataSource = ds; 
                    }
                    // CSV exports from the viewer are written as Unicode.
                    report.ExportOptions.Csv.Encoding = Encoding.Unicode;
                    return report;
                }

                return new DevExpress.XtraReports.UI.XtraReport();
            }
        }


    }
    /// <summary>
    /// Pairs a report's data source with the report Type to instantiate, matching the two values
    /// GetReport reads from Session.
    /// </summary>
    public class TmpReportView
    {
        public object DataSource { get; set; }
        public Type ReportType { get; set; }

    }

}
