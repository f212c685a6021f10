/*
 * Moves advanced SMTP server settings between a string-keyed Hashtable and this control's text
 * boxes and log-level dropdown. LoadSettings fills each field from its key, or from a fixed
 * default when the key is absent. SaveSettings writes the trimmed field text back under the same
 * keys, so a load followed by a save returns the values as shown on screen. Both methods do
 * nothing for a null table. Load failures are only logged, while save failures are logged and then
 * rethrown.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
	/// <summary>
	/// SMTP Server - Advanced Settings
	/// </summary>
	public class SmtpServerConfigurationAdvanced : System.Web.UI.UserControl
	{
		protected Label PrefixContainer;
		protected Panel PN_AdvancedSettings;
		protected TextBox txtMaxConnections;
		protected TextBox txtMaxMessageSize;
		protected TextBox txtMaxRecipients;
		protected TextBox txtReadTimeout;
		protected TextBox txtWriteTimeout;
		protected TextBox txtDataTimeout;
		protected DropDownList ddlLogLevel;
		protected TextBox txtRemotes;
		protected MEStringsProvider StringsProvider1;
		protected Label SuffixContainer;

		/// <summary>
		/// Runs on every request and blanks the prefix and suffix labels.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			PrefixContainer.Text = string.Empty;
			SuffixContainer.Text = string.Empty;
		}

		/// <summary>
		/// Load advanced settings from configuration hashtable
		/// </summary>
		public void LoadSettings(Hashtable config)
		{
			if (config == null)
			{
				return;
			}

			try
			{
				// Because of "as string", both a missing key and a value of another type, such as
				// a boxed int, produce the default, so the box shows "100" rather than staying
				// empty.
				txtMaxConnections.Text = config["max_connections"] as string ?? "100";
				txtMaxMessageSize.Text = config["max_message_size"] as string ?? "10240000";
				txtMaxRecipients.Text = config["max_recipients"] as string ?? "100";
				txtReadTimeout.Text = config["read_timeout"] as string ?? "60s";
				txtWriteTimeout.Text = config["write_timeout"] as string ?? "60s";
				txtDataTimeout.Text = config["data_timeout"] as string ?? "5m";
				txtRemotes.Text = config["remotes"] as string ?? "";

				// Log level dropdown - default to "trace"
				string logLevel = config["log_level"] as string ?? "trace";
				// Assigning a SelectedValue that is not in the list throws, so an unknown stored
				// level leaves the dropdown on its current item.
				if (ddlLogLevel.Items.FindByValue(logLevel) != null)
				{
					ddlLogLevel.SelectedValue = logLevel;
				}
			}
			catch (Exception ex)
			{
				// The exception is swallowed, so fields assigned before the failing one keep their
				// new text and the rest keep their old text.
				MasterClass.LogError("SmtpServerConfigurationAdvanced.LoadSettings: " + ex.Message, "SmtpConfig");
			}
		}

		/// <summary>
		/// Save advanced settings to configuration hashtable
		/// </summary>
		public void SaveSettings(Hashtable config)
		{
			if (config == null)
			{
				return;
			}

			try
			{
				config["max_connections"] = txtMaxConnections.Text.Trim();
				config["max_message_size"] = txtMaxMessageSize.Text.Trim();
				config["max_recipients"] = txtMaxRecipients.Text.Trim();
				config["read_timeout"] = txtReadTimeout.Text.Trim();
				config["write_timeout"] = txtWriteTimeout.Text.Trim();
				config["data_timeout"] = txtDataTimeout.Text.Trim();
				config["log_level"] = ddlLogLevel.SelectedValue;
				config["remotes"] = txtRemotes.Text.Trim();
			}
			catch (Exception ex)
			{
				MasterClass.LogError("SmtpServerConfigurationAdvanced.SaveSettings: " + ex.Message, "SmtpConfig");
				// Rethrowing lets the caller see the failure. Keys written before the failing line
				// stay changed in the table.
				throw;
			}
		}
	}
}
