/*
 * Shows and saves the settings for virus definition updates. InitPage copies them from a
 * VirusScanInfo object into the controls and SavePage copies them back. Two buttons ask a remoting
 * helper to update a component. InitPage keeps the dropdown selection in ViewState and the
 * component ID and base name in hidden inputs. The click handlers read those values back, restore
 * the dropdown, start the update and then call ReSetEngineLables on the sibling control "pv1".
 * Page_Load builds the header, the footer and client-side validation scripts on every request.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MailEssentials.Configuration;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
	/// <summary>
	///		Summary description for VirusUpdates.
	/// </summary>
	public class VirusUpdates31 : TabPage
	{
		protected System.Web.UI.WebControls.DropDownList DDL_DLOption;
		protected System.Web.UI.WebControls.TextBox TXB_Frequency;
		protected System.Web.UI.WebControls.Label LBL_LastUpdate;
		protected MEStringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_Table2;
		protected System.Web.UI.WebControls.Label LBL_Table3;
		protected System.Web.UI.WebControls.Label LBL_Table1;
		protected System.Web.UI.WebControls.Label LBL_Hrs;
		protected System.Web.UI.WebControls.Button BTN_DownloadNow;
		protected System.Web.UI.WebControls.Button BTN_ForceFullUpdate;
		protected System.Web.UI.WebControls.CheckBox CHK_CheckForUpdates;
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected System.Web.UI.WebControls.CheckBox CHK_NotifyOnSuccess;
		protected System.Web.UI.HtmlControls.HtmlInputHidden txtComponentID;
		protected System.Web.UI.HtmlControls.HtmlInputHidden txtBaseNameID;
		/// <summary>
		/// Set in Page_Load on every request; in the page lifecycle Load runs before button click
		/// events, so the click handlers can rely on it.
		/// </summary>
		private IRemotingHelper _serverClass;
		private void Page_Load(object sender, System.EventArgs e)
		{
			_serverClass = MasterClass.GetRemotingHelperInstance();
			// If downloadNotify() returns false in the browser, the button's postback is
			// cancelled.
			BTN_DownloadNow.Attributes.Add("onclick","return(downloadNotify());" );
			// Put user code to initialize the page here
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/VirusUpdates_ascx.Title"), "~/Img/patch_checking.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();
			// The script looks up each control by its rendered ClientID. checkfreqInput only
			// checks the box while update checks are on: "abc" or "2.5" is rejected. With checks
			// off it resets the box to 1 so the post still parses. checkUpdatesInterval rejects a
			// non-number or a value below 1, such as "0", when checks are on. Localized messages
			// are placed inside double-quoted JavaScript literals.
			string FormConfig = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
				"\tfunction checkfreqInput()\r\n" +
				"\t{\r\n" +
				"\tvar valuebox = document.getElementById(\"" + TXB_Frequency.ClientID + "\");\r\n" +
				"\tvar chkCheckForUpdates = document.getElementById(\"" + CHK_CheckForUpdates.ClientID + "\");\r\n" +
				"\tif (valuebox != null)\r\n" +
				"\t{\r\n" +
				"\t\tif(chkCheckForUpdates.checked)\r\n" +
				"\t\t{\r\n" +
				"\t\t\tif (isNaN(valuebox.value))\r\n" +
				"\t\t\t{\r\n" +
				"\t\t\t\talert(\"Invalid input\");\r\n" +
				"\t\t\t\treturn false;\r\n" +
				"\t\t\t}\r\n" +
				"\t\t\telse\r\n" +
				"\t\t\t{\r\n" +
				"\t\t\t\tif (valuebox.value.indexOf(\".\")!=-1)\r\n" +
				"\t\t\t\t{\r\n" +
				"\t\t\t\t\talert(\"" + StringsProvider1.GetString("/VirusUpdates_ascx.JsOnlyIntegers") + "\");\r\n" +
				"\t\t\t\t\treturn false;\r\n" +
				"\t\t\t\t}\r\n" +
				"\t\t\t\telse\r\n" +
				"\t\t\t\t{\r\n" +
				"\t\t\t\t\treturn true;\r\n" +
				"\t\t\t\t}\r\n" +
				"\t\t\t}\r\n" +
				"\t\t}\r\n" +
				"\t\telse\r\n" +
				"\t\t{\r\n" +
				"\t\t\tvaluebox.value = '1'; \r\n" +
				"\t\t\treturn true; \r\n" +
				"\t\t}\r\n" +
				"\t}\r\n" +
				"\t}\r\n" +
			"function checkUpdatesInterval()\r\n" +
			"{\r\n" +
			"\tvar freqBox = document.getElementById(\"" + TXB_Frequency.ClientID + "\");\r\n" +
			"\tvar chkCheckForUpdates = document.getElementById(\"" + CHK_CheckForUpdates.ClientID + "\");\r\n" +
			"\tif ((isNaN(freqBox.value) || freqBox.value<1) && chkCheckForUpdates.checked)\r\n" +
			"\t{\r\n" +
			"\t\talert(\"" + StringsProvider1.GetString("/VirusUpdates_ascx.JsIntervalAtLeast1Hr") + "\");\r\n" +
			"\t\treturn false;\r\n" +
			"\t}\r\n" +
			"\telse\r\n" +
			"\t{\r\n" +
			"\t\treturn true;\r\n" +
			"\t} " + "\t\r\n" +
			"}\r\n" +
			"\r\n" +
			"function SetAutomaticUpdatesEnabled()\r\n" +
			"{\r\n" +
			"\tvar cboOption = document.getElementById(\"" + DDL_DLOption.ClientID + "\");\r\n" +
			"\tvar txtFrequency = document.getElementById(\"" + TXB_Frequency.ClientID + "\");\r\n" +
			"\tvar lblTable1 = document.getElementById(\"" + LBL_Table1.ClientID + "\");\r\n" +
			"\tvar lblTable2 = document.getElementById(\"" + LBL_Table2.ClientID + "\");\r\n" +
			"\tvar chkCheckForUpdates = document.getElementById(\"" + CHK_CheckForUpdates.ClientID + "\");\r\n" +
			"\tEnableDisableControl(cboOption, chkCheckForUpdates.checked);\r\n" +
			"\tEnableDisableControl(txtFrequency, chkCheckForUpdates.checked);\r\n" +
			"\tEnableDisableControl(lblTable1, chkCheckForUpdates.checked);\r\n" +
			"\tEnableDisableControl(lblTable2, chkCheckForUpdates.checked);\r\n" +
			"}\r\n" +

			"</script>";

			// FindByValue returns null when no item has that value, so the dropdown markup must
			// contain items with values "1" and "0", or this line throws.
			this.DDL_DLOption.Items.FindByValue("1").Text = this.StringsProvider1.GetString("/VirusUpdates_ascx.DDL_DLOption1");
			this.DDL_DLOption.Items.FindByValue("0").Text = this.StringsProvider1.GetString("/VirusUpdates_ascx.DDL_DLOption0");

			// The key "vsu" together with this control's type means a second registration under
			// the same key is ignored for this page.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"vsu",FormConfig);
		}

		#region Overrides for VirusTab32

		public override void InitPage(string tabid, object obj, bool postback)
		{
			// Stops the browser from caching the page, so a reload shows current settings rather
			// than a stale copy.
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			VirusScanInfo vi = (VirusScanInfo)obj;
			CHK_CheckForUpdates.Checked = vi.enablechecks;
			TXB_Frequency.Text = vi.dlfrequency.ToString();
			// nodownload is matched against the dropdown item values, so it is expected to be 0 or
			// 1.
			DDL_DLOption.SelectedValue = vi.nodownload.ToString();
			// Kept so that the download buttons can restore this selection on their postback.
			this.ViewState["DDL_DLOption.SelectedValue"] = this.DDL_DLOption.SelectedValue;
			LBL_LastUpdate.Text = vi.lastdownload.ToString();
			this.txtComponentID.Value = vi.componentid;
			this.txtBaseNameID.Value = vi.basename;

			// Both buttons are disabled when the evaluation has expired, updates are not allowed,
			// or the license strings report no license or an expired evaluation.
			if (vi.isevalexpired || !vi.isavupdateable || vi.licenseupdatesexpirydate == "Not licensed" || vi.licenseupdates.StartsWith("Evaluation expired"))
			{
				this.BTN_DownloadNow.Enabled = false;
				this.BTN_ForceFullUpdate.Enabled = false;
			}

			// Runs after the disabling check and overrides it: with iseval true and isevalexpired
			// false, the buttons are enabled even when isavupdateable is false.
			if (vi.iseval && !vi.isevalexpired)
			{
				this.BTN_DownloadNow.Enabled = true;
				this.BTN_ForceFullUpdate.Enabled = true;
			}
            CHK_NotifyOnSuccess.Checked = vi.enablenotifyonsuccess;

		}
		public override object SavePage(object obj)
		{
			VirusScanInfo vi = (VirusScanInfo)obj;

			vi.enablechecks = CHK_CheckForUpdates.Checked;
			// Any text Int32.Parse rejects, such as "", "2.5" or "abc", saves as 1.
			try {vi.dlfrequency = System.Int32.Parse(TXB_Frequency.Text);}
			catch (Exception) {vi.dlfrequency = 1;}
			// No fallback here; the value comes from the dropdown items, "0" or "1".
			vi.nodownload = System.Int32.Parse(this.DDL_DLOption.SelectedValue);
            vi.enablenotifyonsuccess = CHK_NotifyOnSuccess.Checked;

			return vi;
		}
		public override bool ValidatePage()
		{
			bool validated = true;

			return validated;
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent wires the two click handlers and Page_Load, before base.OnInit runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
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
			this.BTN_DownloadNow.Click += new System.EventHandler(this.BTN_DownloadNow_Click);
			this.BTN_ForceFullUpdate.Click += new System.EventHandler(this.BTN_ForceFullUpdate_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void BTN_DownloadNow_Click(object sender, System.EventArgs e)
		{
			// The ViewState entry is written in InitPage; if it is missing, ToString on null
			// throws before any update starts.
			this.DDL_DLOption.SelectedValue = this.ViewState["DDL_DLOption.SelectedValue"].ToString();
			
			// The one-argument overload passes only the component ID from the hidden input.
			// Afterwards the sibling control "pv1" is cast and told to reset its engine labels.
			this._serverClass.UpdateComponent(this.txtComponentID.Value);

			((BitDefender31)this.Parent.FindControl("pv1")).ReSetEngineLables();
		}

		private void BTN_ForceFullUpdate_Click(object sender, System.EventArgs e)
		{
			this.DDL_DLOption.SelectedValue = this.ViewState["DDL_DLOption.SelectedValue"].ToString();
			
			// Same steps as the download button, but it calls the three-argument overload with the
			// base name and true.
			this._serverClass.UpdateComponent(this.txtComponentID.Value, this.txtBaseNameID.Value, true);

			((BitDefender31)this.Parent.FindControl("pv1")).ReSetEngineLables();
		}
	}
}
