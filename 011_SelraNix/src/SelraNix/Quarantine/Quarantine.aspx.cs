/*
 * Renders and drives a paged list of quarantined items held by a remote store. The page opens .NET
 * Remoting proxies to a quarantine store and a configuration service, builds a filter from the
 * folder or quick-search query string, and shows one snapshot page in the item list control. Sort
 * column and direction, items per page and the chosen item source live in session state, while the
 * current page and page count live in view state; fetched pages are cached per session, folder and
 * page number until a sort, page-size or source change marks them stale. Button handlers approve,
 * discard or resubmit either the checked rows, found through two hidden list boxes filled in row
 * order, or each item of a fresh snapshot of the current filter, then redirect or refresh the
 * navigation frame so Page_Load rebuilds the view. Page_Load runs before the click handlers on
 * each request and sets the store proxy and selector state they rely on.
 */
#region Usings

using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using LANDETRO.Common.Web.FEViews;

using SelraNix.ML.QSS;
using MEC.Configuration;

using MEC.ConfigurationServices;
#endregion
namespace SelraNix.Quarantine
{
	/// <summary>
	/// Page class for the quarantine list. Its fields are rebuilt on every request; anything that
	/// must survive a round trip is kept in Session, ViewState or the application Cache.
	/// </summary>
	public class Today3 : LANDETRO.Common.Web.FEViews.BaseView
	{
        /// <summary>
        /// Trace category passed with the page's trace lines, so all of its log output can be
        /// filtered together.
        /// </summary>
        private const string _cat = "QFE_QuarantineList";
        /// <summary>
        /// Counter behind getInputId. Starting at -1 makes the first generated id "vc0", and it
        /// climbs by one per call for the life of this page instance.
        /// </summary>
        private int virusIndex =-1;
		/// <summary>
		/// Counter behind getInputSourceId. Starting at -1 makes the first id "source0".
		/// </summary>
		private int sourceIndex = -1;
		public bool controlEvent =false;
		public IChannel chan;
		public String remotingURI;
		/// <summary>
		/// Remoting proxy to the quarantine store, set in Page_Load and again in
		/// deleteFilter_Click. populateList, ApproveDeleteResubmitFolder, getPageFilterDef and
		/// control_ButtonClick all call through it, so they depend on Page_Load having run earlier
		/// in the same request.
		/// </summary>
		public IQuarantineStore serverClass = null;
	    /// <summary>
	    /// Set when Page_Load applies default sorting or when setSorting changes it; while true,
	    /// populateList ignores any cached page and fetches the list again in the new order.
	    /// </summary>
	    private bool sortingSettingsChanged = false;
		/// <summary>
		/// Copies of the session sort column and direction for this request; getImgHTMLCode reads
		/// them to put the arrow on the sorted header. Column indexes 0 to 7 match the branches in
		/// setSortCollection, and order 0 means ascending.
		/// </summary>
		private int sortFieldIndex = 0;
		private int sortFieldOrder = 0;
        /// <summary>
        /// Config service URI taken from the host parameter ConfigURI in Page_Load; it stays empty
        /// when that parameter is absent.
        /// </summary>
        private string remotingURIconfig = "";
        
        protected System.Web.UI.WebControls.Label Label1;
		
        public Type		  serverType	= null;
		/// <summary>
		/// Hidden lists filled by populateControl in the same order as the grid rows: KeyHolder
		/// holds each row's ItemIdShort and ItemIDHolder its ItemId, so a row index from the grid
		/// maps to both ids through getKeyIDValues.
		/// </summary>
		protected System.Web.UI.WebControls.ListBox KeyHolder;		
		protected System.Web.UI.WebControls.ListBox ItemIDHolder;
		protected System.Web.UI.WebControls.Button appItems;
		protected System.Web.UI.WebControls.Button delItems;
		protected System.Web.UI.WebControls.Button appAllItems;
		protected System.Web.UI.WebControls.Button delAllItems;
        protected System.Web.UI.WebControls.Button rsItems; 
        protected System.Web.UI.WebControls.Button rsAllItems;
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
        protected System.Web.UI.WebControls.Label lb_nagware;
        protected System.Web.UI.WebControls.Label lb_scripttag;
        protected System.Web.UI.WebControls.TextBox TextBox1;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Button editFilter;
        
        protected System.Web.UI.WebControls.Label txtItemsCount;
        protected System.Web.UI.WebControls.Button deleteFilter;
        protected System.Web.UI.WebControls.Label ContainerPrefix;
        protected System.Web.UI.WebControls.Label ContainerSuffix;
        protected System.Web.UI.WebControls.Label pullDownLabel;

        /// <summary>
        /// Item list grid. It raises SortPage, ChangePage and ItemPage, and getSortCommand,
        /// getPageCommand, getItemCommand and getSelectedItems report what the user clicked or
        /// checked.
        /// </summary>
        protected LANDETRO.Common.Web.FEViews.ItemListView control;
		/// <summary>
		/// Holds the session id written on the first GET; checkSessionID compares it with the
		/// current session before a whole-folder operation runs.
		/// </summary>
		protected System.Web.UI.WebControls.Label session_ID;
        protected System.Web.UI.WebControls.Label autopurgeLabel;
        /// <summary>
        /// Item source selector. The Value of its selected item ("1", "2" or "3") decides which
        /// ItemSourceClassId condition modifyFilterOnSelectedMode adds and which action buttons
        /// stay enabled.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList selectMode;
        protected System.Web.UI.WebControls.Label RSSInfoLabel;
        protected System.Web.UI.WebControls.ImageButton btn_buynow;
        protected System.Web.UI.WebControls.ImageButton btn_extendeval;

        #region Common Server Entities
        /// <summary>
        /// Proxy type and instance for the configuration service. Page_Load sets them and uses them
        /// to read the environment rule.
        /// </summary>
        public System.Type CSserverType = null;
        public ConfigurationService CSserverClass = null;
        public MEC.ItemSchema qssSchema = null;
        #endregion

        #region Events
        #region Control Events
        
        #region Common Button Event
        //sets up some client script for buttons that require user confirmation on action
        private void registerButtonWarningScripts()
        {
            //Provide 'Are you sure you wish to approve ?' check if user selects all items - 
            //no items are shown on approval - intention is apply to whole folder.
            appAllItems.Attributes.Add("onclick", "return(checkForGlobalSnapshotWarning());");
            // The argument picks the message in callDeleteSubmitWarningPopup: '0' asks before
            // deleting everything and '1' before resubmitting everything. Returning false from
            // onclick cancels the postback.
            delAllItems.Attributes.Add("onclick", "return(callDeleteSubmitWarningPopup('0'));");
            rsAllItems.Attributes.Add("onclick", "return(callDeleteSubmitWarningPopup('1'));");
            deleteFilter.Attributes.Add("onclick", "return(confirmSearchFolderDelete())");
            // The prompt texts come from StringsProvider1 at render time. checkForWarning and
            // checkForVSAPI walk the rows of the element with id "control" from the second row,
            // skipping the header, and test each row's input fields. Both look for input 0 equal
            // to 1 together with input 4 or input 3 respectively; the first then asks for
            // confirmation, and the second refuses the action with an alert.
            // checkForGlobalSnapshotWarning reads the hidden snapshotWarning input written by
            // createSnapshotWarningInput and picks between two confirmation texts. testForEnter
            // cancels the Enter key.
            string scripttext =
                "<SCRIPT language=\"javascript\"> \r" +
                "function testForEnter() \r" +
                "{ \r" +
                    "if (event.keyCode == 13) \r" +
                    "{ \r"+
                            "event.cancelBubble = true; \r" +
                            "event.returnValue = false; \r" +
                    "} \r" +
                "} \r" +
                "function confirmSearchFolderDelete(){if (confirm('" + StringsProvider1.GetString(null, "deleteSearchFolderWarning") + "')) return true;else return false;}"+
                "function callDeleteSubmitWarningPopup(mode) \r"+
                "{  \r"+
                    "if (mode == '0')\r"+
                    "{\r"+
                            "\tif (confirm('" + StringsProvider1.GetString(null, "deleteAllWarning") + "')) \r"+
                            "\t{return true;} \r"+
                            "\telse \r"+
                            "\t{return false;}\r"+
                    "}\r"+
                    "else if (mode == '1')\r"+
                    "{\r"+
                            "\tif (confirm('" + StringsProvider1.GetString(null, "resubmitAllWarning") + "')) \r" +
                            "\t{return true;} \r" +
                            "\telse \r" +
                            "\t{return false;}\r" +
                     "}\r" +
                    " return false;\r" +   
                "} \t \r" +
                "</SCRIPT>\r" +
                "<script language=javascript>\r" +
                    "function checkForWarning()\r"+
                        "{\r"+
                            "\tvar warning = false;\r"+
                            "\tif (document.getElementById(\"control\") != null)\r"+
                            "   {\r" +
                            "      var table = document.getElementById(\"control\");\r"+
                            "        var rows = table.getElementsByTagName(\"tr\");\r"+
                            "        for (var i = 1; i < rows.length; i++) \r"+
                            "        {\r" +
							"\t\t\t\tvar inputs = rows[i].getElementsByTagName(\"input\");\r" +
							"\t\t\t\tif ((inputs[0].value == 1)&&(inputs[4].value == 1)) warning = true;\t\t\t\t\t\t\t\t\t\t\r" +
                            "           }\r" +
                            "      }\r" +
							"           \r" +
                            "      if (warning == true)\r"+
							"\t\t{\r"+
							"\t\t\tif (confirm('" + StringsProvider1.GetString(null, "approveWarning") + "')) \r"+
							"\t\t\t{return true;} \r" +
							"\t\t\telse \r" +
							"\t\t\t{return false;}\r" +
							"\t\t}\r" +
							"\t\telse\r" +
							"\t\t{\r" +
							"\t\t\treturn true;\r" +
							"\t\t}\r" +
							"\t}\r" +
                    "function checkForVSAPI()\r"+
							"{\t\t\t\t\t\t\t \r" +
							"\tvar warning = false;\t\t \r" +
							"\tif (document.getElementById(\"control\") != null)\r" +
							"\t{\t\t\t\t\t\t\t\t\t\t\t\t   \r" +
							"\tvar table = document.getElementById(\"control\");\t\t   \r" +
							"\tvar rows = table.getElementsByTagName(\"tr\");\t\t\t   \r" +
							"\tfor (var i = 1; i < rows.length; i++)\t\t\t\t\t\t   \r" +
							"\t\t{\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t   \r" +
							"\t\t\tvar inputs = rows[i].getElementsByTagName(\"input\");\t\t\t   \r" +
							"\t\t\tif ((inputs[0].value == 1)&&(inputs[3].value == 1)) warning = true;\r" +
							"\t}\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t   \r" +
							"\t}\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t   \r" +
							"\tif (warning == true)\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t   \r" +
							"\t{\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t   \r" +
							"\t\talert('The requested action does not apply to one or more of the selected items. Approval and Rescanning of emails does not apply for Information Store items.');\r" +
							"\t\treturn false;\r" +
							"\t}\t\t\t\t\t \r" +
							"\telse\t\t\t\t\t \r" +
							"\t{\t\t\t\t\t\t\t \r" +
							"\t\treturn true;\t\t\t\t \r" +
							"\t}\t\t\t\t\t\t\t\t\t \r" +
							"}\t\t\t\t\t\t\t\t\t\t\t \r" +
							"\tfunction checkForGlobalSnapshotWarning()\r"+
							"\t{\r"+
							"\t\tvar warning = false;\r"+
							"\t\tif (document.getElementById(\"snapshotWarning\") != null)\r"+
							"       {\r"+
							"          var sw = document.getElementById(\"snapshotWarning\");\r"+
							"         if (sw.value == 1) {warning = true;}\r"+
							"    }\r"+
							"        \r"+
							"  if (warning == true)\r"+
							"\t{\r"+
							"\t\tif (confirm('" + StringsProvider1.GetString(null, "approveAllWarning1") + "')) \r" +
							"\t\t{return true;} \r"+
							"\t\telse \r"+
							"\t\t{return false;}\r"+
							"\t}\r"+
							"\telse\r"+
							"\t{\r"+
							"\t\tif (confirm('" + StringsProvider1.GetString(null, "approveAllWarning2") + "')) \r"+
							"\t\t{return true;} \r"+
							"\t\telse \r"+
							"\t\t{return false;}\r"+
							"\t}\r"+
							"}\t\t\r"+	
					"</script>\r";
              // The block is emitted once under the key buttonWarningScripts at the end of the
              // form, so the onclick handlers attached above can call its functions.
              if (!this.Page.IsClientScriptBlockRegistered("buttonWarningScripts"))
                  this.Page.RegisterStartupScript("buttonWarningScripts", scripttext);
        }
        #endregion

