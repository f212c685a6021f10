/*
 * Extends the DataGrid into a selectable list whose row behaviour runs in client script generated
 * on the server. A selection column, holding a radio button or checkbox template, is inserted
 * first. Settings live in ViewState or in private fields, depending on EnableViewState. DataBind,
 * or PreRender on an unbound postback, builds per-row CSS arrays, context-menu script, row script
 * and a pager. Row clicks, pager links and menu items post back through __EVENTTARGET and
 * __EVENTARGUMENT; Init decodes them into command strings and reads each row's hiddenRowValue,
 * then Load raises the matching events.
 */
namespace LANDETRO.Common.Web.FEViews
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
		
	/// <summary>
	///		Summary description for ItemListView.
	/// </summary>
	public class ItemListView : System.Web.UI.WebControls.DataGrid 
	{
		#region Private Class Variables
		/// <summary>
		/// Accumulates the text of each exception caught in ItemListView3_ItemCreated, each entry
		/// preceded by two line breaks.
		/// </summary>
		private string TextCollector = "";
		/// <summary>
		/// The four command strings are emptied in Init and filled there from the posted event
		/// target and argument; Load raises one event per non-empty string, and the get...Command
		/// methods return them.
		/// </summary>
		private string pageCommand = "";
		private string sortCommand = "";
		private string itemCommand = "";
		private string contextCommand = "";
		
		/// <summary>
		/// Count of trailing cells per row that get no RowClick handler; refreshed from
		/// getViewState at the start of generateScript and written as a number into the onLoad
		/// script.
		/// </summary>
		private int trailingColumns = 0;
		/// <summary>
		/// One entry per data row, 1 or 0, read from the posted hiddenRowValue fields in Init; it
		/// stays null on a first request.
		/// </summary>
		private ArrayList selectedItems;

		/// <summary>
		/// Raw __EVENTTARGET of the current postback, or "not postback" on a first request; Init
		/// parses it into the command strings.
		/// </summary>
		public string loadString = "";
		/// <summary>
		/// Concatenated per-row script blocks that create the context menus; reset by DataBind when
		/// view state is on and emitted ahead of the tlrkContextMenus array.
		/// </summary>
		public string menString = "";
		/// <summary>
		/// Comma-led list of menu variable names, such as ",cm1,cm2" after rows with ItemIndex 1
		/// and 2; generateScript drops the first character and puts cm0 in front.
		/// </summary>
		public string arrayString = "";
		/// <summary>
		/// Text placed before the pager links, already trimmed by setPageString.
		/// </summary>
		private string pageString = "";
		private string styleFile = "";
		private string xmlMenuFile = "";
		private string radMenuFolderPath = "";
		private string imgPath = "";

		/// <summary>
		/// Set by DataBind before base binding. While it is false on a postback, ItemCreated counts
		/// rows itself and PreRender runs the generators instead of DataBind.
		/// </summary>
		public bool dataBound = false;
		private bool clearSelections = true;
		/// <summary>
		/// Current page and page count, set by the caller before binding; generatePaging compares
		/// them to disable the end links and to choose the numbered links.
		/// </summary>
		public int pageNumber = 0;
		public int numPages = 0;
		private bool multipleSelection = false;
		private bool checkBoxes = false;
		private bool paging = false;
		private bool contextMenu = false;
		private bool disabledSelections = true;

		//javascript id
		public int numTableItems = 0;
		/// <summary>
		/// Client declarations of the three style arrays for this control, built by
		/// initRowStylesArray, rebuilt by setRowStyle and emitted in their own script block.
		/// </summary>
		public string javascriptArrayString = "";

		/// <summary>
		/// Per-item CSS classes indexed from 0, sized to numTableItems; index a serves table row
		/// a+1, because the client script reads them at rowIndex-1.
		/// </summary>
		public string[] itemStyleArray;
		public string[] itemOverStyleArray;
		public string[] itemSelectedStyleArray;

		/// <summary>
		/// Parallel queue of style overrides from setRowStyle calls made before any item was
		/// counted; position x in tempRowIdList pairs with position x in each of the other three
		/// lists.
		/// </summary>
		public ArrayList tempRowIdList;
		public ArrayList tempItemList;
		public ArrayList tempItemOverList;
		public ArrayList tempItemSelectedList;

		protected PlaceHolder PlaceHolder1;
		
		private bool leftClickEvent = true;
		protected ArrayList rdm;

		#endregion

		#region Constructor
		/// <summary>
		/// Wires the grid's lifecycle events to the private handlers and turns off built-in
		/// sorting; the temp lists are created here so setRowStyle can queue overrides before
		/// binding.
		/// </summary>
		public ItemListView()
		{
			this.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.ItemListView3_ItemDataBound);
			this.DataBinding += new System.EventHandler(this.ItemListView3_DataBinding);
			this.ItemCreated += new DataGridItemEventHandler(this.ItemListView3_ItemCreated);
			this.Load += new EventHandler(this.ItemListView3_Load);
			this.PreRender += new EventHandler(this.ItemListView3_PreRender);
			this.Init += new EventHandler(this.ItemListView3_Init);

			this.AllowSorting = false;

			tempRowIdList = new ArrayList();
			tempItemList = new ArrayList();
			tempItemOverList = new ArrayList();
			tempItemSelectedList = new ArrayList();
		}
		#endregion

		#region Event Setup and Firing Methods
		//Declare custom event for context menu
		public event System.EventHandler ContextClick;

		//Fire the event passing an empty event arguments
		protected virtual void OnContextClick(EventArgs e) 
		{
			// Raised from ItemListView3_Load when Init found a context-menu target; the null check
			// skips the call when no handler is attached, and the same pattern serves the three
			// events below.
			if (ContextClick != null) 
			{
				ContextClick(this, e);
			}
		}

		//Declare custom event for paging
		public event System.EventHandler ChangePage;

		//Fire the event passing an empty event arguments
		protected virtual void OnChangePage(EventArgs e) 
		{
			if (ChangePage != null) 
			{
				ChangePage(this, e);
			}
		}

		//Declare custom sort event
		public event System.EventHandler SortPage;
		
		//Fire sort event
		protected virtual void OnSortPage(EventArgs e) 
		{
			if (SortPage != null) 
			{
				SortPage(this, e);
			}
		}

		//Declare custom row selection event
		public event System.EventHandler ItemPage;
		
		//Fire row selection event
		protected virtual void OnItemPage(EventArgs e) 
		{
			if (ItemPage != null) 
			{
				ItemPage(this, e);
			}
		}
		#endregion

		#region Sort Command for Error Suppression
		/// <summary>
		/// Leaving out the base call means handlers attached to the grid's own SortCommand event
		/// never run; header sort clicks reach callers through getSortCommand and the SortPage
		/// event instead.
		/// </summary>
		protected override void OnSortCommand(DataGridSortCommandEventArgs e)
		{
			//do nothing to suppress runtime errors
		}
		#endregion

		#region Initialising methods

		#region Create Standard Column
		/// <summary>
		/// Create an unbound column to add radio buttons or checkboxes to the control.
		/// </summary>
		public void createStandardColumn()
		{
			// The header template depends on multipleSelection and the item template on
			// checkBoxes, so setViewMode must have stored both first; with view state on, an unset
			// flag comes back null and the bool cast throws.
			TemplateColumn tc = new TemplateColumn();
			if ((bool) getViewState("multipleSelection"))
			{
				tc.HeaderTemplate = Page.LoadTemplate("reqColHead12.ascx");
			}
			else
			{
				tc.HeaderTemplate = Page.LoadTemplate("reqColHead2.ascx");
			}
			tc.HeaderStyle.CssClass = "optiontable_cell_header";
			if ((bool) getViewState("checkBoxes"))
			{
				tc.ItemTemplate = Page.LoadTemplate("reqColItem2.ascx");
				tc.ItemStyle.CssClass = "optiontable_cell_item";
			}
			else
			{
				tc.ItemTemplate = Page.LoadTemplate("reqColItem1.ascx");
				tc.ItemStyle.CssClass = "optiontable_cell_item";
			}
			// Inserting at position 0 keeps the selection cell first in each row, which the client
			// script skips when it attaches RowClick (j > 0). The sort expression is the marker
			// CreateColumnSet looks for so the column is not inserted twice.
			Columns.AddAt(0, tc);
			Columns[0].SortExpression="no^_sort";
		}
		#endregion

		#region Set View Mode
		/// <summary>
		/// Set the viewmode of the control.
		/// </summary>
		/// <param name="pg">Whether the control should page or not.</param>
		/// <param name="cb">Whether checkboxes should be displayed or not. If false, the radio buttons are displayed.</param>
		/// <param name="ms">Whether rows are selectable singly or as multiples.</param>
		/// <param name="cm">Whether the rows should have context menus or not.</param>
		public void setViewMode(bool pg, bool cb, bool ms, bool cm)
		{
			// With view state on, the flags live in ViewState and survive postbacks; with it off,
			// they live in fields that start over each request, so the call must be repeated every
			// request. getViewState reads from the same place.
			if (this.EnableViewState == true)
			{
				this.ViewState["contextMenu"] = cm;
				this.ViewState["multipleSelection"] = ms;
				this.ViewState["paging"] = pg;
				this.ViewState["checkBoxes"] = cb;
			}
			else
			{
				this.contextMenu = cm;
				this.multipleSelection = ms;
				this.paging = pg;
				this.checkBoxes = cb;
			}
		}
		#endregion

		#region Set Trailing Columns
		/// <summary>
		/// Set the number of non-functional columns at the end of the table.
		/// </summary>
		/// <param name="trailingColumns">Number of columns</param>
		public void setTrailingColumns(int trailingColumns)
		{
			if (this.EnableViewState == true)
			{
				this.ViewState["trailingColumns"] = trailingColumns;
			}
			else
			{
				this.trailingColumns = trailingColumns;
			}
		}
		#endregion

		#region Enable / Disable Selections
		/// <summary>
		/// Enable or Disable Selections
		/// </summary>
		/// <param name="cs">True to make items selectable, false to disable selections.</param>
		public void setEnableSelections(bool cs)
		{
			if (this.EnableViewState == true)
			{
				// Stored under the key disabledSelections, where true means rows are selectable;
				// getViewState returns it for that key in both modes.
				this.ViewState["disabledSelections"] = cs;
			}
			else
			{
				this.disabledSelections = cs;
			}
		}
		#endregion

		#region Set Left Click Event
		/// <summary>
		/// Establish if submission is activated by an onClick event
		/// </summary>
		/// <param name="lce">Whether the submission is activated by a click on a row.</param>
		public void setLeftClickEvent(bool lce)
		{
			if (this.EnableViewState == true)
			{
				// Read through getSubmitCode: true or unset makes RowClick submit the form, while
				// false makes it only set __EVENTTARGET.
				this.ViewState["leftClickEvent"] = lce;
			}
			else
			{
				this.leftClickEvent = lce;
			}
		}
		#endregion

		#region Set Selections Mode
		/// <summary>
		/// Establish if selections are cleared when the list is loaded.
		/// </summary>
		/// <param name="cs">Whether the selections are cleared when the list is loaded.</param>
		public void setClearSelections(bool cs)
		{
			if (this.EnableViewState == true)
			{
				// Read when generateScript builds onLoad: only an explicit false keeps the posted
				// selection flags, and true or unset resets every row to unselected.
				this.ViewState["clearSelections"] = cs;
			}
			else
			{
				this.clearSelections = cs;
			}
		}
		#endregion

		#region Setup Context Menu
		/// <summary>
		/// Set up the parameters required to setup the control with context menus.
		/// </summary>
		/// <param name="styleFile">The menu stylesheet to be used.</param>
		/// <param name="xmlMenuFile">The menu xml file to be used.</param>
		/// <param name="radMenuFolderPath">The path of the folder containing the radmenu xml and supporting files.</param>
		/// <param name="imgPath">The path of the images used on the context menus.</param>
		public void setContextMenuData(string styleFile, string xmlMenuFile, string radMenuFolderPath, string imgPath)
		{
			if (this.EnableViewState == true)
			{
				this.ViewState["styleFile"] = styleFile;
				this.ViewState["xmlMenuFile"] = xmlMenuFile;
				this.ViewState["radMenuFolderPath"] = radMenuFolderPath;
				this.ViewState["imgPath"] = imgPath;
			}
			else
			{
				this.styleFile = styleFile;
				this.xmlMenuFile = xmlMenuFile;
				this.radMenuFolderPath = radMenuFolderPath;
				this.imgPath = imgPath;
			}
		}
		#endregion

		#region Get Viewstate Information
		/// <summary>
		/// Returns ViewState[key] when view state is on, so a key never set gives null; otherwise
		/// it maps each known key to its field and returns an empty string for any other key.
		/// Callers that cast the result to bool need the key set first in view state mode.
		/// </summary>
		public object getViewState(string key)
		{
			if (this.EnableViewState == true)
			{
				return this.ViewState[key];
			}
			else
			{
				if (key.Equals("contextMenu"))
				{
					return this.contextMenu;
				}
				else if (key.Equals("multipleSelection"))
				{
					return this.multipleSelection;
				}
				else if (key.Equals("paging"))
				{
					return this.paging;
				}
				else if (key.Equals("checkBoxes"))
				{
					return this.checkBoxes;
				}
				else if (key.Equals("clearSelections"))
				{
					return this.clearSelections;
				}
				else if (key.Equals("styleFile"))
				{
					return this.styleFile;
				}
				else if (key.Equals("xmlMenuFile"))
				{
					return this.xmlMenuFile;
				}
				else if (key.Equals("radMenuFolderPath"))
				{
					return this.radMenuFolderPath;
				}
				else if (key.Equals("imgPath"))
				{
					return this.imgPath;
				}
				else if (key.Equals("disabledSelections"))
				{
					return this.disabledSelections;
				}
				else if (key.Equals("trailingColumns"))
				{
					return this.trailingColumns;
				}
				else if (key.Equals("leftClickEvent"))
				{
					return this.leftClickEvent;
				}
				return "";
			}
		}
		#endregion

		#region Set Paging String
		/// <summary>
		/// Set the string to be displayed in left hand area of the pagination div (i.e. Page : )
		/// Note that this must be able to be subsetted by the first word with a space in between.
		/// (i.e. The first word must have a space after it).
		/// </summary>
		/// <param name="pg">The string to be used.</param>
		public void setPageString(string pg)
		{
			// Trim removes surrounding spaces and generatePaging adds its own &nbsp; after the
			// text, so " Page : " renders as "Page :" followed by the links.
			this.pageString = pg.Trim();
		}
		#endregion

		#endregion

		#region Core Generation Method
		/// <summary>
		/// Returns the statement appended at the end of RowClick; an unset value (null) counts as
		/// true, so rows submit on click by default.
		/// </summary>
		private string getSubmitCode()
		{
			if (this.getViewState("leftClickEvent") == null || (bool) this.getViewState("leftClickEvent"))
			{
				return "theform.submit();";
			}
			return "";
		}

		/// <summary>
		/// Registers, in order, hidden fields, menu script, style arrays, the row functions and the
		/// onLoad call. Startup scripts are written in registration order, so the final onLoad call
		/// comes after the functions and arrays it names. It reads numTableItems and
		/// javascriptArrayString, so initRowStylesArray must run first.
		/// </summary>
		private void generateScript()
		{
			//retrieve trailing columns
			if (getViewState("trailingColumns") != null)
			{
				// A stored count of zero or more; null means setTrailingColumns was never called
				// while view state was on.
				this.trailingColumns = (int) getViewState("trailingColumns");
			}
			else
			{
				this.trailingColumns = 0;
			}

			//Create the hidden fields required to record events.
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.ID + "_hiddenFields"))
			{
				// conChoice and rowChoice start at -1. RowOn and SRowOn set rowChoice to the
				// hovered row's number, and rowSelected reads it. selectAllValue keeps the
				// select-all box state ('1' or '0') across postbacks and is read back in onLoad;
				// names use ':' while ids use '_'.
				string script =	"<INPUT id=" + this.ID + "_conChoice type=hidden value=-1 name=" + this.ID + ":conChoice><INPUT id=" + this.ID + "_rowChoice type=hidden value=-1 name=" + this.ID + ":rowChoice>" +
					"<input type=\"hidden\" value=\"0\" id=\"" + this.ID + "_selectAllValue\" runat=\"server\" name=\"" + this.ID + "_selectAllValue\">";
		
				this.Page.ClientScript.RegisterStartupScript( this.GetType(), this.ID + "_hiddenFields", script );
			}
			
			//Create the supporting javascript for the radmenus.
			if (this.numTableItems > 3)
			{
				if( (bool) getViewState("contextMenu"))
				{
					// Substring(1) drops the leading comma of arrayString: ",cm1,cm2" gives new
					// Array(cm0,cm1,cm2), so the row with rowIndex 2 uses tlrkContextMenus[1],
					// which is cm1.
					string cmsScript = this.menString + "<script language=javascript> tlrkContextMenus =  new Array(cm0," + this.arrayString.Substring(1) + "); </SCRIPT>";
					if (!this.Page.ClientScript.IsClientScriptBlockRegistered("cmScript"))
					{
						this.Page.ClientScript.RegisterStartupScript(this.GetType(), "cmScript", cmsScript);
					}
				}
			}
		
			//create the style array to mimic the design time styles set for the datagrid
			string styleScript = "";
			// Wraps javascriptArrayString under a per-control key, so several lists on one page
			// keep separate arrays named after their IDs.
			styleScript = "<script language=\"javascript\">\r";
			styleScript = styleScript + this.javascriptArrayString;
			styleScript = styleScript + "</script>";
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.ID + "_styleScript"))
			{
				this.Page.ClientScript.RegisterStartupScript(this.GetType(), this.ID + "_styleScript", styleScript);
			}

			//Create the supporting javascript for the datagrid.
			string startScript = "";
			#region script with checkboxes
			// Checkbox mode: the row functions find the owning list from the prefix of the element
			// id before its first underscore, with 'control' using its arrays directly, so one
			// shared set of functions serves several lists. Each row is expected to hold the
			// selection flag in its first input, the row number in its second and the checkbox in
			// its third.
			if( (bool) getViewState("checkBoxes"))
				{
					// pageload empties Form1's __EVENTTARGET once the window loads and ignores the
					// error when the form is missing. RowOn copies the row number from inputs[1]
					// into rowChoice and paints every cell with the hover class at rowIndex-1.
					startScript = "<script language=\"javascript\">\r" + 
						"this.onload = pageload;\r" +
					
						"function pageload()\r" +
						"{\r" +
						"try\r" +
						"{\r" +
						"\tdocument.forms[\"Form1\"].__EVENTTARGET.value=\"\";\r" +
						"}\r" +
						"catch (exception)\r" +
						"{\r" +
						"\t//no form object to clear.\r" +
						"}\t\t\t\t\r" +
						"}\r" +

						"var conShow = 0;\r"+
						"var rowId;\r"+
						
						//change row colour and register event on mouse over
						//change row colours back to white and deregister events on mouse out
						//open the custom context menu if it exists
						"function SRowOn(i)\r"+
						"{\r"+
						"var btn = document.getElementById(\"" + this.ID + "_rowChoice\");\r"+
						"btn.value = i;\r"+
						"}\r"+

						"function clickMenuItem()\r"+
						"{\r"+
						"var index = this.id.indexOf(\"_\");\r"+
						//view all options menu execution code.
						"var wholePart = this.id;\r"+
						"var endPart = wholePart.substring(index,wholePart.length);\r"+
 
						"var ccmm = tlrkContextMenus[rowId-1];\r"+
						"ccmm.Click(this, event);\r"+
						"}\r"+

						"function RowOn()\r"+
						"{\r" +
							"var controlName = this.id.substring(0,this.id.indexOf(\"_\"));\r" +
							//Set up arrays for this particular table.
							"if (controlName == \"control\")\r" +
							"  itemOverStyleArray = control_itemOverStyleArray;\r" +
							"else\r" +
							"  itemOverStyleArray = window[controlName + \"_itemOverStyleArray\"];\r" +
								"if (conShow == 0) \r"+
								"{\r"+
								"var btn = document.getElementById(\"" + this.ID + "_rowChoice\");\r"+
								"var inputs = this.getElementsByTagName(\"input\");\r"+
								"btn.value = inputs[1].value;\r"+
								"this.style.cursor = \"hand\";\r"+
								"var tdis = this.getElementsByTagName(\"td\");\r"+
								"for (var j = 0; j < tdis.length; j++)\r"+
								"{\r"+
								"tdis[j].className = itemOverStyleArray[this.rowIndex-1];\r"+
								"}\r";

					// With context menus on, hovering a row points each menu table after the first
					// at clickMenuItem and records rowId, so clickMenuItem opens
					// tlrkContextMenus[rowId-1] for the row last hovered.
					if( (bool) getViewState("contextMenu"))
					{
					startScript += "var menuspan = document.getElementById(\"cm0\");\r" +
						"var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +

						"for (var k = 1; k < menuspanConts.length; k++)\r" +
						"{\r" +
						"rowId = this.rowIndex;\r" +
						"menuspanConts[k].onclick = clickMenuItem;\r" +
						"}\r";
					}

					// RowOff restores each cell to the selected class when inputs[0] is '1' and to
					// the plain class otherwise, using the same index rowIndex-1.
					startScript += "}\r" +
						"}\r"+

						//revert display back to normal.
						"function RowOff()\r"+
						"{\r" +
							"var controlName = this.id.substring(0,this.id.indexOf(\"_\"));\r" +
							//Set up arrays for this particular table.
							"if (controlName == \"control\")\r" +
							"{\r" +
							"  itemStyleArray = control_itemStyleArray;\r" +
							"  itemSelectedStyleArray = control_itemSelectedStyleArray;\r" +
							"}\r" +
							"else\r" +
							"{\r" +
							"  itemStyleArray = window[controlName + \"_itemStyleArray\"];\r" +
							"  itemSelectedStyleArray = window[controlName + \"_itemSelectedStyleArray\"];\r" +
							"}\r" +
							"var tdis = this.getElementsByTagName(\"td\");\r" +
							"var inputs = this.getElementsByTagName(\"input\");\r"+
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{\r"+
							"if (inputs[0].value == \"1\"){tdis[j].className = itemSelectedStyleArray[this.rowIndex-1];}else{tdis[j].className = itemStyleArray[this.rowIndex-1];}\r"+
							"}\r"+
						"}\r";

					// getSelectAllBoxesName returns the id of the first checkbox in the table, the
					// header's select-all box, or an empty string when there is none.
					startScript = startScript +	"function getSelectAllBoxesName(controlID)\r"+
						"{\r"+
						"var table = document.getElementById(controlID);\r"+
						"var inputs = table.getElementsByTagName(\"input\");\r"+
						"for (x=0;x<inputs.length;x++)\r"+
						"{\t\r"+
						"\tif (inputs[x].type==\"checkbox\") return inputs[x].id;\r"+
						"}\r"+
						"return \"\";\r"+
						"}\r";

						//add a selection and send row ID to server side
						//also change colour of selection.
					#region with multiple select
					if( (bool) getViewState("multipleSelection"))
					{
						// Multiple selection: rowSelected toggles only the row recorded in
						// rowChoice. It flips that row's flag between '1' and '0', sets its
						// checkbox to match and switches its cells between the plain and selected
						// classes; a clicked element other than that checkbox has its own state
						// flipped back.
						startScript = startScript +
							
							"function rowSelected(cb)\r"+
							//Find table inputs so we know what ID we are dealing with
							"{\r" +
							"var controlName = cb.id.substring(0,cb.id.indexOf(\"_\"));\r" +
							"var table = document.getElementById(controlName);\r"+
							"var rows = table.getElementsByTagName(\"tr\");\r"+
							"var btn2 = document.getElementById(controlName+\"_rowChoice\");\r"+
							"var inputs = rows[btn2.value].getElementsByTagName(\"input\");\r"+
							"var tdis = rows[btn2.value].getElementsByTagName(\"td\");\r" +
							"if (conShow == 0) \r"+
							"{\r"+
							"if (inputs[0].value == \"1\") \r"+
							"{ \r"+
							"inputs[0].value = \"0\"\r"+
							"inputs[2].checked = false;\r" +
							"if (cb != inputs[2]) {cb.checked = !cb.checked;}\r" +
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{try {tdis[j].className = itemStyleArray[btn2.value-1];} catch (E) {}}\r"+
							"}\r"+
							"else\r"+
							"{ \r"+
							"inputs[0].value = \"1\"\r"+
							"inputs[2].checked = true;\r" +
							"if (cb != inputs[2]) {cb.checked = !cb.checked;}\r" +
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{try {tdis[j].className = itemSelectedStyleArray[btn2.value-1];} catch(E){}}\r"+
							"}\r"+
							"}\r"+
							"else\r"+
							"{\r"+
							"if (cb.checked == false) \r"+
							"{ \r"+
							"cb.checked = true;\r"+
							"}\r"+
							"else\r"+
							"{ \r"+
							"cb.checked = false;\r"+
							"} \r"+
							"}\r"+
							"}\r";
					}
					#endregion
					#region with single select
					else
					{
						// Single selection: rowSelected first clears the flag, checkbox and class
						// of every row except the one in rowChoice, then toggles that row, so at
						// most one row carries '1'. Example: with row 3 selected, clicking row 5
						// clears row 3 and sets row 5.
						startScript = startScript +

							"function rowSelected(cb)\r"+
							"{\r"+
							"var table = document.getElementById(\"" + this.ID + "\");\r"+
							"var rows = table.getElementsByTagName(\"tr\");\r"+
							"var btn2 = document.getElementById(\"" + this.ID + "_rowChoice\");\r"+
							"if (conShow == 0) \r"+
							"{\r"+
							//deselect every row before checking required event
							"for (var k = 1; k < rows.length; k++)\r"+
							"{ \r"+
							"if ( k != btn2.value) {var inputs = rows[k].getElementsByTagName(\"input\");\r"+
							"inputs[0].value = \"0\"\r"+
							"inputs[2].checked = false\r"+
							"var tdis = rows[k].getElementsByTagName(\"td\");\r"+
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{tdis[j].className = itemStyleArray[k-1];}\r"+
							"}}\r"+
							//check required event.
							"inputs = rows[btn2.value].getElementsByTagName(\"input\");\r"+
							"tdis = rows[btn2.value].getElementsByTagName(\"td\");\r"+
							"if (inputs[0].value == \"1\") \r"+
							"{ \r"+
							"inputs[0].value = \"0\"\r"+
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{tdis[j].className = itemStyleArray[btn2.value-1];}\r"+
							"}\r"+
							"else\r"+
							"{ \r"+
							"inputs[0].value = \"1\"\r"+
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{tdis[j].className = itemSelectedStyleArray[btn2.value-1];}\r"+
							"}\r"+
							"}\r"+
							"else\r"+
							"{\r"+
							"if (cb.checked == false) \r"+
							"{ \r"+
							"cb.checked = true;\r"+
							"}\r"+
							"else\r"+
							"{ \r"+
							"cb.checked = false;\r"+
							"} \r"+
							"}\r"+
							"}\r";
					}
					#endregion
					//Record the ID of the selection.
				startScript = startScript +
						"function RowClick()\r"+
						"{\r"+
						"if (conShow == 0) \r"+
						"{\r"+
						"var theform;\r" + 
						"if (window.navigator.appName.toLowerCase().indexOf(\"netscape\") > -1) \r" +
						"{\r"+
						"\t\ttheform = document.forms[\"Form1\"];\r" + 
						"}\r" + 
						"else \r" +
						"{\r"+
						"\t\ttheform = document.Form1;\r" + 
						"}\r" + 
						"theform.__EVENTTARGET.value = \"rowID\" + this.parentElement.getAttribute('id');\r"+
						getSubmitCode() + "}\r"+
						"}\r";

					//onload
					if (getViewState("clearSelections") != null && !(bool)getViewState("clearSelections"))
					{
						// Taken only for an explicit false clearSelections: onLoad keeps the
						// posted flags, ticks the checkboxes of flagged rows, renumbers inputs[1]
						// from 1 and gives RowClick to cells from index 1 up to the trailing ones.
						// Example: six cells with trailingColumns 2 make cells 1, 2 and 3
						// clickable.
						startScript = startScript +

							"function onLoad(controlName,itemStyleArray,itemSelectedStyleArray)\r" +
							"{\r" +
							"if (document.getElementById(controlName) != null)\r"+
							"{\r" +
							"var table = document.getElementById(controlName);\r"+
							"var rows = table.getElementsByTagName(\"tr\");\r"+
							"for (var i = 1; i < rows.length; i++) {\r"+
							"rows[i].onmouseover = RowOn;\r"+
							"rows[i].onmouseout  = RowOff;\r"+
							"var inputs = rows[i].getElementsByTagName(\"input\");\r"+
							"inputs[1].value = i;\r"+
							"var tdis = rows[i].getElementsByTagName(\"td\");\r" + 
							"if (inputs[0].value == \"1\") \r"+
							"{ \r"+
							"inputs[1].value = i;\r"+
							"inputs[2].checked = true;\r" + 
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{tdis[j].className = itemSelectedStyleArray[i-1];if ((j > 0)&&(j<tdis.length-"+ trailingColumns +")) {tdis[j].onclick = RowClick;}}\r"+
							"}\r"+
							"else\r"+
							"{ \r"+
							"inputs[1].value = i;\r"+
							"inputs[2].checked = false;\r" + 
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{tdis[j].className = itemStyleArray[i-1];if ((j > 0)&&(j<tdis.length-"+ trailingColumns +")) {tdis[j].onclick = RowClick;}}\r"+
							"}\r"+
							"}\r" +
							//if status of a checkbox to be checked next time has been set somewhere else.
							"var t_btnVal = document.getElementById(controlName+\"_selectAllValue\");\r" +
							"var btnVal = t_btnVal.value;";
					}
					else
					{
						// Default path: every row is reset to flag 0, checkbox off and plain
						// class, and btnVal is fixed at "0", so the select-all box is cleared
						// below.
						startScript = startScript +

							"function onLoad(controlName,itemStyleArray,itemSelectedStyleArray)\r" +
							"{\r" +
							"if (document.getElementById(controlName) != null)\r"+
							"{\r" +
							"var table = document.getElementById(controlName);\r"+
							"var rows = table.getElementsByTagName(\"tr\");\r"+
							"for (var i = 1; i < rows.length; i++) {\r"+
							"rows[i].onmouseover = RowOn;\r"+
							"rows[i].onmouseout  = RowOff;\r"+
							"var inputs = rows[i].getElementsByTagName(\"input\");\r"+
							"inputs[1].value = i;\r"+
							"inputs[0].value = 0;\r"+
							"inputs[2].checked = false;\r" + 
							"var tdis = rows[i].getElementsByTagName(\"td\");\r" + 
							"for (var j = 0; j < tdis.length; j++)\r"+
							"{tdis[j].className = itemStyleArray[i-1];if ((j > 0)&&(j<tdis.length-"+ trailingColumns +")) {tdis[j].onclick = RowClick;}}\r"+
							"}\r"+
							"var btnVal = \"0\";\r";
					}

					// The select-all box state is restored only in multiple selection mode; the
					// box is found through getSelectAllBoxesName for this control's table.
					if ((bool) getViewState("multipleSelection"))
					{
						startScript = startScript +
							//if status of a checkbox to be checked next time has been set somewhere else.
							"var btn = document.getElementById(getSelectAllBoxesName(\"" + this.ID + "\"));\r" +
							"if (btnVal == \"0\") \r"+
							"{btn.checked = false;} \r"+
							"else\r"+
							"{btn.checked = true;\r"+
							"}\r"; 
					}
						
					// selectAll is attached as the select-all box's onclick, so this refers to the
					// box. It stores '1' or '0' in selectAllValue and gives every data row the
					// same flag, checkbox state and class. The arrays are looked up by the id
					// prefix, overwriting both parameters.
					startScript = startScript +
						"}}\r"+

						//allow for an all selection command - same as for selecting a row.
						"function selectAll(itemStyleArray,itemSelectedStyleArray)\r" +
						"{\r" +
						"var controlName = this.id.substring(0,this.id.indexOf(\"_\"));\r" +
						//Set up arrays for this particular table.
						"if (controlName == \"control\")\r" +
						"{\r" +
						"  itemStyleArray = control_itemStyleArray;\r" +
						"  itemSelectedStyleArray = control_itemSelectedStyleArray;\r" +
						"}\r" +
						"else\r" +
						"{\r" +
						"  itemStyleArray = window[controlName + \"_itemStyleArray\"];\r" +
						"  itemSelectedStyleArray = window[controlName + \"_itemSelectedStyleArray\"];\r" +
						"}\r" +
						"if (conShow == 0) \r"+
						"{\r"+
						"var btnVal = document.getElementById(controlName+\"_selectAllValue\");\r" +
						"if (this.checked == true) {btnVal.value = \"1\";} else {btnVal.value = \"0\";} \r" +
						"var table = document.getElementById(controlName);\r"+
						"var rows = table.getElementsByTagName(\"tr\");\r"+
						"for (var i = 1; i < rows.length; i++)\r"+
						"{\r"+
						"if (this.checked == true)\r"+
						"{\r"+
						"var tdis = rows[i].getElementsByTagName(\"td\");\r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{\r"+
						"tdis[j].className = itemSelectedStyleArray[i-1];\r"+
						"}\r"+
						"var inputs = rows[i].getElementsByTagName(\"input\");\r"+
						"inputs[0].value = 1;\r"+
						"inputs[2].checked = true;\r"+
						"}\r"+
						"else\r"+
						"{\r"+
						"var tdis = rows[i].getElementsByTagName(\"td\");\r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{\r"+
						"tdis[j].className = itemStyleArray[i-1];\r"+
						"}\r"+
						"var inputs = rows[i].getElementsByTagName(\"input\");\r"+
						"inputs[0].value = 0;\r"+
						"inputs[2].checked = false;\r"+
						"}\r"+
						"}\r"+
						"}\r"+
						"else\r"+
						"{\r"+
						"if (this.checked == true) {this.checked = false;} else {this.checked = true;}\r"+
						"}\r"+
						"}\r"+

						//End page script.
						"</script>\r";
				}
			#endregion
			#region script without checkboxes
			else
				{
					// Without checkboxes, the script is bound to this control's ID and to the
					// global style arrays that onLoad assigns, instead of finding the list from
					// element ids, and no pageload handler is set.
					startScript = "<script language=\"javascript\">\r" +
					
						"var conShow = 0;\r"+

						"function SRowOn(i)\r"+
						"{\r"+
						"var btn = document.getElementById(\"" + this.ID + "_rowChoice\");\r"+
						"btn.value = i;\r"+
						"}\r"+

						"function clickMenuItem()\r"+
						"{\r"+
						"var index = this.id.indexOf(\"_\");\r"+

						"var wholePart = this.id;\r"+
						"var endPart = wholePart.substring(index,wholePart.length);\r"+

						"var ccmm = tlrkContextMenus[rowId-1];\r"+
						"ccmm.Click(this, event);\r"+
						"}\r"+

						"function RowOn()\r"+
						"{\r"+
						"if (conShow == 0) \r"+
						"{\r"+
						"var btn = document.getElementById(\"" + this.ID + "_rowChoice\");\r"+
						"var inputs = this.getElementsByTagName(\"input\");\r"+
						"btn.value = inputs[1].value;\r"+
						"this.style.cursor = \"hand\";\r"+
						"var tdis = this.getElementsByTagName(\"td\");\r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{\r"+
						"tdis[j].className = itemOverStyleArray[this.rowIndex-1];\r"+
						"}\r";

					if( (bool) getViewState("contextMenu"))
					{
						startScript += 
							"var menuspan = document.getElementById(\"cm0\");\r" +
							"var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +
							"for (var k = 1; k < menuspanConts.length; k++)\r" +
							"{\r" +
							"rowId = this.rowIndex;\r" +
							"menuspanConts[k].onclick = clickMenuItem;\r" +
							"}\r";
					}

					// RowOff works as in checkbox mode but with the global arrays. RowClick writes
					// "rowID" plus the row's id into Form1's __EVENTTARGET, then submits unless
					// setLeftClickEvent(false) was called; Init recognises the rowID marker. The
					// form is reached through document.forms or document.Form1, depending on the
					// navigator's appName.
					startScript = startScript + "}\r" +
						"}\r"+

						"function RowOff()\r"+
						"{\r" +
						"var tdis = this.getElementsByTagName(\"td\");\r" +
						"var inputs = this.getElementsByTagName(\"input\");\r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{\r"+
						"if (inputs[0].value == \"1\"){tdis[j].className = itemSelectedStyleArray[this.rowIndex-1];}else{tdis[j].className = itemStyleArray[this.rowIndex-1];}\r"+
						"}\r"+
						"}\r";
					//Record the ID of the selection.
					startScript = startScript +
						"function RowClick()\r"+
						"{\r"+
						"if (conShow == 0) \r"+
						"{\r"+
						"var theform;\r" + 
						"if (window.navigator.appName.toLowerCase().indexOf(\"netscape\") > -1) \r" +
						"{\r"+
						"\t\ttheform = document.forms[\"Form1\"];\r" + 
						"}\r" + 
						"else \r" +
						"{\r"+
						"\t\ttheform = document.Form1;\r" + 
						"}\r" + 
						"theform.__EVENTTARGET.value = \"rowID\" + this.parentElement.getAttribute('id');\r"+
						getSubmitCode() + "}\r"+
						"}\r";
						
					//onload
					startScript = startScript +

						"function onLoad()\r"+
						"{\r"+
						"itemStyleArray = " + this.ID + "_itemStyleArray;\r" +
						"itemOverStyleArray = " + this.ID + "_itemOverStyleArray;\r" +
						"itemSelectedStyleArray = " + this.ID + "_itemSelectedStyleArray;\r" +
						"if (document.getElementById(\"" + this.ID + "\") != null)\r"+
						"{\r" +
						"var table = document.getElementById(\"" + this.ID + "\");\r"+
						"var rows = table.getElementsByTagName(\"tr\");\r"+
						"for (var i = 1; i < rows.length; i++) {\r"+
						"rows[i].onmouseover = RowOn;\r"+
						"rows[i].onmouseout  = RowOff;\r"+
						"var inputs = rows[i].getElementsByTagName(\"input\");\r"+
						"inputs[1].value = i;\r"+
						"var tdis = rows[i].getElementsByTagName(\"td\");\r" + 
						"if (inputs[0].value == \"1\") \r"+
						"{ \r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{tdis[j].className = itemSelectedStyleArray[i-1];if ((j > 0)&&(j<tdis.length-"+ trailingColumns +")) {tdis[j].onclick = RowClick;}}\r"+
						"}\r"+
						"else\r"+
						"{ \r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{tdis[j].className = itemStyleArray[i-1];if ((j > 0)&&(j<tdis.length-"+ trailingColumns +")) {tdis[j].onclick = RowClick;}}\r"+
						"}\r"+
						"}\r";

					// onLoad, built just above, assigns the global style arrays from this
					// control's arrays and keeps each row's posted flag when painting it; in
					// multiple selection mode it also restores the box with id chkAll from
					// selectAllValue.
					if ((bool) getViewState("multipleSelection"))
					{
						startScript = startScript +
							//if status of a checkbox to be checked next time has been set somewhere else.
							"var btn = document.getElementById(\"chkAll\");\r" +
							"var btnVal = document.getElementById(\"" + this.ID + "_selectAllValue\");\r" +
							"if (btnVal.value == \"0\")\r" +
							"{\r" +
							"btn.checked = false;\r" +
							"}\r" +
							"else\r" +
							"{\r" +
							"btn.checked = true;\r" +
							"}\r"; 
					}
						
					// selectAll(buttonID) paints every data row and writes its flag into the
					// hidden input ID__ctl(i+1)__ctl0_hiddenRowValue; for table row 2 of a list
					// with ID grid, that is grid__ctl3__ctl0_hiddenRowValue. A click while conShow
					// is not 0 reverts the box.
					startScript = startScript +
						"}}\r"+

						//allow for an all selection command - same as for selecting a row.
						"function selectAll(buttonID)\r"+
						"{\r"+
						"var btn = document.getElementById(buttonID);\r"+
						"if (conShow == 0) \r"+
						"{\r"+
						"var btnVal = document.getElementById(\"" + this.ID + "_selectAllValue\");\r" +
						"if (btn.checked == true) {btnVal.value = \"1\";} else {btnVal.value = \"0\";} \r" +
						"var table = document.getElementById(\"" + this.ID + "\");\r"+
						"var rows = table.getElementsByTagName(\"tr\");\r"+
						"for (var i = 1; i < rows.length; i++)\r"+
						"{\r"+
						"if (btn.checked == true)\r"+
						"{\r"+
						"var tdis = rows[i].getElementsByTagName(\"td\");\r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{\r"+
						"tdis[j].className = itemSelectedStyleArray[i-1];\r"+
						"}\r"+
						"var hinput = document.getElementById(\"" + this.ID + "__ctl\"+(i+1)+\"__ctl0_hiddenRowValue\");\r"+
						"hinput.value = \"1\";\r"+
						"}\r"+
						"else\r"+
						"{\r"+
						"var tdis = rows[i].getElementsByTagName(\"td\");\r"+
						"for (var j = 0; j < tdis.length; j++)\r"+
						"{\r"+
						"tdis[j].className = itemStyleArray[i-1];\r"+
						"}\r"+
						"var hinput = document.getElementById(\"" + this.ID + "__ctl\"+(i+1)+\"__ctl0_hiddenRowValue\");\r"+
						"hinput.value = \"0\";\r"+
						"}\r"+
						"}\r"+
						"}\r"+
						"else\r"+
						"{\r"+
						"if (btn.checked == true) {btn.checked = false;} else {btn.checked = true;}\r"+
						"}\r"+
						"}\r"+
						"</script>\r";
				}
			#endregion

			//Register startup script
			if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.ID + "startup") && this.numTableItems > 1)
			{
				// Registered only when more than one item was counted.
				this.Page.ClientScript.RegisterStartupScript( this.GetType(), this.ID + "startup", startScript );
			}
			else
			{
				// Otherwise the same key receives a script that deletes every row of the rendered
				// table, so a list with one counted item or none shows nothing.
				startScript = "<script language=\"javascript\">\r" +
					"if (document.getElementById(\"" + this.ID + "\") != null)\r"+
					"{\r" +
					"var table = document.getElementById(\"" + this.ID + "\");\r"+
					"var lastRow = table.rows.length;"+
					"while (lastRow != 0){table.deleteRow(lastRow - 1);lastRow = table.rows.length;}}\r"+
					"</script>\r";
				
				this.Page.ClientScript.RegisterStartupScript( this.GetType(), this.ID + "startup", startScript );
			}
			
			// The onLoad call goes last and only for lists with more than one counted item. It
			// passes this control's style arrays and attaches selectAll to the first checkbox when
			// the helper function exists, which only the checkbox script defines.
			if (this.numTableItems > 1)
			{
				string onLoadScript = "";
				onLoadScript = "<script language=\"javascript\">\r";
				onLoadScript = onLoadScript + "onLoad(\"" + this.ID + "\"," + this.ID + "_itemStyleArray," + this.ID + "_itemSelectedStyleArray);" + "var selectAllItemsBox;" + "if (typeof getSelectAllBoxesName == \"function\" && document.getElementById(getSelectAllBoxesName(\"" + this.ID + "\")) != null)\r" + "{selectAllItemsBox=document.getElementById(getSelectAllBoxesName(\"" + this.ID + "\")); selectAllItemsBox.onclick= selectAll;}";
				onLoadScript = onLoadScript + "</script>";
			
				//Register startup script
				if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.ID + "_onLoadScript"))
				{
					this.Page.ClientScript.RegisterStartupScript( this.GetType(), this.ID + "_onLoadScript", onLoadScript );
				}
			}
		}
		#endregion

		#region Generate Javascript for Context Menu Extensions
		/// <summary>
		/// Counts every bound item, header included, into numTableItems, which sizes the style
		/// arrays and gates the scripts. With context menus on, items with ItemIndex 1 and above
		/// each add a menu script and a name to arrayString.
		/// </summary>
		private void ItemListView3_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			//initialise variables if they haven't been done so already.
			if (this.rdm == null)
			{
				this.rdm = new ArrayList();
			}
			if (this.PlaceHolder1 == null)
			{
				this.PlaceHolder1 = new PlaceHolder();
				this.Controls.Add(PlaceHolder1);
			}
			
				numTableItems = numTableItems + 1;
				// The row's ID attribute is its ClientID, which RowClick reads through
				// parentElement and posts after "rowID".
				e.Item.Attributes.Add("ID", e.Item.ClientID);

				// ItemIndex 0 is the first data row, and this branch's body is empty, so that row
				// gets no menu script; header and footer have ItemIndex -1 and are excluded by the
				// next test.
				if(e.Item.ItemIndex.ToString().Equals("0"))
				{
					// it is header row
					if( (bool) getViewState("contextMenu"))
							//do nothing
					{}
				}
				else if ((!e.Item.ItemIndex.ToString().Equals("-1")) && ((bool) getViewState("contextMenu")))
				{
					// Example: ItemIndex 2 yields variable cm2 on element ID + "__ctl5"
					// (ItemIndex+3, where rows start at ctl3). It posts back with target ID$cm2
					// and arguments cm2_i0, cm2_i1 and so on for the menu tables after the first;
					// Init keeps that argument as the context command.
					e.Item.Attributes.Add("ID", e.Item.ClientID);
					
					//The following link provides the support for clickable menu items in the context menus on each row.
					//http://www.telerik.com/network/forums/thread/view/18916
					
					menString = menString +"<SCRIPT language=javascript>\r"+
						"var menuspan = document.getElementById(\"cm0\");\r" +
						"var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +

						"for (var k = 1; k < menuspanConts.length; k++)\r" +
						"{\r" +
						"menuspanConts[k].setAttribute(\"rmPbAction\",\"__doPostBack('" + this.ID + "$cm" + e.Item.ItemIndex.ToString() + "','cm" + e.Item.ItemIndex.ToString()+ "_i\"+(k-1)+\"');\");\r" +
						"}\r"+

						"var cm" + e.Item.ItemIndex.ToString() + " = new RadMenu('cm0',true,false,false);cm" +
						e.Item.ItemIndex.ToString() + ".ContextHtmlElementID = '" + this.ID + "__ctl" + (e.Item.ItemIndex + 3).ToString() + "';" +
					
						"cm" + e.Item.ItemIndex.ToString() + ".ShadowColor = 'Black';\r"+
						"</SCRIPT>";
					// Appended after the script, so arrayString lists the cmN names in binding
					// order.
					arrayString = arrayString + ",cm" + e.Item.ItemIndex.ToString();
				}
		}
		#endregion

		#region Supplementary Methods for selecting the appropriate availible style for each row in the datagrid.
		/// <summary>
		/// check if current row is in the list of nominated rows with changes to it's design time set style.
		/// </summary>
		/// <returns></returns>
		private int isInTempIdList(int c)
		{
			int x = 0;

			// Searches backwards so the most recent setRowStyle call for a row wins; returns the
			// index into the parallel temp lists, or -1 when the row was never queued.
			x = tempRowIdList.Count - 1;

			//Find the last occurring entry for this row.
			for (; x > -1 ; x--)
			{
				if (c == (int) tempRowIdList[x])
				{
					return x;
				}
			}

			return -1;
		}

		/// <summary>
		/// Builds the three per-item style arrays and their client declarations from numTableItems,
		/// so it must follow binding or the ItemCreated count.
		/// </summary>
		private void initRowStylesArray()
		{
			int a=0;
			int checkRes = 0;

			itemStyleArray = new string[numTableItems];
			itemOverStyleArray = new string[numTableItems];
			itemSelectedStyleArray = new string[numTableItems];
			// -2 can match no item index a, which starts at 0; entries queued earlier keep their
			// positions.
			tempRowIdList.Add(-2);

			javascriptArrayString = "var " + this.ID + "_itemStyleArray = new Array(" + numTableItems.ToString() + ");";
			javascriptArrayString = javascriptArrayString + "var " + this.ID + "_itemOverStyleArray = new Array(" + numTableItems.ToString() + ");";
			javascriptArrayString = javascriptArrayString + "var " + this.ID + "_itemSelectedStyleArray = new Array(" + numTableItems.ToString() + ");";

			//Build up the style array for use for javascript access.
			for (a=0; a < numTableItems; a++)
			{
				checkRes = isInTempIdList(a);

				// A queued override supplies each class whose string is non-empty; an empty string
				// falls back to the same default the unqueued branch uses.
				if (checkRes != -1)
				{
					if (tempItemList[checkRes].ToString().Length > 0){
						itemStyleArray[a] = tempItemList[checkRes].ToString();
					}
					else if((System.Math.IEEERemainder((double) a,2) != (double) 0) && (this.AlternatingItemStyle.CssClass.Length > 0))
					{
						itemStyleArray[a] = this.AlternatingItemStyle.CssClass;
					}
					else
					{
						itemStyleArray[a] = this.ItemStyle.CssClass;
					}
					if (tempItemOverList[checkRes].ToString().Length > 0){
						itemOverStyleArray[a] = tempItemOverList[checkRes].ToString();
					}
					else
					{
						itemOverStyleArray[a] = "optiontable_cell_item_hover";
					}
					if (tempItemSelectedList[checkRes].ToString().Length > 0)
					{
						itemSelectedStyleArray[a] = tempItemSelectedList[checkRes].ToString();
					}
					else
					{
						itemSelectedStyleArray[a] = "optiontable_cell_item_selected";
					}
				}
				else
				{
					// IEEERemainder(a, 2) is 0 for even a and ±1 for odd a, so odd items take
					// AlternatingItemStyle when it has a class. Example: a = 3 gives 3 - 2×2 = -1,
					// alternating; a = 4 gives 0, ItemStyle.
					if((System.Math.IEEERemainder((double) a,2) != (double) 0) && (this.AlternatingItemStyle.CssClass.Length > 0))
					{
						itemStyleArray[a] = this.AlternatingItemStyle.CssClass;
					}
					else
					{
						itemStyleArray[a] = this.ItemStyle.CssClass;
					}
					itemOverStyleArray[a] = "optiontable_cell_item_hover";
					itemSelectedStyleArray[a] = "optiontable_cell_item_selected";
				}
				// Emits statements such as grid_itemStyleArray[0] = "cls"; for each item, matching
				// the indexes the client script reads at rowIndex-1.
				javascriptArrayString = javascriptArrayString + this.ID + "_itemStyleArray[" + a.ToString() + "] = \"" + itemStyleArray[a] + "\";";
				javascriptArrayString = javascriptArrayString + this.ID + "_itemOverStyleArray[" + a.ToString() + "] = \"" + itemOverStyleArray[a] + "\";";
				javascriptArrayString = javascriptArrayString + this.ID + "_itemSelectedStyleArray[" + a.ToString() + "] = \"" + itemSelectedStyleArray[a] + "\";";
			}
		}

		/// <summary>
		/// rowID is the same zero-based item index used in initRowStylesArray, and negative ids are
		/// ignored. Before any item is counted, the override is queued; afterwards it is written
		/// straight into the arrays. Empty strings leave the current class in place.
		/// </summary>
		public void setRowStyle(int rowID, string itemStyle, string itemOverStyle, string itemSelectedStyle)
		{
			int x;
			if (rowID > -1)
			{
				if (this.numTableItems > 0)
				{
					if (itemStyle.Length > 0)
					{
						this.itemStyleArray[rowID] = itemStyle;
					}
					if (itemOverStyle.Length > 0)
					{
						this.itemOverStyleArray[rowID] = itemOverStyle;
					}
					if (itemSelectedStyle.Length > 0)
					{
						this.itemSelectedStyleArray[rowID] = itemSelectedStyle;
					}
					// The whole declaration is rebuilt rather than patched, so the string reflects
					// every current entry.
					javascriptArrayString = "var " + this.ID + "_itemStyleArray = new Array(" + numTableItems.ToString() + ");";
					javascriptArrayString = javascriptArrayString + "var " + this.ID + "_itemOverStyleArray = new Array(" + numTableItems.ToString() + ");";
					javascriptArrayString = javascriptArrayString + "var " + this.ID + "_itemSelectedStyleArray = new Array(" + numTableItems.ToString() + ");";

					//Build up the style array for use for javascript access.
					for (x=0; x < numTableItems; x++)
					{
						javascriptArrayString = javascriptArrayString + this.ID + "_itemStyleArray[" + x.ToString() + "] = \"" + itemStyleArray[x] + "\";";
						javascriptArrayString = javascriptArrayString + this.ID + "_itemOverStyleArray[" + x.ToString() + "] = \"" + itemOverStyleArray[x] + "\";";
						javascriptArrayString = javascriptArrayString + this.ID + "_itemSelectedStyleArray[" + x.ToString() + "] = \"" + itemSelectedStyleArray[x] + "\";";
					}
				}
				else
				{
					//Add to the temp variable list
					this.tempRowIdList.Add(rowID);
					this.tempItemList.Add(itemStyle);
					this.tempItemOverList.Add(itemOverStyle);
					this.tempItemSelectedList.Add(itemSelectedStyle);
				}
			}
		}
		#endregion

		#region Selection and Pagination Methods.
		private void ItemListView3_DataBinding(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Adds a label holding the pager table as a child control. Each link posts back with
		/// target ID$Pages$ and an argument pp, fp, lp, np or jpN, which Init turns into
		/// pageCommand.
		/// </summary>
		private void generatePaging()
		{
			//add pagination divs
			if ((bool) this.getViewState("paging") && (!this.Page.ClientScript.IsClientScriptBlockRegistered("paging")))
			{
				int x = 2;
				string preDisable = "href=\"javascript:__doPostBack('" + this.ID + "$Pages$','pp')\"";
				string firstDisable = "href=\"javascript:__doPostBack('" + this.ID + "$Pages$','fp')\"";
				string lastDisable = "href=\"javascript:__doPostBack('" + this.ID + "$Pages$','lp')\"";
				string nextDisable = "href=\"javascript:__doPostBack('" + this.ID + "$Pages$','np')\"";
				// On the first page the previous and first links lose their href; on the last page
				// the last and next links do, and a one-page list triggers both.
				if (this.pageNumber == 1)
				{
					preDisable = "disabled";
					firstDisable = "disabled";
				}
				if (this.pageNumber == this.numPages)
				{
					lastDisable = "disabled";
					nextDisable = "disabled";
				}

				string count = "";
				string linkString = "<table class= \"optiontable\">"
					+ "<tr><td class=\"optiontable_cell_pagenavigator\">"
					+ pageString + "&nbsp;<A id=" + this.ID + "_prevPageLink " + preDisable + ">&lt;</A>&nbsp;<A id=" + this.ID + "_firstPage " + firstDisable + ">1</A>&nbsp;";
				// A single page shows only the first link, with no last or next link.
				if (this.numPages > 1)
				{
					// Shows pages from pageNumber-2 to pageNumber+2, skipping 1 and numPages,
					// which have their own links. Example: page 6 of 10 gives "< 1 ... 4 5 6 7 8
					// ... 10 >" with 6 disabled; page 1 of 3 gives "< 1 2 3 >".
					x = this.pageNumber - 2;
					if (x>2)
					{
						linkString = linkString + "&nbsp;...&nbsp;";
					}
					for (; x < this.numPages && x<this.pageNumber + 3; x++)
					{
						if (x > 1)
						{
							if (x == pageNumber)
							{
								count = "disabled";
		
							}
							else
							{
								count = "href=\"javascript:__doPostBack('" + this.ID + "$Pages$','jp" + x.ToString() + "')\"";
							}
							linkString = linkString + "<A " + count + ">" + x.ToString() + "</A>&nbsp;";
						}
					}
					// x ends below numPages only when the loop stopped at pageNumber+3 short of
					// the last page, which leaves a gap before the last link.
					if (x<this.numPages)
					{
						linkString = linkString + "&nbsp;...&nbsp;";
					}
					linkString = linkString + "<A id=" + this.ID + "_LastPage " + lastDisable + ">" + this.numPages.ToString() 
						+ "</A>&nbsp;<A id=" + this.ID + "_nextPageLink " + nextDisable + ">&gt;</A> ";
				}
				linkString +="</td></tr></table>";
			//attach the innerHtml;
				Label list = new Label();
				list.Text = "<br>" + linkString;
				this.Controls.Add(list);
			
				string script = "<b></b>";
				this.Page.ClientScript.RegisterStartupScript( this.GetType(), "paging", script );
			}
		}

		/// <summary>
		/// With view state on, clears child controls and the counters, so a rebind starts
		/// numTableItems, menString and arrayString from zero. dataBound is set before
		/// base.DataBind so ItemCreated does not count the items ItemDataBound counts. The
		/// generators run last, once the count is final.
		/// </summary>
		public override void DataBind()
		{
			if (this.EnableViewState == true)
			{
				this.Controls.Clear();
				numTableItems = 0;
				menString = "";
				arrayString = "";
			}
			
			dataBound = true;
			base.DataBind ();
			initRowStylesArray();
			generateScript();
			generatePaging();
		}
		#endregion

		#region item created stuff used to be item bound.
		/// <summary>
		/// Handles a postback where the grid is rebuilt from view state without DataBind.
		/// ItemDataBound does not fire then, so this counts items and builds menu scripts the same
		/// way.
		/// </summary>
		private void ItemListView3_ItemCreated(object sender, DataGridItemEventArgs e)
		{
			if (this.rdm == null)
			{
				this.rdm = new ArrayList();
			}
			// PlaceHolder1 loses its parent when DataBind clears Controls, which triggers this
			// branch again.
			if (this.PlaceHolder1 == null || this.PlaceHolder1.Parent == null)
			{
				//each build of the rows names the header ctl02 and the rows from ctl03 on, as they are read: Mono's grid table takes no automatic name, a place holder takes it
				this.Controls.Add(new PlaceHolder());
				this.PlaceHolder1 = new PlaceHolder();
				this.Controls.Add(PlaceHolder1);
			}
			if (this.dataBound == Convert.ToBoolean(null))
			{
				dataBound = false;
			}
			try
			{
				// Counting is limited to postbacks before any DataBind in this request, so first
				// requests and rebinds are counted once, by ItemDataBound.
				if ((this.Page.IsPostBack == true) && (this.dataBound == false))
				{
					numTableItems = numTableItems + 1;
					e.Item.Attributes.Add("ID", e.Item.ClientID);

					if(e.Item.ItemIndex.ToString().Equals("0"))
					{
						// it is header row
						if( (bool) getViewState("contextMenu"))
							//do nothing
						{}
					}
					else if ((!e.Item.ItemIndex.ToString().Equals("-1")) && ((bool) getViewState("contextMenu")))
					{
						e.Item.Attributes.Add("ID", e.Item.ClientID);

						//The following link provides the support for clickable menu items in the context menus on each row.
						//http://www.telerik.com/network/forums/thread/view/18916
					
						menString = menString +"<SCRIPT language=javascript>\r"+
							"var menuspan = document.getElementById(\"cm0\");\r" +
							"var menuspanConts = menuspan.getElementsByTagName(\"table\");\r" +

							"for (var k = 1; k < menuspanConts.length; k++)\r" +
							"{\r" +
							"menuspanConts[k].setAttribute(\"rmPbAction\",\"__doPostBack('" + this.ID + "$cm" + e.Item.ItemIndex.ToString() + "','cm" + e.Item.ItemIndex.ToString()+ "_i\"+(k-1)+\"');\");\r" +
							"}\r"+

							"var cm" + e.Item.ItemIndex.ToString() + " = new RadMenu('cm0',true,false,false);cm" +
							e.Item.ItemIndex.ToString() + ".ContextHtmlElementID = '" + this.ID + "__ctl" + (e.Item.ItemIndex + 3).ToString() + "';" +
					
							"cm" + e.Item.ItemIndex.ToString() + ".ShadowColor = 'Black';\r"+
							"</SCRIPT>";
						arrayString = arrayString + ",cm" + e.Item.ItemIndex.ToString();
					}
				}
			}
			catch (Exception ex)
			{
				// An exception stops the rest of this item's work, while creation of the remaining
				// items goes on.
				TextCollector = TextCollector + "<br><br>" + ex.ToString();
			}
		}
		#endregion

		#region Page Load and retrieve the required page commands.

		/// <summary>
		/// Runs after Init has decoded the posted target, raising the page, sort, item and context
		/// events in that order for each non-empty command.
		/// </summary>
		public void ItemListView3_Load(object sender, EventArgs e)
		{
			if (this.pageCommand.Length > 0)
			{
				OnChangePage(System.EventArgs.Empty);
			}
			if (this.sortCommand.Length > 0)
			{
				OnSortPage(System.EventArgs.Empty);
			}
			if (this.itemCommand.Length > 0)
			{
				OnItemPage(System.EventArgs.Empty);
			}
			if (this.contextCommand.Length > 0)
			{
				OnContextClick(System.EventArgs.Empty);
			}
			
		}
		#endregion
		
		#region Get Events
		/// <summary>
		/// On a postback without DataBind, this generates the style arrays, scripts and pager from
		/// the count ItemCreated gathered; after DataBind it does nothing, because DataBind already
		/// did.
		/// </summary>
		private void ItemListView3_PreRender(object sender, EventArgs e)
		{
			if (this.Page.IsPostBack && !dataBound)
			{
				initRowStylesArray();
				generateScript();
				generatePaging();
			}
		}

		/// <summary>
		/// Retrieve the pagination command that has been selected.
		/// </summary>
		/// <returns>The command that has been selected or an empty string if no command has been selected.</returns>
		public string getPageCommand()
		{
			return this.pageCommand;
		}

		/// <summary>
		/// Retrieve the sorting command that has been selected.
		/// </summary>
		/// <returns>The command that has been selected or an empty string if no command has been selected.</returns>
		public string getSortCommand()
		{
			return this.sortCommand;
		}

		/// <summary>
		/// Retrieve the selection command that has been selected.
		/// </summary>
		/// <returns>The command that has been selected or an empty string if no command has been selected.</returns>
		public string getItemCommand()
		{
			return this.itemCommand;
		}

		/// <summary>
		/// Retrieve the context menu command that has been selected.
		/// </summary>
		/// <returns>The command that has been selected or an empty string if no command has been selected.</returns>
		public string getContextCommand()
		{
			return this.contextCommand;
		}
		
		private void ItemListView3_Init(object sender, EventArgs e)
		{
				// Commands are cleared first so each request reports only its own postback.
				this.pageCommand = "";
				this.sortCommand = "";
				this.itemCommand = "";
				this.contextCommand = "";
				
				if (this.Page.IsPostBack == true)
				{
					// Hidden row values are read on every postback, whether or not this list
					// caused it.
					this.selectedItems = prepareSelectedItems();

					string[] values = Page.Request.Form.GetValues("__EVENTTARGET");
					string[] values1 = Page.Request.Form.GetValues("__EVENTARGUMENT");
			
					//initialise the pagination, sorting and selection command.
					if((values != null) && (values1 != null))
					{
						this.loadString = values[0];
						// Pager links post target ID$Pages$ and the argument names the action.
						// Example: jp7 becomes jumpTo-7 and pp becomes prevPage.
						if ((this.loadString.IndexOf("Pages") != -1) && (this.loadString.IndexOf(this.ID) != -1))
						{
							string command = values1[0];
							if (command.Equals("pp"))
							{
								//previous
								this.pageCommand = "prevPage";
							}
							else if (command.Equals("fp"))
							{
								//first
								this.pageCommand = "firstPage";
							}
							else if (command.Equals("lp"))
							{
								//last
								this.pageCommand = "lastPage";
							}
							else if (command.Equals("np"))
							{
								//next
								this.pageCommand = "nextPage";
							}
							else if (command.IndexOf("jp") != -1)
							{
								//jump to
								this.pageCommand = "jumpTo-" + command.Substring(command.IndexOf("jp") + 2);
							}
						}
						// Sort headers are recognised by ctl2 or ctl02 in the target. Example:
						// grid:_ctl2:_ctl4 gives 4 here, and grid$ctl02$ctl04 fails this test and
						// gives 4 through the next one.
						if ((this.loadString.IndexOf("ctl2") != -1) && (this.loadString.IndexOf(this.ID) != -1) && (this.loadString.IndexOf("rowID") == -1))
						{
							this.sortCommand = loadString.Substring(loadString.LastIndexOf("ctl") + 3);
						}
						if ((this.loadString.IndexOf("ctl02") != -1) && (this.loadString.IndexOf(this.ID) != -1) && (this.loadString.IndexOf("rowID") == -1))
						{
							this.sortCommand = loadString.Substring(loadString.LastIndexOf("ctl0") + 4);
						}
						
						// RowClick targets start with rowID. Example: rowIDgrid_ctl05 gives the
						// item command 05.
						if ((this.loadString.IndexOf(this.ID) != -1) && (this.loadString.IndexOf("rowID") != -1))
						{
							this.itemCommand = this.loadString.Substring(this.loadString.LastIndexOf("ctl") + 3);
						}

						// Menu items post target ID$cmN (or ID:cmN) with an argument such as
						// cm4_i2, which is kept whole as the context command.
						if ((this.loadString.IndexOf(this.ID) != -1) && ((this.loadString.IndexOf(this.ID + ":cm") != -1) || (this.loadString.IndexOf(this.ID + "$cm") != -1)))
						{
							//retrieve the command number and the no of the command clicked.
							this.contextCommand = values1[0];
						}
					}
				}
				else
				{
					this.loadString = "not postback";
				}
		}
		#endregion

		#region Column Redefinition in Code
        
		/// <summary>
		/// Runs whenever the grid builds its column set. With view state on, the selection column
		/// persists with the others, so it is added only when column 0 lacks the no^_sort marker;
		/// with view state off it is added every time.
		/// </summary>
		protected override ArrayList CreateColumnSet(PagedDataSource dataSource, bool useDataSource) 
		{
			if (this.EnableViewState == true)
			{
				if (this.Columns.Count == 0 || !this.Columns[0].SortExpression.Equals("no^_sort"))
					createStandardColumn();
			}
			else
			{
				createStandardColumn();
			}

			return base.CreateColumnSet(dataSource, useDataSource);
		}
		#endregion
		#region Row Selecting Methods
		/// <summary>
		/// Retrieve the value of the primary key for all the selected rows.
		/// </summary>
		/// <returns>An ArrayList of values for the primary keys on selected rows.</returns>
		public ArrayList getSelectedItemKeys()
		{
			// Pairs position x of selectedItems with DataKeys[x], so the grid's keys must line up
			// with the posted rows. Any exception, including selectedItems being null on a first
			// request, ends the loop and returns the keys found so far.
			ArrayList keys = new ArrayList();
			try 
			{
				if (this.DataKeyField != null)
				{
					for (int x=0; x < this.selectedItems.Count ; x++)
					{
						if (selectedItems[x].ToString().Equals("1"))
						{
							keys.Add(this.DataKeys[x]);
						}
					}
				}
			}
			catch 
			{
				//Needed for sites that do this wrongly!
			}

			return keys;
		}
		
		/// <summary>
		/// Retrieve all the checkbox or radio button values for this list.
		/// </summary>
		/// <returns>An ArrayList of the values for each radio button or checkbox on the list, 1 for checked and 0 for unchecked.</returns>
		public ArrayList getSelectedItems()
		{
			return this.selectedItems;
		}

		/// <summary>
		/// Mode 0 gives the plain number, and mode 1 pads to two digits, so 3 gives "03" and 12
		/// gives "12"; any other mode gives an empty string.
		/// </summary>
		private string getCounterString(int x, int mode)
		{
			if (mode == 0)
			{
				return x.ToString();
			}
			else if((mode == 1) && (x <10))
			{
				return "0" + x.ToString();
			}
			if((mode == 1) && (x >9))
			{
				return x.ToString();
			}
			return "";
		}

		/// <summary>
		/// The second naming segment of a row's hidden field: "0" in mode 0 and "00" otherwise.
		/// </summary>
		private string getZeroString(int mode)
		{
			if (mode == 0)
			{
				return "0";
			}
			return "00";
		}

		/// <summary>
		/// retrieve the selected items from the response from the client
		/// and hold them in an array list to be accessed when the code
		/// requires a list of which rows and selected attribute
		/// </summary>
		private ArrayList prepareSelectedItems()
		{
			ArrayList returnArray = new ArrayList();
			int counterTrue = 0;
			int counter = 0;
			int classicaspmode = 0;
			string valueSplitter = "";
			string propsetter = "";
			// Probes for the first row's field in colon naming. If it is present, mode 0 uses _ctl
			// and unpadded numbers; otherwise mode 1 uses $, ctl and two-digit numbers.
			if ((this.Page.Request.Form.GetValues(this.ID + ":_ctl3:_ctl0:hiddenRowValue") != null))
			{
				classicaspmode = 0;
				valueSplitter = ":";
				propsetter = "_ctl";
			}
			else
			{
				classicaspmode = 1;
				valueSplitter = "$";
				propsetter = "ctl";
			}
			while (true)
			{
				// Keys start at row control 3, matching numbering where the header is 2. Example
				// in mode 1: counter 0 reads grid$ctl03$ctl00$hiddenRowValue and counter 7 reads
				// grid$ctl10$ctl00$hiddenRowValue. The first missing key ends the loop, so the
				// list has one entry per consecutive row found.
				if ((this.Page.Request.Form.GetValues(this.ID + valueSplitter + propsetter + getCounterString(counter + 3,classicaspmode) + valueSplitter + propsetter + getZeroString(classicaspmode) + valueSplitter + "hiddenRowValue") != null))
				{
					string[] values =  Page.Request.Form.GetValues(this.ID + valueSplitter + propsetter + getCounterString(counter + 3,classicaspmode) + valueSplitter + propsetter + getZeroString(classicaspmode) + valueSplitter + "hiddenRowValue");
					// Only an exact "1" counts as selected; any other posted value is stored as 0.
					if (values[0].Equals("1"))
					{
						returnArray.Add(1);
					}
					else
					{
						returnArray.Add(0);
					}
				}
				else
				{
					counterTrue = 1;
				}
				if (counterTrue != 0)
				{
					break;
				}
				counter = counter + 1;
			}
			return returnArray;
		}
		#endregion
	}
}
