/*
 * Edits one attachment-checking rule through a property sheet with three tab controls, choosing
 * the rule from the "rule" query value, which is either "new" or an identifier passed to the
 * configuration service. On loading, GetCurrentState fills an AttachmentRuleInfo from defaults or
 * from the stored rule and hands it to the sheet. On saving, the sheet fills a fresh
 * AttachmentRuleInfo from the tabs, SaveSettings writes it back, and the browser is sent to the
 * list page. Every rule read, write and enumeration goes through m_cs, which Page_Load sets, so
 * those calls only work after Load has run.
 */
namespace Configuration
{
	using System;
	using LANDETRO.Common.Web.FEViews;
	using MEC.ConfigurationServices;
	using SelraNix.ML.Configuration;
	using System.Collections;
	using System.Web.UI.WebControls;
	using System.IO;
	using System.Diagnostics;

	/// <summary>
	///		Summary description for AttachmentChecking3.
	/// </summary>
	public class AttachmentChecking3 : LANDETRO.Common.Web.FEViews.BaseView
	{
		/// <summary>
		/// The sheet control found as "prop2"; it hosts the three tabs and raises the load, save
		/// and cancel events handled below.
		/// </summary>
		private LANDETRO.Common.Web.FEViews.PropSheetControl propSheetView;
		public MEC.ConfigurationServices.ConfigurationService m_cs;
		public System.Type serverType;
		/// <summary>
		/// Proxy used only while loading an existing rule, to turn stored user entries into display
		/// strings.
		/// </summary>
		public SelraNix.ML.Configuration.RemotingHelper serverClass;
		public System.Type serverTypeCs;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			propSheetView = (PropSheetControl) FindControl("prop2");
			propSheetView.RadControls = "~/RadControls/";
			propSheetView.TabStrip.Width = (Unit) 505;
			propSheetView.TabStrip.Height = (Unit) 475;
			propSheetView.Theme = "WindowsXP";
			propSheetView.LoadingSettings += new System.EventHandler(propSheetView_LoadingSettings);
			propSheetView.SavingSettings += new System.EventHandler(propSheetView_SavingSettings);
			propSheetView.Canceling += new System.EventHandler(propSheetView_Canceling);
			
			// Tab controls are loaded from the same folder as this page, so the .ascx files must
			// sit beside it.
			propSheetView.AddTab("tab1" , "General",(Page.TemplateSourceDirectory + "/AttachmentCheckingAdd1.ascx" ) ,null); 
			propSheetView.AddTab("tab2" , "Actions",(Page.TemplateSourceDirectory + "/AttachmentCheckingAdd2.ascx" ) ,null); 
			propSheetView.AddTab("tab3" , "Users/Folders",(Page.TemplateSourceDirectory + "/AttachmentCheckingAdd3.ascx" ) ,null); 
			propSheetView.ApplyButtonText = "Apply" ;
			propSheetView.ApplyButton.CssClass = "buttonStyle";
			propSheetView.CancelButton.CssClass = "buttonStyle";
			propSheetView.MessageCssClass = "ErrorText";
			// validateInput is client script; when it returns false, the onclick cancels the
			// postback and the form never reaches SavingSettings.
			propSheetView.ApplyButton.Attributes.Add("onclick", "return(validateInput());"); 

			serverType = typeof( MEC.ConfigurationServices.ConfigurationService );
			// Activator.GetObject only builds a proxy for the host's RemotingURI parameter, so a
			// wrong or unreachable URI surfaces on the first call through m_cs.
			m_cs = (MEC.ConfigurationServices.ConfigurationService)Activator.GetObject( serverType, Host.GetParameter("RemotingURI"));
		}

