using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Xml.Xsl;
using System.Xml.XPath;

using MEC.Configuration.Base;
using MEC.ConfigurationServices;

using MailEssentials.StringsProvider;
#pragma warning disable CS0219

namespace SelraNix.Configuration
{
	/// <summary>
	/// Summary description for VirusScanning.
	/// </summary>
	public class VirusScanning : System.Web.UI.Page
    {
		public ConfigurationService? m_cs;
		public Type? serverTypeCs;
		public IRemotingHelper? serverClass;
        protected MEStringsProvider StringsProvider1;
        public Type? serverType;
        
		private void Page_Load(object sender, System.EventArgs e)
		{
			m_cs = MasterClass.GetConfigurationServiceInstance();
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
			((ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
