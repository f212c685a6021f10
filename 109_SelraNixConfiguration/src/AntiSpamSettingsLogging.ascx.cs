/*
 * A tab page that edits log rotation in AntiSpamSettingsObj.AntiSpamLogging: on or off, by size in
 * MB or by time (daily, weekly, monthly). Page_Load emits client script that switches the controls
 * on and off and checks the size, then localizes the drop-down texts. InitPage maps the stored
 * enums to the radios and drop-down values. SavePage maps them back. The strings "Daily", "Weekly"
 * and "Monthly" must match the drop-down item values.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using MEC.Configuration.Base;

	/// <summary>
	///		Summary description for AntiSpamSettingsLogging.
	/// </summary>
	public class AntiSpamSettingsLogging : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Panel PN_Languages;
		protected System.Web.UI.WebControls.Label lblRotationHeader;
		protected System.Web.UI.WebControls.Label lblDesc;
		protected System.Web.UI.WebControls.CheckBox chkRotation;
		protected System.Web.UI.WebControls.RadioButton rdbBySize;
		protected System.Web.UI.WebControls.TextBox txtSize;
		protected System.Web.UI.WebControls.RadioButton rdbByTime;
		protected System.Web.UI.WebControls.DropDownList ddlTimeType;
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
				StringsProvider1.GetString("/AntiSpamSettingsLogging_ascx._ctl0:Header"),
				"~/Img/antispam_settings_log.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// setLoggingEnabled first disables all four rotation controls when rotation is off.
			// When rotation is on, the size box follows the by-size radio and the drop-down
			// follows the by-time radio. validateLogging requires the size to be an integer from 1
			// to 2147483647, the Int32 maximum, whenever rotation is on, even when time rotation
			// is chosen.
			string strScript =
				"<script language=\"javascript\" type=\"text/javascript\">\r\n" +
				"function setLoggingEnabled()\r\n{\r\n" +
				"	var rotationchk = document.getElementById(\"" + this.chkRotation.ClientID + "\");\r\n" +
				"	var bysizerb = document.getElementById(\"" + this.rdbBySize.ClientID + "\");\r\n" +
				"   var bytimerb = document.getElementById(\"" + this.rdbByTime.ClientID + "\");\r\n" +
				"   var sizetxt = document.getElementById(\"" + this.txtSize.ClientID + "\");\r\n" +
				"   var timeddl = document.getElementById(\"" + this.ddlTimeType.ClientID + "\");\r\n" +
				"   EnableDisableControl(timeddl, rotationchk.checked);" +
				"   EnableDisableControl(sizetxt, rotationchk.checked);" +
				"   EnableDisableControl(bytimerb, rotationchk.checked);" +
				"   EnableDisableControl(bysizerb, rotationchk.checked);" +
				"   if(rotationchk.checked) \r\n" +
				"   { \r\n" +
				"       EnableDisableControl(sizetxt, bysizerb.checked);  \r\n" +
				"       EnableDisableControl(timeddl, bytimerb.checked);  \r\n" +
				"   } \r\n" +
				"}\r\n" +
				"function validateLogging()\r\n{\r\n" +
				"	var rotationchk = document.getElementById(\"" + this.chkRotation.ClientID + "\");\r\n" +
				"	var bysizerb = document.getElementById(\"" + this.rdbBySize.ClientID + "\");\r\n" +
				"   var bytimerb = document.getElementById(\"" + this.rdbByTime.ClientID + "\");\r\n" +
				"   var sizetxt = document.getElementById(\"" + this.txtSize.ClientID + "\");\r\n" +
				"   var timeddl = document.getElementById(\"" + this.ddlTimeType.ClientID + "\");\r\n" +
				"   if (rotationchk.checked) \r\n" +
				"   { \r\n" +
				"       if(isNaI(sizetxt.value) || sizetxt.value > 2147483647 || sizetxt.value < 1) \r\n" +
				"       { \r\n" +
				"           alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("integer1ToMax")) + "'); \r\n" +
				"           return false; \r\n" +
				"       } \r\n" +
				"   } \r\n" +
				"   return true; \r\n" +
				"}\r\n" +
				"</script>";
			// Registered once per page under this type and key.
			Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "AntiSpamSettingsLogging", strScript);

			//set text
			ddlTimeType.Items.FindByValue("Weekly").Text = StringsProvider1.GetString("/AntiSpamSettingsLogging_ascx._ctl0:ddlTimeTypeWeekly");
			// FindByValue returns null for a missing value, so each of these lines throws unless
			// the drop-down has an item with that exact value.
			ddlTimeType.Items.FindByValue("Monthly").Text = StringsProvider1.GetString("/AntiSpamSettingsLogging_ascx._ctl0:ddlTimeTypeMonthly");
			ddlTimeType.Items.FindByValue("Daily").Text = StringsProvider1.GetString("/AntiSpamSettingsLogging_ascx._ctl0:ddlTimeTypeDaily");
		}

		public override void InitPage(string tabId, Object obj, bool postback)
		{
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;
			chkRotation.Checked = ass.AntiSpamLogging.IsRotationEnabled;
			// Other LogFileTime values leave the drop-down selection unchanged.
			switch (ass.AntiSpamLogging.LogFileTime)
			{
				case LogFileTime.Daily:
					ddlTimeType.SelectedValue = "Daily";
					break;
				case LogFileTime.Weekly:
					ddlTimeType.SelectedValue = "Weekly";
					break;
				case LogFileTime.Monthly:
					ddlTimeType.SelectedValue = "Monthly";
					break;
			}

			// The size is shown even when rotation is off or by time.
			txtSize.Text = ass.AntiSpamLogging.RotationMB.ToString();

			switch (ass.AntiSpamLogging.RotationType)
			{
				case LogFileRotationType.ControlBySize:
					rdbBySize.Checked = true;
					break;
				case LogFileRotationType.ControlByTime:
					rdbByTime.Checked = true;
					break;
			}
		}

		public override object SavePage(object obj)
		{
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;
			ass.AntiSpamLogging.IsRotationEnabled = chkRotation.Checked;
			// A selected value outside the three cases leaves LogFileTime as it was.
			switch (ddlTimeType.SelectedValue)
			{
				case "Daily":
					ass.AntiSpamLogging.LogFileTime = LogFileTime.Daily;
					break;
				case "Weekly":
					ass.AntiSpamLogging.LogFileTime = LogFileTime.Weekly;
					break;
				case "Monthly":
					ass.AntiSpamLogging.LogFileTime = LogFileTime.Monthly;
					break;
			}
			
			int n = 0;
			// A failed parse sets n to 0. For example, "abc" or the overflowing "3000000000" both
			// store 0 MB, so this path does not enforce the client check's lower bound of 1.
			Int32.TryParse(txtSize.Text, out n);
			ass.AntiSpamLogging.RotationMB = n;
			// If neither radio is checked, RotationType keeps its previous value.
			if (rdbBySize.Checked)
			{
				ass.AntiSpamLogging.RotationType = LogFileRotationType.ControlBySize;
			}
			else if (rdbByTime.Checked)
			{
				ass.AntiSpamLogging.RotationType = LogFileRotationType.ControlByTime;
			}

			return ass;
		}
	}
}
