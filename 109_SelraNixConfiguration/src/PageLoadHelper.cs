/*
 * Provides the two page-load checks as static methods that a settings page calls with its
 * multipage, message label and strings provider. Licenses disables the multipage when the
 * anti-spam license check fails and shows any returned message. PluginGrouping disables it and
 * shows a feature-not-enabled message when the anti-spam plugin group is off. Call Licenses first,
 * since PluginGrouping acts only while the multipage is still enabled.
 */
using System;
using Telerik.Web.UI;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
    public class PageLoadHelper
    {
        public static void Licenses(RadMultiPage radMultiPage, Label expiryLabel, MEStringsProvider stringsProvider)
        {
            // Every argument is checked before any control is changed, so a null argument leaves
            // the page untouched.
            if (radMultiPage == null)
            {
                throw new ArgumentNullException("radMultiPage");
            }
            if (expiryLabel == null)
            {
                throw new ArgumentNullException("expiryLabel");
            }
            if (stringsProvider == null)
            {
                throw new ArgumentNullException("stringsProvider");
            }

            string msg = string.Empty;
            if (!MasterClass.GetPageLicenseInfo(ref msg, FeatureType.AntiSpamOnly, stringsProvider))
            {
                radMultiPage.Enabled = false;
            }
            if (msg.Length > 0)
            {
                expiryLabel.Text = msg;
                expiryLabel.Visible = true;
            }
        }

        public static void PluginGrouping(RadMultiPage radMultiPage, Label expiryLabel, MEStringsProvider stringsProvider)
        {
            if (radMultiPage == null)
            {
                throw new ArgumentNullException("radMultiPage");
            }
            if (expiryLabel == null)
            {
                throw new ArgumentNullException("expiryLabel");
            }
            if (stringsProvider == null)
            {
                throw new ArgumentNullException("stringsProvider");
            }

            // A multipage already disabled by licensing is skipped, so the license message stays
            // in the label.
            if (radMultiPage.Enabled)
            {
                bool groupEnabled = MasterClass.IsPluginGroupEnabled(GroupedPlugin.AntispamFeatures);
                if (!groupEnabled)
                {
                    radMultiPage.Enabled = groupEnabled;
                    expiryLabel.Text = MasterClass.GetFeatureNotEnabledMessage(stringsProvider);
                    expiryLabel.Visible = true;
                }
            }
        }
    }
}
