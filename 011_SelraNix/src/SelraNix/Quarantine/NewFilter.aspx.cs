/*
 * Builds or edits a quarantine search folder from a form of checkboxes, text boxes and drop-downs.
 * On submit, the checked sections are validated and combined into an AND-rooted tree of simple and
 * complex filter conditions, which is saved through a remote quarantine store's filter manager.
 * Scan plugins come from a remote configuration service and are held in five drop-downs filled in
 * lockstep, so one index describes the same plugin in each. To show an existing filter,
 * renderFilter walks its tree and setUIControls maps each condition back onto the controls, using
 * page flags to tell a first date or recipient from later ones.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.FECore;
using LANDETRO.Common.Web.FEViews;
using SelraNix.ML.QSS;
using MEC.ConfigurationServices;
using MEC.RSSRemotePlugin;
using System.Runtime.Remoting;
using System.Configuration;

namespace SelraNix.Quarantine
{
    public partial class NewFilter : LANDETRO.Common.Web.FEViews.BaseView
    {
        private bool isEdit = false;
        /// <summary>
        /// Holds the plugin drop-down index captured before the lists are rebuilt, and in
        /// butCreate_Click the index used to read the same position from the parallel hidden lists.
        /// </summary>
        public int preSelectedIndex = -1;
        /// <summary>
        /// Stays -1 and is what getDropDownList1SourceIndex returns when no source item has the
        /// requested value, so comparing SelectedIndex against it means "no source chosen".
        /// </summary>
        private int anySourceIndex = -1;
        /// <summary>
        /// Filled from the host parameter "RemotingURI" just before the quarantine store proxy is
        /// created in butCreate_Click.
        /// </summary>
        private string remotingURI ="";
		/// <summary>
		/// Filled from the host parameter "RemotingURIconfig" in managePluginList before the
		/// configuration service proxy is created.
		/// </summary>
		private string remotingURIconfig="";
		private string CSSStlyeSheet = "";
		private string LCSSStlyeSheet = "";
        /// <summary>
        /// Composite format string for String.Format: the JavaScript braces are doubled so they
        /// come out literal, and {0} receives the encoded page URL. The script only acts when the
        /// parent window has a frame named fraLeftFrame, refreshing it and then asking it to open
        /// the URL.
        /// </summary>
        private string OpenNewFilterScript = @"
					<SCRIPT language=""javascript"">
						var fra = window.parent.frames['fraLeftFrame'];
						if(fra!=null)
						{{
							fra.window.Refresh();
							fra.window.RefreshAndOpen('{0}');
						}}
					</SCRIPT>";

		/// <summary>
		/// Remote store proxy, set in butCreate_Click only after every check has passed and at
		/// least one condition exists.
		/// </summary>
		public SelraNix.ML.QSS.IQuarantineStore QSSserverClass;

		public  LANDETRO.Common.Web.Localization.StringsProvider stringProvider1;

		public Type serverType;

		public MEC.ConfigurationServices.ConfigurationService serverClass;

		public MEC.ConfigurationServices.ConfigurationService manager;

		/// <summary>
		/// Reads from stringProvider1, not from StringsProvider1, which the rest of the page uses
		/// for its messages.
		/// </summary>
		public string getStringFromProvider(string id)
		{
			return  stringProvider1.GetString(null,id);
		}


		/// <summary>
		/// Set when setUIControls meets the first date condition, so a second one is treated as the
		/// end of a range.
		/// </summary>
		private bool dateAlreadyFound = false;
		/// <summary>
		/// Set after the first recipient condition is shown, so later recipient values are appended
		/// with ";", the separator butCreate_Click splits on.
		/// </summary>
		private bool recipientAlreadyFound = false;
		/// <summary>
		/// Set to true by Button1_Click and Button2_Click; setUIControls puts it back to false
		/// after it triggers Button1_Click itself.
		/// </summary>
		private bool dateEvent = false;

        public override string ContextMetaData
        {
            get
            {
                // Style paths are resolved from application-relative form, so the links stay
                // correct under any virtual directory.
                string css = Page.ResolveUrl("~/Styles/msecwi.css");
				return ("<LINK href='" + css + @"' type=""text/css"" rel=""stylesheet""><link rel=""stylesheet"" type=""text/css"" href=""" + Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css") + @""">");
            }
        }
		/// <summary>
		/// Switches between single-date and date-range layouts according to HiddenDayView, which
		/// keeps the chosen mode across postbacks. Range mode shows the second date and time
		/// controls and the button that returns to single mode. Single mode hides them along with
		/// their warnings, so a stale range error is not left on screen, and the labels switch
		/// between "from" and plain wording.
		/// </summary>
		public void renderDateBoxes()
		{
			if(HiddenDayView.Checked)
			{
				Textbox3.Visible=true;
				txtTimeTo2.Visible=true;
				CheckBox5.Visible=true;
				Button2.Visible=true;
				Button1.Visible=false;
				HyperLink2.Visible=true;
				dateBox2.Visible=true;
				txtDayTo.Visible=true;
				txtDay.Text=StringsProvider1.GetString(null,"txtDayFrom");
				txtTimeFrom.Text=StringsProvider1.GetString(null,"txtTimeFrom");
			}
			else
			{
				Textbox3.Visible=false;
				txtTimeTo2.Visible=false;
				CheckBox5.Visible=false;
				warning2.Visible=false;
				warning4.Visible=false;
				Button2.Visible=false;
				Button1.Visible=true;
				HyperLink2.Visible=false;
				dateBox2.Visible=false;
				txtDayTo.Visible=false;
				txtDay.Text=StringsProvider1.GetString(null,"txtDay");
				txtTimeFrom.Text=StringsProvider1.GetString(null,"txtTime");
			}
		}
        public NewFilter()
        {
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Click, SelectedIndexChanged and Load
        /// handlers are attached before the page goes on to raise Load.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.DropDownList1.SelectedIndexChanged += new System.EventHandler(this.DropDownList1_SelectedIndexChanged);
            this.Button1.Click += new System.EventHandler(this.Button1_Click);
            this.Button2.Click += new System.EventHandler(this.Button2_Click);
			this.butCreate.Click += new System.EventHandler(this.butCreate_Click);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

		/// <summary>
		/// Builds the client script that steps parts of a time box up or down. The box holds a
		/// colon-separated hh:mm:ss:AM form, the same layout getTimeStr parses, and the script is
		/// registered under the key "dts".
		/// </summary>
		private void defineAndRegisterMasterScript()
		{
			string time="<script language=\"javascript\" type=\"text/javascript\">var timeString; \r";
			time+="var boxID; \r";
			// Value written into the box whenever it holds fewer than 8 characters.
			time+="var reset = \"12:00:00:PM\"; \r";
			time+="var boxCaretPos;    \r";
			time+="function uptime(tbox) \r";
			time+="{ \r";
			time+="if (tbox == boxID) \r";
			time+="{ \r";
			time+="var thebox = document.getElementById(tbox); \r";
			time+="moveNumber(1,thebox); \r";
			time+="} \r";
			time+="} \r";
			time+="function downtime(tbox) \r";
			time+="{ \r";
			time+="if (tbox == boxID) \r";
			time+="{ \r";
			time+="var thebox = document.getElementById(tbox); \r";
			time+="moveNumber(-1,thebox); \r";
			time+="} \r";
			time+="}    \r";
			// Remembers the caret range and the id of the box last clicked, so uptime and downtime
			// only act on that box; createTextRange and document.selection exist only in older
			// Internet Explorer.
			time+="function textBoxClicked(tbox) \r";
			time+="{ \r";
			time+="if (tbox.createTextRange)  \r";
			time+="{\t\t \r";
			time+="\tboxCaretPos = document.selection.createRange().duplicate(); \r";
			time+="\tboxID = tbox.id; \r";
			time+="} \r";
			time+="} \r";
			// Isolates the field under the caret by widening the range left to the previous colon
			// and right to the next colon, then changes just that field.
			time+="function moveNumber(inc,tbox) \r";
			time+="{ \r";
			time+="var str; \r";
			time+="if (tbox.value.length < 8) {tbox.value = reset;}\r";
			time+="else \r";
			time+="{ \r";
			time+="if (boxCaretPos) \r";
			time+="{ \r";
			time+="\tstr = boxCaretPos; \r";
			time+="} \r";
			time+="else \r";
			time+="{ \r";
			time+="\tstr = document.selection.createRange().duplicate(); \r";
			time+="}\t \r";
			time+="var imoved = 1; \r";
			time+="var st = str.text.toUpperCase(); \r";
			time+="var twelveRange = 0; \r";
			time+="while ((st.indexOf(\":\") != 0)&&(imoved != 0)) \r";
			time+="{ \r";
			time+="\timoved = str.moveStart(\"character\",-1); \r";
			time+="\tst = str.text.toUpperCase(); \r";
			time+="} \r";
			// If the range reached the start of the box without finding a colon, the field is the
			// hour, so it wraps within 1 to 12 rather than 0 to 59.
			time+="if (imoved == 0) {twelveRange = 1;}\t \r";
			time+="imoved = -1; \r";
			time+="while ((st.indexOf(\":\",1) == -1)&&(imoved != 0)) \r";
			time+="{ \r";
			time+="\timoved = str.moveEnd(\"character\",1); \r";
			time+="\tst = str.text.toUpperCase(); \r";
			time+="}\t \r";
			time+="while (st.indexOf(\" \") != -1) \r";
			time+="{ \r";
			time+="\tst = st.replace(\" \",\"\"); \r";
			time+="}\t\t \r";
			time+="var stv; \r";
			time+="var oldSt = st; \r";
			time+="while (st.indexOf(\":\") != -1) \r";
			time+="{ \r";
			time+="\tst = st.replace(\":\",\"\"); \r";
			time+="} \r";
			// When the isolated field is AM or PM, it is toggled to the other value instead of
			// being stepped.
			time+="if ((st==\"AM\")&&(imoved == 0)) \r";
			time+="{ \r";
			time+="\tstr.text = oldSt.replace(st,\"PM\"); \r";
			time+="\tstr.moveEnd(\"character\",-2); \r";
			time+="} \r";
			time+="else if ((st==\"PM\")&&(imoved == 0)) \r";
			time+="{ \r";
			time+="\tstr.text = oldSt.replace(st,\"AM\"); \r";
			time+="\tstr.moveEnd(\"character\",-2); \r";
			time+="} \r";
			time+="else \r";
			time+="{ \r";
			time+="\tstv = st; \r";
			time+="\tvar tempSTV; \r";
			// tempSTV is the value one step up or down. The checks below wrap it: minutes or
			// seconds at 59 going up become 0, and the hour at 12 going up becomes 1, while 1
			// going down becomes 12.
			time+="\tif (inc < 0) {tempSTV = --stv;stv++;}  \r";
			time+="\telse {tempSTV = ++stv;stv--;} \r";
			time+="\tif (twelveRange == 0) \r";
			time+="\t{ \r";
			time+="\t\tif ((tempSTV > -1)&&(tempSTV < 60)) {stv = tempSTV;} \r";
			time+="\t\telse if (tempSTV > 59) {stv = 0;} \r";
			time+="\t\telse if (tempSTV < 0) {stv = 59;} \r";
			time+="\t} \r";
			time+="\telse \r";
			time+="\t{ \r";
			time+="\t\tif ((tempSTV > 0)&&(tempSTV < 13)) {stv = tempSTV;} \r";
			time+="\t\telse if (tempSTV > 12) {stv = 1;} \r";
			time+="\t\telse if (tempSTV < 1) {stv = 12;}\t \r";
			time+="\t}\t\t\t \r";
			// Single digits get a leading zero, so stepping 8 up writes "09" back into the field.
			time+="\tif ((stv < 10)&&(stv>-1)) \r";
			time+="\t{ \r";
			time+="\t\tstr.text = oldSt.replace(st,\"0\"+stv); \r";
			time+="\t\tstr.moveEnd(\"character\",-3); \r";
			time+="\t} \r";
			time+="\telse if ((stv < 60)&&(stv>9)) \r";
			time+="\t{ \r";
			time+="\t\tstr.text = oldSt.replace(st,stv); \r";
			time+="\t\tstr.moveEnd(\"character\",-3); \r";
			time+="\t} \r";
			time+="\telse if (imoved > 0) \r";
			time+="\t{ \r";
			time+="\t\t//tbox.value = reset; \r";
			time+="\t\tstr.text = \":00:\"; \r";
			time+="\t\tstr.moveEnd(\"character\",-3);\t\t\t \r";
			time+="\t} \r";
			time+="\telse \r";
			time+="\t{ \r";
			time+="\t\ttbox.value = reset; \r";
			time+="\t} \r";
			time+="} \r";
			// Collapsing and selecting the range puts the caret back in the box after the text is
			// replaced.
			time+="str.collapse(); \r";
			time+="str.select(); \r";
			time+="} \r";
			time+="return 0;    \r";
			time+="}\t\t \r";
			time+="</script>";
			if (!this.Page.IsClientScriptBlockRegistered("dts"))
				this.Page.RegisterStartupScript("dts",time);
		}

		private void managePluginList()
		{
				remotingURIconfig=base.Host.GetParameter("RemotingURIconfig");
				// retrieve a reference to the server
				serverType = typeof(MEC.ConfigurationServices.ConfigurationService);
				serverClass = (MEC.ConfigurationServices.ConfigurationService)Activator.GetObject(serverType, remotingURIconfig);

			// now interact with the server
			string ruleString="";
			IRule newRule=null;
			IRuleValueList values=null;
			try
			{
				System.Diagnostics.Trace.WriteLine("Composing rule string...","newFilter");
				ruleString="Rule://scanplugins/plugins";
				System.Diagnostics.Trace.WriteLine("Composed rule is ::"+ruleString,"newFilter");
				System.Diagnostics.Trace.WriteLine("Querying by rule string...","newFilter");
				newRule=null;
				System.Diagnostics.Trace.WriteLine("Querying by rule 1...","newFilter");
				newRule=serverClass.Read(ruleString);
				System.Diagnostics.Trace.WriteLine("Querying by rule 2...","newFilter");
				System.Diagnostics.Trace.WriteLine("Querying by rule 2...","newFilter");
				values=newRule.GetValueEx("SCANPLUGIN");
				int valueCount=values.Count;
				System.Diagnostics.Trace.WriteLine("Rule string returned "+valueCount+" plugins.","newFilter");
				// Captured before the lists are cleared, because clearing a list loses its
				// selection.
				preSelectedIndex = DropDownList2.SelectedIndex;
				IDList.Items.Clear();
				DropDownList2.Items.Clear();
				useParentID.Items.Clear();
				parentIDList.Items.Clear();
				infoStoreList.Items.Clear();
				System.Diagnostics.Trace.WriteLine("Populating UI controls...","newFilter");
				#region show results
				// Each row appends one item to every list, keeping all five aligned by index;
				// modifyPluginList and butCreate_Click both depend on this.
				for (int i = 0; (i < valueCount); i = (i + 1))
				{
					int pluginId=(int)values.GetValue("PLUGIN_ID", i);
					IDList.Items.Add(pluginId.ToString());
					System.Diagnostics.Trace.WriteLine("Populating UI controls :: pluginID","newFilter");
					String pluginStrName = ((string)values.GetValue("PLUGIN_DISPLAYNAME", i));
					DropDownList2.Items.Add(pluginStrName);
					System.Diagnostics.Trace.WriteLine("Populating UI controls :: pluginDisplayName","newFilter");
					// Flags are stored as the text "true" or "false", and later code compares
					// against those exact strings.
					bool set_p_useParentID = ((bool)values.GetValue("PLUGIN_USE_PARENT_ID", i));
					useParentID.Items.Add(getBoolString(set_p_useParentID));
					System.Diagnostics.Trace.WriteLine("Populating UI controls :: useParent","newFilter");
					int parentId=(int)values.GetValue("PLUGIN_PARENT_ID", i);
					parentIDList.Items.Add(parentId.ToString());
					System.Diagnostics.Trace.WriteLine("Populating UI controls :: parentID","newFilter");
					// This flag decides whether modifyPluginList keeps the plugin when the VSAPI
					// source is selected.
					bool infoStoreEnabled = ((bool)values.GetValue("PLUGIN_SRC_CLASSID_1", i));
					System.Diagnostics.Trace.WriteLine("Populating UI controls :: parentID**","newFilter");
					infoStoreList.Items.Add(getBoolString(infoStoreEnabled));
					System.Diagnostics.Trace.WriteLine("Plugin with id "+i.ToString()+" and name "+pluginStrName+" has boolean value of "+getBoolString(infoStoreEnabled),"newFilter");
					System.Diagnostics.Trace.WriteLine("Populating UI controls :: infoStoreEnabled","newFilter");
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error populating UI controls :: "+ex.Message,"newFilter");
			}
			finally
			{
				if(newRule!=null)
					newRule.Close();
				if(values!=null)
					values.Close();
			}
			#endregion
		}
		/// <summary>
		/// Turns a stored scan-direction value into a DirectionList position; any value outside the
		/// four listed maps to position 0.
		/// </summary>
		private int mapDirectionIndex(int itemValue)
		{
			//Gateway Inbound	0
			//Gateway Outbound	1
			//Transport Inbound	4
			//Transport Outbound	5
			if(itemValue==0) return 0;
			if(itemValue==1) return 1;
			if(itemValue==4) return 2;
			if(itemValue==5) return 3;
			return 0;
		}
		/// <summary>
		/// Returns lower-case text, unlike bool.ToString which gives "True", because the hidden
		/// lists are compared against "true".
		/// </summary>
		private string getBoolString(bool va)
		{
			if(va)
				return "true";
			else
				return "false";
		}
		/// <summary>
		/// Maps one simple condition back onto the controls. The field names are the ones
		/// butCreate_Click writes, and since they differ, each call fills at most one section.
		/// </summary>
		private void setUIControls(string field, string myOperator, string fieldValue)
		{
			// The first date condition fills the single-date box. A second one switches to range
			// view through Button1_Click and fills the end box, which relies on
			// getComplexDateRange adding the start condition before the end condition.
			if(field.Equals("ItemDeliveryDatePart"))
			{
				if(!dateAlreadyFound)
				{
					CheckBox2.Checked=true;
					dateBox1.Text=fieldValue;
					dateAlreadyFound=true;
				}
				else
				{
					Button1_Click(this,EventArgs.Empty);
					dateEvent=false;
					dateBox2.Text=fieldValue;
				}


			}
			if(field.Equals("ItemDeliveryTime"))
			{
				// The stored value is "date time", split at the first space only. A time such as
				// "10:30:00PM" gets a colon inserted before its last two characters, giving
				// "10:30:00:PM" and undoing the colon getTimeStr removed.
				string []tempS1 = fieldValue.Split(new char[]{' '},2);
				if(!dateAlreadyFound)
				{
					CheckBox2.Checked=true;
					CheckBox4.Checked=true;
					dateBox1.Text=tempS1[0];
					TextBox1.Text=tempS1[1];
					TextBox1.Text=TextBox1.Text.Insert(TextBox1.Text.Length-2,":");
					dateAlreadyFound=true;
				}
				else
				{
					Button1_Click(this,EventArgs.Empty);
					CheckBox5.Checked=true;
					dateBox2.Text=tempS1[0];
					Textbox3.Text=tempS1[1];
					Textbox3.Text=Textbox3.Text.Insert(Textbox3.Text.Length-2,":");
				}

			}
			// The plugin is found by locating the id in IDList and selecting the same index in
			// DropDownList2. A new ListItem built from the string has equal text and value,
			// matching items added by managePluginList; an id not found gives -1. UNIQUE sets the
			// only checkbox, which butCreate_Click reads back.
			if(field.Equals("ThreatPlugInId") || field.Equals("ThreatParentPlugInId"))
			{
				CheckBox1.Checked=true;
				ListItem itemToBeChecked = new ListItem(fieldValue);
				DropDownList2.SelectedIndex = IDList.Items.IndexOf(itemToBeChecked);
				if(myOperator.Equals("UNIQUE"))
					onlyCheckBox.Checked=true;
				else
					onlyCheckBox.Checked=false;
			}
			// Source class values mirror the ones butCreate_Click writes: 10 enables the direction
			// controls, 20 disables them, and 1 trims the plugin list to store-enabled plugins.
			if(field.Equals("ItemSourceClassId"))
			{
				if(fieldValue.Equals("10"))
				{
					DropDownList1.SelectedIndex=getDropDownList1SourceIndex("Gateway");
					DirectionList.Enabled=true;
					Checkbox8.Enabled=true;
				}
				else
					if(fieldValue.Equals("20"))
				{
						DropDownList1.SelectedIndex=getDropDownList1SourceIndex("Transport");
						DirectionList.Enabled=false;
						Checkbox8.Enabled=false;
				}
				else
					if(fieldValue.Equals("1"))//itemsource class 1 == vsapi
				{
					DropDownList1.SelectedIndex=getDropDownList1SourceIndex("VSAPI");
					modifyPluginList();
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Invalid Source Class ID","newFilter");
				}

			}
			// Any direction condition checks the box, but only the values 0 and 1 select a list
			// entry.
			if(field.Equals(MEC.ItemSchema.PROPNAME_ItemScanDirection))
			{
				Checkbox8.Checked=true;
				if(fieldValue.Equals("0") || fieldValue.Equals("1"))
				{
					//Gateway Inbound  G I 0
					//Gateway Outbound G O 1
					//Transport Inbound  T I 4
					//Transport Outbound T O 5
					DirectionList.SelectedIndex=mapDirectionIndex(int.Parse(fieldValue));
				}
			}
			if(field.Equals("ItemSubject"))
			{
				chkSubject.Checked=true;
				txtbxSubject.Text=fieldValue;
			}
			if(field.Equals("ThreatDetail"))
			{
				CheckBox3.Checked=true;
				TextBox2.Text=fieldValue;
			}
			if(field.Equals("ItemDisplaySrcAddr"))
			{
				Checkbox6.Checked=true;
				txtbxSender.Text=fieldValue;
			}
			if(field.Equals("ItemDisplayDstAddr"))
			{
				Checkbox7.Checked=true;
				if(!recipientAlreadyFound)
				{
					txtbxRecipient.Text=fieldValue;
					recipientAlreadyFound=true;
				}
				else
					txtbxRecipient.Text=txtbxRecipient.Text+";"+fieldValue;
			}
		}
		/// <summary>
		/// Linear search of the source list by item Value; returns anySourceIndex when nothing
		/// matches.
		/// </summary>
		private int getDropDownList1SourceIndex(string s)
		{
			for(int i =0;i<DropDownList1.Items.Count;++i)
			{
				if(DropDownList1.Items[i].Value==s)
					return i;
			}
			return anySourceIndex;
		}

		public DateTime calendarDate = new System.DateTime();


		/// <summary>
		/// Recursively walks a stored filter. A simple filter has its operator enum turned into a
		/// name and is passed to setUIControls, where only UNIQUE changes anything. A complex
		/// filter's conditions are visited in order whatever their AND/OR operator, so nested
		/// groups such as the recipient OR group flatten onto the same controls.
		/// </summary>
		private void renderFilter(IQuarFilterBase filter)
		{

			if(filter is  IQuarSimpleFilter)
			{
				IQuarSimpleFilter simpleFilter = (IQuarSimpleFilter)filter;
				string fOperator = null;
				switch(simpleFilter.FilterOperator)
				{
					case FILTEROPERATORS.CONTAINS:
						fOperator="CONTAINS";
						break;
					case FILTEROPERATORS.EQUAL:
						fOperator="EQUAL";
						break;
					case FILTEROPERATORS.GREATER:
						fOperator="GREATER";
						break;
					case FILTEROPERATORS.GREATEREQUAL:
						fOperator="GREATEREQUAL";
						break;
					case FILTEROPERATORS.SMALLER:
						fOperator="SMALLER";
						break;
					case FILTEROPERATORS.SMALLEREQUAL:
						fOperator="SMALLEREQUAL";
						break;
					case FILTEROPERATORS.UNIQUE:
						fOperator="UNIQUE";
						break;
					default:
						fOperator="UNKNOWN";
						break;
				}
				setUIControls(simpleFilter.FilterProp,fOperator,simpleFilter.FilterPropValue);
			}
			else
				if(filter is IQuarComplexFilter)
			{
				IQuarComplexFilter complexFilter = (IQuarComplexFilter)filter;
				IEnumerator j = complexFilter.getConditions();
				// The enumerator is reset before the first MoveNext so iteration starts at the
				// first condition.
				j.Reset();
				while(j.MoveNext())
				{
					IQuarFilterBase temp =(IQuarFilterBase)j.Current;
					renderFilter(temp);
				}
			}
		}

		protected Label ContainerPrefix;
		protected System.Web.UI.WebControls.CheckBox onlyCheckBox;

		protected System.Web.UI.WebControls.TextBox txtbxRecipient;

		

		/// <summary>
		/// Hidden lists filled by managePluginList in step with DropDownList2; one index in each
		/// describes the same plugin.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList useParentID;
		protected System.Web.UI.WebControls.DropDownList parentIDList;

		protected System.Web.UI.WebControls.Label keywordWarning;
		protected System.Web.UI.WebControls.Label generalWarning;

		protected System.Web.UI.WebControls.Label preListCode;
		protected System.Web.UI.WebControls.Label postListCode;

		protected System.Web.UI.WebControls.DropDownList infoStoreList;

		protected System.Web.UI.WebControls.Label txtPurgeOptions;
		protected System.Web.UI.WebControls.CheckBox enablePurging;
		protected System.Web.UI.WebControls.Label purgeTTLLabel;
		protected System.Web.UI.WebControls.TextBox purgeTTLValue;
		protected System.Web.UI.WebControls.Label purgeWarning;
		protected System.Web.UI.WebControls.Label txtSubject;
		protected System.Web.UI.WebControls.CheckBox chkSubject;
		protected System.Web.UI.WebControls.TextBox txtbxSubject;
		protected System.Web.UI.WebControls.Label purgeTTLDays;
		protected System.Web.UI.WebControls.Label AutoPurgingLabel;
		protected System.Web.UI.WebControls.Label ContainerSuffix;

		/// <summary>
		/// Returns "" when the checkbox is unchecked, "error" (with Label1 showing WARNING2_1) when
		/// the text is not hh:mm:ss:AM with valid ranges, and otherwise the text without its last
		/// colon. For "09:05:00:pm", the colons sit at 2, 5 and 8, giving hour 9, minute 5, second
		/// 0 and "pm", and the result is "09:05:00pm". A missing colon makes IndexOf return -1,
		/// Substring throws, and the catch returns "error".
		/// </summary>
		private string getTimeStr(TextBox tb, CheckBox ck)
		{
			if(ck.Checked)
			{
				string time = tb.Text.Trim();
				string h="";
				string m="";
				string s="";
				string ampm="";

				int indexOfFirst=0;
				int indexOfSecond=0;
				int indexOfThird=0;
				try
				{
					indexOfFirst = time.IndexOf(":",0);
					h = time.Substring(0,indexOfFirst);
					int hint = int.Parse(h);
					// The hour must be 1 to 12 because the value is in 12-hour form with an AM/PM
					// suffix.
					if(hint<1 || hint>12)
					{
						Label1.Visible=true;
						Label1.Text=StringsProvider1.GetString(null,"WARNING2_1");
						return "error";
					}
					indexOfSecond = time.IndexOf(":",indexOfFirst+1);
					m = time.Substring(indexOfFirst+1,indexOfSecond-indexOfFirst-1);
					int mint = int.Parse(m);
					if(mint<0 || mint>59)
					{
						Label1.Visible=true;
						Label1.Text=StringsProvider1.GetString(null,"WARNING2_1");
						return "error";
					}
					indexOfThird=time.IndexOf(":",indexOfSecond+1);
					s = time.Substring(indexOfSecond+1,indexOfThird-indexOfSecond-1);
					int sint = int.Parse(s);
					if(sint<0 || sint>59)
					{
						Label1.Visible=true;
						Label1.Text=StringsProvider1.GetString(null,"WARNING2_1");
						return "error";
					}
					ampm = time.Substring(indexOfThird+1);
					if(!ampm.ToUpper().Equals("AM") && !ampm.ToUpper().Equals("PM"))
					{
						Label1.Visible=true;
						Label1.Text=StringsProvider1.GetString(null,"WARNING2_1");
						return "error";
					}
					int lastColonindex = time.LastIndexOf(":");
					return time.Substring(0,lastColonindex)+time.Substring(lastColonindex+1);
				}
				catch(Exception e)
				{
					Label1.Visible=true;
					Label1.Text=StringsProvider1.GetString(null,"WARNING2_1");
					return "error";
				}
			}
			else
				return "";
		}
		/// <summary>
		/// Returns "error" and shows lb when the text is shorter than 10 characters or does not
		/// parse with en-US rules, assigning a default DateTime to dt. On success dt holds the
		/// parsed date, dots in the text are replaced by slashes, and the normalized text is
		/// written back into the box and returned.
		/// </summary>
		private string getDateString(TextBox dtBox, Label lb, out DateTime dt)
		{
			string date="";
			date = dtBox.Text;
			try
			{
				// Anything under 10 characters is rejected before parsing, so a form with
				// single-digit month or day never reaches Convert.
				if(date.Length<10)
				{
					dt = new DateTime();
					lb.Visible=true;
					return "error";
				}
				CultureInfo provider = new CultureInfo("en-US");
				dt = Convert.ToDateTime(date, provider);
				int dint = dt.Day;
				if(dint<1 || dint>31)
				{
					lb.Visible=true;
					return "error";
				}
				int mint = dt.Month;
				if(mint<1 || mint>12)
				{
					lb.Visible=true;
					return "error";
				}
				int yint = dt.Year;
				if(yint<1)
				{
					lb.Visible=true;
					return "error";
				}
				date = date.Replace(".","/");
				dtBox.Text=date;
				return date;
			}
			catch(Exception e)
			{
				lb.Visible=true;
				dt = new DateTime();
				return "error";
			}
		}
		/// <summary>
		/// Builds an AND group with a start condition (GREATEREQUAL) and an end condition
		/// (SMALLEREQUAL) for range mode. Problems are reported through the labels and by setting
		/// error to 1, in which case the returned group has no conditions.
		/// </summary>
		private QuarComplexFilter getComplexDateRange(ref int error)
		{
			QuarComplexFilter complexFilter1 = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);
			error = 0;
			Label1.Text="";
			warning1.Visible=false;
			warning2.Visible=false;
				// The defaults put start before end, so the ordering check passes when a box
				// starting with "#" skips parsing and leaves its DateTime untouched.
				DateTime temp1 = DateTime.Now;
				DateTime temp2 = DateTime.Now.AddDays(1);
				string sDate1=null,sDate2=null;
				if(dateBox1.Text.StartsWith("#"))
				{
					sDate1=dateBox1.Text;
				}
				else
				{
					sDate1 = getDateString(dateBox1,warning1,out temp1);
				}
				if(dateBox2.Text.StartsWith("#"))
				{
					sDate2=dateBox2.Text;
				}
				else
				{
					sDate2 = getDateString(dateBox2,warning2,out temp2);
				}
				string sTime1 = getTimeStr(TextBox1, CheckBox4);
				string sTime2 = getTimeStr(Textbox3, CheckBox5);
				// Label1 was cleared above, so non-empty text here means getTimeStr also failed.
				// Both date and time being bad gives WARNING2_3; only a date problem gives
				// WARNING2_2.
				if(sDate1.Trim().Length==0 || sDate2.Trim().Length==0 || sDate1.Trim().Equals("error") || sDate2.Trim().Equals("error"))
				{
					Label1.Visible=true;
					if(Label1.Text.Length>0)
						Label1.Text = StringsProvider1.GetString(null,"WARNING2_3");
					else
						Label1.Text = StringsProvider1.GetString(null,"WARNING2_2");
					error = 1;
				}
				else
					if(string.Equals(sDate1,sDate2) && sTime1.Length==0 && sTime2.Length==0)
				{
					Label1.Visible=true;
					Label1.Text=StringsProvider1.GetString(null,"WARNING2_4");
					error = 1;
				}
					else if(temp1.CompareTo(temp2)>0)
				{
					Label1.Visible=true;
					Label1.Text=StringsProvider1.GetString(null,"WARNING2_4");
					error = 1;
				}
				if(error==0)
				{
					warning3.Visible=false;
					warning4.Visible=false;
					if(sTime1.Equals("error"))
					{
						warning3.Visible=true;
						error=1;
					}
					if(sTime2.Equals("error"))
					{
						warning4.Visible=true;
						error=1;
					}
					if(error==0)
					{
						//check to see if dates are equal
						if(temp1.CompareTo(temp2)==0)
						{
							CultureInfo mCulture = new CultureInfo("en-US");
							DateTime time1;
							if(sTime1.Length>0)
							{
								time1= Convert.ToDateTime(sTime1,mCulture);
							}
							else
							{
								time1 = new DateTime();
							}
							DateTime time2;
							if(sTime2.Length>0)
							{
								time2 = Convert.ToDateTime(sTime2,mCulture);
							}
							else
							{
								time2 = new DateTime();
							}
							if(time1.CompareTo(time2)>0)
							{
								Label1.Visible=true;
								Label1.Text=StringsProvider1.GetString(null,"WARNING2_4");
								error=1;
							}								
						}
					}
				}
				if(error==0)
				{
					// A time, when given, turns the condition into ItemDeliveryTime on "date
					// time", otherwise ItemDeliveryDatePart on the date alone; setUIControls reads
					// these back.
					if(sTime1.Trim().Length>0)
					{
						complexFilter1.addCondition(new QuarSimpleFilter("ItemDeliveryTime",FILTEROPERATORS.GREATEREQUAL,sDate1+" "+sTime1));
					}
					else
					{
						complexFilter1.addCondition(new QuarSimpleFilter("ItemDeliveryDatePart",FILTEROPERATORS.GREATEREQUAL,sDate1));
					}
					if(sTime2.Trim().Length>0)
					{
						complexFilter1.addCondition(new QuarSimpleFilter("ItemDeliveryTime",FILTEROPERATORS.SMALLEREQUAL,sDate2+" "+sTime2));
					}
					else
					{
						complexFilter1.addCondition(new QuarSimpleFilter("ItemDeliveryDatePart",FILTEROPERATORS.SMALLEREQUAL,sDate2));
					}
				}
			return complexFilter1;
		}
		/// <summary>
		/// Handles submit. A name is required. Each checked section adds a condition to an AND root
		/// and raises filtersCnt. error becomes 1 for invalid input and 2 while listing empty
		/// keyword fields. The filter is saved only when error is 0 and filtersCnt is above 0.
		/// </summary>
		private void butCreate_Click(object sender, System.EventArgs e)
		{
			generalWarning.Visible=false;
			generalWarning.Text="";
			Label1.Visible=false;
			keywordWarning.Visible=false;
			keywordWarning.Text="";
			Label2.Visible=false;
			Label1.Text="";
			int error=0; 
			int filtersCnt = 0;
			if(txtName.Text.Trim().Length>0)
			{
				QuarComplexFilter rootFilter = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);

				// A source condition is added only when a source is chosen; VSAPI is written only
				// while the direction list is disabled, which is how the source change handler
				// leaves it.
				if(DropDownList1.Visible && DropDownList1.SelectedIndex!=anySourceIndex)
				{
					if(DropDownList1.SelectedIndex==getDropDownList1SourceIndex("VSAPI") && DirectionList.Enabled==false)
					{
						rootFilter.addCondition(new QuarSimpleFilter("ItemSourceClassId",FILTEROPERATORS.EQUAL,"1"));
						modifyPluginList();
					}
					else if(DropDownList1.SelectedIndex==getDropDownList1SourceIndex("Gateway"))
					{
						rootFilter.addCondition(new QuarSimpleFilter("ItemSourceClassId",FILTEROPERATORS.EQUAL,"10"));
					}
					else if(DropDownList1.SelectedIndex==getDropDownList1SourceIndex("Transport"))
					{
						rootFilter.addCondition(new QuarSimpleFilter("ItemSourceClassId",FILTEROPERATORS.EQUAL,"20"));
					}
				}
					// The plugin index read from DropDownList2 is used to index the parallel
					// hidden lists, so an empty or misaligned list throws here; the catch sets
					// error and shows the HTML-encoded message.
					try
					{
				if(CheckBox1.Checked)
				{
					preSelectedIndex = DropDownList2.SelectedIndex;
					System.Diagnostics.Trace.WriteLine("checkBox1 is checked","newFilter");
					System.Diagnostics.Trace.WriteLine("selected index is : "+preSelectedIndex.ToString(),"newFilter");
					System.Diagnostics.Trace.WriteLine("useparent is : "+useParentID.Items[preSelectedIndex],"newFilter");
					System.Diagnostics.Trace.WriteLine("id is : "+IDList.Items[preSelectedIndex],"newFilter");
					// The hidden use-parent flag chooses the parent plugin field over the plugin's
					// own id, and the only checkbox chooses UNIQUE over EQUAL; renderFilter and
					// setUIControls reverse this mapping.
					if(useParentID.Items[preSelectedIndex].Text.Equals("true"))
					{
						if(!onlyCheckBox.Checked)
							rootFilter.addCondition(new QuarSimpleFilter("ThreatParentPlugInId",FILTEROPERATORS.EQUAL,IDList.Items[preSelectedIndex].Text));
						else
							rootFilter.addCondition(new QuarSimpleFilter("ThreatParentPlugInId",FILTEROPERATORS.UNIQUE,IDList.Items[preSelectedIndex].Text));
					}
					else
					{
						if(!onlyCheckBox.Checked)
							rootFilter.addCondition(new QuarSimpleFilter("ThreatPlugInId",FILTEROPERATORS.EQUAL,IDList.Items[preSelectedIndex].Text));
						else
							rootFilter.addCondition(new QuarSimpleFilter("ThreatPlugInId",FILTEROPERATORS.UNIQUE,IDList.Items[preSelectedIndex].Text));
					}
					filtersCnt++;
				}
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("error : "+ex.Message,"newFilter");
						error=1;
						generalWarning.Visible=true;
						generalWarning.Text=HttpUtility.HtmlEncode(ex.Message)+"<br/>";
					}
					// Adds an OR group of three equality conditions on scan direction: the value
					// selected in DirectionList and the values "4" and "5".
					if(Checkbox8.Checked)
					{
						QuarComplexFilter CombinedFilter = new QuarComplexFilter(EXPRESSIONOPERATORS.OR);
						CombinedFilter.addCondition(new QuarSimpleFilter(MEC.ItemSchema.PROPNAME_ItemScanDirection , FILTEROPERATORS.EQUAL , DirectionList.SelectedValue.ToString()));
						CombinedFilter.addCondition(new QuarSimpleFilter(MEC.ItemSchema.PROPNAME_ItemScanDirection , FILTEROPERATORS.EQUAL , "4"));
						CombinedFilter.addCondition(new QuarSimpleFilter(MEC.ItemSchema.PROPNAME_ItemScanDirection , FILTEROPERATORS.EQUAL , "5"));
						rootFilter.addCondition(CombinedFilter);
						filtersCnt++;
					}
					// Dates are checked only if nothing has failed yet. Single-date mode adds one
					// EQUAL condition; range mode adds the group from getComplexDateRange.
					if(CheckBox2.Checked && error==0)
					{
						if(!HiddenDayView.Checked)
						{
							string date1 = null,time1=null;
							DateTime temp;
							// Text starting with "#" skips date parsing and is used as typed.
							if(dateBox1.Text.StartsWith("#"))
							{
								date1=dateBox1.Text;
								time1=getTimeStr(TextBox1, CheckBox4);
							}
							else
							{
								date1 = getDateString(dateBox1,warning1,out temp);
								time1=getTimeStr(TextBox1, CheckBox4);
							}
							if(date1.Trim().Length>0 && !date1.Trim().Equals("error"))
							{
								warning1.Visible=false;
								if(!time1.Equals("error") && time1.Length>0)
								{
									warning3.Visible=false;
									rootFilter.addCondition(new QuarSimpleFilter( "ItemDeliveryTime" , FILTEROPERATORS.EQUAL , date1+" "+time1));
								}
								else if(time1.Length==0)
								{
									warning3.Visible=false;
									rootFilter.addCondition(new QuarSimpleFilter( "ItemDeliveryDatePart" , FILTEROPERATORS.EQUAL , date1));
								}
								else
								{
									error=1;
									warning3.Visible=true;
								}
							}
							else if (date1.Trim().Equals("error"))
							{
								// A bad date with a valid time shows WARNING2_2, and a bad date
								// with a bad time shows WARNING2_3.
								if(!time1.Trim().Equals("error"))
								{
									warning1.Visible=true;
									Label1.Visible=true;
									Label1.Text=StringsProvider1.GetString(null,"WARNING2_2");
									error=1;
								}
								else
								{
									warning1.Visible=true;
									Label1.Visible=true;
									Label1.Text=StringsProvider1.GetString(null,"WARNING2_3");
									error=1;
								}
							}
							else
							{
								warning1.Visible=true;
								Label1.Visible=true;
								Label1.Text=StringsProvider1.GetString(null,"WARNING2_1");
								error=1;
							}
						}
						else
						{
							rootFilter.addCondition(getComplexDateRange(ref error));
						}
						filtersCnt++;
				}

				// Collects the names of checked but empty keyword fields; each later empty field
				// is put in front with a comma. With recipient and sender both empty, the text
				// becomes the Warning2_16 string, ", ", then the Warning2_17 string and the
				// WarningFields string.
				string keywrder="";
				if(Checkbox7.Checked)
				{
					if(txtbxRecipient.Text.Trim().Length>0)
					{
						// Recipients are split on ";". More than one part gives an OR group of
						// CONTAINS conditions that skips blank parts, so "a;b" yields two. A
						// single part gives one CONTAINS condition on the trimmed text.
						string []tempRes = txtbxRecipient.Text.Split(new char[]{';'});
						int i=0;
						if(tempRes.Length>1)
						{
							QuarComplexFilter opFilter = new QuarComplexFilter(EXPRESSIONOPERATORS.OR);
							for(i=0; i<tempRes.Length; ++i)
							{
								if(tempRes[i].Trim().Length>0)
								opFilter.addCondition(new QuarSimpleFilter("ItemDisplayDstAddr" , FILTEROPERATORS.CONTAINS , tempRes[i].Trim()));
							}
							rootFilter.addCondition(opFilter);
						}
						else
						{
							rootFilter.addCondition(new QuarSimpleFilter("ItemDisplayDstAddr" , FILTEROPERATORS.CONTAINS , txtbxRecipient.Text.Trim()));
						}
						filtersCnt++;
					}
					else
					{
						error=2;
						keywordWarning.Visible=true;
						keywrder=StringsProvider1.GetString(null,"Warning2_17")+" "+StringsProvider1.GetString(null,"WarningFields");
					}
					filtersCnt++;
				}
				if(Checkbox6.Checked)
				{
					if(txtbxSender.Text.Trim().Length>0)
					{
						rootFilter.addCondition(new QuarSimpleFilter("ItemDisplaySrcAddr" , FILTEROPERATORS.CONTAINS , txtbxSender.Text.Trim()));
						filtersCnt++;
					}
					else
						if(error==2)
					{
						keywrder = StringsProvider1.GetString(null,"Warning2_16") +", "+keywrder;
					}						
					else
					{
						error=2;
						keywordWarning.Visible=true;
						keywrder=StringsProvider1.GetString(null,"Warning2_16")+" "+StringsProvider1.GetString(null,"WarningFields");
					}

					filtersCnt++;
				}
				if(chkSubject.Checked)
				{
					if(txtbxSubject.Text.Trim().Length>0)
					{
						rootFilter.addCondition(new QuarSimpleFilter("ItemSubject" , FILTEROPERATORS.CONTAINS , txtbxSubject.Text.Trim()));
						filtersCnt++;
					}
					else
						if(error==2)
					{
						keywrder = StringsProvider1.GetString(null,"Warning2_18")+", "+keywrder;
					}
					else
					{
						error=2;
						keywordWarning.Visible=true;
						keywrder=StringsProvider1.GetString(null,"Warning2_18")+" "+StringsProvider1.GetString(null,"WarningFields");
					}

					
					filtersCnt++;
				}
				// Threat detail text is matched with CONTAINS, and an empty box adds its name to
				// the keyword warning like the fields above.
				if(CheckBox3.Checked)
				{
					if(TextBox2.Text.Trim().Length>0)
						rootFilter.addCondition(new QuarSimpleFilter("ThreatDetail" , FILTEROPERATORS.CONTAINS , TextBox2.Text.Trim()));
					else
						if(error==2)
					{
						keywrder=StringsProvider1.GetString(null,"Warning2_15")+", "+keywrder;
					}						
					else
					{
						error=1;
						keywordWarning.Visible=true;
						keywrder=StringsProvider1.GetString(null,"Warning2_15")+" "+StringsProvider1.GetString(null,"WarningFields");
					}

					filtersCnt++;
				}
				// Appended to the label text cleared at the start of the handler.
				keywordWarning.Text+=" "+keywrder;
				bool autoPurge=false;
				int ttl=0;
				// Auto-purge needs a whole number above 0. Zero, a negative number or unparsable
				// text shows ttlWarningInvalid, and an empty box shows ttlWarningEmpty. When
				// unchecked, ttl stays 0 and auto-purge stays off.
				if(enablePurging.Checked)
				{
					if(purgeTTLValue.Text.Trim().Length>0)
					{
						try
						{
							ttl=int.Parse(purgeTTLValue.Text.Trim());
							if(ttl>0)
							{
								autoPurge=true;
								purgeWarning.Visible=false;
							}
							else
							{
								error=1;
								purgeWarning.Visible=true;
								purgeWarning.Text=StringsProvider1.GetString(null,"ttlWarningInvalid");
							}
						}
						catch(Exception ex)
						{
							error = 1;
							purgeWarning.Visible=true;
							purgeWarning.Text=StringsProvider1.GetString(null,"ttlWarningInvalid");
						}
					}
					else
					{
						error=1;
						purgeWarning.Visible=true;
						purgeWarning.Text=StringsProvider1.GetString(null,"ttlWarningEmpty");
					}
				}
				if(error==0 && filtersCnt >0)
				{
					remotingURI = base.Host.GetParameter("RemotingURI");
					Type serverType = typeof(IQuarantineStore);
					QSSserverClass = (IQuarantineStore)Activator.GetObject(serverType, remotingURI);
					IQuarFilterDef fDef1 = null;
					IQuarFilterManager manager = QSSserverClass.getQuarFilterManager();
					// Edit mode is chosen by the query value editornew=edit. The definition named
					// by folderID is loaded, purged and its cached pages cleared, then overwritten
					// with the new conditions. If an exception occurs before the definition was
					// loaded, the message is shown and nothing is saved; otherwise saving
					// continues with the loaded definition.
					if(Request.QueryString["editornew"]!=null && Request.QueryString["editornew"].Equals("edit"))
					{
						try
						{
							manager.loadFilterDef(Request.QueryString["folderID"],out fDef1);
							manager.purgeFilterDef(Request.QueryString["folderID"]);
							clearCacheOfOldPage(Request.QueryString["folderID"]);
							rootFilter.SaveToFilterDef(fDef1);
						}
						catch(Exception ex)
						{
							System.Diagnostics.Trace.WriteLine("Error calling RSS remote plugin. ::>> "+ex.Message,"newFilter");
							if(fDef1==null)
							{
								generalWarning.Visible=true;
								generalWarning.Text=HttpUtility.HtmlEncode(ex.Message)+"<br/>";
								return;
							}
						}
					}
					else
					{

						// A new definition gets RSS defaults: feed off, 100 items, update interval
						// 10, and a privacy GUID turned on with a fresh value.
						manager.createFilterDef(out fDef1);
						rootFilter.SaveToFilterDef(fDef1);
						System.Diagnostics.Trace.WriteLine("Filter Def String  >>"+fDef1.FilterDefString,"newFilter");
						fDef1.RssFeedEnabled=false;
						fDef1.RssFeedMaxItems=100;
						fDef1.RssFeedUpdateInterval=10;
						fDef1.RssPrivacyGuidEnabled=true;
						fDef1.RssPrivacyGuid=Guid.NewGuid().ToString().Replace("{","").Replace("}","");
					}
					// Purge settings and display name are set in both new and edit modes before
					// the single save call.
					fDef1.AutoPurgeInterval=ttl;
					fDef1.AutoPurgeEnabled=autoPurge;
					fDef1.FilterDisplayName  = txtName.Text.Trim();
					manager.saveFilterDef(fDef1);
					// Adds a navigation node for the current user that links to quarantine.aspx
					// with the saved filter id.
					base.Host.AddUserNode(fDef1.FilterDisplayName, "quarantine.aspx?folderID=" + fDef1.FilterId, Context.User.Identity.Name);

					// In edit mode the RSS remote object at RemotingURIRSS is asked to refresh its
					// OPML.
					if(Request.QueryString["editornew"]!=null && Request.QueryString["editornew"].Equals("edit"))
					{
						System.Diagnostics.Trace.WriteLine("Calling update function on RSS Remote plugin.","newFilter");
						string remoteURI = base.Host.GetParameter("RemotingURIRSS");
						System.Diagnostics.Trace.WriteLine("Using URI :: "+remoteURI,"newFilter");
						Type child = typeof(MEC.RSSRemotePlugin.RSSRemotePlugin);
						MEC.RSSRemotePlugin.RSSRemotePlugin remoteObj = (MEC.RSSRemotePlugin.RSSRemotePlugin)Activator.GetObject(child, remoteURI);
						remoteObj.RefreshOPML();
					}
					// The raw URL is cut just after ".aspx" to drop any query string, then cut
					// before "/newfilter.aspx" (case-sensitive) to get its folder, and
					// "/qsubroot.aspx" is appended. JavaScriptStringEncode escapes the result so
					// it fits inside the script's single-quoted literal.
					string url = Request.RawUrl;
					url = url.Substring(0,url.LastIndexOf(".aspx")+5);
					string parentUrl = url.Substring(0,url.LastIndexOf("/newfilter.aspx"));
					string ms = String.Format(OpenNewFilterScript,HttpUtility.JavaScriptStringEncode(parentUrl+"/qsubroot.aspx"));
					this.Page.RegisterClientScriptBlock("NewFilterNavigation",ms);
				}
				else if(filtersCnt==0)
				{
					generalWarning.Visible=true;
					generalWarning.Text = StringsProvider1.GetString(null,"selectFilters")+"<br/>";
				}
		}
		else
		{
			// An empty or all-space name stops processing before any filter is built.
			Label2.Visible=true;
			Label2.Text=StringsProvider1.GetString(null,"Warning1_1");
		}

	}
		/// <summary>
		/// Marks as fired every cached QuarantineCacheDependency whose key contains "_" + folderID
		/// + "_". The underscores stop folder 1 from matching a key holding "_12_". The loop runs
		/// as many times as the count read first. A failure on one entry, such as a value of
		/// another type, is ignored; any other failure returns false.
		/// </summary>
		private bool clearCacheOfOldPage(string folderID)
		{
			System.Diagnostics.Trace.WriteLine("Removing any cached items for : "+folderID+"...","newFilter");
			try
			{
				IEnumerator enume = this.Cache.GetEnumerator();
				int cacheCnt = this.Cache.Count;
				int i =0;
				string key="";
				System.Diagnostics.Trace.WriteLine("There are "+cacheCnt.ToString()+" items in cache.","newFilter");
				for(i =0; i<cacheCnt;++i)
				{
					enume.MoveNext();
					key=((System.Collections.DictionaryEntry)enume.Current).Key.ToString();
					if(key.IndexOf("_"+folderID+"_")!=-1)
					{
						System.Diagnostics.Trace.WriteLine("Trying to remove ::"+key,"newFilter");
						try
						{
							QuarantineCacheDependency cacheDependency=(QuarantineCacheDependency)this.Cache[key];
							cacheDependency.eventFired = true;
							this.Cache[key] = cacheDependency;
						}
						catch(Exception ex)
						{
						}
					}
				}
			}
			catch(Exception ex)
			{
				return false;
			}
			return true;
		}
    public void popUpCalendar(int sender) {
		}

		private void ImageButton1_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			popUpCalendar(1);
		}

		private void ImageButton2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			popUpCalendar(2);
		}

		/// <summary>
		/// Switches to range view; setUIControls also calls it when it meets a second date
		/// condition.
		/// </summary>
		private void Button1_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Setting dateEvent to true.","newFilter");
			dateEvent = true;
			HiddenDayView.Checked=true;
			renderDateBoxes();
		}
		/// <summary>
		/// Switches back to single-date view.
		/// </summary>
		private void Button2_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Setting dateEvent to true.","newFilter");
			dateEvent = true;
			HiddenDayView.Checked=false;
			renderDateBoxes();
		}
		/// <summary>
		/// Removes every plugin whose store flag is not "true" from all five parallel lists. The
		/// flags are copied first because removing items shifts the lists. j is the current
		/// position in the shrinking lists: with flags true, false, true, the first item is kept (j
		/// becomes 1), the second is removed at 1, and the third, now at 1, is kept. The old
		/// selection is restored if that item survived.
		/// </summary>
		private void modifyPluginList()
		{
			ListItem savedItem = DropDownList2.SelectedItem;
			System.Diagnostics.Trace.WriteLine("Modifying List.","newFilter");
			System.Diagnostics.Trace.WriteLine("Current Selected Index is "+DropDownList2.SelectedIndex,"newFilter");
			ArrayList temp = new ArrayList();
			int i =0;
			for(i=0; i<infoStoreList.Items.Count; i++)
				temp.Add(infoStoreList.Items[i].Text);
			int j = 0;
			for(i=0; i<temp.Count; i++)
			{
				if(!temp[i].Equals("true"))
				{
					IDList.Items.RemoveAt(j);
					DropDownList2.Items.RemoveAt(j);
					useParentID.Items.RemoveAt(j);
					parentIDList.Items.RemoveAt(j);
					infoStoreList.Items.RemoveAt(j);
				}
				else
				{
					j++;
				}
			}
			if(savedItem !=null && DropDownList2.Items.IndexOf(savedItem)!=-1)
			{
				DropDownList2.SelectedIndex=DropDownList2.Items.IndexOf(savedItem);
				System.Diagnostics.Trace.WriteLine("New Selected Index is "+DropDownList2.SelectedIndex,"newFilter");
			}
		}
		/// <summary>
		/// Reloads the plugin lists from the configuration service and clears the plugin choice.
		/// VSAPI or no source disables the direction controls, and VSAPI also trims the plugin
		/// list. Gateway enables the direction controls, and Transport disables them.
		/// </summary>
		private void DropDownList1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			managePluginList();
			CheckBox1.Checked=false;
			onlyCheckBox.Checked=false;
			if(DropDownList1.SelectedIndex==getDropDownList1SourceIndex("VSAPI") || DropDownList1.SelectedIndex==anySourceIndex)
			{
					DirectionList.Enabled=false;
					Checkbox8.Enabled=false;
					Checkbox8.Checked=false;
				if(DropDownList1.SelectedIndex!=anySourceIndex)
					if(DropDownList1.SelectedIndex==getDropDownList1SourceIndex("VSAPI"))
				{
					modifyPluginList();
				}
			}
			else if(DropDownList1.SelectedIndex==getDropDownList1SourceIndex("Gateway") || DropDownList1.SelectedIndex==anySourceIndex)
			{
				DirectionList.Enabled=true;
				Checkbox8.Enabled=true;
			}
			else if(DropDownList1.SelectedIndex==getDropDownList1SourceIndex("Transport") && DropDownList1.SelectedIndex!=anySourceIndex)
			{
				DirectionList.Enabled=false;
				Checkbox8.Enabled=false;
				Checkbox8.Checked=false;
			}
		}

		public override string PageTitle
		{
			get
			{
				return "Contoso MailSecurity [New Search Folder]";
			}
		}

		protected DropDownList DropDownList1;
		protected DropDownList DropDownList2;
		protected TextBox H;
		protected TextBox M;
		protected TextBox S;
		protected DropDownList Dropdownlist3;
		/// <summary>
		/// Hidden list of plugin ids aligned by index with DropDownList2.
		/// </summary>
		protected DropDownList IDList;
		protected Label Label2;
		protected Label txtSelect;
		protected Label txtModule;
		protected Label txtDate;
		protected Label txtTime;
		protected Label txtM;
		protected Label txtS;
		protected CheckBox CheckBox1;
		protected CheckBox CheckBox2;
		protected TextBox txtName;
		protected Button Button1;
		protected ImageButton ImageButton2;
		protected Button Button2;
		protected TextBox dateBox1;
		protected TextBox dateBox2;
		protected Label txtDayTo;
		protected Label txtDay;
		protected Label txtHTO;
		protected Label txtH;
		protected Label txtMTO;
		protected Label txtSTO;
		protected TextBox HTO;
		protected TextBox MTO;
		protected TextBox STO;
		protected DropDownList Dropdownlist4;
		protected Label txtTimeTo;
		protected HyperLink HyperLink1;
		protected HyperLink HyperLink2;
		protected TextBox Textbox3;
		protected Image imgSep1;
		protected Image imgSep2;
		protected Image img3;
		protected Image img4;
		protected Image img5;
		protected Image img6;
		protected CheckBox CheckBox3;
		protected Label txtReport;
		protected TextBox TextBox2;
		protected Button butCreate;
		/// <summary>
		/// Its checked state is the single-date versus range mode flag read by renderDateBoxes and
		/// the submit handler.
		/// </summary>
		protected CheckBox HiddenDayView;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected Label txtTimeFrom;
		protected Label txtTimeTo2;
		protected CheckBox CheckBox4;
		protected CheckBox CheckBox5;
		protected TextBox TextBox1;
		protected Image img1;
		protected Image img2;
		protected Label warning1;
		protected Label warning2;
		protected Label warning3;
		protected Label warning4;
		protected Label Label1;
		protected Label txtFilterName;
		protected CheckBox Checkbox6;
		protected Label txtSender;
		protected TextBox txtbxSender;
		protected CheckBox Checkbox7;
		protected Label txtRecipient;
		protected Label txtDirection;
		protected CheckBox Checkbox8;
		protected DropDownList DirectionList;

}
}
