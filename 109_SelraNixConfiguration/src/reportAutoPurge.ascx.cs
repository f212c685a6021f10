/*
 * Settings tab for report auto-purge: a retention period in months and an on/off flag, both kept
 * in one rule in the configuration service. Page_Load builds the header and footer markup, gets
 * the service, then calls InitPage, which fills the checkbox and numeric box only on first load.
 * SavePage reads the same rule again, overwrites both values and writes it back. Both paths log
 * exceptions rather than throw, and close the rule in finally. The month box is editable only
 * while the checkbox is checked.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.ConfigurationServices;

namespace SelraNix.Configuration
{
    public partial class reportAutoPurge : TabPage
    {
        public ConfigurationService m_cs;

        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,
                stringsProvider.GetString("/reportAutoPurge_ascx.Title"), "~/Img/reporting_database.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();
            // Must be set before InitPage below, and before any SavePage call, since both
            // dereference m_cs.
            m_cs = MasterClass.GetConfigurationServiceInstance();
            InitPage("", null, IsPostBack);
        }

        public override void InitPage(string tabId, object obj, bool postback)
        {
            MasterClass.LogDebug("ReportAutoPurge Init called");

            // On postbacks the stored values are not reloaded, so the user's posted edits survive
            // until SavePage runs.
            if (!postback)
            {
                IRule rule = null;
                try
                {
                    rule = m_cs.Read("Rule://reportingautopurge/<AutoPurge>");

                    // If a value is missing or unparsable, the exception is logged and the
                    // controls keep their markup defaults.
                    TxtMonthsToStore.Value = Convert.ToInt32(rule.GetValue("RETENTIONPERIOD").ToString());
                    CbEnableAutoPurge.Checked = Convert.ToBoolean(rule.GetValue("ENABLED"));
                    TxtMonthsToStore.Enabled = this.CbEnableAutoPurge.Checked;
                }
                catch(Exception ex)
                {
                    MasterClass.LogError("Getting Report Auto Purge Settings: " + ex);
                }
                finally
                {
                    if (rule != null)
                        rule.Close();
                }
            }
        }

        public override void SavePage()
        {
            MasterClass.LogDebug("ReportAutoPurge SavePage called");
            IRule rule = null;
            try
            {
                // A fresh read is needed because the rule opened in InitPage was closed in its
                // finally block.
                rule = m_cs.Read("Rule://reportingautopurge/<AutoPurge>");
                rule.SetValue("RETENTIONPERIOD", Convert.ToInt32(TxtMonthsToStore.Value));
                rule.SetValue("ENABLED", CbEnableAutoPurge.Checked);
                m_cs.Write(rule, false);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Saving Report Auto Purge Settings: " + ex);
            }
            finally
            {
                if (rule != null)
                    rule.Close();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // The strings provider is initialised here, before Page_Load, which calls GetString on
            // it.
            stringsProvider.BeginInit();
            stringsProvider.EndInit();
            base.OnInit(e);
        }

        protected void CbEnableAutoPurge_CheckedChanged(object sender, EventArgs e)
        {
            TxtMonthsToStore.Enabled = this.CbEnableAutoPurge.Checked;
        }
    }
}
