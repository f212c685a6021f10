/*
 * Edits a virus scanner's update settings on one tab and lets the admin start an update at once.
 * The tab host calls InitPage to copy a VirusScanInfo into the controls and SavePage to copy them
 * back into the same object. Page_Load builds a .NET Remoting proxy to a server on the local
 * machine. The download button's click calls that proxy with the component id that InitPage kept.
 */
namespace Configuration
{
    using System;
    using System.ComponentModel;
    using System.Web.UI.WebControls;

    using LANDETRO.Common.Web.FEViews;
    using SelraNix.ML.Configuration;

	public class VirusUpdates31 : LANDETRO.Common.Web.FEViews.TabPage
	{
		#region Controls
		protected System.Web.UI.WebControls.DropDownList DDL_DLOption;
		protected System.Web.UI.WebControls.TextBox TXB_Frequency;
		protected System.Web.UI.WebControls.Label LBL_LastUpdate;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Table2;
		protected System.Web.UI.WebControls.Label LBL_Table3;
		protected System.Web.UI.WebControls.Label LBL_Table1;
        protected System.Web.UI.WebControls.Label LBL_Hrs;
        protected System.Web.UI.WebControls.Button BTN_DownloadNow;
        protected System.Web.UI.WebControls.CheckBox CHK_CheckForUpdates;
		#endregion

        private string componentid;

		private void Page_Load(object sender, System.EventArgs e)
		{
            serverType = typeof(RemotingHelper);
            // GetObject only makes a proxy, and nothing contacts port 8013 until UpdateComponent
            // is called, so a stopped server shows up as an exception in the click handler, not
            // here.
            serverClass = (RemotingHelper)Activator.GetObject(serverType, "tcp://localhost:8013/RemotingHelper");

            // Returning the script's result lets it cancel the postback: a false result stops the
            // click from reaching the server.
            BTN_DownloadNow.Attributes.Add("onclick", "return(downloadNotify());");
		}

		public override void InitPage(string tabid, object obj, bool postback)
		{
			VirusScanInfo info = (VirusScanInfo)obj;
			CHK_CheckForUpdates.Checked = info.enablechecks;
			TXB_Frequency.Text = info.dlfrequency.ToString();
            // The drop-down must hold an item whose value is this number's text.
            DDL_DLOption.SelectedValue = info.nodownload.ToString();
			LBL_LastUpdate.Text = info.lastdownload.ToString();

            // Kept only in this page instance; BTN_DownloadNow_Click sends whatever id InitPage
            // last stored.
            componentid = info.componentid;
		}

		public override object SavePage(object obj)
		{
			VirusScanInfo info = (VirusScanInfo) obj;

			info.enablechecks = CHK_CheckForUpdates.Checked;
			// Parse throws on empty or non-numeric text such as "6h", and ValidatePage accepts
			// every value.
			info.dlfrequency = System.Int32.Parse( TXB_Frequency.Text );
            info.nodownload = Int32.Parse(DDL_DLOption.SelectedValue);
			return info;

		}

		public override bool ValidatePage()
		{
			return true;
		}

		private bool IsNumeric(string numStr)
        {
            try
            {
                Int32.Parse(numStr);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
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
			this.BTN_DownloadNow.Click += new System.EventHandler(this.BTN_DownloadNow_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion


        public RemotingHelper serverClass;
        public Type serverType;

        private void BTN_DownloadNow_Click(object sender, System.EventArgs e)
        {
            try
            {
                serverClass.UpdateComponent(componentid);
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                Page.RegisterStartupScript("DownloadNowError", "<script>alert('The update server could not be reached.');</script>");
            }
            catch (System.Net.Sockets.SocketException)
            {
                Page.RegisterStartupScript("DownloadNowError", "<script>alert('The update server could not be reached.');</script>");
            }
        }

	}
}
