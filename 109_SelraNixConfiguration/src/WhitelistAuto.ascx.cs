/*
 * Manages the automatic whitelist tab: two on/off settings, an entry limit and a paged grid of
 * whitelisted addresses read from a database handler. InitPage loads the settings from a
 * WhitelistObj and binds the first page of entries; SavePage writes the settings back. The rows on
 * display are kept in Session under "tmpAutowhitelist_full_items". The header checkbox state is
 * kept in ViewState under "autowhitelist_TopCheckBox". Rebind, the toggle handler, the row binding
 * handler and the Remove handler all read these two stores. Page_Load registers client scripts and
 * tells the Ajax manager which controls refresh the grid.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ControlLists;
using MEC.UnicornLicSvc.Base;
using Unicorn.AccountsApi.Client.Models;
using MailEssentials.Configuration;
using MailEssentials.StringsProvider;
using System.Collections.Generic;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.AWL;
using Telerik.Web.UI;
using System.Linq;
using System.IO;

namespace SelraNix.Configuration
{
	/// <summary>
	///		Summary description for Whitelist.
	/// </summary>
	public class WhitelistAuto : TabPage
    {
        #region Controls
        protected Label PrefixContainer;
        protected Label lblAutoWhitelistOptionsHeader;
        protected CheckBox chkAutoWhitelistEnabled;
        protected Label lblDesc;
        protected Label lblMaximumEntriesTitle;
        protected TextBox txtMaximumEntries;
        protected Label lblAutoWhitelistCount;
        protected CheckBox chkAutoWhitelistFilteringEnabled;
        protected Label lblProcessAutoWhitelistTitle;
        protected Label lblAutoWhitelistHeader;
        protected Label lblSearch;
        protected TextBox txtSearch;
        protected Button btnSearchAuto;
        protected RadGrid grdRulesAuto;
        protected Label LbWhitelistAutoRemove;
        protected Button btnRemoveAuto;
        protected Button btnClearAuto;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        #endregion

        #region BasePage events
        /// <summary>
        /// Runs on every request, so the client scripts and Ajax settings are rebuilt on each
        /// postback.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
		{ 
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/WhitelistAuto_ascx._ctl0:Header"), "~/Img/auto_whitelist.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();
			// enableDisableAuto changes the list controls only while the filtering checkbox is
			// itself enabled. It finds the table by the literal id 'tblAutoWhitelist', not by a
			// ClientID. CheckMaximumValue accepts only values from 1 to 2147483647, the Int32
			// maximum, so "0", "" or "abc" are rejected and "10" passes. The localized message
			// goes inside a single-quoted JavaScript literal.
			string FormConfig = @"<script type=""text/javascript"">
function enableDisableAuto() 
{
	var chkAutoWhitelistFilteringEnabled = document.getElementById(""" + chkAutoWhitelistFilteringEnabled.ClientID + @"""); 
	var tblAutoWhitelist = document.getElementById('tblAutoWhitelist'); 
	var txtSearch = document.getElementById(""" + txtSearch.ClientID + @"""); 
	var btnSearchAuto = document.getElementById(""" + btnSearchAuto.ClientID + @"""); 
	var grdRulesAuto = document.getElementById(""" + grdRulesAuto.ClientID + @"""); 
	var btnRemoveAuto = document.getElementById(""" + btnRemoveAuto.ClientID + @"""); 
	var btnClearAuto = document.getElementById(""" + btnClearAuto.ClientID + @"""); 
   if (!chkAutoWhitelistFilteringEnabled.disabled){
       EnableDisableControl(tblAutoWhitelist, chkAutoWhitelistFilteringEnabled.checked);
       EnableDisableControl(txtSearch, chkAutoWhitelistFilteringEnabled.checked);
       EnableDisableControl(btnSearchAuto, chkAutoWhitelistFilteringEnabled.checked);
       EnableDisableChildren(grdRulesAuto, chkAutoWhitelistFilteringEnabled.checked);
       EnableDisableControl(btnRemoveAuto, chkAutoWhitelistFilteringEnabled.checked);
       EnableDisableControl(btnClearAuto, chkAutoWhitelistFilteringEnabled.checked);
   }
}
function validateAutoInput()
{
   try 
   { 
	    return CheckMaximumValue(); 
   } 
   catch(err)
   {
       alert(err);   }
   
}
function CheckMaximumValue()
{
	var maximumentriestxt = document.getElementById(""" + txtMaximumEntries.ClientID + @"""); 
	if(maximumentriestxt.value == '' || isNaN(maximumentriestxt.value) || maximumentriestxt.value > 2147483647 || maximumentriestxt.value <= 0) 
	{ 
	    alert('" + StringsProvider1.GetString("/WhitelistAuto_ascx._ctl0:validNumberEntries") + @"'); 
	    return false; 
	} 
	else 
	{ 
	    return true; 
	} 
}
</script>";

			// The key "script" stops a second registration for this control type from being added.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "script", FormConfig);

            //Ajax manager
            var radAjaxManager = (RadAjaxManager)FindControlManually(this.Page, "radAjaxManager");

            //Selectors
            var headerCheckBox = (CheckBox)FindControlManually(grdRulesAuto, "chkHeaderAuto");

            //Controls
            AjaxUpdatedControl grdRule = new AjaxUpdatedControl(grdRulesAuto.ID, "");
            // The remove label is refreshed only by the remove button's setting, so a removal
            // message can appear without a full page reload.
            AjaxUpdatedControl lbWhitelistRemove = new AjaxUpdatedControl(LbWhitelistAutoRemove.ID, "");

            //AjaxSettings
            AjaxSetting headerCheckBoxSettings = new AjaxSetting(headerCheckBox.ID);
            // The page must contain a control with ID "radAjaxManager" and the grid a
            // "chkHeaderAuto" checkbox. If either lookup returns null, reading its ID throws. Each
            // setting names the control that starts an Ajax request, and UpdatedControls lists
            // what it refreshes.
            AjaxSetting grdRulesAutoSetting = new AjaxSetting(grdRulesAuto.ID);
            AjaxSetting radAjaxManagerSetting = new AjaxSetting(radAjaxManager.ID);
            AjaxSetting btnRemoveAutoSetting = new AjaxSetting(btnRemoveAuto.ID);
            AjaxSetting btnSearchAutoSetting = new AjaxSetting(btnSearchAuto.ID);

            //headerCheckboxSetting
            headerCheckBoxSettings.UpdatedControls.Add(grdRule);

            //grdRules
            grdRulesAutoSetting.UpdatedControls.Add(grdRule);

            //radAjaxManagerSetting
            radAjaxManagerSetting.UpdatedControls.Add(grdRule);

            //btnRemoveAuto
            btnRemoveAutoSetting.UpdatedControls.Add(grdRule);
            btnRemoveAutoSetting.UpdatedControls.Add(lbWhitelistRemove);

            //btnSearchAuto
            btnSearchAutoSetting.UpdatedControls.Add(grdRule);

            //RadAjaxManager
            radAjaxManager.AjaxSettings.Add(headerCheckBoxSettings);
            // The header checkbox, the grid, the manager itself, the remove button and the search
            // button each refresh the grid.
            radAjaxManager.AjaxSettings.Add(grdRulesAutoSetting);
            radAjaxManager.AjaxSettings.Add(radAjaxManagerSetting);
            radAjaxManager.AjaxSettings.Add(btnRemoveAutoSetting);
            radAjaxManager.AjaxSettings.Add(btnSearchAutoSetting);
		}

		/// <summary>
		/// Binds grid page 0 with no search filter, which matches page 1 in the database query.
		/// </summary>
		public override void InitPage(string tabid, object obj, bool postback)
		{
            WhitelistObj autoWhiteListDetails = (WhitelistObj)obj;

            this.chkAutoWhitelistEnabled.Checked = autoWhiteListDetails.IsAutoWhitelistEnabled;

            this.chkAutoWhitelistFilteringEnabled.Checked = autoWhiteListDetails.IsEmailAutoWhitelistEnabled;

            this.txtMaximumEntries.Text = autoWhiteListDetails.AutoWhitelistLimit.ToString();

            //Info
            CAWL_DBHandler awlDbHandler = new CDBFactory(SetupType.MailEssentials).GetAutoWhitelistDB();
            // Every database access in this class follows the same pattern: build a handler, then
            // Init it with the product's "Data" subfolder before any query.
            var iRm = MasterClass.GetRemotingHelperInstance();
            string dataDir = Path.Combine(iRm.MEProductFolder,@"Data\");

            awlDbHandler.Init(dataDir);
            int pageCount;
            // The database pages are 1-based and sized by the grid's PageSize. The out value is
            // the total used for VirtualItemCount and for the count label.
            var domains = WrapAutoWhitelist(awlDbHandler.GetAutoWhitelist(string.Empty, 1, this.grdRulesAuto.PageSize, out pageCount));

            // For example, a limit of 100 and a count of 120 choose the format that reports items
            // to delete; a count of 80 chooses the plain format.
            if (autoWhiteListDetails.AutoWhitelistLimit >= pageCount)
            {
                this.lblAutoWhitelistCount.Text = string.Format(this.StringsProvider1.GetString("/WhitelistAuto_ascx._ctl0:autoCountFormat"), pageCount);
            }
            else
            {
                this.lblAutoWhitelistCount.Text = string.Format(this.StringsProvider1.GetString("/WhitelistAuto_ascx._ctl0:autoCountFormatItemsToDelete"), pageCount);
            }

            // Stored so that Remove and the header toggle work on the same rows the grid shows.
            this.SaveCurrentPage(domains);

            this.grdRulesAuto.VirtualItemCount = pageCount;
            this.grdRulesAuto.CurrentPageIndex = 0;
            this.grdRulesAuto.DataSource = domains;
            this.grdRulesAuto.DataBind();
         }

		public override object SavePage(object obj)
		{
			WhitelistObj autoWhitelistDetails = (WhitelistObj)obj;

			autoWhitelistDetails.IsAutoWhitelistEnabled = this.chkAutoWhitelistEnabled.Checked;
			autoWhitelistDetails.IsEmailAutoWhitelistEnabled = this.chkAutoWhitelistFilteringEnabled.Checked;
			// Truncates toward zero: "10.7" saves as 10. Non-numeric text throws FormatException,
			// and a value outside the int range throws OverflowException.
			autoWhitelistDetails.AutoWhitelistLimit = (int)Convert.ToDecimal(this.txtMaximumEntries.Text);
			
		    return obj;
		}

		#endregion
        #region Events
        /// <summary>
        /// When a header state is stored and is true, each data row's checkbox is ticked; a false
        /// state does not untick rows. The header checkbox mirrors the stored state, or is cleared
        /// when none is stored. The Email column header text is set in both cases. Any exception is
        /// logged, not rethrown.
        /// </summary>
        protected void GrdRulesItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (this.ViewState["autowhitelist_TopCheckBox"] != null)
                {
                    if (e.Item.GetType() != typeof(GridHeaderItem))
                    {
                        var gridDataItem = e.Item as GridDataItem;
                        if (gridDataItem != null)
                        {
                            // Uses the recursive FindControl below, which also searches nested
                            // children.
                            var chkIsEnabled = (CheckBox)FindControl(gridDataItem, "chkIsEnabledAuto");

                            if ((bool)this.ViewState["autowhitelist_TopCheckBox"])
                                chkIsEnabled.Checked = true;
                        }
                    }
                    else
                    {
                        var headerCheckBox = (CheckBox)FindControl(e.Item, "chkHeaderAuto");

                        headerCheckBox.Checked = (bool)this.ViewState["autowhitelist_TopCheckBox"];

                        var headerItem = (GridHeaderItem)e.Item;
                        headerItem["Email"].Text = this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:BlocklistGridEmailHeader");
                    }
                }
                else
                {
                    if (e.Item.GetType() == typeof(GridHeaderItem))
                    {
                        var headerCheckBox = (CheckBox)FindControl(e.Item, "chkHeaderAuto");

                        headerCheckBox.Checked = false;

                        var headerItem = (GridHeaderItem)e.Item;
                        headerItem["Email"].Text = this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:BlocklistGridEmailHeader");
                    }
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("auto whitelist grdRules_ItemDataBound: " + ex);
            }
        }

        /// <summary>
        /// Collects the rows whose checkbox is ticked and matches each to the session list by its
        /// Email cell text. For example, with a@x ticked and b@x not, only a@x is deleted. The
        /// handler then rebinds page 0 and logs any exception at debug level.
        /// </summary>
        protected void BtnRemoveClick(object sender, EventArgs e)
        {
            try
            {
                var domains = this.GetCurrentPage();

                List<WhitelistBlocklistDomainObj> autoWhitelistToRemove = new List<WhitelistBlocklistDomainObj>();

                foreach (GridDataItem item in this.grdRulesAuto.Items)
                {
                    var chkIsEnabled = (CheckBox)FindControl(item, "chkIsEnabledAuto");

                    // A row without the checkbox is skipped like an unticked one.
                    if (chkIsEnabled == null || !chkIsEnabled.Checked) continue;

                    var domain = ((GridEditableItem)item)["Email"].Text;

                    //Find
                    int index = domains.FindIndex(delegate (WhitelistBlocklistDomainObj wbD)
                    {
                        return wbD.Email == domain;
                    });

                    // No match occurs when the session list no longer holds what the grid shows;
                    // such rows are logged and skipped.
                    if (index < 0)
                    {
                        MasterClass.LogDebug("Find index is less than 0");
                        continue;
                    }

                    //Add Domain for Removal
                    autoWhitelistToRemove.Add(domains[index]);
                }

                var awlDbHandler = new CDBFactory(SetupType.MailEssentials).GetAutoWhitelistDB();
                var remoteHelper = MasterClass.GetRemotingHelperInstance();
                string dataDir = Path.Combine(remoteHelper.MEProductFolder, @"Data\");
                
                awlDbHandler.Init(dataDir);
                // Deletion is by email string, not by Id.
                List<string> arr = autoWhitelistToRemove.Select(email => email.Email).ToList();
                awlDbHandler.Delete(arr);

                // Delete has already run even for an empty list; the message only appears when
                // something was selected.
                if (arr.Count > 0)
                {
                    this.LbWhitelistAutoRemove.Text = StringsProvider1.GetString("allSelectedItemsRemovedFromDB");
                }

                // Always returns to the first page, keeping the current search text.
                this.Rebind(0);
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: auto white list BtnRemoveClick: " + ex);
            }
        }

        /// <summary>
        /// Deletes every entry the handler returns. The values of GetAllAutoWhitelist are the
        /// addresses. With no entries nothing happens and no message is shown.
        /// </summary>
        protected void BtnClearClick(object sender, EventArgs e)
        {
            try
            {
                var awlDbHandler = new CDBFactory(SetupType.MailEssentials).GetAutoWhitelistDB();
                var remoteHelper = MasterClass.GetRemotingHelperInstance();
                string dataDir = Path.Combine(remoteHelper.MEProductFolder, @"Data\");
                awlDbHandler.Init(dataDir);
                var arr = awlDbHandler.GetAllAutoWhitelist().Select(pair => pair.Value).ToList();

                if (arr.Count > 0)
                {
                    awlDbHandler.Delete(arr);
                    this.Rebind(0);
                    this.LbWhitelistAutoRemove.Text = StringsProvider1.GetString("allItemsRemovedFromDB");
                    
                    //success message fades after 15 secs (15000 millisecs)
                    string tableClean = @"<script type=""text/javascript"">
function ClearAutoWhiteListLabels() { document.getElementById('" + LbWhitelistAutoRemove.ClientID + @"').innerHTML = ''; }
setTimeout('ClearAutoWhiteListLabels()', '15000');</script>";

                    // The script clears the success message after 15000 ms; the key "clearTimeout"
                    // allows one registration per request.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "clearTimeout", tableClean);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogDebug("Error: auto white list BtnClearClick: " + ex);
            }
        }

        /// <summary>
        /// A new search starts from the first page, because the old page index may not exist in the
        /// filtered results.
        /// </summary>
        protected void BtnSearchClick(object sender, System.EventArgs e)
        {
            this.Rebind(0);
        }


        protected void GrdRulesPageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            // Set before Rebind, which sets it again to the same value.
            this.grdRulesAuto.CurrentPageIndex = e.NewPageIndex;
            this.Rebind(this.grdRulesAuto.CurrentPageIndex);
        }

        #endregion

        #region Methods
        /// <summary>
        /// pageStart is the grid's zero-based index, so page 0 asks the database for page 1. The
        /// search box text filters the query. Errors are logged and the grid keeps its previous
        /// binding.
        /// </summary>
        private void Rebind(int pageStart)
        {
            try
            {
                var serverClass = MasterClass.GetRemotingHelperInstance();

                int rowsAffected;
                var awlDbHandler = new CDBFactory(SetupType.MailEssentials).GetAutoWhitelistDB();

                var remoteHelper = MasterClass.GetRemotingHelperInstance();
                string dataDir = Path.Combine(remoteHelper.MEProductFolder, @"Data\");
                awlDbHandler.Init(dataDir);

                var autoWhitelist = WrapAutoWhitelist(awlDbHandler.GetAutoWhitelist(txtSearch.Text, pageStart + 1, this.grdRulesAuto.PageSize, out rowsAffected));

                // With the header ticked, every row on a newly loaded page is marked selected, so
                // the selection carries across pages and searches.
                if (this.ViewState["autowhitelist_TopCheckBox"] != null)
                {
                    for (int i = 0; i < autoWhitelist.Count; i++)
                    {
                        autoWhitelist[i].IsSelected = (bool)this.ViewState["autowhitelist_TopCheckBox"];
                    }
                }

                // The session is overwritten with the new page, so later Remove lookups match only
                // these rows.
                this.SaveCurrentPage(autoWhitelist);

                this.grdRulesAuto.VirtualItemCount = rowsAffected;

                this.grdRulesAuto.CurrentPageIndex = pageStart;
                this.grdRulesAuto.DataSource = autoWhitelist;
                this.grdRulesAuto.DataBind();
            }
            catch (Exception ex)
            {
                MasterClass.LogError("auto white list rebind: " + ex);
            }
        }

        /// <summary>
        /// The sender must be a CheckBox; otherwise the as-cast gives null and reading Checked
        /// throws. The grid rebinds from the session list without a database query, so
        /// VirtualItemCount and the page index stay as they were.
        /// </summary>
        protected void ToggleSelectedState(Object sender, EventArgs e)
        {
            CheckBox headerCheckBox = (sender as CheckBox);

            // Stored so that later Rebind calls and row binding apply the same selection.
            this.ViewState["autowhitelist_TopCheckBox"] = headerCheckBox.Checked;

            List<WhitelistBlocklistDomainObj> result = this.GetCurrentPage();

            for (int i = 0; i < result.Count; i++)
            {
                result[i].IsSelected = headerCheckBox.Checked;
            }

            this.SaveCurrentPage(result);

            grdRulesAuto.DataSource = result;
            grdRulesAuto.DataBind();
        }

        /// <summary>
        /// First tries the standard lookup within the naming container. It then searches each child
        /// subtree depth-first and returns the first match, or null.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control result = control.FindControl(controlName);
            if (result == null)
            {
                foreach (Control child in control.Controls)
                {
                    result = FindControl(child, controlName);

                    if (result != null)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Matches on the server ID, not the ClientID. Direct children are checked first, and only
        /// then is each child searched recursively, so a shallow match wins over a deeper one that
        /// comes earlier.
        /// </summary>
        private Control FindControlManually(Control parentControl, string controlId)
        {
            Control result = null;

            foreach (Control child in parentControl.Controls)
            {
                if (child.ID == controlId)
                {
                    result = child;
                    break;
                }
            }

            if (result == null)
            {
                foreach (Control child in parentControl.Controls)
                {
                    result = FindControlManually(child, controlId);

                    if (result != null)
                        break;
                }
            }

            return result;
        }



        /// <summary>
        /// Returns the stored list itself, so changes made by callers change the session copy too.
        /// When nothing is stored, it returns a new empty list without storing it.
        /// </summary>
        private List<WhitelistBlocklistDomainObj> GetCurrentPage()
        {
            if (this.Session["tmpAutowhitelist_full_items"] != null)
                return ((List<WhitelistBlocklistDomainObj>)Session["tmpAutowhitelist_full_items"]);

            return new List<WhitelistBlocklistDomainObj>();
        }

        private void SaveCurrentPage(List<WhitelistBlocklistDomainObj> domains)
        {
            Session["tmpAutowhitelist_full_items"] = domains;
        }

        /// <summary>
        /// Each dictionary key becomes the Id and each value the Email, with selection off and an
        /// empty description. The order follows the dictionary's enumeration.
        /// </summary>
        private List<WhitelistBlocklistDomainObj> WrapAutoWhitelist(Dictionary<int, string> autoWhitelist)
        {
            var newAutoWhitelist = new List<WhitelistBlocklistDomainObj>();
            foreach (var item in autoWhitelist)
            {
                var newItem = new WhitelistBlocklistDomainObj();
                newItem.Description = string.Empty;
                newItem.Email = item.Value;
                newItem.Id = item.Key;
                newItem.IsSelected = false;
                newItem.EmailType = EmailType.AutoWhitelist;
                newAutoWhitelist.Add(newItem);
            }

            return newAutoWhitelist;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two items share an Id.
        /// </summary>
        private Dictionary<int,string> UnWrapAutoWhitelist(List<WhitelistBlocklistDomainObj> uiAutoWhitelist)
        {
            var autoWhitelist = new Dictionary<int,string>();
            foreach (WhitelistBlocklistDomainObj item in uiAutoWhitelist)
            { autoWhitelist.Add(item.Id, item.Email); }

            return autoWhitelist;
        }
        #endregion




        #region Web Form Designer generated code
        /// <summary>
        /// Only runs BeginInit and EndInit on the strings provider; no event handlers are wired in
        /// this method.
        /// </summary>
        override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
		}
		#endregion
    }
}
