/*
 * Hosts a single-tab, read-only property sheet showing the installed product's version. Page_Load
 * configures the sheet, adds the VersionInfo.ascx tab and subscribes to LoadingSettings. When the
 * sheet raises that event, GetCurrentState fills a VerInfo from local machine registry keys, and
 * LoadSettings hands it to the tab. Apply and Cancel are hidden because nothing is saved.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.FEViews;
using LANDETRO.Common.Web.Localization;
using Microsoft.Win32;

namespace Configuration
{
	public class VersionInfo3 : BaseView
	{
		private PropSheetControl propSheetView;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// If the markup has no control with id "prop2", this cast yields null and the next
			// line throws.
			propSheetView = (PropSheetControl) this.FindControl("prop2");
			propSheetView.Theme="WindowsXPSingle";
			propSheetView.RadControls = ConfigurationSettings.AppSettings["RadControls"];
			propSheetView.MessageVisible = false;
			propSheetView.ControlWidth=500;
			propSheetView.MessageCssClass = "ErrorText";
			propSheetView.ApplyButton.CssClass="buttonStyle";
			propSheetView.CancelButton.CssClass="buttonStyle";
			propSheetView.TabStrip.Height=325;
			propSheetView.LoadingSettings+=new EventHandler(propSheetView_LoadingSettings);

			// The tab title comes from the string resource "Tab1". The user control path is
			// relative to this page's folder.
			propSheetView.AddTab("tab1",StringsProvider1.GetString (null,"Tab1"),Page.TemplateSourceDirectory + "/VersionInfo.ascx",null);
			propSheetView.CancelButtonVisible = false;
			propSheetView.ApplyButtonVisible=false;

		}

		/// <summary>
		/// OpenSubKey returns null for a missing key and GetValue returns null for a missing value.
		/// Either one makes the following ToString throw, so every key and value read here must
		/// exist. The version is "MajorVer.MinorVer"; for example, 4 and 2 give "4.2".
		/// </summary>
		private void GetCurrentState(ref VerInfo verInfo)
		{

			RegistryKey rKey1 = null;
			try
			{
			rKey1 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\SelraNix\\MailSecurity");
			string build = rKey1.GetValue("Build").ToString();


			rKey1.Close();
			rKey1 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\SelraNix\\MailSecurity\\StandardSchema\\MSECGW\\ProductName");
			string version = rKey1.GetValue("MajorVer").ToString() + "." + rKey1.GetValue("MinorVer").ToString();
			string description = rKey1.GetValue("Long").ToString();


			verInfo.build=build;
			verInfo.version=version;
			verInfo.description=description;

			// The company name is the "Long" value of the sibling CompanyName key.
			rKey1.Close();
			rKey1 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\SelraNix\\MailSecurity\\StandardSchema\\MSECGW\\CompanyName");
			verInfo.companyname=rKey1.GetValue("Long").ToString();
			}
			finally
			{
				if (rKey1 != null)
					rKey1.Close();
			}

		}

		private void propSheetView_LoadingSettings(object sender, EventArgs e)
		{
			VerInfo verInfo = new VerInfo();
			GetCurrentState(ref verInfo);
			propSheetView.LoadSettings(verInfo);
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

		/// <summary>
		/// Only the host's stylesheet is linked; this page needs no tab strip CSS of its own.
		/// </summary>
		public override string ContextMetaData
		{
			get
			{
				string sXSLUrl = this.Page.ResolveUrl(Host.GetParameter("stylesheet"));
				return "<LINK href='"+ sXSLUrl +"' type=\"text/css\" rel=\"stylesheet\">";
			}
		}
	}
}
