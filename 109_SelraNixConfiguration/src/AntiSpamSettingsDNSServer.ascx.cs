/*
 * A tab page that edits the DNS server choice in AntiSpamSettingsObj.DNSServer: the default
 * server, or one typed into a text box. Page_Load emits client script that enables the text box
 * only for the specified option and validates the address before submission. InitPage and SavePage
 * copy the settings to and from the controls. The test button asks the remoting helper to check
 * the current entry and shows a localized result.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using MEC.Configuration.Base;

	/// <summary>
	///		Summary description for AntiSpamSettingsDNSServer.
	/// </summary>
	public class AntiSpamSettingsDNSServer : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Panel PN_Languages;
		protected System.Web.UI.WebControls.Label lblDNSHeader;
		protected System.Web.UI.WebControls.RadioButton rdbDefaultDNS;
		protected System.Web.UI.WebControls.RadioButton rdbSpecifiedDNS;
		protected System.Web.UI.WebControls.TextBox txtDNSServer;
		protected System.Web.UI.WebControls.Button btnTestDNS;
		protected System.Web.UI.WebControls.Label lblTestResult;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		#region Web Form Designer generated code

		/// <summary>
		/// Raises the Init event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.StringsProvider1)).EndInit();

			// base.OnInit runs after the strings provider has finished initializing.
			base.OnInit(e);
		}
		#endregion

		protected void Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(Page,
				StringsProvider1.GetString("/AntiSpamSettingsDNSServer_ascx._ctl0:Header"),
				"~/Img/antispam_settings_dns.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// validateDNS calls CheckDNSAddress only when the specified radio is checked, so with
			// the default radio any text passes. The alert text is escaped by hand, backslash
			// first so the escapes added after it are not doubled. For example, "it's" becomes
			// "it\'s", and line breaks become \r and \n.
			string strScript =
				"<script language=\"javascript\" type=\"text/javascript\">\r\n" +
				"function setDNSServerEnabled()\r\n{\r\n" +
				"	var defaultrb = document.getElementById(\"" + this.rdbDefaultDNS.ClientID + "\");\r\n" +
				"   var specifiedrb = document.getElementById(\"" + this.rdbSpecifiedDNS.ClientID + "\");\r\n" +
				"   var dnstxt = document.getElementById(\"" + this.txtDNSServer.ClientID + "\");\r\n" +
				"   EnableDisableControl(dnstxt, specifiedrb.checked);  \r\n" +
				"}\r\n" +
				"function validateDNS()\r\n{\r\n" +
				"	var defaultrb = document.getElementById(\"" + this.rdbDefaultDNS.ClientID + "\");\r\n" +
				"   var specifiedrb = document.getElementById(\"" + this.rdbSpecifiedDNS.ClientID + "\");\r\n" +
				"   var dnstxt = document.getElementById(\"" + this.txtDNSServer.ClientID + "\");\r\n" +
				"   var dns = document.getElementById('" + this.txtDNSServer.ClientID + "').value; \r\n" +
				"   if (specifiedrb.checked) \r\n" +
				"   { \r\n" +
				"       if(!CheckDNSAddress(dns)) \r\n" +
				"       { \r\n" +
				"           alert('" + StringsProvider1.GetString("dnsInvalid").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "'); \r\n" +
				"           return false; \r\n" +
				"       } \r\n" +
				"   } \r\n" +
				"   return true; \r\n" +
				"}\r\n" +
				"</script>";
			// Registered once per page under this type and key.
			Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "AntiSpamSettingsDNSServer", strScript);
		}

		public override void InitPage(string tabId, Object obj, bool postback)
		{
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;
			// The specified address is loaded even when the default server is chosen, so it
			// survives switching back.
			txtDNSServer.Text = ass.DNSServer.SpecifiedDNS;
			// A DNSType other than Default or Specified leaves both radios as they were.
			switch(ass.DNSServer.DNSType)
			{
				case DNSType.Default:
					rdbDefaultDNS.Checked = true;
					break;
				case DNSType.Specified:
					rdbSpecifiedDNS.Checked = true;
					break;
			}
		}

		public override object SavePage(object obj)
		{
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;
			// The text is saved regardless of the radio, so a typed address is kept even with the
			// default server chosen.
			ass.DNSServer.SpecifiedDNS = txtDNSServer.Text;
			// If neither radio is checked, DNSType keeps its previous value.
			if (rdbDefaultDNS.Checked)
			{
				ass.DNSServer.DNSType = DNSType.Default;
			}
			else if (rdbSpecifiedDNS.Checked)
			{
				ass.DNSServer.DNSType = DNSType.Specified;
			}
			return ass;
		}

		protected void btnTestDNS_Click(object sender, System.EventArgs e)
		{
			IRemotingHelper remotingHelper = MasterClass.GetRemotingHelperInstance();

			// The text box value and the default flag are both passed, so the result depends on
			// the unsaved page state, not on the stored settings.
			if (remotingHelper.IsDNSTestSuccessful(txtDNSServer.Text, this.rdbDefaultDNS.Checked))
			{
				this.lblTestResult.Text = StringsProvider1.GetString("testSuccessful");
			}
			else
			{
				this.lblTestResult.Text = StringsProvider1.GetString("testFailed");
			}
		}
	}
}
