using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace LANDETRO.Common.Web.FEViews
{
	/// <summary>
	/// Sample site master page
	/// </summary>
	[MasterPage()]
	public class Master : BaseView
	{
		protected System.Web.UI.WebControls.PlaceHolder masterContextContainer;
		protected ActionForm Form1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
			DataBind();
		}
		
		public override string PageTitle
		{
			get
			{
				return CalledContextPage.PageTitle;
			}
		}
		
		public override string ContextMetaData
		{
			get
			{
				return CalledContextPage.ContextMetaData;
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
