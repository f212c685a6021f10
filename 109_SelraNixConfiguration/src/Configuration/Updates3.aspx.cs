/*
 * Lets an administrator pick the preferred update server as a property sheet tab that works on a
 * GeneralInfo object. InitPage fills the drop-down from serverlist once and selects the stored
 * preferredserver index. SavePage writes the chosen index back.
 */
namespace Configuration
{
	using System;
	using System.Configuration;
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
	
	
	/// <summary>
	/// Summary description for Updates31.
	/// </summary>

	
	public class Updates31 : TabPage 
	{
		protected System.Web.UI.WebControls.DropDownList DDL_Servers;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		

		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		public override void InitPage(string tabid, object obj, bool postback)
		{
			// The list is filled only while it is empty, so on a postback the items kept in view
			// state are not added twice and the user's choice is not reset.
			if (DDL_Servers.Items.Count<1)
			{
				GeneralInfo gInfo = (GeneralInfo) obj;

				for (int i=0;i<gInfo.serverlist.Count;i++)
				{
					DDL_Servers.Items.Add(gInfo.serverlist[i].ToString());
				}


				// preferredserver is an index into serverlist, so it must lie between 0 and the
				// list count minus one; for example, 1 selects the second server.
				DDL_Servers.SelectedIndex = gInfo.preferredserver;
			}

		}

		public override object SavePage(object obj)
		{
			GeneralInfo gInfo = (GeneralInfo) obj;

			// The index is saved, not the server name; with an empty list this is -1.
			gInfo.preferredserver = DDL_Servers.SelectedIndex;

			return gInfo;
		}

		public override bool ValidatePage()
		{
			// Always returns true, so the sheet accepts any choice.
			return true;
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
	}
}