        #region Item List View Event
        //set up sorting collection from session parameters
        private void setSortCollection(ref QuarSortPropsCollection sortProps)
		{
			//do sorting
			int sortFieldIndex = 0;
			// Reads the sort settings from session again rather than from the fields. Both default
			// to 0, which with the branches below means ascending by short item id.
			if (Session["sortFieldIndex"] != null)
			{
				sortFieldIndex = (int) Session["sortFieldIndex"];
			}
			int sortFieldOrder = 0;
			if (Session["sortFieldOrder"] != null)
			{
				sortFieldOrder = (int) Session["sortFieldOrder"];
			}
			
			string tmpStr = "";
            SORTDIRECTION direction;

            // Order 0 is ascending and any other value is descending. setSorting and Page_Load
            // only store 0 or 1.
            if (sortFieldOrder == 0)
            {
                direction = SORTDIRECTION.ASC;
            }
            else
            {
                direction = SORTDIRECTION.DSC;
            }

            // Maps the column index shown in the grid to a store property name. An index outside 0
            // to 7 leaves tmpStr empty, and that empty name is still added below.
            if (sortFieldIndex == 0)
            {
                tmpStr = MEC.ItemSchema.PROPNAME_ItemIdShort;
            } 
            else if (sortFieldIndex == 1)
            {
                //special sort for top threat childplugin ID, parent first
                //primary sort
                tmpStr = MEC.ItemSchema.PROPNAME_ItemTopThreatParentPlugInId;
                //secondary sort
                sortProps.addSortProp(new QuarSortProp(tmpStr, direction));
                // Column 1 sorts on two keys in the same direction. The parent plug-in id, added
                // just above, is the primary key; this plug-in id is the secondary key and is
                // added after the if chain.
                tmpStr = "itemtopthreatpluginid";
            } 
            else if (sortFieldIndex == 2)
            {
                tmpStr = MEC.ItemSchema.PROPNAME_ItemTopThreatError;
            } 
            else if (sortFieldIndex == 3)
            {
                tmpStr = "itemdisplaysrcaddr";
            } 
            else if (sortFieldIndex == 4)
            {
                tmpStr = "itemdisplaydstaddr";
            } 
            else if (sortFieldIndex == 5)
            {
                tmpStr = MEC.ItemSchema.PROPNAME_ItemSubject;
            } 
            else if (sortFieldIndex == 6)
            {
                tmpStr = MEC.ItemSchema.PROPNAME_ItemDeliveryTime;
            } 
            else if (sortFieldIndex == 7)
            {
                tmpStr = MEC.ItemSchema.PROPNAME_ItemSourceClassId;
            }
                        
          	
			System.Diagnostics.Trace.WriteLine("Sorting on "+tmpStr+"("+ sortFieldIndex+") and direction "+ Enum.GetName(typeof(SelraNix.ML.QSS.SORTDIRECTION), direction), _cat);
            // Sort properties are added in priority order, so the collection ends up with two
            // entries for column 1 and one entry for any other column.
            sortProps.addSortProp(new QuarSortProp(tmpStr, direction));
		}

        /// <summary>
        /// Sends the browser back to the host's original page with at most one query parameter: the
        /// first one present of folderID, searchuser, searchreason and searchsubject, checked in
        /// that order. The same folder or search is then shown again.
        /// </summary>
        private void redirectToOriginalPage()
        {

            //find the original page url
            string originalPage = Host.GetOriginalPath();
            //hyperlinks cant pass parameters , hence had to use query strings to access nested page.
            if (Request.QueryString["folderID"] != null)
                originalPage = originalPage + "?folderID=" + Request.QueryString["folderID"];
            else if (Request.QueryString["searchuser"] != null)
                originalPage = originalPage + "?searchuser=" + Request.QueryString["searchuser"];
            else if (Request.QueryString["searchreason"] != null)
                originalPage = originalPage + "?searchreason=" + Request.QueryString["searchreason"];
            else if (Request.QueryString["searchsubject"] != null)
                originalPage = originalPage + "?searchsubject=" + Request.QueryString["searchsubject"];
            
            // Response.Redirect ends the current response, so callers put it last. The next GET
            // runs Page_Load from the start with the updated session settings.
            Page.Response.Redirect(originalPage);
         
        }
        #endregion

        /// <summary>
        /// Hides the grid, the six action buttons and the items-per-page controls. The error paths
        /// in Page_Load and populateList use it before they show the engine message in Label1.
        /// </summary>
        private void hidePageItems()
        {
            appItems.Visible =false;
            delItems.Visible = false;
            appAllItems.Visible =false;
            delAllItems.Visible =false;
            Button1.Visible =false;
            txtItemsCount.Visible =false;
            TextBox1.Visible =false;
            control.Visible =false;
            rsItems.Visible =false;
            rsAllItems.Visible = false;
        }

