/*
 * SMTP Server Configuration Test Dialog
 * Popup window to test SMTP server configuration
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
	public class SmtpTestDialog : System.Web.UI.Page
	{
		/// <summary>
		/// Assigned at the start of every Page_Load, which runs before postback event handlers, so
		/// both the configuration display and the test handler can use it.
		/// </summary>
		private IRemotingHelper _remotingHelper;
		protected HtmlForm form1;
		protected RadScriptManager RadScriptManager1;
		protected Literal litConfigDisplay;
		protected Button btnRunTests;
		protected Panel pnlTestResults;
		protected Literal litTestResults;

		protected void Page_Load(object sender, EventArgs e)
		{
			_remotingHelper = MasterClass.GetRemotingHelperInstance();

			// Check if the built-in SMTP server is enabled
			if (!_remotingHelper.IsUsingGFIMESMTP())
			{
				// Passing true ends the response, so when the remoting helper reports the built-in
				// server is not in use, no configuration is loaded or shown.
				Response.Redirect("general.aspx", true);
				return;
			}

			// The configuration is rendered only on the first request; postbacks from the test
			// buttons do not reload it.
			if (!IsPostBack)
			{
				LoadCurrentConfiguration();
			}
		}

		/// <summary>
		/// Load and display current SMTP configuration
		/// </summary>
		private void LoadCurrentConfiguration()
		{
			try
			{
				// If this returns null, the first indexer access throws and the catch below shows
				// an error message instead.
				Hashtable config = _remotingHelper.GetSmtpRelayConfig();

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				
				// Basic Settings
				sb.Append("<div style='font-weight: bold; font-size: 14px; margin-top: 10px; margin-bottom: 10px; color: #0079c1;'>Basic Settings</div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Hostname:</span> <span class='config-value'>");
				// "?.ToString()" displays a value of any type. Only a missing key falls back to
				// the same defaults the settings controls use.
				sb.Append(HttpUtility.HtmlEncode(config["hostname"]?.ToString() ?? "localhost.localdomain"));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Listen Addresses:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(config["listen"]?.ToString() ?? "0.0.0.0:587"));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Welcome Message:</span> <span class='config-value'>");
				// Because of the "as string" test, an empty value or a value that is not a string
				// shows "(not configured)".
				sb.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(config["welcome_msg"] as string) ? "(not configured)" : config["welcome_msg"]));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>TLS Certificate:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(config["local_cert"] as string) ? "(not configured)" : config["local_cert"]));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>TLS Private Key:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(config["local_key"] as string) ? "(not configured)" : config["local_key"]));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Force TLS:</span> <span class='config-value'>");
				// Not encoded, because the output is only the fixed "Yes" or "No"; any casing of
				// "true" gives "Yes".
				sb.Append((config["local_forcetls"] as string ?? "false").ToLower() == "true" ? "Yes" : "No");
				sb.Append("</span></div>");

				// Security Settings
				sb.Append("<div style='font-weight: bold; font-size: 14px; margin-top: 20px; margin-bottom: 10px; color: #0079c1;'>Security Settings</div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Allowed Networks:</span> <span class='config-value'>");
				string allowedNets = config["allowed_nets"] as string ?? "";
				sb.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(allowedNets) ? "(not configured)" : allowedNets.Replace("\n", ", ")));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Allowed Sender:</span> <span class='config-value'>");
				string allowedSender = config["allowed_sender"] as string ?? "";
				sb.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(allowedSender) ? "(not configured)" : allowedSender.Replace("\n", ", ")));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Allowed Recipients:</span> <span class='config-value'>");
				string allowedRecipients = config["allowed_recipients"] as string ?? "";
				sb.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(allowedRecipients) ? "(not configured)" : allowedRecipients.Replace("\n", ", ")));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Authentication File:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(string.IsNullOrEmpty(config["allowed_users"] as string) ? "(not configured)" : config["allowed_users"]));
				sb.Append("</span></div>");

				// Advanced Settings
				sb.Append("<div style='font-weight: bold; font-size: 14px; margin-top: 20px; margin-bottom: 10px; color: #0079c1;'>Advanced Settings</div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Max Connections:</span> <span class='config-value'>");
				// Values are HTML-encoded, so stored text is shown literally and never read as
				// markup.
				sb.Append(HttpUtility.HtmlEncode(config["max_connections"]?.ToString() ?? "100"));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Max Message Size:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(config["max_message_size"]?.ToString() ?? "10240000"));
				sb.Append(" bytes</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Max Recipients:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(config["max_recipients"]?.ToString() ?? "100"));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Read Timeout:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(config["read_timeout"]?.ToString() ?? "60s"));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Write Timeout:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(config["write_timeout"]?.ToString() ?? "60s"));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Data Timeout:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(config["data_timeout"]?.ToString() ?? "5m"));
				sb.Append("</span></div>");
				
				sb.Append("<div class='config-item'><span class='config-label'>Log Level:</span> <span class='config-value'>");
				sb.Append(HttpUtility.HtmlEncode(config["log_level"]?.ToString() ?? "info"));
				sb.Append("</span></div>");

				// The literal is assigned only after the whole string is built, so an exception
				// partway through shows none of the partial markup.
				litConfigDisplay.Text = sb.ToString();
			}
			catch (Exception ex)
			{
				// The exception message is encoded so it displays as plain text.
				litConfigDisplay.Text = string.Format("<div style='color: red;'>Error loading configuration: {0}</div>", HttpUtility.HtmlEncode(ex.Message));
			}
		}

		/// <summary>
		/// Run the test suite
		/// </summary>
		protected void btnRunTests_Click(object sender, EventArgs e)
		{
			try
			{
				// Each result is a Hashtable read for the keys "Success", "TestName", "Message"
				// and "Details".
				List<Hashtable> results = _remotingHelper.TestSmtpConfiguration();

				// A null or empty list still shows the panel, with a message in place of the
				// table.
				if (results == null || results.Count == 0)
				{
					litTestResults.Text = "<div style='color: red;'>No test results returned</div>";
					pnlTestResults.Visible = true;
					return;
				}

				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				
				sb.Append("<table style='width: 100%; border-collapse: collapse;'>");
				sb.Append("<tr style='background-color: #f0f0f0; font-weight: bold;'>");
				sb.Append("<td style='padding: 8px; border: 1px solid #ddd;'>Test</td>");
				sb.Append("<td style='padding: 8px; border: 1px solid #ddd;'>Status</td>");
				sb.Append("<td style='padding: 8px; border: 1px solid #ddd;'>Message</td>");
				sb.Append("<td style='padding: 8px; border: 1px solid #ddd;'>Details</td>");
				sb.Append("</tr>");

				int passed = 0;
				int failed = 0;

				foreach (Hashtable result in results)
				{
					// Unboxing throws if "Success" is missing or not a bool; the outer catch then
					// replaces the whole table with the error text.
					bool success = (bool)result["Success"];
					if (success) passed++; else failed++;

					string statusColor = success ? "green" : "red";
					// Fixed HTML character entities for a check mark and a cross, inserted without
					// encoding.
					string statusIcon = success ? "&#10003;" : "&#10007;"; // ✓ or ✗

					sb.Append("<tr>");
					// Test names, messages and details come from the remoting call, so each is
					// encoded before it goes into the cell.
					sb.Append(string.Format("<td style='padding: 8px; border: 1px solid #ddd;'>{0}</td>", HttpUtility.HtmlEncode(result["TestName"])));
					sb.Append(string.Format("<td style='padding: 8px; border: 1px solid #ddd; color: {0}; font-weight: bold;'>{1} {2}</td>", 
						statusColor, statusIcon, success ? "PASS" : "FAIL"));
					sb.Append(string.Format("<td style='padding: 8px; border: 1px solid #ddd;'>{0}</td>", HttpUtility.HtmlEncode(result["Message"])));
					sb.Append(string.Format("<td style='padding: 8px; border: 1px solid #ddd; font-size: 11px;'>{0}</td>", HttpUtility.HtmlEncode(result["Details"])));
					sb.Append("</tr>");
				}

				sb.Append("</table>");
				sb.Append("<div style='margin-top: 10px; font-weight: bold;'>");
				// The counters split the results by success; for example, five results with four
				// successes render "Passed: 4 | Failed: 1".
				sb.Append(string.Format("<span style='color: green;'>Passed: {0}</span> | ", passed));
				sb.Append(string.Format("<span style='color: red;'>Failed: {0}</span>", failed));
				sb.Append("</div>");

				litTestResults.Text = sb.ToString();
				// The panel is made visible in every outcome: results, no results, or an error.
				pnlTestResults.Visible = true;
			}
			catch (Exception ex)
			{
				litTestResults.Text = string.Format("<div style='color: red;'>Error running tests: {0}</div>", HttpUtility.HtmlEncode(ex.Message));
				pnlTestResults.Visible = true;
			}
		}

		/// <summary>
		/// Close dialog and return to configuration page
		/// </summary>
		protected void btnBack_Click(object sender, EventArgs e)
		{
			string returnUrl = Request.QueryString["returnUrl"];
			// The returnUrl query value is used only when it is non-empty and passes IsLocalUrl;
			// otherwise the fixed configuration page is the target.
			if (!string.IsNullOrEmpty(returnUrl) && IsLocalUrl(returnUrl))
			{
				// Passing false lets the page finish its lifecycle instead of ending the response
				// at once.
				Response.Redirect(returnUrl, false);
			}
			else
			{
				Response.Redirect("SmtpServerConfiguration.aspx", false);
			}
		}

		private static bool IsLocalUrl(string url)
		{
			// Rejects values starting with "//", "/\" or "\", since these refer to a host rather
			// than a path on this site.
			if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
			{
				return false;
			}
			return Uri.IsWellFormedUriString(url, UriKind.Relative);
		}
	}
}
