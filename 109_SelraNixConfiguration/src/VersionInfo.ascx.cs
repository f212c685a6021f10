using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Configuration;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;



namespace SelraNix.Configuration {
	public class VersionInfoControl31 : TabPage {
		protected System.Web.UI.WebControls.Literal PrefixContainer;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		protected System.Web.UI.WebControls.Label LBL_Desc2;
		protected System.Web.UI.WebControls.Label LBL_AVDesc;
		protected System.Web.UI.WebControls.Literal LtCurentBuildVersion;
		protected System.Web.UI.WebControls.Label LBL_Version1;
		protected System.Web.UI.WebControls.Label LBL_Version;
		protected System.Web.UI.WebControls.Label LBL_Build1;
		protected System.Web.UI.WebControls.Label LBL_Build;
		protected System.Web.UI.WebControls.Label LBL_NewBuild;
		protected System.Web.UI.WebControls.Button BTN_CheckBuild;
		protected System.Web.UI.HtmlControls.HtmlGenericControl dvNewVersion;
		protected System.Web.UI.WebControls.Label lblNewName;
		protected System.Web.UI.WebControls.Label lblNewNameValue;
		protected System.Web.UI.WebControls.Label lblNewVerson;
		protected System.Web.UI.WebControls.Label lblNewVersonValue;
		protected System.Web.UI.WebControls.Label lblNewBuild;
		protected System.Web.UI.WebControls.Label lblNewBuildValue;
		protected System.Web.UI.WebControls.Label lblNewURL;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkNewURL;
		protected System.Web.UI.WebControls.Label lblNewURLValue;
		protected System.Web.UI.WebControls.Label lblNewKB;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkNewKB;
		protected System.Web.UI.WebControls.Label lblNewKBValue;
		protected System.Web.UI.WebControls.Literal SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

	  /// <summary>
	  /// Reassigned in each Page_Load and not kept between requests.
	  /// </summary>
	  public MEC.Configuration.Base.IRemotingHelper serverClass;

	  //
	  //	Page			Load
	  //
	  protected void Page_Load(object sender, System.EventArgs e)
	  {
		// The header title comes from StringsProvider1 and is shown with the version icon.
		PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/VersionInfo_ascx.Title"),
																	"~/Img/version_info.gif");
		SuffixContainer.Text = MasterClass.getLowContainerHeader();

		serverClass = MasterClass.GetRemotingHelperInstance();
	  }

	  //
	  //	init the page
	  //
	  public override void InitPage(string tabid, object obj, bool postback)
	  {
		// obj must be a VerInfo, or the cast throws InvalidCastException.
		VerInfo verinfo = (VerInfo)obj;
		LBL_Version.Text = verinfo.displayversion;
		LBL_Build.Text = verinfo.build;
		LBL_Desc1.Text = verinfo.description;
		LBL_Desc2.Text = verinfo.companyname;
		// This fixed HTML is assigned directly and does not go through StringsProvider1.
		LBL_AVDesc.Text = "Anti Virus Engines are  copyright of their respective owners.<br/>\r\n" +
                                "                                BitDefender - © BitDefender 1997-2018 All rights reserved.<br/>\r\n" +
                                "                                Avira - © 2018 Avira Operations GmbH & Co. KG. All rights reserved.<br/>\r\n" +
                                "                                Sophos - © 1997 - 2018 Sophos Ltd. All rights reserved.<br/>\r\n" +
                                "                                ";
		
	  
	  }
    
	    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        InitializeComponent();
        // InitializeComponent runs before the base class's OnInit.
        base.OnInit(e);
    }
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		
		}
	  #endregion

	  protected void BTN_CheckBuild_Click(object sender, System.EventArgs e)
	  {
		// The handler acts on 1 (a newer build), 0 (up to date) and -1 (the check failed). Any
		// other value leaves the message and the details panel as they were.
		int ret =  serverClass.CheckNewBuild();
		switch(ret)
		{
			case 1:	//newbuild available
				// The release details are read only after CheckNewBuild has reported that a newer
				// build exists.
				Release latestReleaseInfo =
					serverClass.GlobalLatestVersion;
				LBL_NewBuild.Text = StringsProvider1.GetString("/VersionInfo_ascx.CheckingNewBuildAva");
				lblNewNameValue.Text = latestReleaseInfo.Name;
				lblNewVersonValue.Text = latestReleaseInfo.Version.ToString();
				lblNewBuildValue.Text = latestReleaseInfo.Build.ToString();
				// The chained assignment uses one URL both as the visible label text and as the
				// link target; the KB line below works the same way.
				lnkNewURL.HRef = lblNewURLValue.Text = latestReleaseInfo.URL;
				lnkNewKB.HRef =lblNewKBValue.Text = latestReleaseInfo.KB;
				// An empty display value removes the inline hiding, so the details panel appears.
				dvNewVersion.Style["display"] = string.Empty;
				break;
			case 0:
				LBL_NewBuild.Text = StringsProvider1.GetString("/VersionInfo_ascx.CheckingNoNewBuild");
				// The panel is hidden again so that details from an earlier check in the same view
				// do not stay on screen.
				dvNewVersion.Style["display"] = "none";
				break;
			case -1:
				LBL_NewBuild.Text = StringsProvider1.GetString("/VersionInfo_ascx.CheckingError");
				dvNewVersion.Style["display"] = "none";
				break;
		}
	  }
	}
}