        /// <summary>
        /// Returns an HTML table holding the localized autopurge text, or an empty string when
        /// purging is off. populateList shows autopurgeLabel only when the result is not empty.
        /// </summary>
        private string getAutoPurgeMessage(bool enabled, int days)
        {
            string message = "";
            if (enabled)
            {
                message = "<table border=\"0\" cellspacing=\"0\" cellpadding=\"2\" width=\"100%\"><tr><td class=\"itemtable_cell_header\" style=\"font-weight:normal;\">";
                message += StringsProvider1.GetString(null, "autopurgeMessage");
                // Placeholder substitution: for example, days 7 turns "{interval}" into "7". A
                // text without the placeholder is left unchanged.
                message = message.Replace("{interval}", days.ToString());
                message +="</td></tr></table>";
            }

            return message;
        }
        /// <summary>
        /// Runs on every request before the button and grid handlers. It builds the frame, restores
        /// sorting, reads the environment mode, configures the selector and filter buttons,
        /// registers the remoting channel, creates the store proxy, loads the first page only on a
        /// GET, and checks the licence last. Any exception that escapes the inner try blocks hides
        /// the list and shows the engine message instead.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
		{
            autopurgeLabel.Visible = false;
            System.Diagnostics.Trace.WriteLine("Loading quarantine page", _cat);
            // After load, the script switches mainTopTbl to automatic table layout when contentDIV
            // is wider than the table's client width.
            string tableFixScript = "<script language=javascript> var mtab = document.getElementById('mainTopTbl'); var spanth = document.getElementById('contentDIV'); if (spanth.offsetWidth > mtab.clientWidth) { mtab.style.tableLayout = 'auto'; } </script>";
            this.RegisterStartupScript("fixTabbedTable", tableFixScript);			

			//Build page controls
			qSubRoot sr = new qSubRoot();            
            // qSubRoot builds the tabbed frame markup, and the prefix and suffix labels wrap the
            // list. Later steps may prepend licence warnings to ContainerPrefix.Text.
            ContainerPrefix.Text = sr.getTopContainer(this.Page, "Quarantine", StringsProvider1.GetString(null, "mainTitle"), "~/Img/quarantine.gif", "~/Img/tabLeftOn.gif", "~/Img/tabMiddleOn.gif",
                                                    "~/Img/tabRightOn.gif", "~/Img/tabRightOnBack.gif", "100%", "2400px");            
            ContainerSuffix.Text = sr.getLowContainer();
            
            //register any page scripts
            appItems.Attributes.Add("onclick", "if (checkForVSAPI()) return checkForWarning(); else return false;");
            

            // Approve runs checkForVSAPI and then checkForWarning, while rescan runs only
            // checkForVSAPI. Both functions are defined by registerButtonWarningScripts on the
            // next line.
            rsItems.Attributes.Add("onclick", "return checkForVSAPI();");
            registerButtonWarningScripts();
             
            try
            {

                // Sort settings persist across requests in session. The fields are refreshed here
                // so getImgHTMLCode can mark the sorted column when the grid is populated.
                if (Session!= null && Session["sortFieldIndex"] != null)
                {
                    sortFieldIndex = int.Parse(Session["sortFieldIndex"].ToString());
                    System.Diagnostics.Trace.WriteLine("Sorting by " + sortFieldIndex, _cat);
                    if (Session["sortFieldOrder"] != null)
                    {
                        sortFieldOrder = int.Parse(Session["sortFieldOrder"].ToString());
                        System.Diagnostics.Trace.WriteLine("Sorting order " + sortFieldOrder, _cat);
                    }
                    else
                    {
                        // A stored column without a stored direction falls back to order 1, which
                        // is descending.
                        sortFieldOrder=1;
                        Session["sortFieldOrder"] = 1;
                        System.Diagnostics.Trace.WriteLine("Default settings applied to sorting order(1)",_cat);
                    }
                }
                else
                {
                    //default field sorting by date, most recent first
                    sortingSettingsChanged =true;
                    // With nothing in session, the list is sorted by column 6 (delivery time in
                    // setSortCollection) in descending order. sortingSettingsChanged then makes
                    // populateList skip the cache.
                    sortFieldIndex = 6;
                    Session["sortFieldIndex"] = 6;
                    sortFieldOrder = 1;
                    Session["sortFieldOrder"] = 1;
                    System.Diagnostics.Trace.WriteLine("Default settings applied to sorting field(5) and order(1)", _cat);
                }


                //set paging options
                string itemSourceMode = "";

                #region Common Server Settings Data
                // Reading the environment mode is guarded separately. On failure itemSourceMode
                // stays empty; the checks below treat that like any mode other than "0" and "3",
                // and the page goes on.
                try
                {
                    //fetch config access point
                    if (Host.GetParameter("ConfigURI") != null)
                    {
                        remotingURIconfig = Host.GetParameter("ConfigURI");
                    }

                    CSserverType = typeof(MEC.ConfigurationServices.ConfigurationService);
                    // Activator.GetObject only builds a proxy for the URI. Connection problems
                    // surface at the first remote call, the Read below, and land in the catch.
                    CSserverClass = (MEC.ConfigurationServices.ConfigurationService)Activator.GetObject(CSserverType,remotingURIconfig);

                    //fetch all the numbers form the config store
                    string Uxname = "";

                    // The environment rule supplies MODEXCH and, when that is "3", the
                    // ISEDGESERVER and ISMAILBOXSERVER flags.
                    Uxname = "Rule://exchenv/exchenv";
                    MEC.ConfigurationServices.IRule rule = CSserverClass.Read(Uxname);
                    object ruleval = rule.GetValue("MODEXCH");
                    if (ruleval != null)
                    {
                        itemSourceMode = ruleval.ToString();

                        // Mode "3" is narrowed here. On an edge server it becomes "0". Otherwise,
                        // when the server is not a mailbox server, the selector's third item is
                        // removed if the selector has more than three items.
                        if (itemSourceMode.Equals("3"))
                        {
                            if ((bool)rule.GetValue("ISEDGESERVER"))
                            {
                                //edge is selected =0
                                itemSourceMode = "0";
                            }
                            else
                            {
                                if (!(bool)rule.GetValue("ISMAILBOXSERVER"))
                                {
                                    // Worked case: a four-item selector in mode "3" on a
                                    // non-mailbox server loses index 2 and keeps three items. The
                                    // later removal is skipped because the mode is still "3".
                                    if (selectMode.Items.Count > 3) 
                                        selectMode.Items.RemoveAt(2);

                                }
                            }
                        }
                    }
                    else
                    {
                        // A missing MODEXCH value falls back to mode "1", which shows the
                        // selector.
                        itemSourceMode = "1";
                        System.Diagnostics.Trace.WriteLine("new rule value is null, reverting to info store 1",_cat);
                    }
                    System.Diagnostics.Trace.WriteLine("new rule value :: " + itemSourceMode,_cat);
                    rule.Close();

                    // Any mode other than "3" drops the fourth selector item. For example, mode
                    // "1" with four items keeps indexes 0 to 2.
                    if (!itemSourceMode.Equals("3"))
                    {
                        if (this.selectMode.Items.Count > 3)
                            this.selectMode.Items.RemoveAt(3);
                    }

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("error:Error retrieving mode :: " + ex.Message, _cat);
                }
                #endregion
               
                control.setTrailingColumns(0);

                #region Common Connection Data
                //open a remoting channel
                if (Host.GetParameter("RemotingURI") != null)
                {
                    // The store URI comes from the host parameter RemotingURI; when the parameter
                    // is absent, the field keeps its previous value.
                    remotingURI = Host.GetParameter("RemotingURI");
                }
                string searchFolderString;
                // folderID selects a saved search folder or a canned folder. An empty value means
                // the request is a quick search or has no folder at all.
                if (this.Page.Request.QueryString != null && this.Page.Request.QueryString["folderID"] != null)
                    searchFolderString = this.Page.Request.QueryString["folderID"];
                else searchFolderString = "";

                // Editing and deleting the filter are offered only for a folder, and only when the
                // host sets editFilter to "true". Without any folder, the three whole-folder
                // buttons are disabled as well.
                if (searchFolderString.Length > 0 && Host.GetParameter("editFilter") != null && Host.GetParameter("editFilter").Equals("true"))
                {
                    System.Diagnostics.Trace.WriteLine("Search Folder detected.", _cat);
                    editFilter.Enabled = true;
                    deleteFilter.Enabled = true;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Canned Folder or quick search detected.", _cat);
                    editFilter.Enabled = false;
                    deleteFilter.Enabled = false;
                    if (searchFolderString == "")
                    {
                        appAllItems.Enabled = false;
                        rsAllItems.Enabled = false;
                        delAllItems.Enabled = false;
                    }

                }

                

                // Mode "0" hides the source selector and stores index 1 in session. In every other
                // mode the selector is shown and, on a GET, restored from session.
                if (itemSourceMode.Equals("0"))
                {
                    System.Diagnostics.Trace.WriteLine("Gateway mode detected.", _cat);
                    //Gateway is selected =1
                    selectMode.Visible = false;
                    selectMode.Enabled = false;
                    pullDownLabel.Visible = false;
                    //set the page view to gateway mode
                    Session["selectedMode"] = 1;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("IS mode detected.", _cat);
                    //Gateway is not selected =0
                    //MX is enabled from the web service, need to show toggle to allow inspection of EDGE stage ? 
                    selectMode.Visible = true;
                    selectMode.Enabled = true;
                    pullDownLabel.Visible = true;
                    pullDownLabel.Text = StringsProvider1.GetString(null, "pullDownLabel");

                    //set the pull down to what was selected before
                    if (Session!=null && Session["selectedMode"] != null && !this.Page.IsPostBack)
                    {
                        // The stored index is reapplied only on a GET; on a postback the control's
                        // posted selection stays. Value "2" disables approve and rescan, and
                        // values "1" and "3" enable them.
                        selectMode.SelectedIndex = (int)Session["selectedMode"];
                        System.Diagnostics.Trace.WriteLine("select mode index set to :: "+(int)Session["selectedMode"],_cat);
                        if (selectMode.Items[selectMode.SelectedIndex].Value == "2")
                        {
                            appItems.Enabled = false;
                            rsItems.Enabled = false;
                            appAllItems.Enabled = false;
                            rsAllItems.Enabled = false;
                        } 
                        else if ((selectMode.Items[selectMode.SelectedIndex].Value == "1")||(selectMode.Items[selectMode.SelectedIndex].Value == "3"))
                        {
                            appItems.Enabled = true;
                            rsItems.Enabled = true;
                            appAllItems.Enabled = true;
                            rsAllItems.Enabled = true;
                        }
                    }
                }


                //remoting channel with session store
                try
                {
                    // A flag in the application Cache records that the HTTP remoting channel is
                    // registered, so later requests in the same application skip registration. A
                    // failure here is only traced and the page continues.
                    bool channelOpenedFlag = false;
                    if (Cache["channelOpenedFlag"] != null)
                        channelOpenedFlag = (bool) Cache["channelOpenedFlag"];
                   
                    if (!channelOpenedFlag)
                    {
                        IDictionary props = new Hashtable();
						// Port 0 lets the system pick a free port for the channel's listening
						// side.
						props["port"] = 0;

						SoapServerFormatterSinkProvider serverProvider = new SoapServerFormatterSinkProvider();
                                                
						// TypeFilterLevel.Low limits which types the SOAP formatter deserializes
						// on the channel's server side.
						serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
						HttpChannel tcpChannel = new HttpChannel(props, new SoapClientFormatterSinkProvider(), serverProvider);
                        ChannelServices.RegisterChannel(tcpChannel);
						
						System.Diagnostics.Trace.WriteLine("Channel registered ok", _cat);
                        channelOpenedFlag = true;
                        // The flag is stored without an expiry and is shared by every session of
                        // the application.
                        Cache.Insert("channelOpenedFlag", channelOpenedFlag);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Channel already registered.", _cat);
                    }

                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("error:Failed registering channel : " + ex.Message, _cat);
                }


                //call some remote method to test activation
                System.Diagnostics.Trace.WriteLine("Connecting to remote QSS on " + remotingURI,_cat);
                serverType	= typeof(IQuarantineStore);
				// The store proxy is created on every request, postbacks included, because the
				// click handlers run after Page_Load and call through serverClass.
				serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
                

                // The list is loaded here only on a GET. On a postback the grid handlers call
                // populateList themselves, and the action buttons redirect.
                if (!Page.IsPostBack)
                {
                    //if its postback then use the search filter already created in a search folder
                    //Server created search filter needs to be set back to already updated values
                    // for a quick search feature.
                    
                    session_ID.Text = Session.SessionID.ToString();

                    // newResult becomes populateList's ignoreCache argument. A changed or
                    // first-time page size therefore fetches a new snapshot instead of a cached
                    // page.
                    bool newResult = false;
                    //reset page counter
                    ViewState["pageNumber"] =  "1";


                    int itemsPerPage = 25;
                    int oldPerPage = 0;
                    // itemsPerPage defaults to 25. When the session has a value, it is compared
                    // with oldItemsPerPage, the size used last time. For example, Button1_Click
                    // storing 50 after an earlier 25 makes them differ, which marks this session's
                    // cached pages stale and forces a fresh result.
                    if (Session!=null && Session["itemsPerPage"] != null)
                    
                    {
                        //get current items per page from session
                        itemsPerPage = (int)Session["itemsPerPage"];
                        // Without a previous size, the current size counts as unchanged.
                        if (Session["oldItemsPerPage"] != null)
                            oldPerPage = (int)Session["oldItemsPerPage"];
                        else 
                            oldPerPage = itemsPerPage;
                        Session["oldItemsPerPage"] = itemsPerPage;

                        //if old items per page are not the same as new items per page then
                        // flag the new search
                        if (oldPerPage != itemsPerPage)
                        {
                            newResult = true;
                            clearCacheOfSessionPages();
                        }

                    }
                    else
                    {
                        //set a default items per page value of 25
                        System.Diagnostics.Trace.WriteLine("Applying default "+itemsPerPage+" items per page.",_cat);
                        // First visit: both sizes are stored so the next request sees no change,
                        // and any cached pages of this session are marked stale.
                        Session["itemsPerPage"] = itemsPerPage;
                        Session["oldItemsPerPage"] = itemsPerPage;
                        
                        newResult = true;
                        clearCacheOfSessionPages();
                    }
                    // ViewState keeps the size for control_ChangePage, which reads it on
                    // postbacks.
                    ViewState["itemsPerPage"] = itemsPerPage;
                    //show items per page to main form
                    TextBox1.Text = itemsPerPage.ToString();
                    // Every GET starts at page 1 with selections reset.
                    System.Diagnostics.Trace.WriteLine("Displaying " + itemsPerPage + " items per page.", _cat);
                    //start search
                    populateList(itemsPerPage, 1, true, newResult, searchFolderString);

                }
                #endregion
                #region nagware and ProductExpiry check
                // product expiry and licensemessage
                try
                {
                    // Call Nagware
                    System.Diagnostics.Trace.WriteLine("Initialising License Key management. ", _cat);
                    // Licence state comes from a RemotingHelper proxy whose URI is the
                    // RemotingUtil app setting.
                    string RemoteURI = ConfigurationSettings.AppSettings["RemotingUtil"];
                    System.Diagnostics.Trace.WriteLine("Web Config supplied remote address is :: " + RemoteURI, _cat);
                    System.Type utilType		= typeof(MEC.Configuration.RemotingHelper);
					MEC.Configuration.RemotingHelper Util	= (MEC.Configuration.RemotingHelper) Activator.GetObject(utilType, RemoteURI);
                    // Defaults are expired true and messageCode -1, which checkProductExpiry
                    // overwrites through ref. A remaining -1 matches none of the message codes
                    // below and leaves errmessage empty.
                    bool expired=true;
                    int messageCode = -1;
                    System.Diagnostics.Trace.WriteLine("Calling remote method.", _cat);
                    Util.checkProductExpiry(ref messageCode, ref expired);
                    System.Diagnostics.Trace.WriteLine("expired value is :: " + expired.ToString(), _cat);
                    System.Diagnostics.Trace.WriteLine("messageCode value is :: " + messageCode.ToString(), _cat);

                    // Check Notifications
                    bool getnotices = false;
                    getnotices = Util.GetStatusNotifications();

                    // The trial banner is built only when isEval is true and status notifications
                    // are on. Any error while building it hides the banner and both image buttons.
                    if (Util.isEval())
                    {
                        if (getnotices==true)
                        {
                            // Show nag ware link
                            try
                            {
                                btn_buynow.Visible = true;
                                btn_buynow.ImageUrl = this.Page.ResolveUrl("~/img/buynow.gif");
                                string buynowurl = Server.HtmlEncode(Util.GetBuyWebAddress());
                                string extendevalurl = Server.HtmlEncode(Util.GetEvalExtendWebAddressPath());
                                string licensekey = Util.GetLicenseKey();
                                bool isNfr = Util.GetIsNfr();
                                StringBuilder sb1 = new StringBuilder();
                                sb1.Append("<TABLE cellSpacing='0' cellPadding='2' width='100%' border='0'> <TBODY><TR><TD><b>Alert: </b>&nbsp;<SPAN>");
                                if (expired)
                                {
                                    string txt1 = StringsProvider1.GetString("ExpiredMessage.trialexpired");
                                    sb1.Append("<font color='red'><b>" + txt1 + "</b></font><br>");
                                    sb1.Append(StringsProvider1.GetString("ExpiredMessage.expired"));
                                }
                                else
                                {
                                    // Days left replace the XXX placeholder: for example, 12 turns
                                    // "XXX" into "12" in the trial text.
                                    int days= Util.GetDaysLeft();
                                    string txt1 = StringsProvider1.GetString("ExpiredMessage.trialexpire");
                                    sb1.Append("<font color='red'><b>" + txt1.Replace("XXX", days.ToString()) + "</b></font><br>");
                                    sb1.Append(StringsProvider1.GetString("ExpiredMessage.toexpire"));
                                }
                                // When GetIsNfr is true, the banner gets its own text and no buy
                                // or extend offer. Otherwise the buy text is always added, and the
                                // extend text is added only for the key "evaluation".
                                if (isNfr)
                                {
                                    sb1.Append("&nbsp;");
                                    sb1.Append(StringsProvider1.GetString("ExpiredMessage.nfr"));
                                }
                                else
                                {
                                    // The key comparison lower-cases with the invariant culture,
                                    // so "Evaluation" also matches.
                                    if (licensekey.ToLower(CultureInfo.InvariantCulture) == "evaluation")
                                    {
                                        sb1.Append("&nbsp;");
                                        sb1.Append(StringsProvider1.GetString("ExpiredMessage.extendeval"));
                                    }
                                    sb1.Append("&nbsp;");
                                    sb1.Append(StringsProvider1.GetString("ExpiredMessage.buynow"));
                                }
                                sb1.Append("</SPAN>\t</TD></TR></TBODY> </TABLE>");

                                // The extend button follows the same case-insensitive "evaluation"
                                // test as the banner text.
                                if (licensekey.ToLower(CultureInfo.InvariantCulture) == "evaluation")
                                {
                                    btn_extendeval.ImageUrl = this.Page.ResolveUrl("~/img/extendeval.gif");
                                    btn_extendeval.Visible = true;
                                }
                                else
                                    btn_extendeval.Visible = false;



                                // The inline script toggles the page elements evalpart and
                                // btnnags. In the second branch it also passes the HTML-encoded
                                // buy and extend addresses to client variables.
                                if (isNfr)
                                {
                                    btn_buynow.Visible=false;
                                    btn_extendeval.Visible=false;
                                    lb_scripttag.Text="<script> try { document.getElementById('evalpart').style.display = ''; document.getElementById('btnnags').style.display = 'none'; } catch (err) { } </script>";
                                    lb_scripttag.Visible=true;
                                }
                                else
                                {
                                    lb_scripttag.Text = "<script> try { buynowurl = '" + buynowurl + "'; extendevalurl='" + extendevalurl + "'; document.getElementById('evalpart').style.display = ''; } catch (err) { } </script>";
                                    lb_scripttag.Visible=true;
                                }
                                lb_nagware.Text = sb1.ToString();
                                lb_nagware.Visible = true;
                             
                            }
                            catch (Exception ex23)
                            {
                                System.Diagnostics.Trace.WriteLine("error:Nagware error :: " + ex23.Message, _cat);
                                lb_nagware.Text = "";
                                lb_nagware.Visible = false;
                                btn_buynow.Visible=false;
                                btn_extendeval.Visible=false;
                             
                            }
                        }
                    }

                    string errmessage = "";
                    // Codes 0 to 2 pick a localized licence message; any other code leaves it
                    // empty.
                    if	(messageCode==0)
                        errmessage = StringsProvider1.GetString("LicenseMessage.m0");
                    else if	(messageCode==1)
                        errmessage = StringsProvider1.GetString("LicenseMessage.m1");
                    else if	(messageCode==2)
                        errmessage = StringsProvider1.GetString("LicenseMessage.m2");

                    // An expired licence disables single and whole-folder resubmission. When the
                    // banner is off, the licence message is prepended to the frame instead.
                    if (expired)
                    {
                        rsItems.Enabled = false;
                        rsAllItems.Enabled = false;
                        
                        if (getnotices==false)
                           ContainerPrefix.Text = "<span class=\"message_warning\">"+errmessage + "</span><br/><br/>" + ContainerPrefix.Text;
                    }
                }
                catch (Exception ex)
                {
                    // If the licence service cannot be reached, the page uses message 1 plus the
                    // exception text, prepends it to the frame, and disables resubmission.
                    System.Diagnostics.Trace.WriteLine("error:Error calling remote method :: " + ex.Message, _cat);
                    string errmessage = StringsProvider1.GetString("LicenseMessage.m1") + "<br/><br/>" + ex.Message;
                    ContainerPrefix.Text = "<span class=\"message_warning\">"+errmessage + "</span><br/><br/>" + ContainerPrefix.Text;
                    rsItems.Enabled = false;
                    rsAllItems.Enabled = false;
                }
            

                #endregion nagware and ProductExpiry check
            }
            catch (Exception Ex)
            {
                // Failures outside the guarded sections hide the list and its buttons and show the
                // localized engine message. Examples are a bad session value or a remote call made
                // before populateList's own try.
                hidePageItems();
                Label1.Visible = true;
                Label1.Text = StringsProvider1.GetString(null, "engine") + "<br><br>";
                System.Diagnostics.Trace.WriteLine("error: " + Ex.Message, _cat);
            }
		}


