/*
 * Edits the order and filter level (full email or SMTP data) of the spam filters as a tab of a
 * larger configuration page. InitPage stores the current and the default filter lists in view
 * state, and each later action changes only the view state copy. Client script from Page_Load
 * sends prefixed AJAX arguments ("MoveUp", "MoveDown", "Switch"), which radAjaxManager_AjaxRequest
 * parses, applies and rebinds into the grid. SavePage hands the edited list back to the caller.
 * The page also shows a warning when personal whitelist or blacklist modules are turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class FilterPriorityGeneral : TabPage
    {

        #region Variables

        /// <summary>
        /// Set at the end of Page_Load, after the whitelist/blacklist check, even if that check
        /// failed.
        /// </summary>
        public IRemotingHelper remoteHelper;

        #endregion

        #region Controls

        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Label lblSpecifyFilterHeader;
        protected Telerik.Web.UI.RadAjaxManager radAjaxManager;
        protected System.Web.UI.WebControls.Label lblDisabledModules;
        protected Telerik.Web.UI.RadGrid grdRules;
        protected System.Web.UI.WebControls.Button btnSetAsDefault;
        protected MEStringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label SuffixContainer;

        #endregion

        #region Page Load Event & Methods

        protected void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/FilterPriorityGeneral_ascx._ctl0:Header"), "~/Img/filter_priority.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            #region " *** DPS Switch JS *** "

            // The client functions pass the clicked row index or filter id as a suffix of the AJAX
            // argument, and the server strips that prefix before parsing the number. SwitchEngine
            // disables the buttons btnSwitch0, btnSwitch1, … up to the first id that does not
            // exist. It then flips the status label between the two localized texts before the
            // server answers. OnResponseEnd turns those buttons back on only after a response
            // whose argument starts with "Switch".
            string JS = @"<script language=""javascript"" type=""text/javascript"">
function MoveUp(rowId) 
{ 
       var ajaxManager = $find('" + radAjaxManager.ClientID + @"');  
       ajaxManager.ajaxRequest('MoveUp' + rowId); 
} 
 
function MoveDown(rowId) 
{ 
       var ajaxManager = $find('" + radAjaxManager.ClientID + @"');  
       ajaxManager.ajaxRequest('MoveDown' + rowId); 
} 
function SwitchEngine(Id) 
{ 
       var ajaxManager = $find('" + radAjaxManager.ClientID + @"');  
       for (i=0; i<999; i++) 
       { 
           var btnSwitch = document.getElementById('btnSwitch' + i); 
           if(btnSwitch != null) EnableDisableControl(btnSwitch, false); 
           else i = 999; 
       } 
       ajaxManager.ajaxRequest('Switch' + Id); 
       var dirharvstatuslbl = document.getElementById('lblStatus' + Id); 
   if ((dirharvstatuslbl.textContent) && (typeof (dirharvstatuslbl.textContent) != 'undefined')) 
   {
          if (dirharvstatuslbl.textContent == '" + StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringFullEmail") + @"') 
               dirharvstatuslbl.textContent = '" + StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringSMTP") + @"'; 
           else 
               dirharvstatuslbl.textContent = '" + StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringFullEmail") + @"'; 
    } 
   else 
   {
          if (dirharvstatuslbl.innerHTML == '" + StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringFullEmail") + @"') 
               dirharvstatuslbl.innerHTML = '" + StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringSMTP") + @"'; 
           else 
               dirharvstatuslbl.innerHTML = '" + StringsProvider1.GetString("/FilterPrioritySMTPTransmission_ascx._ctl0:FilteringFullEmail") + @"'; 
    }
} 
function OnResponseEnd(sender, args) 
{ 
    if (args._eventArgument.substring(0,6) == 'Switch') 
    { 
       for (i=0; i<999; i++) 
       { 
           var btnSwitch = document.getElementById('btnSwitch' + i); 
           if(btnSwitch != null) EnableDisableControl(btnSwitch, true); 
           else i = 999; 
       } 
    } 
} 
</script>";

            // The block is registered under this control type and the key "script", so ASP.NET
            // emits it once per page even if Page_Load runs for several instances.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "script", JS);
                #endregion

            //Checking if personal white list & blacklist is enabled - if its not we should let the user know this
            try
                        {

                // The remoting helper is fetched here and again for the Active Directory check,
                // and once more for the field after the try block.
                IRemotingHelper remotingMethdsObj = MasterClass.GetRemotingHelperInstance();

                //If AD is used then its never disabled
                if (MasterClass.GetRemotingHelperInstance().GetUserManagementObject().UsingActiveDirectory)
                {
                    // With Active Directory the label is hidden, but its text is still set below;
                    // hiding it is what keeps the warning off screen.
                    lblDisabledModules.Visible = false;
                }

                bool whiteListEnabled;
                bool blackListEnabled;

                bool status = remotingMethdsObj.GetWhiteListAndBlackListEnabledStatus(out whiteListEnabled, out blackListEnabled);

                // Both lists off takes the combined message; otherwise only the disabled one is
                // named. When both are enabled, the label keeps whatever text the markup gave it.
                if (whiteListEnabled == false && blackListEnabled == false)
                {
                    lblDisabledModules.Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx.pwpbdisabled");
                }

                else if (whiteListEnabled == false)
                {
                    lblDisabledModules.Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx.pwdisabled");
                }

                else if (blackListEnabled == false)
                {
                    lblDisabledModules.Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx.pbdisabled");
                }

            }

            catch(Exception ex)
            {
                // Any remoting failure is only logged, so the page still loads with the label
                // unchanged.
                MasterClass.LogError("Checking if personal white list & blacklist is enabled - " + ex.ToString());
            }

            remoteHelper = MasterClass.GetRemotingHelperInstance();
        }

        #endregion

        #region InitPage & SavePage

        /// <summary>
        /// Expects obj to be a FilterPriorityObj; any other type throws on the cast. Display names
        /// come from a string key built from each filter's Id, so a filter with Id 3 reads
        /// "/FilterPriorityGeneral_ascx.FilterName3". The defaults are kept so later Switch and
        /// reset actions can look up each filter's default priorities.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            StringsProvider1.BeginInit();
            StringsProvider1.EndInit();
            FilterPriorityObj filterPriorityObj = (FilterPriorityObj)obj;
            foreach (FilterObj filter in filterPriorityObj.Filters)
            {
                filter.Name = StringsProvider1.GetString("/FilterPriorityGeneral_ascx.FilterName" + filter.Id);
            }

            foreach (FilterObj filter in filterPriorityObj.DefaultFilters)
            {
                filter.Name = StringsProvider1.GetString("/FilterPriorityGeneral_ascx.FilterName" + filter.Id);
            }

            SaveItemsInViewState(filterPriorityObj.Filters);
            SaveDefaultInViewState(filterPriorityObj.DefaultFilters);

            //Rebind the data
            Rebind();
        }

        /// <summary>
        /// Overwrites Filters on the object the caller passed in with the edited view state list
        /// and returns that same object.
        /// </summary>
        public override object SavePage(object obj)
        {
            var filterPriorityObj = (FilterPriorityObj)obj;
            filterPriorityObj.Filters = GetItemsFromViewState();
            return filterPriorityObj;
        }

        #endregion

        #region Page Events

        /// <summary>
        /// Arguments are checked by prefix in order. "MoveDown" does not begin with "MoveUp", so
        /// the two never collide, and the length checks require at least one character after each
        /// prefix.
        /// </summary>
        protected void radAjaxManager_AjaxRequest(object sender, AjaxRequestEventArgs e)
        {
            //Validate the page license
            string license = "";
            // Without a valid license for this feature the request changes nothing and only
            // redraws the grid from the stored list.
            if (MasterClass.GetPageLicenseInfo(ref license, FeatureType.AntiSpamOnly, StringsProvider1) == false)
            {
                Rebind();
                return;
            }

            //Move a filter priority engine up
            if (e.Argument.Length > 6 && e.Argument.Substring( 0,6 ) == "MoveUp")
            {
                #region " *** DPS Move Up *** "

                try
                {
                    // A suffix that is not an integer throws here and is handled by the catch
                    // below, which logs the error and rebinds the grid unchanged.
                    int rowId = int.Parse(e.Argument.Replace("MoveUp", ""));
                    // Converts the grid row index sent by the client into a list position: 4 gives
                    // 4 / 2 - 1 = 1, the second filter.
                    int rowIndex = rowId / 2 - 1;
                    List<FilterObj> filters = GetItemsFromViewState();
                    // The first filter (index 0) has nothing above it, so it stays put and the
                    // list is saved back as it was.
                    if (rowIndex > 0)
                    {
                        bool updated = true;
                        FilterObj currentFilter = filters[rowIndex];
                        FilterObj lowerFilter = filters[rowIndex - 1];

                        // A filter on SMTP data level cannot be moved by hand, and neither can a
                        // filter swap places with one; its place is set only by the Switch logic.
                        if (currentFilter.FilterLevel == FilterLevelType.SMTPData || lowerFilter.FilterLevel == FilterLevelType.SMTPData)
                        {
                            updated = false;
                        }

                        if (updated)
                        {
                            // Both the Priority values and the list positions are swapped, so
                            // priority numbers keep matching the list order.
                            currentFilter.Priority = currentFilter.Priority - 1;
                            lowerFilter.Priority = lowerFilter.Priority + 1;
                            filters[rowIndex] = lowerFilter;
                            filters[rowIndex - 1] = currentFilter;
                        }
                    }

                    // The wrapper object is not used further; only its Filters list is stored.
                    FilterPriorityObj filterPriorityObj = new FilterPriorityObj();
                    filterPriorityObj.Filters = filters;
                    SaveItemsInViewState(filterPriorityObj.Filters);

                    //Rebind the data
                    Rebind();
                }

                catch ( Exception ex )
                {
                    MasterClass.LogDebug("Error: radAjaxManager_AjaxRequest - Move up - " + ex);
                    Rebind();
                }

                #endregion
            }

            //Move a filter priority engine down
            else if (e.Argument.Length > 8 && e.Argument.Substring( 0,8 ) == "MoveDown")
            {
                #region " *** DPS Move Down *** "
                try
                {
                    int rowId = int.Parse(e.Argument.Replace("MoveDown", ""));
                    int rowIndex = rowId / 2 - 1;
                    List<FilterObj> filters = GetItemsFromViewState();
                    // Only an upper limit is checked here; the last filter has no neighbour below
                    // and is left where it is.
                    if (rowIndex < filters.Count - 1)
                    {
                        bool updated = true;
                        FilterObj currentFilter = filters[rowIndex];
                        FilterObj upperFilter = filters[rowIndex + 1];

                        if (upperFilter.FilterLevel == FilterLevelType.SMTPData || currentFilter.FilterLevel == FilterLevelType.SMTPData)
                        {
                            updated = false;
                        }

                        if (updated)
                        {
                            // Mirror of the move up: the current filter's priority grows by one,
                            // the next one's shrinks by one, and both list slots are swapped.
                            currentFilter.Priority = currentFilter.Priority + 1;
                            upperFilter.Priority = upperFilter.Priority - 1;
                            filters[rowIndex] = upperFilter;
                            filters[rowIndex + 1] = currentFilter;
                        }
                    }

                    FilterPriorityObj filterPriorityObj = new FilterPriorityObj();
                    filterPriorityObj.Filters = filters;
                    SaveItemsInViewState(filterPriorityObj.Filters);

                    //Rebind the data
                    Rebind();
                }

                catch (Exception ex)
                {
                    MasterClass.LogDebug("Error: radAjaxManager_AjaxRequest - Move down - " + ex);
                    Rebind();
                }

                #endregion
            }

            else if (e.Argument.Length > 6 && e.Argument.Substring(0, 6) == "Switch")
            {
                #region " *** DPS Switch *** "
                try
                {
                    // The suffix here is the filter Id, not a row index as in the move actions.
                    int filterId = int.Parse(e.Argument.Replace("Switch", ""));
                    List<FilterObj> filters = GetItemsFromViewState();
                    int smtpAppliedFiltersCount = 0;

                    //Changing the filters
                    foreach (FilterObj filter in filters)
                    {
                        if (filter.Id == filterId)
                        {
                            // Any level other than Full becomes Full, so the switch toggles
                            // between the two grid levels.
                            if (filter.FilterLevel == FilterLevelType.Full)
                            {
                                filter.FilterLevel = FilterLevelType.SMTPData;
                            }
                            else
                            {
                                filter.FilterLevel = FilterLevelType.Full;
                            }
                        }
                        if (filter.FilterLevel == FilterLevelType.SMTPData)
                        {
                            smtpAppliedFiltersCount++;
                        }
                    }

                    //Getting the filter level we want the filter on
                    FilterObj filterObj = filters.Where(filter => filter.Id == filterId).First();

                    //Checking if the filter needs to be on SMTP level or should be put on full level
                    if (filterObj.FilterLevel == FilterLevelType.SMTPData)
                    {
                        // The 1 passed here is only a starting value; ChangeFilterPriority
                        // recomputes the slot for SMTP filters from their default SMTP priorities.
                        SaveItemsInViewState(ChangeFilterPriority(filterObj, filters, 1));
                    }
                    else
                    {
                        // Returning to full email level puts the filter back near its default
                        // Priority (not its SMTPPriority).
                        int filterDefaultPriority = GetFilterDefaultPriority(filterObj.Id);

                        List<FilterObj> items = GetItemsFromViewState();
                        //If the default filterlevel is multipleSMTP
                        var smtpFilters = items.Where(filter => filter.FilterLevel == FilterLevelType.SMTPData && filter.IsMultipleFilterLevels == true);

                        int counter = 0;

                        foreach (FilterObj smtpFilter in smtpFilters)
                        {
                            int smtpFilterDefaultPriority = GetFilterDefaultPriority(smtpFilter.Id);
                            if (filterDefaultPriority < smtpFilterDefaultPriority)
                            {
                                counter++;
                            }
                        }

                        // Example: default priority 3 and two such SMTP filters with defaults 5
                        // and 7 give a counter of 2, so the filter goes to position 5.
                        int priority = filterDefaultPriority + counter;
                        SaveItemsInViewState(ChangeFilterPriority(filterObj, filters, priority));
                    }

                    Rebind();
                }

                catch (Exception ex)
                {
                    MasterClass.LogDebug("Error: radAjaxManager_AjaxRequest - Switch - " + ex);
                    Rebind();
                }

                #endregion
            }
        }

        /// <summary>
        /// Moves a filter to position priorityWanted (1-based), then renumbers every filter 1, 2,
        /// 3, … in list order. For SMTP data filters, priorityWanted is replaced by a place among
        /// the SMTP filters that follows the default SMTPPriority values.
        /// </summary>
        private List<FilterObj> ChangeFilterPriority(FilterObj originalFilter, List<FilterObj> filters, int priorityWanted)
        {
            //If the filter level is SMTP we need to make sure that we are going to put it on the right level
            if (originalFilter.FilterLevel == FilterLevelType.SMTPData)
            {
                List<FilterObj> filterDefaults = GetDefaultItemsFromViewState();
                int filterDefaultPriority = filterDefaults.Where(filter => filter.Id == originalFilter.Id).First().SMTPPriority;
                IEnumerable<FilterObj> smtpFilters = filters.Where(filter => filter.FilterLevel == FilterLevelType.SMTPData);
                int smtpCounter = 1;
                // Walks the SMTP filters in their current list order and stops at the first one
                // whose default SMTPPriority is at least this filter's own. Example: SMTP filters
                // with defaults 1 and 3 and a switched filter with default 2 give position 2.
                // Because the switched filter is itself in this set, the loop always stops at the
                // latest when it reaches that filter.
                foreach (FilterObj smtpPlugin in smtpFilters)
                {
                    int smtpPluginDefaultPriority = filterDefaults.Where(filter => filter.Id == smtpPlugin.Id).First().SMTPPriority;
                    if (filterDefaultPriority <= smtpPluginDefaultPriority)
                    {
                        priorityWanted = smtpCounter;
                        break;
                    }
                    smtpCounter++;
                }

            }

            // The filter is found by its current Priority, not by Id, so this relies on priorities
            // being unique and in step with list order, which the renumbering below maintains.
            FilterObj filterToMove = filters.Where(filter => filter.Priority == originalFilter.Priority).First();
            filters.Remove(filterToMove);
            // A position outside 1 to Count+1 throws ArgumentOutOfRangeException, which the
            // calling AJAX handler catches and logs.
            filters.Insert(priorityWanted - 1, filterToMove);

            int counter = 1;
            foreach (FilterObj filter in filters)
            {
                filter.Priority = counter;
                counter++;
            }

            return filters;
        }

        #endregion

        #region Grid Events

        protected void grdRules_DataBound(object sender, EventArgs e)
        {
            grdRules.MasterTableView.AutoGeneratedColumns[5].Visible = false;

            //Id
            grdRules.MasterTableView.AutoGeneratedColumns[6].Visible = false;

            //Scan all messages
            grdRules.MasterTableView.AutoGeneratedColumns[7].Visible = false;

            //Columns width
            grdRules.MasterTableView.AutoGeneratedColumns[3].HeaderStyle.Width = 15;
            // Columns 3 and 4 are narrowed to fit the arrow images added in
            // grdRules_ItemDataBound.
            grdRules.MasterTableView.AutoGeneratedColumns[4].HeaderStyle.Width = 15;
        }

        /// <summary>
        /// Data rows get clickable arrow images whose client handlers send this row's RowIndex
        /// back. radAjaxManager_AjaxRequest turns that index into a list position with rowId / 2 -
        /// 1.
        /// </summary>
        protected void grdRules_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            // Anything that is not a header item but also not a GridDataItem (footers, pagers)
            // fails the cast below and is skipped.
            if (e.Item.GetType() != typeof(GridHeaderItem))
            {
                int rowIndex = e.Item.RowIndex;
                GridDataItem item = e.Item as GridDataItem;
                if (item != null)
                {
                    #region " *** DPS Arrows and Switch Button state *** "

                    //Up Arrow
                    Image btnUpArrow = new Image();
                    // The image IDs include the row index so each row's arrows get distinct IDs.
                    btnUpArrow.ID = "imgUp" + rowIndex;
                    btnUpArrow.ImageUrl = "~/img/arrow_up.gif";
                    btnUpArrow.Attributes.Add("onClick", "MoveUp('" + rowIndex + "')");
                    btnUpArrow.Style.Add("cursor", "pointer");
                    item["UpImg"].Controls.Add(btnUpArrow);

                    //Down Arrow
                    Image btnDownArrow = new Image();
                    btnDownArrow.ID = "imgDown" + rowIndex;
                    btnDownArrow.ImageUrl = "~/img/arrow_down.gif";
                    btnDownArrow.Attributes.Add("onClick", "MoveDown('" + rowIndex + "')");
                    btnDownArrow.Style.Add("cursor", "pointer");
                    item["DownImg"].Controls.Add(btnDownArrow);

                    //Translating filter level description to language specific
                    if (item["FilterLevel"].Text == FilterLevelType.Full.ToString())
                    {
                        item["FilterLevel"].Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx._ctl0:FilterLevelFullEmail");
                    }
                    else if (item["FilterLevel"].Text == FilterLevelType.SMTPData.ToString())
                    {
                        item["FilterLevel"].Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx._ctl0:FilterLevelSMTPData");
                    }

                    #endregion
                }
            }
            else
            {
                //Headers
                GridHeaderItem item = (GridHeaderItem)e.Item;
                // Header cells above the arrow columns are blanked with a non-breaking space and
                // kept one unit wide.
                item["UpImg"].Text = "&nbsp;";
                item["UpImg"].Width = 1;
                item["DownImg"].Text = "&nbsp;";
                item["DownImg"].Width = 1;
                item["Name"].Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx._ctl0:NameGridHeader");
                item["Priority"].Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx._ctl0:PriorityGridHeader");
                item["FilterLevel"].Text = StringsProvider1.GetString("/FilterPriorityGeneral_ascx._ctl0:FilterLevelGridHeader");
            }
        }

        #endregion

        #region Set as default Button Click Event

        /// <summary>
        /// Puts the default list in place of the edited one; nothing is saved until SavePage is
        /// called.
        /// </summary>
        protected void btnSetAsDefault_Click(object sender, System.EventArgs e)
        {
            SaveItemsInViewState(GetDefaultItemsFromViewState());
            Rebind();
        }

        #endregion

        /// <summary>
        /// Reads the default Priority (not SMTPPriority) for a filter Id; First() throws if the Id
        /// is not among the defaults.
        /// </summary>
        private int GetFilterDefaultPriority(int filterId)
        {
            List<FilterObj> defaultFilters = GetDefaultItemsFromViewState();
            IEnumerable<int> defaultPriorities = defaultFilters.Where(filter => filter.Id == filterId).Select(filter => filter.Priority);
            int defaultPriority = defaultPriorities.First();
            return defaultPriority;
        }

        /// <summary>
        /// Every action ends here, so the grid always shows the list currently stored in view
        /// state.
        /// </summary>
        private void Rebind()
        {
            grdRules.DataSource = GetItemsFromViewState();
            grdRules.DataBind();
        }

        /// <summary>
        /// Depth-first search: it first tries Control.FindControl on this control, which searches
        /// within its naming container. Only if that finds nothing does it recurse into each child
        /// in order, returning the first match.
        /// </summary>
        private Control FindControl(Control control, string controlName)
        {
            Control parent = control.FindControl(controlName);
            if (parent == null)
            {
                foreach (Control subControl in control.Controls)
                {
                    parent = FindControl(subControl, controlName);
                    if (parent != null)
                    {
                        break;
                    }
                }
            }
            return parent;
        }

        /// <summary>
        /// Depth-first search by exact ID. All immediate children are checked before descending, so
        /// a direct child wins over a deeper control with the same ID. Returns null when nothing
        /// matches.
        /// </summary>
        private Control FindControlManually(Control parentControl, string controlID)
        {
            Control childControl = null;

            // Search all immediate children and return if match found
            foreach (Control control in parentControl.Controls)
            {
                if (control.ID == controlID)
                {
                    childControl = control;
                    break;
                }
            }

            // If not found, search children recursively
            if (childControl == null)
            {
                foreach (Control control in parentControl.Controls)
                {
                    childControl = FindControlManually(control, controlID);

                    if (childControl != null)
                    {
                        break;
                    }
                }
            }

            return childControl;
        }

        private List<FilterObj> GetItemsFromViewState()
        {
            // If nothing is stored yet, a new empty list is returned without being stored, so
            // changes to it are lost unless SaveItemsInViewState is called.
            if (ViewState["filter_items"] != null)
            {
                return (List<FilterObj>)ViewState["filter_items"];
            }
            else
            {
                return new List<FilterObj>();
            }
        }

        private void SaveItemsInViewState(List<FilterObj> filters)
        {
            // The list object itself is stored, so later in-place edits to it within the same
            // request are visible through GetItemsFromViewState.
            ViewState["filter_items"] = filters;
        }

        private List<FilterObj> GetDefaultItemsFromViewState()
        {
            // Same fallback as the current list: if nothing is stored, callers get an empty list,
            // and lookups by Id on it throw.
            if (ViewState["default_filter_items"] != null)
            {
                return (List<FilterObj>)ViewState["default_filter_items"];
            }
            else
            {
                return new List<FilterObj>();
            }
        }

        private void SaveDefaultInViewState(List<FilterObj> filters)
        {
            ViewState["default_filter_items"] = filters;
        }

        #region "On init"

        /// <summary>
        /// The strings provider is initialized before base.OnInit so Page_Load and the grid events
        /// can read strings; InitPage repeats the pair before it reads filter names.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            StringsProvider1.BeginInit();

            StringsProvider1.EndInit();
            base.OnInit(e);
        }

        #endregion
    }
}
