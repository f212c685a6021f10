namespace SelraNix.Quarantine
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using SelraNix.ML.QSS;
	using LANDETRO.Common.Web.Localization;
	using MEC.Configuration;
	using MEC.ConfigurationServices;

	public class notificationAgent : LANDETRO.Common.Web.FEViews.BaseView
	{
		public string itemID;
		public string action; //this value will be: approve,delete,resubmit
		public IQuarantineStore serverClass;
		public Type serverType;
		public string remotingURI;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label Label1;
		public IQuarManageItem manager;

		public string cssPathURL
		{
			get
			{
			
				return Page.ResolveUrl(Host.GetParameter("stylesheet"));  
			}
		}
		/// <summary>
		/// Overriden method to supply page specific resources required by this view
		/// </summary>
		public override string ContextMetaData 
		{
			get 
			{
				string cssstyle = Page.ResolveUrl(Host.GetParameter("stylesheet"));
				return "<LINK href='" + cssstyle + "' type=\"text/css\" rel=\"stylesheet\">";
			}
		}

		public override string PageTitle
		{
			get { return "Contoso MailSecurity [Notification]";}
		}


		public string getValueFromKey(string key) 
		{
			if (StringsProvider1.GetString(null, key)!=null)
			{
				return StringsProvider1.GetString(null, key);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Handles the callback from a notification link: performs the
		/// requested action on the quarantined item and shows the result.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Page_Load(object sender, System.EventArgs e)
		{
			
			//Callback from notification link
			//Should have parameters: itemID, action
 			int status = 0; //set status to 0 as default;
			try
			{

				this.remotingURI = Host.GetParameter("RemotingURI");

                this.itemID = Request.Params["longID"];
				this.itemID = this.itemID.Trim();
				this.ViewState["itemID"] = itemID;

				this.action	= Request.Params["action"];
				this.action = this.action.Trim();
				this.ViewState["action"] = action;

				this.serverType = typeof( IQuarantineStore );
				this.serverClass = (IQuarantineStore) Activator.GetObject( this.serverType , this.remotingURI);

				manager = serverClass.getQuarManageItem();
				QSSRESULT result = QSSRESULT.QSS_OK;
				if( ( !"deleted".Equals( action ) ) && ( !"deletenotified".Equals( action ) ) && ( !"stripapproved".Equals( action ) ) && ( !"approved".Equals( action ) )  && ( !"resubmitted".Equals( action ) ) ) //do the undone operation
				{
					result = QSSRESULT.NOTIFY_ACTIONUNDONE;
					status = 1;
				}

				if( itemID.Length > 0 && action.Equals("approve") ) //approve item
				{
					result = manager.approveItem( itemID );
					status = 0;
				}
				else if( itemID.Length > 0 && action.Equals("delete") ) //discard item
				{
					result = manager.discardItem( itemID );
					status = 0;
				}
				else if( itemID.Length > 0 && action.Equals("resubmit") ) //resubmit item
				{
					result = manager.resubmitItem( itemID );
					status = 0;
				}
				else if( itemID.Length > 0 && action.Equals("deletenotify") ) //approve item by deletenotify
				{
					Hashtable ht = new Hashtable();
					ht.Add("action", "deletenotify");
					result = manager.approveItem( itemID , ht);
					status = 0;
				}
				else if( itemID.Length > 0 && action.Equals("stripapprove") ) //approve item by stripapprove
				{
					Hashtable ht = new Hashtable();
					ht.Add("action", "stripapprove");
					result = manager.approveItem( itemID , ht);
					status = 0;
				}

				if( result != QSSRESULT.QSS_OK ) // failed
				{
					status = 1;
				}

			}
			catch (System.Exception) 
			{	
				status = 1;  //operation failed
			}
			if ( status == 0 )
			{
				if ( action.Equals("approve") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "aps");
				}
				else if ( action.Equals("delete") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "des");
				}
				else if ( action.Equals("stripapprove") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "apstrips");
				}
				else if ( action.Equals("deletenotify") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "denotifs");
				}
				else if ( action.Equals("resubmit") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "res");
				}
				else if ( action.Equals("deletenotified") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "denotifs");
				}
				else if ( action.Equals("stripapproved") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "apstrips");
				}
				else if ( action.Equals("approved") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "aps");
				}
				else if ( action.Equals("deleted") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "des");
				}
				else if ( action.Equals("resubmitted") ) 
				{
					Label1.Text = StringsProvider1.GetString(null, "res");
				}
			}
			else
			{
				Label1.Text = StringsProvider1.GetString(null, "failed");

			}
		}

		protected override void OnInit(EventArgs e)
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
	}
}
