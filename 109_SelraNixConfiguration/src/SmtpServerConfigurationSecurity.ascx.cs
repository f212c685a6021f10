/*
 * Maps access-control settings between a string-keyed Hashtable and four text boxes: allowed
 * networks, senders and recipients, plus a users file path. LoadSettings fills each box, using a
 * default when the key is missing or not a string, and SaveSettings writes the trimmed text back
 * under the same keys. Both methods do nothing for a null table.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
	/// <summary>
	/// SMTP Server - Security & Access Control Settings
	/// </summary>
	public class SmtpServerConfigurationSecurity : System.Web.UI.UserControl
	{
		protected Label PrefixContainer;
		protected Panel PN_SecuritySettings;
		protected TextBox txtAllowedNetworks;
		protected TextBox txtAllowedSender;
		protected TextBox txtAllowedRecipients;
		protected TextBox txtAllowedUsersFile;
		protected MEStringsProvider StringsProvider1;
		protected Label SuffixContainer;

		protected void Page_Load(object sender, EventArgs e)
		{
			PrefixContainer.Text = string.Empty;
			SuffixContainer.Text = string.Empty;
		}

		/// <summary>
		/// Load security settings from configuration hashtable
		/// </summary>
		public void LoadSettings(Hashtable config)
		{
			if (config == null)
			{
				return;
			}

			try
			{
				txtAllowedNetworks.Text = config["allowed_nets"] as string ?? "0.0.0.0/0\n::/0";
				txtAllowedSender.Text = config["allowed_sender"] as string ?? "";
				txtAllowedRecipients.Text = config["allowed_recipients"] as string ?? "";
				txtAllowedUsersFile.Text = config["allowed_users"] as string ?? "";
			}
			catch (Exception ex)
			{
				// Load errors are only logged; boxes filled before the failure keep their new
				// text.
				MasterClass.LogError("SmtpServerConfigurationSecurity.LoadSettings: " + ex.Message, "SmtpConfig");
			}
		}

		/// <summary>
		/// Save security settings to configuration hashtable
		/// </summary>
		public void SaveSettings(Hashtable config)
		{
			if (config == null)
			{
				return;
			}

			try
			{
				// Trim removes only outer whitespace, such as a trailing newline, so newlines
				// between list entries survive as separators.
				config["allowed_nets"] = txtAllowedNetworks.Text.Trim();
				config["allowed_sender"] = txtAllowedSender.Text.Trim();
				config["allowed_recipients"] = txtAllowedRecipients.Text.Trim();
				config["allowed_users"] = txtAllowedUsersFile.Text.Trim();
			}
			catch (Exception ex)
			{
				MasterClass.LogError("SmtpServerConfigurationSecurity.SaveSettings: " + ex.Message, "SmtpConfig");
				// Rethrown after logging so the caller can see the save failed; keys written
				// before the failure stay changed.
				throw;
			}
		}
	}
}
