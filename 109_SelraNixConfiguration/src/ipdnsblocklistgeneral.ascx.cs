/*
 * Edits an ordered list of IP DNS blocklist entries inside a user control. InitPage copies the
 * list and enabled flag from a configuration object into ViewState and binds the grid, the button
 * and AJAX handlers change that ViewState list, and SavePage writes it back. Most changes go
 * through StoreDataTable, which renumbers priorities from list order, followed by Rebind to
 * refresh the grid. Page_Load emits client script whose MoveUp and MoveDown calls, and the
 * check-item requests its other functions send, come back as AJAX arguments handled by
 * radAjaxManager_AjaxRequest. Row handlers assume grid rows appear in the same order as the stored
 * list.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using System.Diagnostics;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
	public class ipdnsblocklistgeneral : DnsBlockListGeneralBase
	{
		protected Label PrefixContainer;
		protected CheckBox chkIPDNSBlocklist;
		protected Label lblIPDNSHeader;
		protected Label lblDomainTitle;
		protected TextBox TXB_IPs;
		protected Button btnAddIP;
		protected Label lblIPDNSListHeader;
		protected RadAjaxManager radAjaxManager;
		protected RadGrid grdRules;
		protected Button BTN_Enable;
		protected Button BTN_Disable;
		protected Button BTN_Delete;
		protected Label SuffixContainer;
		protected MEStringsProvider StringsProvider1;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput1;

        /// <summary>
        /// These overrides hand the base class this control's strings provider and grid.
        /// </summary>
        protected override MEStringsProvider StringsProvider { get { return this.StringsProvider1; } }
        protected override RadGrid GrdRules { get { return grdRules; } }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/ipdnsblocklistgeneral_ascx._ctl0:Header"), "~/Img/ip_dns.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// Client IDs are injected so the script finds the rendered controls. The move
			// functions only post back while the blocklist checkbox is checked, and
			// SetGeneralEnabled disables the grid, buttons and text box when that checkbox is
			// unchecked or itself disabled. CheckDNSAddress rejects input whose first dot is
			// missing, leading or trailing: "a.b" passes, ".com" and "abc" fail.
			string script1 = "<script language=\"javascript\" type=\"text/javascript\">\r\n" +
				"function MoveUp(rowId) \r\n" +
				"{ \r\n" +
				"   var ipdnschk = document.getElementById(\"" + this.chkIPDNSBlocklist.ClientID + "\");\r\n" +
				"   if (ipdnschk.checked) \r\n" +
				"   { \r\n" +
				"       var ajaxManager = $find('" + radAjaxManager.ClientID + "');  \r\n" +
				"       ajaxManager.ajaxRequest('MoveUp' + rowId); \r\n" +
				"   } \r\n" +
				"} \r\n" +
				" \r\n" +
				"function MoveDown(rowId) \r\n" +
				"{ \r\n" +
				"   var ipdnschk = document.getElementById(\"" + this.chkIPDNSBlocklist.ClientID + "\");\r\n" +
				"   if (ipdnschk.checked) \r\n" +
				"   { \r\n" +
				"       var ajaxManager = $find('" + radAjaxManager.ClientID + "');  \r\n" +
				"       ajaxManager.ajaxRequest('MoveDown' + rowId); \r\n" +
				"   } \r\n" +
				"} \r\n" +
				CheckItemAndRemoveConfirmFunctions(radAjaxManager.ClientID) +
				"function SetGeneralEnabled() \r\n{\r\n" +
				"	var rulesgrd = document.getElementById(\"" + this.grdRules.ClientID + "\");\r\n" +
				"	var deletebtn = document.getElementById(\"" + this.BTN_Delete.ClientID + "\");\r\n" +
				"   var enablebtn = document.getElementById(\"" + this.BTN_Enable.ClientID + "\");\r\n" +
				"   var disablebtn = document.getElementById(\"" + this.BTN_Disable.ClientID + "\");\r\n" +
				"   var addbtn = document.getElementById(\"" + this.btnAddIP.ClientID + "\");\r\n" +
				"   var ipstxt = document.getElementById(\"" + this.TXB_IPs.ClientID + "\");\r\n" +
				"   var ipdnschk = document.getElementById(\"" + this.chkIPDNSBlocklist.ClientID + "\");\r\n" +
				"   if (!ipdnschk.disabled){ \r\n" +
				"       EnableDisableChildren(rulesgrd, ipdnschk.checked);  \r\n" +
				"       EnableDisableControl(deletebtn, ipdnschk.checked);  \r\n" +
				"       EnableDisableControl(enablebtn, ipdnschk.checked);  \r\n" +
				"       EnableDisableControl(disablebtn, ipdnschk.checked);  \r\n" +
				"       EnableDisableControl(addbtn, ipdnschk.checked);  \r\n" +
				"       EnableDisableControl(ipstxt, ipdnschk.checked);  \r\n" +
				"   } \r\n" +
				"   else{\r\n" +
				"       EnableDisableChildren(rulesgrd, false);  \r\n" +
				"       EnableDisableControl(deletebtn, false);  \r\n" +
				"       EnableDisableControl(enablebtn, false);  \r\n" +
				"       EnableDisableControl(disablebtn, false);  \r\n" +
				"       EnableDisableControl(addbtn, false);  \r\n" +
				"       EnableDisableControl(ipstxt, false);  \r\n" +
				"   }\r\n" +
				"}\r\n" +
				" \r\n" +
				"function CheckDNSAddress()\r\n" +
				"{\r\n" +
				"   var email = document.getElementById('" + this.TXB_IPs.ClientID + "').value; \r\n" +
				"   var index = email.indexOf('.') \r\n" +
				"	if((index == '-1')||(index == '0')||(index == (email.length -1))) {\r\n" +
				"	    alert('" + StringsProvider1.GetString("dnsInvalid") + "');\r\n" +
				"	    return false;\r\n" +
				"	}\r\n" +
				"	return true;\r\n" +
				"}\r\n" +
				"</script>";

			// ASP.NET ignores a repeat registration with the same type and key, so the block is
			// emitted once per page.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "ipdnsblocklistgeneral", script1);

			// Returning false from the confirm or validation function cancels the button's
			// postback.
			BTN_Delete.Attributes.Add("onclick", "return(RemoveConfirm());");
			btnAddIP.Attributes.Add("onclick", "return(CheckDNSAddress());");
		}

		protected void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
		{
			// Arguments arrive as "MoveUp<id>", "MoveDown<id>" or "CheckItem_<true|false>_<id>",
			// and the numeric id maps to a list position as id/2 - 1, so an id of 6 addresses
			// position 2.
			if (e.Argument.Substring(0, 6) == "MoveUp")
			{
				try
				{
					int Id = int.Parse(e.Argument.Replace("MoveUp", ""));

					int pos = Id/2 - 1;

					List<IPDNS> ipdnslist = GetDataTable();

					// Position 0 is already first, so nothing is swapped, though the list is still
					// stored and rebound; for position 2 the entries at 1 and 2 trade places.
					if (pos > 0)
					{
						IPDNS cr = ipdnslist[pos];
						IPDNS pr = ipdnslist[pos - 1];
						ipdnslist.Remove(cr);
						ipdnslist.Remove(pr);
						ipdnslist.Insert(pos - 1, cr);
						ipdnslist.Insert(pos, pr);
					}

					StoreDataTable(ipdnslist);
					Rebind(GetDataTable());
				}
				catch (Exception ex)
				{
					// A bad id or position is traced and the grid is redrawn from the ViewState
					// list.
					System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move up - " + ex.ToString(), "ConfigurationUI");
					Rebind(GetDataTable());
				}
			}
			else if (e.Argument.Substring(0, 8) == "MoveDown")
			{
				try
				{
					int Id = int.Parse(e.Argument.Replace("MoveDown", ""));

					int pos = Id/2 - 1;

					List<IPDNS> ipdnslist = GetDataTable();

					// The last entry cannot move down; for position 1 the entries at 1 and 2 trade
					// places.
					if (pos < ipdnslist.Count - 1)
					{
						IPDNS cr = ipdnslist[pos];
						IPDNS nr = ipdnslist[pos + 1];
						ipdnslist.Remove(nr);
						ipdnslist.Remove(cr);
						ipdnslist.Insert(pos, nr);
						ipdnslist.Insert(pos + 1, cr);
					}

					StoreDataTable(ipdnslist);
					Rebind(GetDataTable());
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: radAjaxManager_AjaxRequest - Move down - " + ex.ToString(), "ConfigurationUI");
					Rebind(GetDataTable());
				}
			}
			else if (e.Argument.Substring(0, 9) == "CheckItem")
			{
				bool ischecked = false;
				// Characters 10 to 13 follow "CheckItem_"; "CheckItem_true_4" parses id 4 and
				// marks position 1 as selected.
				if (e.Argument.Substring(10, 4) == "true")
				{
					ischecked = true;
				}
				int index = 0;
				if (ischecked)
				{
					index = int.Parse(e.Argument.Replace("CheckItem_true_", ""));
				}
				else
				{
					index = int.Parse(e.Argument.Replace("CheckItem_false_", ""));
				}
				int pos = index/2 - 1;
				List<IPDNS> ipdnslist = GetDataTable();
				IPDNS cr = ipdnslist[pos];
				cr.IsSelected = ischecked;
				// Only the selection flag is stored here; the grid is not rebound.
				StoreDataTable(ipdnslist);
			}
		}

		protected override void SetIsCheckEnabled(CheckBox chkIsEnabled, int visibleIndex)
		{
			if (chkIsEnabled == null)
				throw new ArgumentNullException("chkIsEnabled");

            List<IPDNS> ipdnslist = GetDataTable();

            // Unlike the AJAX ids, visibleIndex is used directly as the list position.
            IPDNS cr = ipdnslist[visibleIndex];
			chkIsEnabled.Checked = cr.IsSelected;
		}

		protected void ToggleSelectedState(object sender, System.EventArgs e)
		{
			CheckBox chkHeader = sender as CheckBox;
			// The header checkbox state is kept in ViewState under "TopCheckBox", and every
			// entry's IsSelected follows it; the list is rebound but not passed to StoreDataTable.
			ViewState["TopCheckBox"] = chkHeader.Checked;

			List<IPDNS> ipdnslist = GetDataTable();

			foreach (IPDNS ip in ipdnslist)
			{
				ip.IsSelected = chkHeader.Checked;
			}

			Rebind(ipdnslist);
		}

		protected void BTN_Enable_Click1(System.Object sender, System.EventArgs e)
		{
			int count = 0;
			List<IPDNS> ipdnslist = GetDataTable();
			// count is the row's position in grdRules.Items and indexes the stored list, so
			// unchecked or checkbox-less rows still advance it; this relies on grid row order
			// matching list order.
			foreach (GridDataItem i in grdRules.Items)
			{
				CheckBox chk = (CheckBox) FindControl(i, "chkIsEnabled");
				if (chk == null || !chk.Checked)
				{
					count++;
					continue;
				}

				int pos = count;
				IPDNS ipdns = ipdnslist[pos];
				ipdns.Status = Status.Enabled;
				count++;
			}
			StoreDataTable(ipdnslist);
			Rebind(ipdnslist);
		}

		protected void BTN_Disable_Click1(System.Object sender, System.EventArgs e)
		{
			int count = 0;
			List<IPDNS> ipdnslist = GetDataTable();
			// Same positional walk as BTN_Enable_Click1, setting Status to Disabled for checked
			// rows.
			foreach (GridDataItem i in grdRules.Items)
			{
				CheckBox chk = (CheckBox) FindControl(i, "chkIsEnabled");

				if (chk == null || !chk.Checked)
				{
					count++;
					continue;
				}

				int pos = count;
				IPDNS ipdns = ipdnslist[pos];
				ipdns.Status = Status.Disabled;
				count++;
			}
			StoreDataTable(ipdnslist);
			Rebind(ipdnslist);
		}

		protected void BTN_Delete_Click1(System.Object sender, System.EventArgs e)
		{
			int count = 0;

			List<IPDNS> ipdnslist = GetDataTable();
			List<IPDNS> deleteList = new List<IPDNS>();
			// Entries are gathered first and removed afterwards, since removing inside the loop
			// would shift later positions away from their grid rows.
			foreach (GridDataItem i in grdRules.Items)
			{
				CheckBox chk = (CheckBox) FindControl(i, "chkIsEnabled");

				if (chk == null || !chk.Checked)
				{
					count++;
					continue;
				}

				int pos = count;
				IPDNS ipdns = ipdnslist[pos];
				deleteList.Add(ipdns);
				count++;
			}
			foreach (IPDNS ipdns in deleteList)
			{
				ipdnslist.Remove(ipdns);
			}
			StoreDataTable(ipdnslist);
			Rebind(GetDataTable());
		}

		protected void btnAddIP_Click(object sender, EventArgs e)
		{
			List<IPDNS> ipdnslist = GetDataTable();

			bool toBeInsert = true;
			// The trimmed text is written back so validation, the duplicate check and the stored
			// name all use it.
			TXB_IPs.Text = TXB_IPs.Text.Trim();

			if (!IsValidIpDnsDomain(TXB_IPs.Text))
            {
				return;
			}

            // Duplicates are found case-insensitively; a duplicate leaves the list unchanged and
            // keeps the text in the box, though the list is still stored and rebound.
            foreach (IPDNS dns in ipdnslist)
			{
				if (dns.Name.ToLower() == TXB_IPs.Text.ToLower())
				{
					toBeInsert = false;
					break;
				}
			}

			if (toBeInsert)
			{
				IPDNS idns = new IPDNS();
				idns.Name = TXB_IPs.Text;
				idns.Status = Status.Enabled;
				// StoreDataTable later renumbers priorities, which gives an appended entry this
				// same value.
				idns.Priority = ipdnslist.Count + 1;

				ipdnslist.Add(idns);

				// The box is cleared only after a successful add.
				TXB_IPs.Text = "";
			}

			StoreDataTable(ipdnslist);
			Rebind(GetDataTable());
		}

		/// <summary>
		/// Rejects empty values and values that could carry markup.
		/// </summary>
		private static bool IsValidIpDnsDomain(string value)
		{
			// Null, empty and whitespace-only input fail; "<a>" fails on its angle brackets.
			if (string.IsNullOrWhiteSpace(value))
			{
				return false;
			}

			return value.IndexOf('<') < 0 && value.IndexOf('>') < 0;
		}

		private void StoreDataTable(List<IPDNS> ipDnsList)
		{
			// Priorities are rewritten from 1 upward in list order, so reordering or deleting
			// needs no other bookkeeping: after deleting the second of three entries, the
			// remaining two become 1 and 2.
			int iPriority = 1;
			foreach (IPDNS tmpDns in ipDnsList)
			{
				tmpDns.Priority = iPriority;
				iPriority++;
			}

			// The list object itself is placed in ViewState, so its entries travel with the page
			// between postbacks.
			ViewState["dt"] = ipDnsList;
		}

		private List<IPDNS> GetDataTable()
		{
			// Returns null if nothing has been stored, so InitPage must have stored a list on this
			// or an earlier request before any handler reads it.
			List<IPDNS> ipdnslist = (List<IPDNS>)ViewState["dt"];

			return ipdnslist;
		}

		private void Rebind(List<IPDNS> ipDnsList)
		{
			grdRules.DataSource = ipDnsList;
			grdRules.DataBind();
		}

		protected override Control FindControl(Control control, string controlName)
		{
			// Depth-first search: the direct lookup first, then each child recursively, returning
			// the first match or null.
			Control ctrl = control.FindControl(controlName);

			if (ctrl == null)
			{
				foreach (Control ctrl1 in control.Controls)
				{
					ctrl = FindControl(ctrl1, controlName);
					if (ctrl != null)
						break;
				}
			}

			return ctrl;
		}

		public override void InitPage(string tabId, Object obj, bool postback)
		{
			// The cast throws InvalidCastException if obj is not an IPDNSBlocklistObj.
			IPDNSBlocklistObj ipdnsblocklistobj = (IPDNSBlocklistObj) obj;

			chkIPDNSBlocklist.Checked = ipdnsblocklistobj.IsEnabled;

			StoreDataTable(ipdnsblocklistobj.IPDNSs);
			Rebind(GetDataTable());
		}

		public override Object SavePage(Object obj)
		{
			IPDNSBlocklistObj ipdnsblocklistobj = (IPDNSBlocklistObj) obj;

			ipdnsblocklistobj.IsEnabled = chkIPDNSBlocklist.Checked;
			// The ViewState list, with its renumbered priorities and selection flags, is handed
			// back as it is.
			ipdnsblocklistobj.IPDNSs = GetDataTable();

			return ipdnsblocklistobj;
		}

		override protected void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// The strings provider is initialized here, before Page_Load reads strings from it.
			this.StringsProvider1.BeginInit();
			this.StringsProvider1.EndInit();
		}
	}
}
