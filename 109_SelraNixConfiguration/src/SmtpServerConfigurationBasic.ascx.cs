/*
 * Edits the basic SMTP server settings and maps them to and from a string-keyed Hashtable:
 * hostname, greeting, TLS certificate and key paths, forced TLS, and a list of listen endpoints.
 * The endpoints live in a DataTable with Protocol, Address and Port columns, kept in ViewState
 * under "ListenAddresses"; that table is what every BindGrid call binds to the GridView.
 * LoadSettings parses the "listen" string into a new table and binds it. The add and delete
 * handlers first copy the user's grid edits into the table, then change it and rebind.
 * SaveSettings does the same copy before joining the rows into one "listen" string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MailEssentials.Configuration;
using MailEssentials.Configuration.Sections;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
	/// <summary>
	/// SMTP Server - Basic Settings
	/// </summary>
	public class SmtpServerConfigurationBasic : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Panel PN_BasicSettings;
		protected System.Web.UI.WebControls.TextBox txtHostname;
		protected System.Web.UI.WebControls.TextBox txtWelcomeMessage;
		protected System.Web.UI.WebControls.GridView gvListenAddresses;
		protected System.Web.UI.WebControls.Button btnAddListener;
		protected System.Web.UI.WebControls.TextBox txtTlsCertificate;
		protected System.Web.UI.WebControls.TextBox txtTlsPrivateKey;
		protected System.Web.UI.WebControls.CheckBox chkForceTLS;
		protected MEStringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label SuffixContainer;

		/// <summary>
		/// Logs whether this is a postback and whether the endpoint table survived in ViewState,
		/// which shows whether grid state carried across requests.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			PrefixContainer.Text = string.Empty;
			SuffixContainer.Text = string.Empty;
			MasterClass.LogError(string.Format("BasicControl.Page_Load: IsPostBack={0}, ViewState has data={1}", IsPostBack, (ViewState["ListenAddresses"] != null)), "SmtpConfig");
		}

		/// <summary>
		/// Initialize the listen addresses grid with default entries
		/// </summary>
		private void InitializeListenAddressesGrid()
		{
			// Builds a table with the same three column names that BindGrid, RowDataBound and
			// SaveGridToViewState read.
			DataTable dtListenAddresses = new DataTable();
			dtListenAddresses.Columns.Add("Protocol", typeof(string));
			dtListenAddresses.Columns.Add("Address", typeof(string));
			dtListenAddresses.Columns.Add("Port", typeof(string));

			// Add default entries
			dtListenAddresses.Rows.Add("starttls", "0.0.0.0", "587");
			dtListenAddresses.Rows.Add("smtp", "0.0.0.0", "25");

			// Storing the table in ViewState keeps it across postbacks; every later read goes
			// through this key.
			ViewState["ListenAddresses"] = dtListenAddresses;
			BindGrid();
		}

		/// <summary>
		/// Bind the listen addresses table to the grid
		/// </summary>
		private void BindGrid()
		{
			DataTable dtListenAddresses = ViewState["ListenAddresses"] as DataTable;
			// When no table is stored, the grid keeps whatever it was last bound to.
			if (dtListenAddresses != null)
			{
				gvListenAddresses.DataSource = dtListenAddresses;
				gvListenAddresses.DataBind();
			}
		}

		/// <summary>
		/// Handle row data binding for dropdown selection
		/// </summary>
		protected void gvListenAddresses_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			// Header and footer rows are skipped. The grid is bound directly to the table in the
			// same order, so RowIndex addresses the matching table row; the bounds check guards
			// against a mismatch.
			if (e.Row.RowType == DataControlRowType.DataRow)
			{
				DataTable dtListenAddresses = ViewState["ListenAddresses"] as DataTable;
				if (dtListenAddresses != null && e.Row.RowIndex >= 0 && e.Row.RowIndex < dtListenAddresses.Rows.Count)
				{
					DropDownList ddlProtocol = e.Row.FindControl("ddlProtocol") as DropDownList;
					TextBox txtAddress = e.Row.FindControl("txtAddress") as TextBox;
					TextBox txtPort = e.Row.FindControl("txtPort") as TextBox;

					if (ddlProtocol != null && txtAddress != null && txtPort != null)
					{
						string protocol = dtListenAddresses.Rows[e.Row.RowIndex]["Protocol"].ToString();
						string address = dtListenAddresses.Rows[e.Row.RowIndex]["Address"].ToString();
						string port = dtListenAddresses.Rows[e.Row.RowIndex]["Port"].ToString();

						ListItem item = ddlProtocol.Items.FindByValue(protocol);
						// If the stored protocol is not a dropdown value, the dropdown keeps its
						// default item, and the next SaveGridToViewState records that item
						// instead.
						if (item != null)
						{
							item.Selected = true;
						}

						txtAddress.Text = address;
						txtPort.Text = port;
					}
				}
			}
		}

		/// <summary>
		/// Add a new listener address entry
		/// </summary>
		protected void btnAddListener_Click(object sender, EventArgs e)
		{
			// Save current UI state before adding new row
			SaveGridToViewState();

			DataTable dtListenAddresses = ViewState["ListenAddresses"] as DataTable;
			if (dtListenAddresses != null)
			{
				dtListenAddresses.Rows.Add("starttls", "0.0.0.0", "587");
				ViewState["ListenAddresses"] = dtListenAddresses;
				BindGrid();
			}
		}

		/// <summary>
		/// Handle row deleting
		/// </summary>
		protected void gvListenAddresses_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			// Save current UI state before deleting row
			SaveGridToViewState();

			// The grid's row index lines up with the table because the copy above rebuilds the
			// rows in grid order.
			DataTable dtListenAddresses = ViewState["ListenAddresses"] as DataTable;
			if (dtListenAddresses != null && e.RowIndex >= 0 && e.RowIndex < dtListenAddresses.Rows.Count)
			{
				// Delete only marks the row. AcceptChanges then removes it, so counts and indices
				// match the rebound grid: deleting index 0 of 3 rows leaves 2, and the old row 1
				// becomes row 0.
				dtListenAddresses.Rows[e.RowIndex].Delete();
				dtListenAddresses.AcceptChanges();
				ViewState["ListenAddresses"] = dtListenAddresses;
				BindGrid();
			}
		}

		/// <summary>
		/// Handle gridview row commands
		/// </summary>
		protected void gvListenAddresses_RowCommand(object sender, GridViewCommandEventArgs e)
		{
		}

		/// <summary>
		/// Save current grid UI state to ViewState
		/// </summary>
		private void SaveGridToViewState()
		{
			DataTable dtListenAddresses = ViewState["ListenAddresses"] as DataTable;
			// Without a stored table there is nothing to update, for example before any load has
			// run.
			if (dtListenAddresses == null)
			{
				return;
			}

			// Get row count before clearing
			int rowCount = gvListenAddresses.Rows.Count;

			// Clear and rebuild from UI values
			dtListenAddresses.Rows.Clear();

			// Rows.Clear does not touch the GridView, whose rows still hold the posted control
			// values. They are read back in order, so the table ends with one row per grid row
			// that has all three controls. A row missing any control is dropped and logged, which
			// shrinks the table.
			for (int i = 0; i < rowCount; i++)
			{
				GridViewRow row = gvListenAddresses.Rows[i];
				DropDownList ddlProtocol = row.FindControl("ddlProtocol") as DropDownList;
				TextBox txtAddress = row.FindControl("txtAddress") as TextBox;
				TextBox txtPort = row.FindControl("txtPort") as TextBox;

				if (ddlProtocol != null && txtAddress != null && txtPort != null)
				{
					// The protocol is whatever is selected in the dropdown; address and port are
					// trimmed of surrounding whitespace.
					string protocol = ddlProtocol.SelectedValue;
					string address = txtAddress.Text.Trim();
					string port = txtPort.Text.Trim();

					dtListenAddresses.Rows.Add(protocol, address, port);
				}
				else
				{
					MasterClass.LogError(string.Format("SMTP Config: Row {0} controls not found (Protocol={1}, Address={2}, Port={3})",
						i, ddlProtocol != null, txtAddress != null, txtPort != null), "SmtpConfig");
				}
			}

			// The stored table is the same object that was just rebuilt, so this reassignment
			// leaves the ViewState entry pointing at it.
			ViewState["ListenAddresses"] = dtListenAddresses;
		}

		/// <summary>
		/// Load basic settings from configuration hashtable
		/// </summary>
		public void LoadSettings(Hashtable config)
		{
			if (config == null)
			{
				return;
			}

			try
			{
				// Load text fields
				txtHostname.Text = config["hostname"] as string ?? "localhost.localdomain";
				// Each field falls back to its default when the key is missing or not a string.
				// The forced-TLS check lowercases the stored text, so "True" and "TRUE" tick the
				// box, matching the "true"/"false" that SaveSettings writes.
				txtWelcomeMessage.Text = config["welcome_msg"] as string ?? "";
				txtTlsCertificate.Text = config["local_cert"] as string ?? "";
				txtTlsPrivateKey.Text = config["local_key"] as string ?? "";

				// Load checkbox
				chkForceTLS.Checked = (config["local_forcetls"] as string ?? "false").ToLower() == "true";

				// Parse and load listen addresses
				string listenString = config["listen"] as string ?? "0.0.0.0:587";
				ParseListenAddresses(listenString);
			}
			catch (Exception ex)
			{
				// The error is logged and swallowed: fields set before the failure keep their new
				// values, and the grid may still show the previous table.
				MasterClass.LogError("SmtpServerConfigurationBasic.LoadSettings: " + ex.Message, "SmtpConfig");
			}
		}

		/// <summary>
		/// Parse the listen string into structured entries
		/// </summary>
		private void ParseListenAddresses(string listenString)
		{
			// Builds a new table whose columns match InitializeListenAddressesGrid, with one row
			// per entry returned by the helper, in the helper's order.
			DataTable dtListenAddresses = new DataTable();
			dtListenAddresses.Columns.Add("Protocol", typeof(string));
			dtListenAddresses.Columns.Add("Address", typeof(string));
			dtListenAddresses.Columns.Add("Port", typeof(string));

			var entries = SmtpListenAddressHelper.ParseListenString(listenString);
			foreach (var entry in entries)
			{
				dtListenAddresses.Rows.Add(entry.Protocol, entry.Address, entry.Port);
			}

			ViewState["ListenAddresses"] = dtListenAddresses;
			// Binding raises RowDataBound for each row, which copies the protocol, address and
			// port into that row's controls.
			BindGrid();
		}

		/// <summary>
		/// Save basic settings to configuration hashtable
		/// </summary>
		public void SaveSettings(Hashtable config)
		{
			if (config == null)
			{
				return;
			}

			try
			{
				// Save text fields
				config["hostname"] = txtHostname.Text.Trim();
				config["welcome_msg"] = txtWelcomeMessage.Text.Trim();
				config["local_cert"] = txtTlsCertificate.Text.Trim();
				// The forced-TLS flag is stored next: bool.ToString gives "True" or "False",
				// lowered to "true" or "false" so LoadSettings reads it back.
				config["local_key"] = txtTlsPrivateKey.Text.Trim();

				// Save checkbox
				config["local_forcetls"] = chkForceTLS.Checked.ToString().ToLower();

				// Save current grid state
				SaveGridToViewState();

				// Build listen string from grid values
				string listenString = BuildListenAddressesString();
				// SaveGridToViewState has to run before the string is built; otherwise text typed
				// into the grid since the last bind would be missing and the string would reflect
				// only the table as last bound.
				config["listen"] = listenString;
			}
			catch (Exception ex)
			{
				MasterClass.LogError(string.Format("SmtpServerConfigurationBasic.SaveSettings failed: {0}", ex.Message), "SmtpConfig");
				// After logging, the exception is rethrown so the caller does not carry on as if
				// the save worked. Keys assigned earlier remain changed.
				throw;
			}
		}

		/// <summary>
		/// Build the listen string from structured entries
		/// </summary>
		private string BuildListenAddressesString()
		{
			// When no table is stored, an empty entry list goes to the helper.
			DataTable dtListenAddresses = ViewState["ListenAddresses"] as DataTable;
			var entries = new List<SmtpListenAddressHelper.ListenEntry>();

			// Only include non-deleted rows
			if (dtListenAddresses != null)
			{
				foreach (DataRow row in dtListenAddresses.Rows)
				{
					// Reading the fields of a row in the Deleted state throws, so such rows are
					// skipped; after the delete handler's AcceptChanges none normally remain.
					if (row.RowState != DataRowState.Deleted)
					{
						entries.Add(new SmtpListenAddressHelper.ListenEntry
						{
							Protocol = (row["Protocol"] ?? "").ToString(),
							Address = (row["Address"] ?? "").ToString(),
							Port = (row["Port"] ?? "").ToString()
						});
					}
				}
			}

			// Use shared helper to build listen string
			string result = SmtpListenAddressHelper.BuildListenString(entries);
			// The built string is written to the error log under "SmtpConfig" on every save.
			MasterClass.LogError("BuildListenAddressesString: " + result, "SmtpConfig");
			return result;
		}
	}
}
