/*
 * Shows and saves the main on/off switch and the SPF switch of a `SpamRazerObj`, and displays its
 * licensing status as localized text. `InitPage` fills the checkboxes and the status label, and
 * `SavePage` copies the two checkbox values back into the same object. `Page_Load` registers a
 * small script that ties the SPF checkbox to the main checkbox in the browser.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    /// <summary>
    /// General tab; it overrides the `TabPage` load and save hooks.
    /// </summary>
    public class SpamRazerGeneral : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblDesc;
        protected Panel PN_Options;
        protected Label lblOptionsHeader;
        protected CheckBox chkSpamRazer;
        protected Label lblSpamRazer;
        protected Label lblSpamRazerDesc;
        protected CheckBox chkSPF;
        protected Label lblSPF;
        protected Label lblSPFDesc;
        protected Panel PN_EngineLicensing;
        protected Label lblLicensingHeader;
        protected Label lblLicensingStatus;
        protected Label LBL_LicenseStatus;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        protected void Page_Load(object sender, EventArgs e)
        {
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/SpamRazerGeneral_ascx._ctl0:Header"), "~/Img/spamrazer.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            #region JS

            // `setOptionsEnabled` passes the SPF checkbox and the main checkbox's checked state to
            // `EnableDisableControl`. It does this only when the main checkbox is not itself
            // disabled.
            string Script = @"<script language=""javascript"" type=""text/javascript"">
function setOptionsEnabled()
{
	var spamrazerenabled= document.getElementById(""" + this.chkSpamRazer.ClientID + @""");
	var spfenabled= document.getElementById(""" + this.chkSPF.ClientID + @""");
	if (!spamrazerenabled.disabled)EnableDisableControl(spfenabled, spamrazerenabled.checked);
}
</script>";

            // The fixed key with this control's type means the block is emitted once per page.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "qdh", Script);
            #endregion
        }


        /// <summary>
        /// `obj` must be a `SpamRazerObj`. The license label is read-only here and is not written
        /// back by `SavePage`.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SpamRazerObj settings = (SpamRazerObj)obj;
            this.chkSpamRazer.Checked = settings.IsEnabled;
            this.LBL_LicenseStatus.Text = MasterClass.ConvertLicensingStatusToString(settings.LicenseStatus, StringsProvider1);
            this.chkSPF.Checked = settings.IsSPFEnabled;
        }
        /// <summary>
        /// Only the two checkboxes are saved; the licensing status is left untouched.
        /// </summary>
        public override object SavePage(object obj)
        {
            SpamRazerObj settings = ((SpamRazerObj)(obj));
            settings.IsEnabled = this.chkSpamRazer.Checked;
            settings.IsSPFEnabled = this.chkSPF.Checked;
            return settings;
        }
        /// <summary>
        /// Raises <see cref="E:System.Web.UI.Control.Init" /> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
        protected override void OnInit(EventArgs e)
        {
            // The strings provider is initialized during Init, before `Page_Load` reads the header
            // text from it.
            base.OnInit(e);
            ((ISupportInitialize)this.StringsProvider1).BeginInit();
            ((ISupportInitialize)this.StringsProvider1).EndInit();
        }
    }
}
