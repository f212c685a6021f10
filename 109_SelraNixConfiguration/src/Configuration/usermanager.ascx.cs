/*
 * Shows the local users from GeneralInfo in a list box and saves them back from a hidden input.
 * The hidden field holds each user followed by ";". On save it is that field, not the list box,
 * that rebuilds localUsers.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.Localization;
using LANDETRO.Common.Web.FEViews;

namespace Configuration
{
	public class UserManager : TabPage
	{
		protected System.Web.UI.WebControls.ListBox LB_Users;
		

		protected System.Web.UI.WebControls.TextBox TXB_AddUser;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput4;
		protected System.Web.UI.WebControls.Label LBL_LocalUsersDesc;
		protected System.Web.UI.WebControls.Label LBL_Title;
		

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			GeneralInfo infoObj = (GeneralInfo)obj;
			LB_Users.Items.Clear();
			for (int i=0;i<infoObj.localUsers.Count;i++)
			{
				LB_Users.Items.Add(infoObj.localUsers[i].ToString());
				if (!postback)
				{
					// The hidden field is seeded only on the first load. On postback it keeps the
					// value the browser posted, so any client-side edits survive to SavePage.
					hiddenInput4.Value+=infoObj.localUsers[i].ToString() + ";";
				}
				
			}
		}

		public override bool ValidatePage()
		{
			return true;
		}

		public override object SavePage(object obj)
		{
			GeneralInfo infoObj = (GeneralInfo)obj;
			infoObj.localUsers.Clear();
			string[] users = hiddenInput4.Value.Split(';');
			// Length-1 drops the empty piece after the trailing ";". For example, "a;b;" splits to
			// a, b and "", and adds a and b. An empty field adds no users.
			for (int i=0;i<users.Length-1;i++)
			{
				infoObj.localUsers.Add(users[i]);
			}
			return obj;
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
