/*
 * A tab page with one check box that maps to AntiSpamSettingsObj.General.IsEnabledBlockReason.
 * InitPage loads it and SavePage writes it back into the same object, which it returns. Page_Load
 * only builds the container markup around the tab.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using MEC.Configuration.Base;

	/// <summary>
	///		Summary description for AntiSpamSettingsGeneral.
	/// </summary>
	public class AntiSpamSettingsGeneral : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Panel PN_Languages;
		protected System.Web.UI.WebControls.Label lblGeneralHeader;
		protected System.Web.UI.WebControls.CheckBox chkEnabled;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label SuffixContainer;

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
				StringsProvider1.GetString("/AntiSpamSettingsGeneral_ascx._ctl0:Header"),
				"~/Img/antispam_settings_public.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();
		}

		public override void InitPage(string tabId, Object obj, bool postback)
		{
			// The obj parameter must be an AntiSpamSettingsObj, or the cast throws
			// InvalidCastException.
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;

			chkEnabled.Checked = ass.General.IsEnabledBlockReason;
		}

		public override object SavePage(object obj)
		{
			AntiSpamSettingsObj ass = (AntiSpamSettingsObj)obj;
			// Overwrites the flag on the object passed in and returns that same instance.
			ass.General.IsEnabledBlockReason = chkEnabled.Checked;
			return ass;
		}
	}
}
