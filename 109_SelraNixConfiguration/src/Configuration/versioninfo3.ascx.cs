/*
 * Shows product version details from a VerInfo object and lets the admin ask a remoting server
 * whether a newer build exists. Page_Load builds the proxy on every request. Because Load runs
 * before postback events, serverClass is ready when the check button's handler runs.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.FEViews;
using LANDETRO.Common.Web.Localization;
using Microsoft.Win32;
using SelraNix.ML.Configuration;

namespace Configuration
{
	public class VersionInfoControl31 : TabPage
	{
		protected System.Web.UI.WebControls.Label LBL_Version;
		protected System.Web.UI.WebControls.Label LBL_Build;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		protected System.Web.UI.WebControls.Label LBL_Desc2;
		protected System.Web.UI.WebControls.Label LBL_Version1;
		protected System.Web.UI.WebControls.Label LBL_Build1;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Button BTN_CheckBuild;
		protected System.Web.UI.WebControls.Label LBL_NewBuild;
		protected System.Web.UI.WebControls.Image Image1;
		public SelraNix.ML.Configuration.RemotingHelper serverClass;
		public Type serverType;

		private void Page_Load(object sender, System.EventArgs e)
		{
			serverType = typeof(RemotingHelper);
			// Uses a fixed local TCP address. Building the proxy makes no network call.
			serverClass = (RemotingHelper)Activator.GetObject(serverType, "tcp://localhost:8013/RemotingHelper");
		}

		public override void InitPage(string tabid, object obj, bool postback)
		{
			// Fills four labels. The other labels and the image keep whatever the markup gives
			// them.
			VerInfo inf = (VerInfo)obj;
		
			LBL_Version.Text = inf.version;
			LBL_Build.Text = inf.build;
			LBL_Desc1.Text = inf.description;
			LBL_Desc2.Text = inf.companyname;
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
			this.BTN_CheckBuild.Click += new System.EventHandler(this.BTN_CheckBuild_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void BTN_CheckBuild_Click(object sender, System.EventArgs e)
		{
			// The remote call's exceptions are not caught here. A result of 1 means a newer build,
			// 0 means none and -1 means an error. Any other value leaves LBL_NewBuild unchanged.
			int restult = serverClass.CheckNewBuild();
		
				switch (restult)
				{
					case 1:
						LBL_NewBuild.Text="A newer build is available.";
						break;
					case 0:
						LBL_NewBuild.Text="No new build is available.";
						break;
					case -1:
						LBL_NewBuild.Text="Error checking for new build.";
						break;
				}
			
			
		}
	}
}
