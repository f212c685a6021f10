/*
 * Shows the current reporting database as a read-only summary, plus the switch that turns reports
 * on or off, as one tab of a property sheet that passes a ReportingInfo object in and out.
 * InitPage fills the labels and the check box from that object. SavePage copies only the check box
 * back and leaves the database settings in the object as they were.
 */
namespace Configuration
{
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Common.Web.PageView;
	using LANDETRO.Common.Web.FECore;
	using LANDETRO.Common.Web.FEViews;
	using MEC.ConfigurationServices;
	using System.Xml.XPath;
    using MEC.ConfigurationServices.Base;
	using System.Runtime.Remoting.Channels;
	using System.Runtime.Remoting;
    using SelraNix.ML.Configuration;
	using System.Configuration;

	/// <summary>
	/// Summary description for Reports.
	/// </summary>
	public class Reports : TabPage 
	{
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Desc;
		protected System.Web.UI.WebControls.Label LBL_CurrDbType;
		protected System.Web.UI.WebControls.Label LBL_CurrDbTypeSet;
		protected System.Web.UI.WebControls.Label LBL_CurrDbLoc;
		protected System.Web.UI.WebControls.Label LBL_CurrDbLocSet;
		protected System.Web.UI.WebControls.Label LBL_CurrDbFS;
	protected System.Web.UI.WebControls.Label LBL_Title;
    private System.Type serverType;
protected System.Web.UI.WebControls.Label LBL_Desc1;
protected System.Web.UI.WebControls.CheckBox CHK_Enable;

    private RemotingHelper serverClass;


		private void Page_Load(object sender, System.EventArgs e)
		{
            serverType = typeof(RemotingHelper);

            // Each load builds a proxy to the local remoting service; building it makes no remote
            // call.
            serverClass = (RemotingHelper)Activator.GetObject(serverType, "tcp://localhost:8013/RemotingHelper");

		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			ReportingInfo rI =  (ReportingInfo) obj;

		
		// dbSettings[0] is 0 for Access, which shows the file path from index 1, and 1 for SQL
		// Server, which shows index 3; any other value leaves both labels unchanged.
		if (Convert.ToInt32(rI.dbSettings[0]) == 0)//Access
        {
                    LBL_CurrDbTypeSet.Text = "Microsoft Access";
                    LBL_CurrDbLocSet.Text = rI.dbSettings[1].ToString();


                }
                if (Convert.ToInt32(rI.dbSettings[0]) == 1)//SQL
                {
                    LBL_CurrDbTypeSet.Text = "Microsoft SQL Server";
                    LBL_CurrDbLocSet.Text = rI.dbSettings[3].ToString();

                }
                // The check box is set on every InitPage call, whatever the postback flag says.
                CHK_Enable.Checked = rI.enablereports;
		}

		public override object SavePage(object obj)
		{
			ReportingInfo rI = (ReportingInfo) obj;

			// Only enablereports is written, and the same object is returned, so its other fields
			// keep the values they had.
			rI.enablereports = CHK_Enable.Checked;

			return rI;

		}


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void ListBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void RB_Access_CheckedChanged(object sender, System.EventArgs e)
		{
		}

		private void RB_SQL_CheckedChanged(object sender, System.EventArgs e)
		{
		}
	}
}