		public override string ContextMetaData
		{
			get
			{
				// The stylesheet parameter may be app-relative; ResolveUrl turns it into a path
				// the browser can load before it goes into the link tag.
				string s = Page.ResolveUrl(Host.GetParameter("stylesheet"));
				return "<LINK href='" + s + "' type=\"text/css\" rel=\"stylesheet\">";
			}
		}

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new EventHandler( AttachmentChecking_PreRender );
		}

		private void AttachmentChecking_PreRender(object sender,EventArgs e)
		{
		}

		private void propSheetView_SavingSettings( object sender, EventArgs e )
		{
			// save settings
			// get data
			AttachmentRuleInfo arInfo = new AttachmentRuleInfo();
			// The tabs' SavePage methods cast the object passed here to AttachmentRuleInfo, so the
			// type handed to the sheet must match.
			arInfo = (AttachmentRuleInfo)propSheetView.SaveSettings( arInfo );
			// now information is stored in mlinfo, save through remoting call
			
			if( Request.QueryString["rule"] == "new" )
			{
				// check for rule name
				if( !CheckForRuleName( arInfo.rulename ) )
				{
					SaveSettings( arInfo );
					RedirectToList();
				}
				else
				{
					// On a duplicate name nothing is saved and the page stays on the sheet,
					// showing the message.
					propSheetView.MessageVisible = true;
					propSheetView.MessageString = "Rule name already exists";
				}
			}
			else
			{
				// Existing rules skip the duplicate-name check and are saved as edited.
				SaveSettings( arInfo );
				RedirectToList();
			}
		}
	

		/// <summary>
		/// Returns true when any attachauth rule already has this DISPLAYNAME. The match is exact
		/// and case-sensitive, so "Rule A" and "rule a" differ. The loop stops at the first match,
		/// and the enumerator is closed either way.
		/// </summary>
		private bool CheckForRuleName( string rulename )
		{
			// enumerate through gfirules check if rulename exists
			IEnumRules enumRules;
			enumRules = m_cs.EnumRules("","attachauth");
			string rulename1 = "";
			string rulename2 = rulename;
			bool exists = false;
			while( enumRules.MoveNext() )
			{
				IRule gfirule = enumRules.CurrentRule;
				rulename1 = gfirule.GetValue("DISPLAYNAME").ToString();
				gfirule.Close();		// save handle
				if( rulename1 == rulename2 )
				{
					exists = true;
					break;
				}
			}
			enumRules.Close();
			return exists;
		}

		/// <summary>
		/// Fills arInfo with fixed defaults for a new rule, or with the stored rule's values
		/// otherwise; the result is always true.
		/// </summary>
		private bool GetCurrentState(ref AttachmentRuleInfo arInfo)
		{
			// call new load cs
			if( Request.QueryString["rule"] == "new" )
			{
			/*
			* New Attachment Checking Rule has these properties by default
			*/
				arInfo.blockall = true;
				arInfo.blockattachment = true;
				arInfo.blockexcept = false;
				arInfo.blockfilesgreater = false;
				arInfo.blockthis = false;
				arInfo.checkinbound = true;
				arInfo.checkoutbound = true;
				arInfo.delete = false;
				arInfo.deleteemail = false;
				// 2048*1024 = 2097152; the General tab divides by 1024 and shows 2048.
				arInfo.filesize = 2048*1024;
				arInfo.foldername = "";
				arInfo.logfile = "";
				arInfo.logoccurrence = false;
				arInfo.movetofolder = false;
				arInfo.notifymanager = true;
				arInfo.notifyuser = true;
				arInfo.quarantine = true;
				arInfo.exclude = true;
				arInfo.rulename = "New Attachment Checking Rule";
			}
			else
			{
				/*
				* load rule set rule to current cs state and place in mlinfo
				*/
				IRule landetroRule = null;
				try
				{
					// If the read fails, the error is traced and Redirect with true ends the
					// request, so the reads below never run on a null rule.
					landetroRule = m_cs.Read(Request.QueryString["rule"]);
				}
				catch( Exception e )
				{
					Trace.WriteLine( "error: "+ Host.GetOriginalPath()+
						"- Could not access Configuration Services, "+e.Message,
						"ConfigurationUI");
					Page.Response.Redirect("/mailsecurity/error.aspx?id=1", true);
				}
				arInfo.logoccurrence = Convert.ToBoolean(landetroRule.GetValue("LOG"));
				// Only the file-name part of the stored log path is shown; a stored
				// C:\logs\att.log becomes att.log.
				arInfo.logfile = Path.GetFileName(landetroRule.GetValue("LOGFILE").ToString());
				arInfo.exclude = Convert.ToBoolean(landetroRule.GetValue("EXCLUDE"));
				arInfo.checkinbound = Convert.ToBoolean(landetroRule.GetValue("CHKINBOUND"));
				arInfo.checkoutbound = Convert.ToBoolean(landetroRule.GetValue("CHKOUTBOUND"));
				arInfo.rulename = landetroRule.GetValue("DISPLAYNAME").ToString();
				arInfo.blockattachment = Convert.ToBoolean(landetroRule.GetValue("BLOCK"));
				arInfo.blockfilesgreater = Convert.ToBoolean(landetroRule.GetValue("CHKATTACHSIZE"));
				// int.Parse throws if BLOCKATTSIZE is not a whole number that fits in int.
				arInfo.filesize = int.Parse(landetroRule.GetValue("BLOCKATTSIZE").ToString());
				arInfo.foldername = landetroRule.GetValue("MOVETOFOLDER").ToString();
				arInfo.notifymanager = Convert.ToBoolean(landetroRule.GetValue("NOTIFYMANAGER"));
				arInfo.notifyuser = Convert.ToBoolean(landetroRule.GetValue("NOTIFYUSER"));
				// ATTACHEX holds several values, read one by one by index and then sorted so the
				// tab lists extensions in order.
				IRuleValueList landetroValueList = landetroRule.GetValueEx("ATTACHEX");
				for( int i = 0; i < landetroValueList.Count; ++i )
				{
					arInfo.extensions.Add( landetroValueList.GetValue("ATTACHEX",i).ToString());
				}
				arInfo.extensions.Sort();
				landetroValueList.Close();
				
				// TOKENS
				serverType = typeof( SelraNix.ML.Configuration.RemotingHelper );
				// serverType is reused here for the helper's type; m_cs was already built from the
				// earlier value.
				serverClass = (SelraNix.ML.Configuration.RemotingHelper)Activator.GetObject( serverType, Host.GetParameter("RemotingUtil"));
				

				IEnumUsers userList = landetroRule.EnumUsers();
				string tempUser; string resolvedUser;
				while( userList.MoveNext() )
				{
					tempUser = userList.CurrentUser;
					// Each stored user is resolved for display; an empty result falls back to the
					// stored string, so no user is dropped.
					resolvedUser = serverClass.ResolveUser(tempUser);
					if( resolvedUser.Length > 0 )
					{
						arInfo.userlist.Add( serverClass.ResolveUser(tempUser) );
					}
					else
					{
						arInfo.userlist.Add(tempUser);
					}
				}
				userList.Close();
				arInfo.userlist.Sort();
			

				// The fresh AttachmentRuleInfo starts with every action flag false, and only one
				// flag is set here. 1 maps to deleteemail and 2 to delete, the same mapping
				// SaveSettings writes. Any value outside 0 to 3 shows as quarantine.
				int ActionType = Convert.ToInt32(landetroRule.GetValue("ACTIONTYPE"));
				switch( ActionType )
				{
					case 0:
						arInfo.quarantine = true;
						break;
					case 2:
						arInfo.delete = true;
						break;
					case 1:
						arInfo.deleteemail = true;
						break;
					case 3:
						arInfo.movetofolder = true;
						break;
					default:
						arInfo.quarantine = true;
						break;
				}

				// Values other than 0, 1 and 2 leave all three filter flags false.
				int FilterType = Convert.ToInt32(landetroRule.GetValue("ATTACHFILTER"));
				switch( FilterType )
				{
					case 0:
						arInfo.blockall = true;
						break;
					case 1:
						arInfo.blockthis = true;
						break;
					case 2:
						arInfo.blockexcept = true;
						break;
				}
				landetroRule.Close();	// save handle
			}

			return true;
		}



		private void SaveSettings( AttachmentRuleInfo arInfo )
		{ 
			// call new load cs
			IRule landetroRule;
			if( Request.QueryString["rule"] == "new" )
			{
				landetroRule = m_cs.GetNewRule("Rule://attachauth");
			}
			else
			{
				landetroRule = m_cs.Read(Request.QueryString["rule"]);
			}
			
			// use value list already on gfirule
			landetroRule.SetValue("DISPLAYNAME" , arInfo.rulename);
			landetroRule.SetValue("BLOCK" , arInfo.blockattachment);
			landetroRule.SetValue("CHKINBOUND" , arInfo.checkinbound);
			landetroRule.SetValue("CHKOUTBOUND" , arInfo.checkoutbound);

			IRuleValueList landetroRuleValue = landetroRule.GetValueEx("ATTACHEX");
			// Deleting from the last index down keeps the remaining indexes valid; deleting upward
			// would skip every other entry. The list is then refilled from arInfo.extensions and
			// stored back with SetValueEx.
			for( int i = landetroRuleValue.Count-1; i > -1; --i )
			{
				landetroRuleValue.DeleteValue(i);
			}
			for( int i = 0; i < arInfo.extensions.Count; ++i )
			{
				landetroRuleValue.AddValue("ATTACHEX",arInfo.extensions[i]);
			}
			landetroRule.SetValueEx("ATTACHEX" , landetroRuleValue);
			landetroRule.SetValue("BLOCKATTSIZE" , arInfo.filesize);
			landetroRule.SetValue("ACTIONTYPE" , (int)0);
			landetroRule.SetValue("CHKATTACHSIZE" , arInfo.blockfilesgreater);
			// When several flags are true, the later check wins: quarantine 0, delete 2,
			// deleteemail 1, movetofolder 3. With quarantine and movetofolder both true the result
			// is 3, and with none true it stays 0.
			int ActionType = 0;
			// following lines to take care of special cases where
			// we have a bullet in each option
			// this is not suppose to happen but will be safe this way.
			if( arInfo.quarantine )
				ActionType = 0;
			if( arInfo.delete )
				ActionType = 2;
			if( arInfo.deleteemail )
				ActionType = 1;
			if( arInfo.movetofolder )
				ActionType = 3;

			landetroRule.SetValue("ACTIONTYPE" , ActionType );
			landetroRule.SetValue("MOVETOFOLDER" , arInfo.foldername);

			landetroRule.SetValue("NOTIFYUSER" , arInfo.notifyuser);
			landetroRule.SetValue("NOTIFYMANAGER" , arInfo.notifymanager);
			
			landetroRule.SetValue("LOG" , arInfo.logoccurrence);
			// A log file of exactly one backslash is not written, so LOGFILE keeps its stored
			// value.
			if( arInfo.logfile != @"\")
			{
				landetroRule.SetValue("LOGFILE" , arInfo.logfile );
			}

			// As with ActionType, the last true flag wins; if none is true, ATTACHFILTER is not
			// set here.
			if( arInfo.blockall )
			{
				landetroRule.SetValue("ATTACHFILTER" , (int)0);
			}
			if( arInfo.blockthis )
			{
				landetroRule.SetValue("ATTACHFILTER" , (int)1);
			}
			if( arInfo.blockexcept )
			{
				landetroRule.SetValue("ATTACHFILTER" , (int)2);
			}

			landetroRule.SetValue("EXCLUDE" , arInfo.exclude);

			// set same previous priority
			if( Request.QueryString["rule"] != "new" )
			{
				landetroRule.SetValue("PRIORITY" , landetroRule.GetValue("PRIORITY"));
			}
			else
			{
				// A new rule goes one above the largest existing priority; with no attachauth
				// rules GetLowestPriority returns -1, so the new rule gets 0.
				landetroRule.SetValue("PRIORITY" , this.GetLowestPriority()+1 );
			}

			// Save Rule to repos, but not to service yet
			m_cs.Write(landetroRule,false);

			// set users for rule
			// eliminate deleted user list
			DeletedUsers( arInfo.userlist , landetroRule );
			// Users missing from arInfo.userlist were removed just above. Each listed user not yet
			// on the rule is now added, so unchanged users are neither removed nor added twice.
			for( int i = 0; i < arInfo.userlist.Count; ++i )
			{
				if( !UserExists( arInfo.userlist[i].ToString() , landetroRule ) )
				{
					landetroRule.AddUser( arInfo.userlist[i].ToString() );
				}
			}
			// Both handles close only after the user changes, which run on the same rule handle
			// after Write.
			landetroRuleValue.Close();
			landetroRule.Close();	// save handle
		}
			
		/// <summary>
		/// Removes from the rule each stored user whose exact string is not in users.
		/// ArrayList.Contains makes this case-sensitive, and the entries must match the stored
		/// form, not a resolved display name.
		/// </summary>
		private void DeletedUsers( ArrayList users, IRule gfirule )
		{
			IEnumUsers userList = gfirule.EnumUsers();
			while( userList.MoveNext() )
			{
				string user = userList.CurrentUser;
				if( !users.Contains(user) )
				{
					gfirule.DeleteUser( user );
				}
			}
			userList.Close();
		}

		/// <summary>
		/// Scans the rule's users and stops at the first exact match; the enumerator is closed
		/// either way.
		/// </summary>
		private bool UserExists( string user, IRule gfirule )
		{
			bool exists = false;
			IEnumUsers userList = gfirule.EnumUsers();
			while( userList.MoveNext() && !exists )
			{
				string inuser = userList.CurrentUser;
				if( inuser == user )
				{
					exists = true;
				}
			}
			userList.Close();
			return exists;
		}

		/// <summary>
		/// Returns the largest PRIORITY among attachauth rules, or -1 when there are none;
		/// priorities 0, 3 and 1 give 3.
		/// </summary>
		private int GetLowestPriority()
		{
			// enumerate through gfirules, find highest priority
			IEnumRules rules;
			rules = m_cs.EnumRules("","attachauth");
			int Priority = -1;
			int tempPriority = -2;
			while( rules.MoveNext() )
			{
				IRule gfirule = rules.CurrentRule;
				tempPriority = Convert.ToInt32(gfirule.GetValue("PRIORITY"));
				if( tempPriority > Priority )
				{
					Priority = tempPriority;
				}
				gfirule.Close();		// save handle
			}
			rules.Close();				// save handle
			return Priority;
		}

		private void RedirectToList()
		{
			string path = Host.GetOriginalPath();
			// String.Replace is case-sensitive; /config/attachmentchecking3.aspx becomes
			// /config/attachmentcheckinglist3.aspx.
			path = path.Replace("attachmentchecking" , "attachmentcheckinglist");
			Page.Response.Redirect(path,true);
		}
			

		private void propSheetView_Canceling( object sender, System.EventArgs e )
		{
			RedirectToList();
		}

		private void propSheetView_LoadingSettings(object sender, System.EventArgs e)
		{
			// A fresh object on each load, so action and filter flags start false and only
			// GetCurrentState sets them.
			AttachmentRuleInfo arInfo = new AttachmentRuleInfo();
			GetCurrentState( ref arInfo );
			// load settings in the sheet
			propSheetView.LoadSettings( arInfo );
		}
	}
	
	public class AttachmentRuleInfo
	{
		public bool checkinbound;
		public bool checkoutbound;
		public bool blockall;
		public bool blockthis;
		public bool blockexcept;
		public bool blockfilesgreater;
		public int filesize;
		public bool blockattachment;
		public bool quarantine;
		public bool delete;
		public bool deleteemail;
		public bool notifyuser;
		public bool notifymanager;
		public bool logoccurrence;
		public string logfile;
		public string rulename;
		public bool movetofolder;
		public string foldername;
		public bool exclude;
		public System.Collections.ArrayList extensions = new System.Collections.ArrayList();
		public System.Collections.ArrayList userlist = new System.Collections.ArrayList();
	}
}