        /// <summary>
        /// Binds one page of items to the grid. Each entry must be a Hashtable with ItemIdShort and
        /// ItemId keys, because the hidden id lists are rebuilt from them in row order. ViewState
        /// then records the page and page count that the paging and button handlers read back.
        /// </summary>
        private void populateControl(ArrayList itemList, int pageNumber, int numPages, bool resetSelections)
        {
            
            if (itemList.Count >=0)
            {
                control.setViewMode(true,true,true,false);
                control.setClearSelections(resetSelections);
                control.setLeftClickEvent(true);
                control.setPageString(StringsProvider1.GetString(null, "Page"));
			
                control.pageNumber = pageNumber;
                control.numPages = numPages;
                ViewState["numPages"] = numPages;
                ViewState["currentPage"] = pageNumber;
			
                int z=0;

                // Both lists are cleared and refilled in one loop, so index z refers to the same
                // row in each list and in the grid's data source.
                KeyHolder.Items.Clear();
                ItemIDHolder.Items.Clear();
                
                for (z=0; z<itemList.Count; z++)
                {
                    KeyHolder.Items.Add(((Hashtable)itemList[z])["ItemIdShort"].ToString().Trim());
                    ItemIDHolder.Items.Add(((Hashtable)itemList[z])["ItemId"].ToString().Trim());
                }
			
                // Header text is the localized label plus, for the column matching sortFieldIndex,
                // an arrow image from getImgHTMLCode. The eight columns use the same 0 to 7
                // numbering as setSortCollection.
                control.DataSource = itemList;
                
				
                //attach the code for sorting to headers
                control.Columns[0].HeaderText = getColumnHeaderText("itemIDTag") + getImgHTMLCode(0);
                control.Columns[1].HeaderText = getColumnHeaderText("moduleTag") + getImgHTMLCode(1);
                control.Columns[2].HeaderText = getColumnHeaderText("reasonTag") + getImgHTMLCode(2);
                control.Columns[3].HeaderText = getColumnHeaderText("senderTag") + getImgHTMLCode(3);
                control.Columns[4].HeaderText = getColumnHeaderText("recipientTag") + getImgHTMLCode(4);
                control.Columns[5].HeaderText = getColumnHeaderText("subjectTag") + getImgHTMLCode(5);
                control.Columns[6].HeaderText = getColumnHeaderText("dateTag") + getImgHTMLCode(6);
                control.Columns[7].HeaderText = getColumnHeaderText("sourceTag") + getImgHTMLCode(7);
                control.DataBind();

            }
        }

        /// <summary>
        /// Returns true only when the id written into session_ID on the first GET, carried through
        /// view state by the label, equals the current session id. A new session therefore fails
        /// the check.
        /// </summary>
        private bool checkSessionID()
        {
            if (session_ID != null)
            {
                if (session_ID.Text == Session.SessionID.ToString())
                {
                    return true;
                }
                else 
                    return false;
            }
            else 
                return false;
        }

