/*
 * Translates the sender-policy block level into a pair of radio buttons, an advanced checkbox and
 * two advanced sub-options, and translates them back. InitPage reads SenderPolicyBlockLevel from
 * the SenderPolicyFrameworkObj and checks the matching controls. SavePage reads the controls and
 * writes one of four levels into the same object. Page_Load adds client script that disables the
 * advanced options while checking is off.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI.WebControls;
using System.Web.UI;
using MEC.Configuration.Base;
using System.Web;
using MEC.ConfigurationServices.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class SenderPolicyFrameworkGeneral : TabPage
    {
        protected Label PrefixContainer;
        protected Label lblBlockLevel;
        protected Label lblBlockDesc;
        protected RadioButton rdbDisabled;
        protected Label lblDisabled;
        protected RadioButton rdbEnabledSPF;
        protected Label lblEnabledSPF;
        protected Label lblEnabledSPFDesc;
        protected Label lblAdvanced;
        protected Label lblAdvancedDesc;
        protected CheckBox chkEnableAdvance;
        protected Label lblEnabledAvanced;
        protected RadioButton rdbSoftFail;
        protected RadioButton rdbAll;
        protected MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/SenderPolicyFrameworkGeneral_ascx.Title"), "~/Img/spf.gif");
            this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Each control is found by its ClientID. With the Disabled radio checked, the advanced
            // checkbox and both sub-options are disabled. Otherwise the checkbox is enabled and
            // the two sub-options follow its checked state.
            string strTmp = @"<script language=""javascript"" type=""text/javascript"">
function setEnableDisableControls()
{
	var rdbDisabled = document.getElementById(""" + this.rdbDisabled.ClientID + @""");
	var rdbEnabledSPF = document.getElementById(""" + this.rdbEnabledSPF.ClientID + @""");
   var chkEnableAdvance = document.getElementById(""" + this.chkEnableAdvance.ClientID + @""");
   var rdbSoftFail = document.getElementById(""" + this.rdbSoftFail.ClientID + @""");
   var rdbAll = document.getElementById(""" + this.rdbAll.ClientID + @""");
   if (rdbDisabled.checked) 
   { 
       EnableDisableControl(rdbAll, false); 
       EnableDisableControl(rdbSoftFail, false); 
       EnableDisableControl(chkEnableAdvance, false); 
   } 
   else 
   { 
       EnableDisableControl(chkEnableAdvance, true); 
       if (chkEnableAdvance.checked) 
       { 
           EnableDisableControl(rdbAll, true); 
           EnableDisableControl(rdbSoftFail, true); 
       } 
       else
       { 
           EnableDisableControl(rdbAll, false); 
           EnableDisableControl(rdbSoftFail, false); 
       } 
   } 
}
</script>";
            // Registered once per control type under this key, so the function is emitted a single
            // time.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "AntiSpamSettingsActions", strTmp);
        }

        /// <summary>
        /// ALLANDSOFTBLOCK and SOFTBLOCK both check the enabled radio and the advanced checkbox and
        /// differ only in which sub-option is checked. DEFAULT checks only the enabled radio, and
        /// DISABLED only the disabled radio. A level outside these four leaves every control as set
        /// in the markup.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            SenderPolicyFrameworkObj config = (SenderPolicyFrameworkObj)obj;
            if (config.SenderPolicyBlockLevel == SenderPolicyBlockLevel.ALLANDSOFTBLOCK)
            {
                this.chkEnableAdvance.Checked = true;
                this.rdbAll.Checked = true;
                this.rdbEnabledSPF.Checked = true;
            }
            else if (config.SenderPolicyBlockLevel == SenderPolicyBlockLevel.SOFTBLOCK)
            {
                this.chkEnableAdvance.Checked = true;
                this.rdbSoftFail.Checked = true;
                this.rdbEnabledSPF.Checked = true;
            }
            else if (config.SenderPolicyBlockLevel == SenderPolicyBlockLevel.DEFAULT)
            {
                this.rdbEnabledSPF.Checked = true;
            }
            else if (config.SenderPolicyBlockLevel == SenderPolicyBlockLevel.DISABLED)
            {
                this.rdbDisabled.Checked = true;
            }
        }

        /// <summary>
        /// Reverses InitPage. The enabled radio with advanced and rdbSoftFail checked gives
        /// SOFTBLOCK, and with rdbAll checked gives ALLANDSOFTBLOCK. Advanced checked with neither
        /// sub-option, or advanced unchecked, gives DEFAULT.
        /// </summary>
        public override object SavePage(object obj)
        {
            SenderPolicyFrameworkObj config = (SenderPolicyFrameworkObj)obj;

            if (this.rdbEnabledSPF.Checked)
            {
                if (this.chkEnableAdvance.Checked)
                {
                    if (this.rdbAll.Checked)
                    {
                        config.SenderPolicyBlockLevel = SenderPolicyBlockLevel.ALLANDSOFTBLOCK;
                    }
                    else if (this.rdbSoftFail.Checked)
                    {
                        config.SenderPolicyBlockLevel = SenderPolicyBlockLevel.SOFTBLOCK;
                    }
                    else
                    {
                        config.SenderPolicyBlockLevel = SenderPolicyBlockLevel.DEFAULT;
                    }
                }
                else
                {
                    config.SenderPolicyBlockLevel = SenderPolicyBlockLevel.DEFAULT;
                }
            }
            else
            {
                // Any state with rdbEnabledSPF unchecked saves as DISABLED, including when neither
                // main radio is checked.
                config.SenderPolicyBlockLevel = SenderPolicyBlockLevel.DISABLED;
            }

            return config;
        }

        /// <summary>
        /// The strings provider goes through BeginInit and EndInit before the base Init work, ahead
        /// of the GetString calls in Page_Load.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ((ISupportInitialize)this.StringsProvider1).BeginInit();
            ((ISupportInitialize)this.StringsProvider1).EndInit();
            base.OnInit(e);
        }
    }
}
