/*
 * Lets an administrator pick and test the reporting database in a popup window, and sends every
 * read and write to a local remoting service. Page_Load gets a new proxy on each request. On the
 * first display only, it shows the stored settings and checks the Access or SQL Server option, and
 * SetControls then shows the matching panel. For SQL Server, the refresh button lists the server's
 * databases and keeps the typed password in session, which the save button later reads, so a
 * refresh must come before a save. A successful save submits the opener's form and closes this
 * window.
 */
namespace Configuration
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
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
    using SelraNix.Quarantine;
	using System.Runtime.Remoting;
    using SelraNix.ML.Configuration;
	using System.Configuration;

	/// <summary>
	/// Summary description for reportingnew.
	/// </summary>
	public class reportingnew : BaseView 
	{
		protected System.Web.UI.WebControls.TextBox TXB_FileLocation;
		protected System.Web.UI.WebControls.Label LBL_AccessFile;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected System.Web.UI.WebControls.TextBox TXB_SqlPw;
		protected System.Web.UI.WebControls.Label LBL_SQLPassword;
		protected System.Web.UI.WebControls.TextBox TXB_SqlUser;
		protected System.Web.UI.WebControls.Label LBL_SQLUser;
		protected System.Web.UI.WebControls.DropDownList DDL_Databases;
		protected System.Web.UI.WebControls.Label LBL_SQLDatabase;
		protected System.Web.UI.WebControls.DropDownList DDL_Servers;
		protected System.Web.UI.WebControls.Label LBL_SQLServer;
		/// <summary>
		/// Panel1 holds the SQL Server inputs and Panel2 the Access file input; SetControls keeps
		/// exactly one of them visible.
		/// </summary>
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.RadioButton RB_SQL;
		protected System.Web.UI.WebControls.RadioButton RB_Access;
		protected System.Web.UI.WebControls.Label LBL_CurrDbLocSet;
		protected System.Web.UI.WebControls.Label LBL_CurrDbLoc;
		protected System.Web.UI.WebControls.Label LBL_CurrDbTypeSet;
		protected System.Web.UI.WebControls.Label LBL_CurrDbType;
		protected System.Web.UI.WebControls.Label LBL_CurrDbFS;
    protected System.Web.UI.WebControls.Label LBL_NewDbFS;
    private System.Type serverType;
	protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Button BTN_DbRefresh;
	
    protected System.Web.UI.WebControls.Label PrefixContainer;
    protected System.Web.UI.WebControls.Label SuffixContainer;

    protected System.Web.UI.WebControls.Button Button1;
    protected System.Web.UI.WebControls.Label LBL_Message;

    /// <summary>
    /// Proxy to the remoting service, built again in every Page_Load because a page instance does
    /// not live past one request.
    /// </summary>
    private RemotingHelper serverClass;

		private void Page_Load(object sender, System.EventArgs e)
		{
            serverType = typeof(RemotingHelper);

            // Activator.GetObject only builds a proxy, so a service that is not running shows up
            // at the first remote call, not here.
            serverClass = (RemotingHelper)Activator.GetObject(serverType, "tcp://localhost:8013/RemotingHelper");


            qSubRoot r = new qSubRoot();
            PrefixContainer.Text = r.getTopContainer(this.Page, "Reporting", "Configure Reporting", "~/Img/reportingwindow.gif", "~/Img/tabLeftOn.gif", "~/Img/tabMiddleOn.gif", "~/Img/tabRightOn.gif", "~/Img/tabRightOnBack.gif", "550", "450");
            SuffixContainer.Text = r.getLowContainer();
			
			if (!Page.IsPostBack)
			{
                // The list is read by position: index 0 holds the type as "0" for Access, index 1
                // the file path, and index 3 what is shown as the SQL location; SaveSettings
                // writes the database name at index 3.
                ArrayList a = serverClass.GetReportingSettings();
	
                // Any type other than "0" is treated as SQL Server.
                if (a[0].ToString() == "0")
				{
					this.LBL_CurrDbTypeSet.Text = "Microsoft Access";
                    this.LBL_CurrDbLocSet.Text = a[1].ToString();


					((CheckBox)RB_Access).Checked = true;

				}
				else
				{
					this.LBL_CurrDbTypeSet.Text = "Microsoft SQL Server";
					this.LBL_CurrDbLocSet.Text = a[3].ToString();


					((CheckBox)RB_SQL).Checked = true;

				}
                // The file box is filled from index 1 in both branches, so switching to Access
                // starts with the stored path.
                TXB_FileLocation.Text = a[1].ToString();
				Image1.ImageUrl = ResolveUrl("~/Img/reportingwindowdb.gif");
				// This runs only on the first request; after that the radio button handlers call
				// SetControls.
				SetControls();
			}
		}

		public override string ContextMetaData 
		{
			get
			{
				// Builds link tags for the stylesheet named by the host's parameter and for the
				// tab strip style sheet.
				string ss = Page.ResolveUrl(base.Host.GetParameter("stylesheet"));
				return "<LINK href='" + ss + "' type=\"text/css\" rel=\"stylesheet\" > " + 
                    "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css") + "\">";
			}
		}


        private void SetControls()
        {
            // Both panels depend on the Access button alone, so if neither button is checked the
            // SQL panel shows.
            Panel1.Visible = !(((CheckBox)RB_Access).Checked);
            Panel2.Visible = ((CheckBox)RB_Access).Checked;


            if (Panel1.Visible)//if SQL, then populate servers
            {
                // Each call made while SQL is chosen fetches and binds the server list again.
                this.DDL_Servers.DataSource = serverClass.GetSqlServers();
                this.DDL_Servers.DataBind();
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
			this.RB_Access.CheckedChanged += new System.EventHandler(this.RB_Access_CheckedChanged);
			this.RB_SQL.CheckedChanged += new System.EventHandler(this.RB_SQL_CheckedChanged);
			this.DDL_Servers.SelectedIndexChanged += new System.EventHandler(this.DDL_Servers_SelectedIndexChanged);
			this.BTN_DbRefresh.Click += new System.EventHandler(this.Button2_Click);
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void RB_Access_CheckedChanged(object sender, System.EventArgs e)
		{
			SetControls();

		}

		private void RB_SQL_CheckedChanged(object sender, System.EventArgs e)
		{
			SetControls();

		}

		private void DDL_Servers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}


        /// <summary>
        /// Builds the six-entry settings list, has the service validate it, and stores it only if
        /// validation passes; returns true on success so the caller may close the window.
        /// </summary>
        private bool SaveSettings()
        {
            try
            {
                ArrayList al = new ArrayList();
                if (((CheckBox)RB_Access).Checked)
                {
                    // Access gets type 0 and the file path, and the four SQL entries stay empty,
                    // so the list always has six entries.
                    al.Add(0);
                    al.Add(((TextBox)TXB_FileLocation).Text);
                    al.Add("");
                    al.Add("");
                    al.Add("");
                    al.Add("");

                }
                else
                {
                    // An empty database choice, such as before any refresh, throws and lands in
                    // the catch below.
                    if (((DropDownList)DDL_Databases).SelectedValue.Length > 0 )
                    {
                        al.Add(1);
                        al.Add("");
                        al.Add(((DropDownList)DDL_Servers).SelectedValue);
                        al.Add(((DropDownList)DDL_Databases).SelectedValue);
                        al.Add(((TextBox)TXB_SqlUser).Text);
                        // The password comes from session, set by the refresh button, not from the
                        // password box; with no earlier refresh the session value is null,
                        // ToString throws, and the catch shows the connect error.
                        al.Add(this.Session["userpassword"].ToString());


                    }
                    else
                        throw new Exception("Invalid Database");
                }

                // Validation runs before the write, so a failed connection test leaves the stored
                // settings unchanged.
                if (serverClass.ValidateReportingSettings(al))
                {
                    serverClass.SetReportingSettings(al);
                    return true;
                }
                else
                {
                    ((Label)LBL_Message).Visible = true;
                    LBL_Message.Text = "Could not connect to database";
                    return false;
                }

            }
            catch
            {
                ((Label)LBL_Message).Visible = true;
                // Any exception, including one from a remote call, ends in this same message and a
                // false result.
                LBL_Message.Text = "Could not connect to database";
                return false;
            }
		
		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			if (SaveSettings())
			{
		        // Only a successful save closes the popup; on failure the window stays open with
		        // the message visible.
		        RegisterRefreshAndClose();
			}
            	
		}

		private void RegisterRefreshAndClose()
		{
			string sScript = "";
			// The script finds the opener's form named Form1, through the forms collection under
			// Netscape and by name otherwise, submits it so the opener reloads, then closes this
			// window.
			sScript += "<script language=\"javascript\" type=\"text/javascript\">\r";
			sScript += "var theform;\r";
			sScript += "if (window.navigator.appName.toLowerCase().indexOf(\"netscape\") > -1)\r";
			sScript += "{\r";
			sScript += "theform = window.opener.document.forms[\"Form1\"];\r";
			sScript += "}\r";
			sScript += "else\r";
			sScript += "{\r";
			sScript += "var callerDoc = window.opener.document;\r";
			sScript += "theform = callerDoc.Form1;\r";
			sScript += "}\r";
			sScript += "theform.submit();\r";
			sScript += "window.close();</script>";
	   
			// Because of the "refreshclose" key, the block is added only once if it is registered
			// twice in one request.
			this.Page.RegisterClientScriptBlock("refreshclose", sScript);

		}


		private void Button2_Click(object sender, System.EventArgs e)
		{
			// The list is cleared first, so a failed lookup leaves it empty rather than showing
			// databases from another server.
			this.DDL_Databases.Items.Clear();
            try
            {
                this.DDL_Databases.DataSource = serverClass.GetDatabases(TXB_SqlUser.Text, TXB_SqlPw.Text, DDL_Servers.SelectedValue);
                // The password is kept for SaveSettings only after GetDatabases succeeds, because
                // an exception skips this line.
                this.Session["userpassword"] = TXB_SqlPw.Text;
                this.DDL_Databases.DataBind();
                ((Label)LBL_Message).Visible = false;
            }
            catch
            {
                ((Label)LBL_Message).Visible = true;
                LBL_Message.Text = "Could not connect to SQL server. Verify credentials and try again";
            }

		}

		
	}
}