        /// <summary>
        /// Applies one action to every item matched by the page's filter: mode 0 approves, 1
        /// discards and 2 resubmits, while other modes walk the pages without acting. It works from
        /// a fresh snapshot of 25-item pages requested without sort options, not from the cached
        /// view.
        /// </summary>
        private void ApproveDeleteResubmitFolder(int mode)
        {
            System.Diagnostics.Trace.WriteLine("Whole folder operation called with mode :: " + mode.ToString(), _cat);
            IQuarManageItem qmi = serverClass.getQuarManageItem();
            IQuarFilterManager qfmr = serverClass.getQuarFilterManager();
            int wholePageSize = 25;
            int numPages = 0;
            int currentpage = 1;
            int currentpos = 0;
            
            // Buffering is turned off and the script timeout raised to 600 seconds. The loop can
            // then run long and stream keep-alive comments to the browser while it works.
            Response.BufferOutput = false;
            Response.Buffer = false;
            Server.ScriptTimeout= 600;
            ArrayList fulllist = new ArrayList();
            // Runs only if the session that rendered the page is still current; otherwise Label1
            // reports the expiry and nothing is changed.
            if (checkSessionID())
            {
                try
                {
                    //always get a new snapshot the oldest residing in the cache
                    //this way gets the latest data
                    
                    QSSRESULT res;

                    #region Setup FDEF
                    //we can have cases where the folder selected is a search folder
                    //or a special canned folder i.e spam proof web filtering / spyware
                    //need to have common code page get, turn on autopurge etc.
                    IQuarFilterDef fdef;
                    // The filter definition is built from the query string the same way the page
                    // was opened, then narrowed by the source selector, so the operation covers
                    // what the folder shows.
                    getPageFilterDef(out fdef);


                    modifyFilterOnSelectedMode(ref fdef);
                    #endregion
                    System.Diagnostics.Trace.WriteLine("Requesting snapshot....", _cat);
                    IQuarSnapShotFromFilter qsnap = qfmr.getQuarSnapShotFromFilter(fdef, null, wholePageSize);
                    res = qsnap.getNumPages(out numPages);
                    System.Diagnostics.Trace.WriteLine("Snapshot has "+numPages+" pages of "+wholePageSize+" items each.", _cat);
                    // A permission-denied result on the page count skips all work. Any other
                    // result proceeds with the count it returned.
                    if (!res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                    {
                        // Pages are taken from the last down to the first, each with its items in
                        // list order. For example, 3 pages are processed as 3, 2, 1.
                        currentpage = numPages;
                        
                        if (numPages > 0)
                        {
                            while (currentpage > 0)
                            {
                                // An HTML comment is written and flushed before each page, so the
                                // browser keeps receiving data during long runs.
                                Response.Write("<!--keep alive-->");
                                Response.Flush();
                                qsnap.getPage(currentpage, out fulllist);
                                currentpos = 0;
				
                                while (currentpos < fulllist.Count)
                                {
                                    try
                                    {
                                        System.Diagnostics.Trace.WriteLine("Processing item :: " + currentpos.ToString() + " from page " + currentpage, _cat);
                                        Hashtable properties = (Hashtable)fulllist[currentpos];

                                        // Each item is sent by its full ItemId. A
                                        // permission-denied result writes a script that moves the
                                        // browser to the maintenance page, then ends the response.
                                        if (mode == 0)
                                        {
                                            res = qmi.approveItem(properties["ItemId"].ToString());
                                            if (res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                                            {
                                                Response.Write("<script language=\"javascript\">window.location='" + this.Page.ResolveUrl("~/maintanance.aspx") + "';</script>");
                                                Response.End();
                                            }
                                            
                                        }
                                        else if (mode == 1)
                                        {
                                            res = qmi.discardItem(properties["ItemId"].ToString());
                                            if (res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                                            {
                                                Response.Write("<script language=\"javascript\">window.location='" + this.Page.ResolveUrl("~/maintanance.aspx") + "';</script>");
                                                Response.End();
                                            }
                                        }
                                        else if (mode == 2)
                                        {
                                            res = qmi.resubmitItem(properties["ItemId"].ToString());
                                            if (res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                                            {
                                                Response.Write("<script language=\"javascript\">window.location='" + this.Page.ResolveUrl("~/maintanance.aspx") + "';</script>");
                                                Response.End();
                                            }
                                        }
                                        
                                    }
                                    catch (Exception)
                                    {
                                        // A failing item is traced and skipped, so the rest of the
                                        // folder is still processed.
                                        System.Diagnostics.Trace.WriteLine("error:Failed processing item ::  " + currentpos.ToString() + " from page " + currentpage, _cat);
                                    }
                                    currentpos++;
                                }
                                currentpage--;
                	
                            }
                        
                       
                        }
                        
                    }
                }
                catch (Exception Ex)
                {
                    System.Diagnostics.Trace.WriteLine("error:Whole folder operation failed :: " + Ex.Message, _cat);
                }
                
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Session test failed.", _cat);
                Label1.Visible = true;
                Label1.Text = "Session has expired. Please close browser and try again.";
            }
        }
        
        /// <summary>
        /// Builds the filter definition for the current request from the query string, with
        /// precedence folderID, then searchuser, then searchreason, then searchsubject; only one of
        /// them applies. fdef stays null when none is present.
        /// </summary>
        private void getPageFilterDef(out IQuarFilterDef fdef)
        {
            fdef = null;
            IQuarFilterManager qfmr = serverClass.getQuarFilterManager();

            string folderID ="";
            string searchuser ="";
            string searchreason ="";
            string searchsubject = "";
            
            if (Request.QueryString["folderID"] != null && Request.QueryString["folderID"].Length >0)
                folderID = Request.QueryString["folderID"];
            if (Request.QueryString["searchuser"] != null && Request.QueryString["searchuser"].Length > 0)
                searchuser = Request.QueryString["searchuser"];
            if (Request.QueryString["searchreason"] != null && Request.QueryString["searchreason"].Length > 0)
                searchreason = Request.QueryString["searchreason"];
            if (Request.QueryString["searchsubject"] != null && Request.QueryString["searchsubject"].Length > 0)
                searchsubject = Request.QueryString["searchsubject"];

            

            // qSubRoot.isSpecialFolderCase separates saved search folders from canned folders.
            // Saved folders are loaded from the store; canned folders get a blank definition
            // filled by qSubRoot.getCannedFilterDefinition.
            if (folderID.Length > 0 && !qSubRoot.isSpecialFolderCase(folderID))
            {

                //get filter for a saved search folder
                System.Diagnostics.Trace.WriteLine("Whole folder operation on a saved folder", _cat);
                qfmr.loadFilterDef(folderID, out fdef);
              
            }
            else if (folderID.Length > 0 && qSubRoot.isSpecialFolderCase(folderID))
            {
                //create a filter on the fly for special built in canned folders
                System.Diagnostics.Trace.WriteLine("Whole folder operation on a canned folder" , _cat);
                qfmr.createFilterDef(out fdef);
                qSubRoot.getCannedFilterDefinition(folderID, ref fdef);
                

            }

            else if (searchuser.Length > 0)
            {
                System.Diagnostics.Trace.WriteLine("Whole folder operation on a search for user :: "+searchuser, _cat);
                // A user search matches the text in either the source or the destination display
                // address, so the two CONTAINS conditions are joined with OR.
                QuarComplexFilter filter = new QuarComplexFilter(EXPRESSIONOPERATORS.OR);
                filter.addCondition(new QuarSimpleFilter("ItemDisplaySrcAddr", FILTEROPERATORS.CONTAINS, searchuser));
                filter.addCondition(new QuarSimpleFilter("ItemDisplayDstAddr", FILTEROPERATORS.CONTAINS, searchuser));
                qfmr.createFilterDef(out fdef);
                // Autopurge is switched off on quick-search definitions, here and in the reason
                // and subject branches below.
                fdef.AutoPurgeEnabled = false;
                filter.SaveToFilterDef(fdef);
            }
            else if (searchreason.Length > 0)
            {
                System.Diagnostics.Trace.WriteLine("Whole folder operation on a search for reason :: "+searchreason, _cat);
                QuarSimpleFilter filter = new QuarSimpleFilter("ThreatDetail", FILTEROPERATORS.CONTAINS, searchreason);
                qfmr.createFilterDef(out fdef);
                fdef.AutoPurgeEnabled = false;
                filter.SaveToFilterDef(fdef);
            }
            else if (searchsubject.Length > 0)
            {
                System.Diagnostics.Trace.WriteLine("Whole folder operation on a search for subject :: " + searchsubject, _cat);
                QuarSimpleFilter filter = new QuarSimpleFilter("ItemSubject", FILTEROPERATORS.CONTAINS, searchsubject);
                qfmr.createFilterDef(out fdef);
                fdef.AutoPurgeEnabled = false;
                filter.SaveToFilterDef(fdef);
            }

            
        }

        /// <summary>
        /// Reports whether any top-level simple condition of the filter tests ItemSourceClassId.
        /// The loaded filter is cast to IQuarComplexFilter, and nested complex conditions are not
        /// searched.
        /// </summary>
        private bool parseFdefForItemSource(IQuarFilterDef fdef)
        {
            IQuarComplexFilter search = (IQuarComplexFilter)QuarFilterBase.LoadFromFilterDef(fdef);
            System.Collections.IEnumerator conditions = search.getConditions();
            
            if (conditions != null)
            {
                conditions.Reset();
                while (conditions.MoveNext())
                {
                    // Only simple conditions name a property, so complex ones are passed over.
                    if (((IQuarFilterBase)conditions.Current) is IQuarSimpleFilter)
                    {
                        IQuarSimpleFilter asFilter = (IQuarSimpleFilter)conditions.Current;
                        
                        if ( asFilter.FilterProp.Equals("ItemSourceClassId"))
                        {
                            return true;
                        }
                        
                    }
                    
                }
            }
            return false;
        }
        


        /// <summary>
        /// When a saved folder already fixes an item source, the selector and its label are hidden.
        /// A null definition leaves them unchanged.
        /// </summary>
        private void setSelectModeVisibility(IQuarFilterDef fdef)
        {

            System.Diagnostics.Trace.WriteLine("Parsing FDEF for visibility of itemsource selector.", _cat);
            if (fdef != null)
            {

                // Hiding the selector here also stops modifyFilterOnSelectedMode from adding a
                // second source condition, since that method checks selectMode.Visible.
                if (parseFdefForItemSource(fdef))
                {
                    System.Diagnostics.Trace.WriteLine("Specific value of itemsource is selected in search folder.", _cat);
                    selectMode.Visible = false;
                    selectMode.Enabled = false;
                    pullDownLabel.Visible = false;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("No specific value of itemsource is selected in search folder.", _cat);
                }

            }
        }

        /// <summary>
        /// Narrows a filter definition to the item source chosen in the selector. The existing
        /// filter, complex or simple, becomes the first condition of a new AND filter and the
        /// source test the second; the result is saved back into the same definition. Selector
        /// value "2" adds ItemSourceClassId = "1", "1" adds "10" and "3" adds "20". Any other value
        /// wraps the filter without a source condition.
        /// </summary>
        private void modifyFilterOnSelectedMode(ref IQuarFilterDef fdef)
        {

            //first check if page should have a itemsource selector in the view
            if (selectMode.Visible)
            {

                // Nothing changes while the selector is hidden, as in mode "0" or when the folder
                // already names a source.
                System.Diagnostics.Trace.WriteLine("Visible pull down.. amending filter.",_cat);
                //if selector visible the amend the current filter to take into account    
                //the selection
                QuarComplexFilter newFdef = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);
                
                if (QuarFilterBase.LoadFromFilterDef(fdef) is IQuarComplexFilter)
                {

                    newFdef.addCondition((IQuarComplexFilter)QuarFilterBase.LoadFromFilterDef(fdef));
                }
                else
                {
                    
                    newFdef.addCondition((IQuarSimpleFilter)QuarFilterBase.LoadFromFilterDef(fdef));
                }

                
                if (selectMode.Items[selectMode.SelectedIndex].Value == "2")
                {
                    newFdef.addCondition(new QuarSimpleFilter("ItemSourceClassId", FILTEROPERATORS.EQUAL, "1"));
                } 
                else if (selectMode.Items[selectMode.SelectedIndex].Value == "1")
                {
                    newFdef.addCondition(new QuarSimpleFilter("ItemSourceClassId", FILTEROPERATORS.EQUAL, "10"));
                }
                else if (selectMode.Items[selectMode.SelectedIndex].Value == "3")
                {
                    newFdef.addCondition(new QuarSimpleFilter("ItemSourceClassId", FILTEROPERATORS.EQUAL, "20"));
                }



                newFdef.SaveToFilterDef(fdef);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("Pull down selector not visible, hence not amending fdef.",_cat);
            }
            
        }


        //RSS Link constructs
        private void displayRSSLink(ref SelraNix.ML.QSS.IQuarFilterManager qfmr, string folderID)
        {
            // Shows the RSS status line only for a folder. An empty folderID, a folder without a
            // stored definition, or any error hides RSSInfoLabel. For a canned folder the
            // definition is also looked up by id, so the line appears only if the store returns
            // one.
            if (folderID.Length > 0)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine("RSS Link :: Getting QSS Snapshot", _cat);
                    SelraNix.ML.QSS.IQuarFilterDef fdef = null;
                    qfmr.loadFilterDef(folderID, out fdef);
                    if (fdef != null)
                    {
                        //find activation remoting URI
                        string RemoteURI = ConfigurationSettings.AppSettings["RemotingUtil"];
                        // The RemotingHelper proxy supplies the RSS base address used when the
                        // feed link is built.
                        System.Diagnostics.Trace.WriteLine("Web Config supplied remote address is :: " + RemoteURI, _cat);
						MEC.Configuration.RemotingHelper RemoteUtil;
						Type utilType = typeof(MEC.Configuration.RemotingHelper);
						RemoteUtil = (MEC.Configuration.RemotingHelper) Activator.GetObject(utilType, RemoteURI);

                        //find whether rss is enabled

                        string uri = "tcp://localhost:8013/ConfigurationServices";
                        MEC.ConfigurationServices.ConfigurationService CSserverClass;
                        Type CSserverType = typeof(MEC.ConfigurationServices.ConfigurationService);            
                        // The global RSS switch is read from the general rule through a
                        // configuration service at a fixed local TCP address, not through
                        // remotingURIconfig.
                        CSserverClass = (MEC.ConfigurationServices.ConfigurationService)Activator.GetObject(CSserverType, uri);
                        IRule rule = CSserverClass.Read("Rule://general/<General>");
                        bool RSSEnabled = Convert.ToBoolean(rule.GetValue("RSSENABLED"));
                        rule.Close();
                        string RSSInfoText = "<table width=\"100%\" border=\"0\" cellspacing=\"0\" cellpadding=\"2\"><tr><td class=\"itemtable_cell_header\" style=\"font-weight:normal;\">";
                        // A live link needs both the global switch and the folder's own
                        // RssFeedEnabled. Otherwise a disabled icon is shown, with a link to the
                        // RSS settings page.
                        if ((RSSEnabled == true) && (fdef.RssFeedEnabled))
                        {
                            string rssButtonPath = this.Page.ResolveUrl("~/img/rss_button.gif");
                            System.Diagnostics.Trace.WriteLine("Connecting to remote RSS. ", _cat);
                            System.Diagnostics.Trace.WriteLine("Calling remote method.", _cat);
                            string rssfeedlink = "";
                            // The feed name is the filter id plus ".xml". The uniqueid parameter
                            // carries the folder's RssPrivacyGuid when privacy is enabled and
                            // stays empty otherwise.
                            if (fdef.RssPrivacyGuidEnabled)
                            {
                                rssfeedlink = RemoteUtil.GetRssWebAddressPath() + "/rssfeed.aspx?feedName=" + fdef.FilterId + ".xml" + "&uniqueid=" + fdef.RssPrivacyGuid;
                            }
                            else
                            {
                                rssfeedlink = RemoteUtil.GetRssWebAddressPath() + "/rssfeed.aspx?feedName=" + fdef.FilterId + ".xml" + "&uniqueid=";
                            }
                            RSSInfoText += "<a href=\"" + rssfeedlink + "\" border=\"0\"><img border=\"0\" src=\"" + rssButtonPath + "\" alt=\"RSS Feed\"/></a>&nbsp;<span>" + StringsProvider1.GetString(null, "rssTextEnabled") + "</span>";
                        }
                        else
                        {
                            string rssButtonPath = this.Page.ResolveUrl("~/img/rss_button_disabled.gif");
                            //get current admin_root address
                            string scriptStr = Host.GetOriginalPath();
                            // Keeps the first path segment of the original path. For
                            // "/admin/quarantine.aspx" the slash after index 1 is at 6,
                            // Substring(1, 6) gives "admin/", and the link becomes
                            // "/admin/rss.aspx".
                            scriptStr = "/" + scriptStr.Substring(1, scriptStr.IndexOf("/", 1));
                            scriptStr += "rss.aspx";
                            scriptStr = "javascript:openLink('" + scriptStr + "');";
                            RSSInfoText += "<img border=\"0\" src=\"" + rssButtonPath + "\" alt=\"Disabled\"/>&nbsp;<span>" + StringsProvider1.GetString(null, "rssTextDisabled") + "&nbsp;<a href = \"" + scriptStr + "\">" + StringsProvider1.GetString(null, "rssLinkDisabled") + "</a></span>";
                        }
                        RSSInfoText += "</td></tr></table>";
                        RSSInfoLabel.Text = RSSInfoText;
                        RSSInfoLabel.Visible = true;
                    }
                    else
                    {
                        RSSInfoLabel.Visible = false;
                    }
                }
                catch (Exception Ex)
                {
                    System.Diagnostics.Trace.WriteLine("error:RSS Link: " + Ex.Message, _cat);
                    RSSInfoLabel.Visible = false;
                }
            }
            else
            {
                RSSInfoLabel.Visible = false;
            }
        }

		/// <summary>
		/// Loads one page of items into the grid, either from the session cache when allowed or
		/// from a new snapshot of the store. The filter comes from the folder id (saved or canned)
		/// or, failing that, from quick-search query parameters. It is then sorted by the session
		/// settings and narrowed by the source selector. A pageNumber below 1 skips loading
		/// entirely, leaving only the empty-grid check at the end.
		/// </summary>
		private void populateList(int itemsPerPage, int pageNumber, bool resetSelections, bool ignoreCache, string folderID)
		{
            QSSRESULT res;
            int numPages = 0;
			
            bool allowCache = true;
			

			if (pageNumber > 0)
			{
                //default filter
                string cacheString = Session.SessionID + "_" + folderID + "_" + pageNumber;
                // The cache key built above joins session id, folder id and page number with
                // underscores: for example, "abc_7_2" for session abc, folder 7, page 2.
                IQuarFilterDef fdef = null;
                IQuarFilterManager qfmr = serverClass.getQuarFilterManager();
                // For a saved folder, the RSS line, the selector visibility and the autopurge note
                // all come from its stored definition. The autopurge label is hidden first, so a
                // folder without purging keeps it hidden.
                if (folderID.Length > 0 && !qSubRoot.isSpecialFolderCase(folderID))
                {
                    //get filter for a saved search folder
                    displayRSSLink(ref qfmr, folderID);
                    System.Diagnostics.Trace.WriteLine("Getting QSS Snapshot from a saved folder", _cat);
                    qfmr.loadFilterDef(folderID, out fdef);
                    System.Diagnostics.Trace.WriteLine("FDEF loaded.", _cat);
                    setSelectModeVisibility(fdef);
                    autopurgeLabel.Visible = false;
                    if (fdef != null)
                        autopurgeLabel.Text = getAutoPurgeMessage(fdef.AutoPurgeEnabled, fdef.AutoPurgeInterval);
                    if (autopurgeLabel.Text.Length > 0)
                        autopurgeLabel.Visible = true;

                }
                else if (folderID.Length > 0 && qSubRoot.isSpecialFolderCase(folderID))
                {
                    // Canned folders get a definition built on the fly and never show the
                    // autopurge note.
                    displayRSSLink(ref qfmr, folderID);
                    //create a filter on the fly for special built in canned folders
                    System.Diagnostics.Trace.WriteLine("Getting QSS Snapshot from a canned folder", _cat);
                    qfmr.createFilterDef(out fdef);
                    System.Diagnostics.Trace.WriteLine("FDEF created from special canned folders.", _cat);
                    qSubRoot.getCannedFilterDefinition(folderID, ref fdef);
                    autopurgeLabel.Visible = false;
                }


                ArrayList itemList = null;

                    
                // A cached page is used only when all of these hold: it exists and is not marked
                // stale, the caller did not ask to ignore the cache, a folder is open, and sorting
                // did not change in this request. Quick searches have no folder id and so always
                // query the store.
                if (existsInCache(cacheString) && !ignoreCache && folderID.Length > 0 && !this.sortingSettingsChanged)
				{
					System.Diagnostics.Trace.WriteLine("Page exists in cache " + cacheString, _cat);
					getFromCache(cacheString, out itemList, out numPages);
					populateControl(itemList, pageNumber, numPages, resetSelections);
				}
				else
                {
                    System.Diagnostics.Trace.WriteLine("Page does not exist in cache or folderID is empty. Cache string is :: " + cacheString, _cat);

					try
					{	
                        System.Diagnostics.Trace.WriteLine("Getting QSS Snapshot from a quick search call", _cat);

                        #region Build  Quick Search Filter
                        
                        //if searchuser, searchsubject or searchreason not empty then build a filter for this 
                        if ((this.Page.Request.QueryString["searchuser"] != null)||
                            (this.Page.Request.QueryString["searchsubject"] != null)||
                            (this.Page.Request.QueryString["searchreason"] != null))
                        {
                            RSSInfoLabel.Visible = false;
                                 
                            //generate a filter with the relevant searching inputs and assign it to the folderstring
                            string searchuser = "";
                            string searchreason = "";
                            string searchsubject = "";
                            // Every quick-search parameter present is saved into one new
                            // definition, in the order subject, user, reason.
                            qfmr.createFilterDef(out fdef);
                            if (this.Page.Request.QueryString["searchsubject"] != null)
                            {
                                searchsubject = this.Page.Request.QueryString["searchsubject"];
                                System.Diagnostics.Trace.WriteLine("Building filter to search for searchsubject :: " + searchsubject, _cat);
                                QuarSimpleFilter filter = new QuarSimpleFilter("ItemSubject", FILTEROPERATORS.CONTAINS, searchsubject);
                                filter.SaveToFilterDef(fdef);
                                System.Diagnostics.Trace.WriteLine("FDEF created.", _cat);
                            }
                            
                            if (this.Page.Request.QueryString["searchuser"] != null)
                            {
								
                                searchuser = this.Page.Request.QueryString["searchuser"];
                                System.Diagnostics.Trace.WriteLine("Building filter to search for user :: " + searchuser, _cat);
                                QuarComplexFilter filter = new QuarComplexFilter(EXPRESSIONOPERATORS.OR);
                                filter.addCondition(new QuarSimpleFilter("ItemDisplaySrcAddr", FILTEROPERATORS.CONTAINS, searchuser));
                                filter.addCondition(new QuarSimpleFilter("ItemDisplayDstAddr", FILTEROPERATORS.CONTAINS, searchuser));
                                filter.SaveToFilterDef(fdef);
                                System.Diagnostics.Trace.WriteLine("FDEF created.", _cat);
                            }
                            
                            if (this.Page.Request.QueryString["searchreason"] != null)
                            { 
                                searchreason = this.Page.Request.QueryString["searchreason"];
                                System.Diagnostics.Trace.WriteLine("Building filter to search for reason :: " + searchreason, _cat);
                                QuarSimpleFilter filter = new QuarSimpleFilter("ThreatDetail", FILTEROPERATORS.CONTAINS, searchreason);
                                filter.SaveToFilterDef(fdef);
                                System.Diagnostics.Trace.WriteLine("FDEF created.", _cat);
                            }

                            fdef.AutoPurgeEnabled = false;
                            allowCache = false;
                            // Search results are never cached. The key recomputed below then uses
                            // "fromSearch" as its folder part.
                            folderID = "fromSearch";

                        }
                        #endregion
                        // A null definition here means there is no folder and no quick search, or
                        // a saved folder the store did not return. The grid is then bound to an
                        // empty list.
                        if (fdef != null)
                        {
                        //configure sorting

                            QuarSortPropsCollection sortOptions =  new QuarSortPropsCollection();
                            // Sort options are built before the source narrowing, and both go into
                            // the snapshot request together with the page size.
                            setSortCollection(ref sortOptions);
                            
                            //modify the filter on the selected itemsource from the combo box
                            modifyFilterOnSelectedMode(ref fdef);
                            
                            IQuarSnapShotFromFilter qsnap = qfmr.getQuarSnapShotFromFilter(fdef, sortOptions, itemsPerPage);
                            res = qsnap.getNumPages(out numPages);
                            System.Diagnostics.Trace.WriteLine("QSS Snapshot has " + numPages + " pages.",_cat);

                            //set that we are getting a new data set in fresh
                            // ot there are changes to the page that need warning of action has been clicked
                            this.Session["snapshotWarning"] = 1;
                            // Each fresh snapshot has just set the session's snapshotWarning to 1,
                            // which createSnapshotWarningInput writes into the page for the
                            // approve-all confirmation. A permission-denied result sends the
                            // browser to the maintenance page.
                            if (res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                            {
                                this.Page.Response.Redirect(this.Page.ResolveUrl("~/maintanance.aspx"));
                            }
                            ViewState["numPages"] = numPages;
                            if (numPages>0)
                            {
                                itemList = new ArrayList();

                                // A requested page past the end is clamped to the last one: page 5
                                // of a 3-page snapshot shows page 3. The cache key is then rebuilt
                                // with the clamped number.
                                if (pageNumber > numPages)
                                {
                                    pageNumber = numPages;
                                }
                                qsnap.getPage(pageNumber, out itemList);

                                #region Cache
                                cacheString = Session.SessionID + "_" + folderID + "_" + pageNumber;
                                if (allowCache)
                                {
                                    setToCache(cacheString, itemList, numPages);
                                }
                                #endregion Cache
                                System.Diagnostics.Trace.WriteLine("Creating item list.", _cat);
                                populateControl(itemList, pageNumber, numPages, resetSelections);
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("No data in snapshot, creating empty item list.", _cat);

                                // An empty snapshot still binds the grid, as page 1 of 1 with no
                                // rows.
                                populateControl(new ArrayList(), 1, 1, resetSelections);
                            }


                            
                            
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("Search folder does not exist or cannot be created from quick search feature. Creating empty item list.", _cat);
                            populateControl(new ArrayList(), 1, 1, resetSelections);
                        }

					}
					catch (Exception Ex)
					{
                        // Errors while querying the store hide the list and show the engine
                        // message, like the page-level handler does.
                        hidePageItems();
                        Label1.Visible = true;
                        Label1.Text = StringsProvider1.GetString(null, "engine") + "<br><br>";
						System.Diagnostics.Trace.WriteLine("Error :: " + Ex.Message, _cat);

					}
                }


                
                // The hidden snapshot input is written whenever a positive page number was
                // requested, whether the page came from the cache or the store.
                createSnapshotWarningInput();
			}
            // When the grid ends up with no rows, all six action buttons are disabled.
            if (control.Items.Count<= 0)
            {
                rsAllItems.Enabled = false;
                appAllItems.Enabled = false;
                delAllItems.Enabled = false;
                delItems.Enabled = false;
                appItems.Enabled = false;
                rsItems.Enabled = false;
            }
		}

        /// <summary>
        /// Writes the hidden input that checkForGlobalSnapshotWarning reads. Its value is 1 when
        /// the session's snapshotWarning is 1 or unset, and 0 for any other value.
        /// </summary>
        private void createSnapshotWarningInput()
        {
            string input = "";
            if (this.Session["snapshotWarning"] != null)
            {
                if ((int)this.Session["snapshotWarning"] ==1)
                {
                    input = "<input id=snapshotWarning type=hidden value = 1>";
                }
                else
                {
                    input = "<input id=snapshotWarning type=hidden value = 0>";                    
                }
            }
            else
            {
                input = "<input id=snapshotWarning type=hidden value = 1>";
            }
            this.Page.RegisterClientScriptBlock("snapshotwarning", input);

        }

		/// <summary>
		/// Head markup for the host: links to the main stylesheet and the tab strip theme, with
		/// paths resolved against the application root.
		/// </summary>
		public override string ContextMetaData
		{
			get
			{
                return "<LINK href='" + Page.ResolveUrl("~/Styles/msecwi.css") + "' type=\"text/css\" rel=\"stylesheet\"><link rel=\"stylesheet\" type=\"text/css\" href=\"" + Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css") + "\">"; 
			}
		}

		/// <summary>
		/// Title text the host shows for this view.
		/// </summary>
		public override string PageTitle
		{
			get
			{
                return "LANDETRO MailSecurity [Quarantined Items List]"; 
			}
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Load and control event handlers are
		/// attached before the page raises those events.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.appItems.Click += new System.EventHandler(this.appItems_Click);
            this.delItems.Click += new System.EventHandler(this.delItems_Click);
            this.appAllItems.Click += new System.EventHandler(this.appAllItems_Click);
            this.delAllItems.Click += new System.EventHandler(this.delAllItems_Click);
            this.rsAllItems.Click += new System.EventHandler(this.rsAllItems_Click);
            this.rsItems.Click += new System.EventHandler(this.rsItems_Click);
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            this.selectMode.SelectedIndexChanged += new System.EventHandler(this.selectMode_SelectedIndexChanged);
            this.control.SortPage += new System.EventHandler(this.control_SortPage);
            this.control.ChangePage += new System.EventHandler(this.control_ChangePage);
            this.control.ItemPage += new System.EventHandler(this.control_ItemPage);
            this.editFilter.Click += new System.EventHandler(this.editFilter_Click);
            this.deleteFilter.Click += new System.EventHandler(this.deleteFilter_Click);
            this.btn_buynow.Click += new System.Web.UI.ImageClickEventHandler(this.btn_buynow_Click);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Error += new System.EventHandler(this.Today3_Error);
            this.Load += new System.EventHandler(this.Page_Load);

		}

        #endregion

        #region Presenatation Functions

        /// <summary>
        /// Gets the string to be displayed as the header text
        /// for each respective column, associates with a key 
        /// held in the strings provider
        /// </summary>
        /// <param name="key">The key of the header text</param>        
        public string getColumnHeaderText(string key)
        {
            // Returns the localized header label, or an empty string when the strings provider has
            // none for the key.
            if (StringsProvider1.GetString(null, key) != null)
            {
                return StringsProvider1.GetString(null, key);
            }
            return "";
        }

        /// <summary>
		/// Gets the string value to be displayed within the control
		/// </summary>
		/// <param name="container">The data grid control row</param>
		/// <param name="key">The column value</param>
		/// <param name="fieldLength">Maximum length of string</param>        
		public string getValueFromKey(object Container, string key, int fieldLength)
		{
			// Called per grid cell. It reads a key from the row's Hashtable, reduces address
			// fields to their bracketed addresses, optionally lowercases and truncates, and
			// returns HTML-encoded text. A missing or null key yields an empty string; any
			// exception's message is shown in place of the value.
			string value = "";
            string retstr = "";
			try
            {
				System.Web.UI.WebControls.DataGridItem dgi = (System.Web.UI.WebControls.DataGridItem) Container;
				if (((Hashtable)dgi.DataItem).Contains(key) && ((Hashtable)dgi.DataItem)[key]!=null) 
                    retstr = ((Hashtable)dgi.DataItem)[key].ToString();

                //snip the addresses into their friendly displayable format
                //note itemDisplayDstAddr is a semi-colon delimited list in format below zero or more times
                //<Displayable Name[Reconstructed email address;]<
                //note: itemDisplaySrsAddr: only a single instance of this property vallue will exist per item
                //0+<[EX:/<Exchange address>][SMTP:<smtp address>];
                //0+or1<[X-ML:/<X.500 address>]>
                Regex r = new Regex("((?<=(\\[EX:))|(?<=(\\[SMTP:))|(?<=(\\[X-UPN:))|(?<=(\\[X-ML:))|(?<=(\\[X-DN:)))(.*?)((?=\\]\\s*?;?\\s*?\\Z)|(?=\\]\\s*?;?\\s*?\\[EX:)|(?=\\]\\s*?;?\\s*?\\[SMTP:)|(?=\\]\\s*?;?\\s*?\\[X-UPN:)|(?=\\]\\s*?;?\\s*?\\[X-ML:)|(?=\\]\\s*?;?\\s*?\\[X-DN:))");
                if (key.Equals("ItemDisplaySrcAddr"))
                {
                    Match m = r.Match(retstr);
                    if (m.Success)
                    {

                        //use first found instance
                        retstr = m.Value;
                    }
                    else
                    {
                        retstr = "";
                    }
                }
                
                if (key.Equals("ItemDisplayDstAddr"))
                {
                    MatchCollection mc = r.Matches(retstr);
                    int countFriendlyAddresses = 0;
                    retstr = "";
                    if ((mc != null) && (mc.Count != 0))
                    {
                        for (countFriendlyAddresses = 0; countFriendlyAddresses < mc.Count; countFriendlyAddresses++)
                        {
                            //add valuefound to string
                            retstr += mc[countFriendlyAddresses].Value + ", ";
                        }
                        // Drops the separator added after the last address.
                        if (retstr.Length > 2) //remove trailing ', '
                            retstr = retstr.Substring(0, retstr.Length - 2);
                    }
                }                
                
                
                // fieldLength -1 keeps the value as it is. Any other length lowercases it and,
                // when the value is longer, cuts it and appends " ...": length 10 turns
                // "abcdefghijkl" into "abcdefghij ...".
                if (fieldLength!=-1)
				{
                    retstr = retstr.ToLower();
					if (fieldLength < retstr.Length)					
					{
						value = retstr.Substring(0, fieldLength) + " ...";
					}
					else
					{
						value = retstr;
					}
				}
				else
				{
					value = retstr;
				}

                // disable buttons if the edge view contains anything other than 'exchange store' item source
                // this is done because during switList 'exchange store' items are mixed with 'edge' items which potentially
                // can lead to errors or confusing on the admin trying to say rescan a edge item as a store item.
                if (key.Equals("http://schemas.landetro.com/selranix/item/sourceclassid"))
                {
                    // This runs for each bound row, so a single row with another source value is
                    // enough to disable both whole-folder buttons for the page.
                    if (!value.Equals("10"))
                    {
                        appAllItems.Enabled = false;
                        rsAllItems.Enabled = false;
                    }
                }
			}
			catch (Exception Ex)
			{
				value = Ex.Message;
			}
			// Encoding happens last, so the exception-message path is encoded too.
			return HttpUtility.HtmlEncode(value);
		}


        /// <summary>
        /// Gets a String representation of the ItemSource Id from the supplied parameter
        /// </summary>
        public string itemSourceIdToString(string id)
        {
            // Maps item source ids "1", "10" and "20" to localized names; any other id gives an
            // empty string.
            if (id.Equals("1"))
            {
                return StringsProvider1.GetString(null, "source1");
            }
            else if (id.Equals("10"))
            {
                return StringsProvider1.GetString(null, "source10");
            }
            else if (id.Equals("20"))
            {
                return StringsProvider1.GetString(null, "source20");
            }
            return "";
        }

        /// <summary>
        /// Formats a string to provide a unique identifier for an input element that allows
        /// javascript to check for users selection of all check boxes
        /// </summary>
        public string getInputId()
        {
            // Each call returns the next id (vc0, vc1, ...), so ids are unique within one
            // rendering of the page.
            virusIndex += 1;
            return "vc" + virusIndex;
        }

        /// <summary>
        /// Formats a string to provide a unique source identifier for an input element that allows
        /// javascript to check if user may attempt to restore edge items or if button should be disabled
        /// </summary>
        public string getInputSourceId()
        {
            sourceIndex += 1;
            return "source" + sourceIndex;
        }

        /// <summary>
        /// Gets the string value to be displayed within the control
        /// </summary>
        /// <param name="container">The data grid control row</param>
        /// <param name="key">The column value</param>
        public string getBooleanValueFromKey(object Container, string key)
        {
            // Returns "1" when the row value contains "Virus Scanning Engines" and "0" otherwise.
            // A missing key or an unexpected row turns the value into the exception text, which is
            // then tested the same way.
            string value = "";
            try
            {
                System.Web.UI.WebControls.DataGridItem dgi = (System.Web.UI.WebControls.DataGridItem)Container;
                value = ((Hashtable)dgi.DataItem)[key].ToString();
            }
            catch (Exception Ex)
            {
                value = Ex.ToString();
            }
            if (value.IndexOf("Virus Scanning Engines") != -1 )
                    return "1";
            else
                return "0";
        }

        /// <summary>
        /// Looks up both ids for a grid row index. An index outside the lists throws
        /// ArgumentOutOfRangeException, which control_ItemPage catches.
        /// </summary>
        public void getKeyIDValues(int id, out string itemIDShort, out string itemID)
        {
            itemIDShort = KeyHolder.Items[id].Value.ToString();
            itemID = ItemIDHolder.Items[id].Value.ToString();
        }
        #endregion

        #region Control Events
        /// <summary>
        /// Handles the grid's paging commands. It moves the page number stored in ViewState and
        /// reloads the list through populateList, with selections cleared and the cache allowed.
        /// </summary>
        private void control_ChangePage(object sender, EventArgs e)
		{
			controlEvent =true;
			// Both values were saved by populateControl on the previous bind.
			int numPages = (int)ViewState["numPages"];			
			int pageNumber = (int)ViewState["currentPage"];
			string clickCommand = control.getPageCommand();
			
			// Previous and next stop at 1 and numPages, so next on page 3 of 3 stays on 3. First
			// and last jump to the ends.
			if (clickCommand.Equals("prevPage"))
			{

				if (pageNumber > 1)
				{
					pageNumber--;
				}
			}
			else if (clickCommand.Equals("nextPage"))
			{
				
				if (pageNumber < numPages)
				{
					pageNumber++;
				}
			}
			else if (clickCommand.Equals("firstPage"))
			{
				pageNumber = 1;
			}
			else if (clickCommand.Equals("lastPage"))
			{
				pageNumber = numPages;
			}
			else if (clickCommand.IndexOf("jumpTo") != -1)
			{				
				// The page number follows the six-letter "jumpTo" plus one separator character, so
				// "jumpTo_4" gives 4. It is not clamped here; populateList clamps values above the
				// page count.
				pageNumber = int.Parse(clickCommand.Substring(clickCommand.IndexOf("jumpTo")+7));
								
			}			
			control.setClearSelections(true);
			
			// Page size comes from ViewState, falling back to 25.
			int itemsPerPage = 25;			
			if (ViewState["itemsPerPage"] != null)
			{
				itemsPerPage = (int)ViewState["itemsPerPage"];
			}

			string folderID ="";
            if (this.Page.Request.QueryString != null && this.Page.Request.QueryString["folderID"] != null)
                folderID = this.Page.Request.QueryString["folderID"];
			
            // folderID is the only query parameter passed on. A quick-search page reloads through
            // populateList's own query-string check.
            populateList(itemsPerPage, pageNumber, true, false, folderID);
        }

        /// <summary>
        /// Returns the arrow image for the sorted column only: arrow_down for order 0 (ascending)
        /// and arrow_up otherwise.
        /// </summary>
        private string getImgHTMLCode(int index)
        {
            if (sortFieldIndex == index)
            {
                if(sortFieldOrder ==0)
                {
                    return "&nbsp;<img border = '0' src=\"" + this.Page.ResolveUrl("~/Img/arrow_down.gif") + "\">";
                }
                else
                {
                    return "&nbsp;<img border = '0' src=\"" + this.Page.ResolveUrl("~/Img/arrow_up.gif") + "\">";
                }
            }
            return "";
        }

        /// <summary>
        /// Flips a sort direction: 0 gives 1, and any other value gives 0.
        /// </summary>
        private int reverseOf(int index)
        {
            if (index == 0)
                return 1;
            return 0;
        }

        /// <summary>
        /// Clicking the sorted column again flips its direction; clicking another column selects it
        /// in ascending order. Example: with session column 6 and order 1, clicking column 6 stores
        /// order 0, while clicking column 2 stores column 2 with order 0. Fields and session are
        /// updated together, and sortingSettingsChanged bypasses the cache.
        /// </summary>
        private void setSorting(int index)
        {
            int tempSortFieldIndex = -1;
            int tempSortFieldOrder = -1;
            sortingSettingsChanged = true;
            if (Session["sortFieldIndex"]!= null)
            {
                tempSortFieldIndex = int.Parse(Session["sortFieldIndex"].ToString());
                if (index == tempSortFieldIndex)
                {
                    if (Session["sortFieldOrder"]!= null)
                    {
                        tempSortFieldOrder = int.Parse(Session["sortFieldOrder"].ToString());
                        sortFieldOrder = reverseOf(tempSortFieldOrder);
                        Session["sortFieldOrder"] = sortFieldOrder;
                    }
                    else
                    {
                        sortFieldOrder = 0;                               
                        Session["sortFieldOrder"] = 0;
                    }
                    sortFieldIndex = index;
                }
                else
                {
                    sortFieldIndex = index;
                    Session["sortFieldIndex"] = index;
                    sortFieldOrder = 0;                               
                    Session["sortFieldOrder"] = 0;
                }
            }
            else
            {
                sortFieldIndex = index;
                Session["sortFieldIndex"] = index;
                sortFieldOrder = 0;                               
                Session["sortFieldOrder"] = 0;
            }
        }

        /// <summary>
        /// Marks every cache entry whose key contains this session's id as stale by setting
        /// eventFired on its QuarantineCacheDependency and writing it back; existsInCache then
        /// reports those pages as missing. Entries of another type throw on the cast and are only
        /// traced. Returns false only when the enumeration itself throws.
        /// </summary>
        private bool clearCacheOfSessionPages()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("Clearing cahce from pages for this session...", _cat);
                System.Collections.IEnumerator cacheEnum = Cache.GetEnumerator();
                string itemKey = "";
                cacheEnum.Reset();
                
                while (cacheEnum.MoveNext())
                {
                    itemKey = ((System.Collections.DictionaryEntry)cacheEnum.Current).Key.ToString();
                    if (itemKey.IndexOf(Session.SessionID) != -1)
                    {
                        try
                        {

                            //these cache dependant event will fire back to the peservers
                            //cache and taell it to expire this page
                            QuarantineCacheDependency cdep = (QuarantineCacheDependency)Cache[itemKey];
                            cdep.eventFired = true;
                            Cache[itemKey] = cdep;
                            System.Diagnostics.Trace.WriteLine("Item disabled :: " + itemKey, _cat);

                        }
                        catch (Exception)
                        {
                            System.Diagnostics.Trace.WriteLine("Error disabling item :: " + itemKey, _cat);
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }


        /// <summary>
        /// Works like clearCacheOfSessionPages but only on keys containing this session's id, the
        /// current folderID and an underscore, which are the pages of this folder. The enumerator
        /// is stepped once per entry counted at the start, and errors on single entries are
        /// ignored.
        /// </summary>
        private bool clearCacheOfSortedPages()
        {
            try
            {
                string searchFolder ="";
                if (this.Page.Request.QueryString != null && this.Page.Request.QueryString["folderID"] != null)
                    searchFolder = this.Page.Request.QueryString["folderID"];
                else
                    searchFolder = "";
                
                System.Collections.IEnumerator cacheEnum = Cache.GetEnumerator();
                int cacheSize = Cache.Count;
                int counter = 0;
                string itemKey = "";
                counter = 0;
                while (counter < cacheSize)
                {
                    cacheEnum.MoveNext();
                    itemKey = ((System.Collections.DictionaryEntry)cacheEnum.Current).Key.ToString();
                    if (itemKey.IndexOf(Session.SessionID + "_" + searchFolder + "_") != -1)
                    {
                        try
                        {

                            //these cache dependant event will fire back to the peservers
                            //cache and taell it to expire this page
                            QuarantineCacheDependency cdep = (QuarantineCacheDependency)Cache[itemKey];
                            cdep.eventFired = true;
                            Cache[itemKey] = cdep;

                        }
                        catch (Exception)
                        {
                        }
                    }
                    counter++;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }



        /// <summary>
        /// Handles a header click. It marks this folder's cached pages stale, updates the sort
        /// settings and reloads the current page with selections reset. Commands "1" to "8" map to
        /// sort columns 0 to 7; any other command changes only the cache.
        /// </summary>
        private void control_SortPage(object sender, EventArgs e)
        {


            string searchFolder="";
            if (this.Page.Request.QueryString != null && this.Page.Request.QueryString["folderID"] != null)
                searchFolder = this.Page.Request.QueryString["folderID"];
            else
                searchFolder = "";
			controlEvent =true;
						
			int pageNumber = 1;
            if (ViewState["currentPage"]!= null)
            {
                pageNumber = (int)ViewState["currentPage"];
            }
			control.setClearSelections(false);
						
            //clear all cached pages for this session and start from scratch
            System.Diagnostics.Trace.WriteLine("Clearing cahce from pages for this session...", _cat);
            clearCacheOfSortedPages();
            System.Diagnostics.Trace.WriteLine("Cahce cleared.", _cat);


			
			int itemsPerPage = 25;
            // Page size is taken from session here, falling back to 25, and written to ViewState
            // for later paging.
            if (Session!= null && Session["itemsPerPage"] != null)
            {
                itemsPerPage = (int)Session["itemsPerPage"];

            }
            ViewState["itemsPerPage"] = itemsPerPage;
			
			string clickCommand = control.getSortCommand();
            System.Diagnostics.Trace.WriteLine("Sorting Command is :: "+clickCommand, _cat);

			if (clickCommand.Equals("1"))
			{
				//id
				setSorting(0);
                populateList(itemsPerPage, pageNumber, true,false,searchFolder);
			}
			else if (clickCommand.Equals("2"))
			{
				//threat category
				setSorting(1);
                populateList(itemsPerPage, pageNumber, true, false, searchFolder);
			}
			else if (clickCommand.Equals("3"))
			{
				//threat detail
				setSorting(2);
                populateList(itemsPerPage, pageNumber, true, false, searchFolder);
			}
			else if (clickCommand.Equals("4"))
			{
				//source address
				setSorting(3);
                populateList(itemsPerPage, pageNumber, true, false, searchFolder);
			}
			else if (clickCommand.Equals("5"))
			{
				//destination
				setSorting(4);
                populateList(itemsPerPage, pageNumber, true, false, searchFolder);
			}
			else if (clickCommand.Equals("6"))
			{
				//subject
				setSorting(5);
                populateList(itemsPerPage, pageNumber, true, false, searchFolder);
			}
			else if (clickCommand.Equals("7"))
			{
				//date
				setSorting(6);
                populateList(itemsPerPage, pageNumber, true, false, searchFolder);
			}
			else if (clickCommand.Equals("8"))
			{
				//item source
				setSorting(7);
                populateList(itemsPerPage, pageNumber, true, false, searchFolder);
			}
		}


        /// <summary>
        /// Opens the item detail page for a clicked row. It passes both ids, plus the current
        /// folder or search as pastPageValue and pastPageCategory.
        /// </summary>
        private void control_ItemPage(object sender, EventArgs e)
		{
            string searchType ="";
            string searchValue = "";
			// The first parameter present sets the category: folderID 0, searchuser 1,
			// searchreason 2, searchsubject 3. With none present, both values stay empty.
			if (this.Page.Request.QueryString != null)
			if (this.Page.Request.QueryString["folderID"] != null)
			{
				searchValue = this.Page.Request.QueryString["folderID"];
                searchType = "0";
			}
			else if (this.Page.Request.QueryString["searchuser"] != null)
			{
				searchValue = this.Page.Request.QueryString["searchuser"];
                searchType = "1";
			}
			else if (this.Page.Request.QueryString["searchreason"] != null)
			{
				searchValue = this.Page.Request.QueryString["searchreason"];
                searchType = "2";
			}
			else if (this.Page.Request.QueryString["searchsubject"] != null)
			{
				searchValue = this.Page.Request.QueryString["searchsubject"];
                searchType = "3";
			}
			

			controlEvent =true;
            try
            {
                string clickCommand = control.getItemCommand();
                string itemPagePath = Host.GetOriginalPath();
                // The item command's number minus 3 gives the row index, so command "5" selects
                // row 2. An index outside the hidden lists throws, and the catch shows the
                // localized alreadyDeleted message with the exception.
                int itemIndex = int.Parse(clickCommand) -3;
                string itemShortID,itemLongID;
                getKeyIDValues(itemIndex, out itemShortID, out itemLongID);
                // The detail page sits beside this one: "quarantine." in the original path is
                // replaced by "itemPage.".
                itemPagePath = itemPagePath.Replace("quarantine.", "itemPage.");
                itemPagePath = itemPagePath + "?shortID=" + itemShortID + "&longID=" + itemLongID+"&pastPageValue="+searchValue+"&pastPageCategory="+searchType;
                
                this.Page.Response.Redirect(itemPagePath);
      
            }
            catch (Exception ex)
            {
                Label1.Text =  StringsProvider1.GetString(null, "alreadyDeleted") + "<br><br>"+ ex.ToString();
            }

		}

        /// <summary>
        /// A page counts as cached only when its dependency entry, stored under the key plus a
        /// fixed suffix, exists and has not been marked stale through eventFired. Any error also
        /// counts as not cached.
        /// </summary>
        public bool existsInCache(string cacheString)
        {
            try
            {
                if (Cache[cacheString + ":LANDETRO:CacheDependency"] != null)
                {
                    QuarantineCacheDependency cdep = (QuarantineCacheDependency)Cache[cacheString + ":LANDETRO:CacheDependency"];
                    if (cdep.eventFired)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reads the item list from the key itself and the page count from the key plus "_int". If
        /// either read fails, it returns an empty list with one page.
        /// </summary>
        public void getFromCache(string cacheString, out ArrayList itemList, out int numPages)
        {
            try
            {
                //guaranteed now that the item exists in cache use indexer
                itemList = (ArrayList)Cache[cacheString];
                numPages = (int)Cache[cacheString + "_int"];
            }
            catch (Exception)
            {
                itemList = new ArrayList();
                numPages = 1;
            }

        }

        /// <summary>
        /// Stores a page through CacheHelper with a QuarantineCacheDependency tied to the key and
        /// the store URI. Failures are swallowed, and the page is simply not cached.
        /// </summary>
        public void setToCache(string cacheString, ArrayList itemList, int numPages)
        {
            try
            {
                //insert a cache dependency on the web service
                QuarantineCacheDependency cdep = new QuarantineCacheDependency(cacheString, remotingURI);

                CacheHelper.Insert(cacheString, itemList, numPages,cdep);
            }
            catch (Exception)
            {
            }

        }

        #endregion
        #region View Button Clicking
        
        /// <summary>
        /// Applies an action to the checked grid rows: command 0 approves, 1 discards and 2
        /// resubmits. The list from getSelectedItems is read as one entry per row in grid order,
        /// with "1" meaning checked, so its index is also the index into the hidden id lists.
        /// </summary>
        private void control_ButtonClick(int command)
		{
			// The action itself relies only on the selected items and the hidden id lists.
			int currentPage = (int)ViewState["currentPage"];
            IQuarManageItem qmi = serverClass.getQuarManageItem();

			ArrayList itemList = control.getSelectedItems();
			
			int counter=0;
			string itemIDShort="";
            string itemID="";
            QSSRESULT res;
			
			
			if (command == 0)
			{
				for (counter=0; counter<itemList.Count; counter++)
				{
					if (itemList[counter].ToString().Equals("1"))
					{
						getKeyIDValues(counter,out itemIDShort, out itemID);
                        // Rows with an empty full id are skipped.
                        if (itemID.Length > 0)
                        {
                            res = qmi.approveItem(itemID);
                            // An ERR_DELETEEDBYANOTHERADMIN result adds a line with the short id
                            // to Label1, and the loop goes on. Permission denied sends the browser
                            // to the maintenance page.
                            if (res.Equals(QSSRESULT.ERR_DELETEEDBYANOTHERADMIN))
                            {
                                Label1.Text += "<br> " + itemIDShort + ": " + StringsProvider1.GetString(null, "alreadyDeleted");
                            }
                            else if (res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                            {
                                this.Page.Response.Redirect(this.Page.ResolveUrl("~/maintanance.aspx"));
                            }
                        }
					}
				}
			}
			else if (command == 1)
			{
				for (counter=0; counter<itemList.Count; counter++)
				{
					if (itemList[counter].ToString().Equals("1"))
					{
						getKeyIDValues(counter,out itemIDShort, out itemID);
                        if (itemID.Length > 0)
                        {
                            res = qmi.discardItem(itemID);
                            if (res.Equals(QSSRESULT.ERR_DELETEEDBYANOTHERADMIN))
                            {
                                Label1.Text += "<br> " + itemIDShort + ": " + StringsProvider1.GetString(null, "alreadyDeleted");
                            }
                            else if (res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                            {
                                this.Page.Response.Redirect(this.Page.ResolveUrl("~/maintanance.aspx"));
                            }
                            
                        }
					}
				}
			}
            else if (command ==2)
            {
                for (counter=0; counter<itemList.Count; counter++)
                {
                    if (itemList[counter].ToString().Equals("1"))
                    {
                        getKeyIDValues(counter,out itemIDShort, out itemID);
                        if (itemID.Length > 0)
                        {
                            res = qmi.resubmitItem(itemID);
                            if (res.Equals(QSSRESULT.ERR_DELETEEDBYANOTHERADMIN))
                            {
                                Label1.Text += "<br> " + itemIDShort + ": " + StringsProvider1.GetString(null, "alreadyDeleted");
                            }
                            else if (res.Equals(QSSRESULT.ERR_PERMISSIONDENIED))
                            {
                                this.Page.Response.Redirect(this.Page.ResolveUrl("~/maintanance.aspx"));
                            }
                            
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Approves the checked rows, then redirects back so Page_Load shows the updated list.
        /// </summary>
        private void appItems_Click(object sender, System.EventArgs e)
        {
            control_ButtonClick(0);
            redirectToOriginalPage();
        }

        private void delItems_Click(object sender, System.EventArgs e)
        {
            control_ButtonClick(1);
            redirectToOriginalPage();
        }

        
		
        /// <summary>
        /// Approves every item of the current filter. It then registers a script that asks the left
        /// navigation frame to refresh and open the folder root page, found by replacing
        /// "quarantine." with "qsubroot." in the path.
        /// </summary>
        private void appAllItems_Click(object sender, System.EventArgs e)
        {			
            this.ApproveDeleteResubmitFolder(0);

            string originalPage = Host.GetOriginalPath();
            originalPage = originalPage.Replace("quarantine.", "qsubroot.");
			string javaScipt = "<SCRIPT language=\"javascript\"> \r"+
				"var fra = window.parent.frames['fraLeftFrame']; \r"+
				"\tif(fra!=null) \r"+
				"\t{ \r"+
				"\t\tfra.window.RefreshAndOpen('"+originalPage+"'); \r"+
				"\t} \r" +
				"</SCRIPT>";			
			this.Page.RegisterStartupScript("treeOpenScript",javaScipt);
                        
            return;
		}

        /// <summary>
        /// Same flow as approve-all, but discards every item.
        /// </summary>
        private void delAllItems_Click(object sender, System.EventArgs e)
        {
            this.ApproveDeleteResubmitFolder(1);           
            
            string originalPage = Host.GetOriginalPath();
            originalPage = originalPage.Replace("quarantine.", "qsubroot.");
			string javaScipt = "<SCRIPT language=\"javascript\"> \r"+
				"var fra = window.parent.frames['fraLeftFrame']; \r"+
				"\tif(fra!=null) \r"+
				"\t{ \r"+
				"\t\tfra.window.RefreshAndOpen('"+originalPage+"'); \r"+
				"\t} \r" +
				"</SCRIPT>";			
			this.Page.RegisterStartupScript("treeOpenScript",javaScipt);
            

            return;            
        }
        #endregion
    
        #region Item Per Page Config
        /// <summary>
        /// Takes the page size from TextBox1. Values below 1 become 25, values above 150 become
        /// 150, and non-numbers become 25: "0" gives 25 and "500" gives 150. Session.Add replaces
        /// the stored size, and after the redirect Page_Load sees the change and marks the
        /// session's cached pages stale.
        /// </summary>
        private void Button1_Click(object sender, System.EventArgs e)
        {
            int parsedNumber = 0;
            try
            {
                parsedNumber = int.Parse(TextBox1.Text.Trim());
                if (parsedNumber < 1)
                    parsedNumber = 25;
                if (parsedNumber > 150)
                    parsedNumber = 150;
                this.Page.Session.Add("itemsPerPage", parsedNumber);
                System.Diagnostics.Trace.WriteLine("Item per page set at " + parsedNumber, _cat);
            }
            catch (Exception ex1)
            //number out of range or invalid
            {
                parsedNumber =25;
                this.Page.Session.Add("itemsPerPage",parsedNumber);
                System.Diagnostics.Trace.WriteLine("Invalid item per page entry." + ex1.Message, _cat);
            }

            redirectToOriginalPage();
        }
        #endregion

        #region Edit Filter
        /// <summary>
        /// Opens the filter editor for the current folder. The path is the original path with
        /// "quarantine." replaced by "newfilter.", plus editornew=edit and the folderID.
        /// </summary>
        private void editFilter_Click(object sender, System.EventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("Edit filter button.", _cat);
            
            string navigationString = Host.GetOriginalPath();
            navigationString = navigationString.Replace("quarantine.", "newfilter.");
            navigationString = navigationString + "?editornew=edit&folderID=" + Request.QueryString["folderID"];

            System.Diagnostics.Trace.WriteLine("Redirecting to edit filter page.", _cat);
            this.Page.Response.Redirect(navigationString);
                

        }

        #endregion

        /// <summary>
        /// Deletes the current search folder: the store purges its definition, the host removes its
        /// tree node, and the RSS plugin refreshes its OPML. A script then refreshes the left frame
        /// on the folder root and reloads the right frame. Any exception redirects back to this
        /// page instead.
        /// </summary>
        private void deleteFilter_Click(object sender, System.EventArgs e)
        {
            try
            {
                string navigationString = Host.GetOriginalPath();
                navigationString = navigationString.Replace("quarantine.", "qsubroot.");
                
                //retrieve the supplied remoting URI
                if (Host.GetParameter("RemotingURI") != null)
                {
                    // A new store proxy is made from RemotingURI. If that parameter is absent,
                    // nothing is deleted and only the navigation script is registered.
                    remotingURI = Host.GetParameter("RemotingURI");
                    System.Diagnostics.Trace.WriteLine("Connecting to remote QSS on " + remotingURI, _cat);
			        serverType	= typeof(SelraNix.ML.QSS.IQuarantineStore);
				    serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
                    IQuarFilterManager qfmr = serverClass.getQuarFilterManager();
                    
                    
                    string folderID ="";
                    if (Request.QueryString["folderID"] != null)
                        folderID = Request.QueryString["folderID"];


                    qfmr.purgeFilterDef(folderID);
                    Host.RemoveUserNode("quarantine.aspx?folderID=" + folderID);

                    // The RSS plugin is reached through its own host parameter, RemotingURIRSS.
                    string remotingURIlocal = Host.GetParameter("RemotingURIRSS");

                    System.Diagnostics.Trace.WriteLine("Calling update function on RSS Remote plugin.", _cat);
                    System.Diagnostics.Trace.WriteLine("Using URI :: " + remotingURIlocal, _cat);
                    
                    System.Type RSSRemoteType = typeof(MEC.RSSRemotePlugin.RSSRemotePlugin);
                    MEC.RSSRemotePlugin.RSSRemotePlugin rssRemote = (MEC.RSSRemotePlugin.RSSRemotePlugin)Activator.GetObject(RSSRemoteType, remotingURIlocal);                
                    rssRemote.RefreshOPML();
                }
			    
                System.Diagnostics.Trace.WriteLine("Registering Javascript Redirection code.",_cat);
                // The string.Format call fills the qsubroot path into the template below.
                string script = string.Format(OpenNewFilterScript,navigationString);
                this.Page.RegisterClientScriptBlock("NewFilterNavigation",script);
                
            }
            catch (Exception Ex)
            {
                System.Diagnostics.Trace.WriteLine("Deleting failed. " + Ex.Message + " Redirecting to root.",_cat);
                redirectToOriginalPage();
            }
        }

        /// <summary>
        /// Template for string.Format: doubled braces produce literal JavaScript braces, and {0}
        /// receives the folder root path.
        /// </summary>
        private string OpenNewFilterScript =
             @"
					<SCRIPT language=""javascript"">
						var fra = window.parent.frames['fraLeftFrame'];
						if(fra!=null)
						{{
							fra.window.Refresh();
							fra.window.RefreshAndOpen('{0}');
						}}
						var fra2 = window.parent.frames['fraRightFrame'];
						if(fra2!=null) fra2.window.location = fra2.window.location;
					</SCRIPT>";


        /// <summary>
        /// Page-level error handler. It clears the server error and replaces the whole response
        /// with qSubRoot's warning markup, whose message includes the session's page size.
        /// </summary>
        private void Today3_Error(object sender, System.EventArgs e)
        {

			qSubRoot sr = new qSubRoot();
			
			this.Server.ClearError();

			this.Page.Response.Clear();
			this.Page.Response.Write( sr.sendWarningResponse("Page Error." + Convert.ToString(this.Session["itemsPerPage"]),this.Page));
			this.Page.Response.Flush();
        }

        /// <summary>
        /// Same flow as approve-all, but resubmits every item.
        /// </summary>
        private void rsAllItems_Click(object sender, System.EventArgs e)
        {
            this.ApproveDeleteResubmitFolder(2);

            string originalPage = Host.GetOriginalPath();
            originalPage = originalPage.Replace("quarantine.", "qsubroot.");
			string javaScipt = "<SCRIPT language=\"javascript\"> \r"+
				"var fra = window.parent.frames['fraLeftFrame']; \r"+
				"\tif(fra!=null) \r"+
				"\t{ \r"+
				"\t\tfra.window.RefreshAndOpen('"+originalPage+"'); \r"+
				"\t} \r" +
				"</SCRIPT>";			
			this.Page.RegisterStartupScript("treeOpenScript",javaScipt);

            return;

        }

        /// <summary>
        /// Resubmits the checked rows, then redirects back.
        /// </summary>
        private void rsItems_Click(object sender, System.EventArgs e)
        {
            control_ButtonClick(2);
            redirectToOriginalPage();
        }
                
        /// <summary>
        /// Saves the new selector index in session and, when a folder is open, marks this session's
        /// cached pages stale, then redirects. On the following GET, Page_Load restores the index
        /// and the matching button states.
        /// </summary>
        public void selectMode_SelectedIndexChanged(object sender, EventArgs e)
        {

            System.Diagnostics.Trace.WriteLine("Received command to change item source to " + selectMode.SelectedIndex, _cat);
            this.Page.Session.Add("selectedMode", selectMode.SelectedIndex);
            System.Diagnostics.Trace.WriteLine("New item source index added to session.", _cat);

            if (this.Page.Request.QueryString["folderID"]!= null)
            {
                System.Diagnostics.Trace.WriteLine("Canned folder or search folder detected, clearing cahce.", _cat);
                clearCacheOfSessionPages();
                System.Diagnostics.Trace.WriteLine("Cache cleared.", _cat); 
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("non cachable page detected.", _cat);

            }
            System.Diagnostics.Trace.WriteLine("Restarting page...", _cat);
            redirectToOriginalPage();

        }


        /// <summary>
        /// When the buy button is pressed, calls callHome with 5 on the RemotingHelper proxy from
        /// the RemotingUtil setting. Any failure is only traced.
        /// </summary>
        private void btn_buynow_Click(object sender, ImageClickEventArgs e)
        {
            // Call CH
            try
            {
                string RemoteURI = ConfigurationSettings.AppSettings["RemotingUtil"];
                System.Type ConServerType = typeof(MEC.Configuration.RemotingHelper);
                MEC.Configuration.RemotingHelper ConServerClient = (MEC.Configuration.RemotingHelper)Activator.GetObject(ConServerType, RemoteURI);
                System.Diagnostics.Trace.WriteLine("Call CH..", _cat);
                ConServerClient.callHome(5);
                System.Diagnostics.Trace.WriteLine("Call CH..Done", _cat);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("error:CH Error " + ex.Message, _cat);
            }
        }




    }
}
#endregion
