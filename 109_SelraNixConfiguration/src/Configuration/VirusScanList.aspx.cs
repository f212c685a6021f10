/*
 * Lists the installed virus-scanning engines in priority order with image, name and status, and
 * lets the administrator enable, disable, reorder or open one. EnumVSRules reads the plugin list
 * rule, sorts its entries by index and reads each engine rule into myDT; postback handlers find
 * engines by row number in myDT, so it must run before they do. MoveUp and MoveDown swap indexes
 * in the held vserules list and write the plugin rule back, while EnableRule and DisableRule
 * change one engine rule. PreRender closes the plugin rule and its value list, so EnumVSRules must
 * have run on every request that reaches it.
 */
namespace Configuration
{
	using System;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data;
	using LANDETRO.Common.Web.FEViews;

	using LANDETRO.Common.Web.Localization;	
	using MEC.ConfigurationServices;
	using System.Collections;

   using SelraNix.ML.Configuration;
   using SelraNix.Quarantine;

	public class VirusscanList : BaseView
	{
      protected ItemListView ItemListView1;
      /// <summary>
      /// The list control that this page fills, binds and reads commands from.
      /// </summary>
      protected ItemListView control;
      protected Button BTN_Properties;
      public ConfigurationService m_cs;
      public RemotingHelper serverClass;
      public Type serverType;
      /// <summary>
      /// Rebuilt by each EnumVSRules call as "index;ruleid" strings, so sorting it orders the
      /// engines.
      /// </summary>
      private ArrayList priorityList;
      protected Label SuffixContainer;
      protected Label PrefixContainer;
      protected HtmlInputHidden __EVENTTARGET;
      protected HtmlInputHidden __EVENTARGUMENT;
      protected Button BTN_Enable;
      protected Button BTN_Disable;

		private void Page_Load(object sender, System.EventArgs e)
		{
         // The prefix and suffix HTML frame the page's content with a titled window.
         qSubRoot obj=new qSubRoot();
PrefixContainer.Text=obj.getTopContainer(this.Page,"Virus Scanning","Virus Scanning Engines","~/Img/vsenginewindow.gif","~/Img/tabLeftOn.gif","~/Img/tabMiddleOn.gif","~/Img/tabRightOn.gif","~/Img/tabRightOnBack.gif","575","500");
SuffixContainer.Text=obj.getLowContainer();
         serverType = typeof(ConfigurationService);
			m_cs = (ConfigurationService)Activator.GetObject(serverType, Host.GetParameter("RemotingURI"));
         control.setTrailingColumns(2);
         // A first request builds rows with styles and binds; a postback rebuilds without styles
         // first, so the event handlers can index myDT and the move methods can change vserules.
         if (!Page.IsPostBack)
            {
            EnumVSRules(true);
            BindList();
            }
         else
            {
            EnumVSRules(false);
            // __EVENTTARGET holds the ID of the control that posted back. For move links the
            // number after "__ctl" minus 3 is the row. Example: "moveUp__ctl5" gives "5", so row 2
            // moves.
            if (Request.Params["__EVENTTARGET"]!=null)
               {
               string strSource = Request.Params["__EVENTTARGET"].ToString();
               if (strSource.StartsWith("moveUp"))
                  {
                  string strPriority = strSource.Substring(strSource.IndexOf("__ctl") + 5);
                  MoveUp(myDT.Rows[int.Parse(strPriority)-3].ItemArray.GetValue(1).ToString());

                  }
               if(Request.Params["__EVENTTARGET"].ToString().StartsWith("moveDown"))
                  {
                  string strPriority = strSource.Substring(strSource.IndexOf("__ctl") + 5);
                  MoveDown(myDT.Rows[int.Parse(strPriority)-3].ItemArray.GetValue(1).ToString());
                  }
               // Rebuilt with styles after any postback with an event target, so a move shows the
               // new order at once.
               EnumVSRules(true);
               BindList();
               }
            }
		}

      private string GetImage(string recordid)
         {
         // Uses the text after the last "/" of the record ID; "<Virus Scan>" arrives HTML-encoded
         // because EnumVSRules encodes it first. IDs with no case get the same image as "avx".
         switch(recordid.Substring(recordid.LastIndexOf("/")+1))
            {
            case "KASPERSKY":
               return @"<img src=""" + Page.ResolveUrl(@"~/Img/kaspersky.gif") + @""">";
            case "&lt;Virus Scan&gt;":
               return @"<img src=""" + Page.ResolveUrl(@"~/Img/norman.gif") + @""">";
            case "McAfee":
               return @"<img src=""" + Page.ResolveUrl(@"~/Img/mcafee1.gif") + @""">";
            case "avx":
               return @"<img src=""" + Page.ResolveUrl(@"~/Img/bitdefender.gif") + @""">";
            default:
               return @"<img src=""" + Page.ResolveUrl(@"~/Img/bitdefender.gif") + @""">"; 
            }
         }
         
      /// <summary>
      /// Kept as fields so MoveUp and MoveDown can change the list read by EnumVSRules in the same
      /// request; closed in PreRender.
      /// </summary>
      IRule vseplugins;
      IRuleValueList vserules;
      DataTable myDT;
      /// <summary>
      /// Builds one row per engine: image HTML, encoded record ID, display name, last record ID
      /// segment, status text and list position.
      /// </summary>
      private void EnumVSRules(Boolean updateRowStyle)
         {
         myDT = new DataTable("Rules");
         myDT.Columns.Add("Image");
         myDT.Columns.Add("RuleString");
         myDT.Columns.Add("Rule");
         myDT.Columns.Add("ID");
         myDT.Columns.Add("Status");
         myDT.Columns.Add("Priority");
         CloseVSRules();
         vseplugins = m_cs.Read(@"Rule://vse_plugins/plugins");
         vserules = vseplugins.GetValueEx("VSE_PLUGIN");
         int count=vserules.Count;
         priorityList = new ArrayList();
         String item;
         int priority;
         for (int i=0; i<vserules.Count; i++)
            {
            item=((object)vserules.GetValue("PLUGINRULEID",i)).ToString();
            priority=Convert.ToInt32(vserules.GetValue("PLUGININDEX", i));
            priorityList.Add(priority.ToString("D10") + ";" + item);
            }
         // The index is padded, so sorting the combined strings orders the rows by its value and then by rule ID.
         priorityList.Sort();
         for (int i=0; i<priorityList.Count; i++)
            {
            // The text after ";" is the plugin's rule ID, read directly as a rule path.
            IRule vserule = m_cs.Read(priorityList[i].ToString().Split(';')[1]);
            // The record ID is HTML-encoded for display; EnableRule, DisableRule and the move
            // methods decode it back.
            string recordid = ((object)vserule.GetValue("RECORDID")).ToString().Replace("<","&lt;").Replace(">","&gt;");
            bool enabled = Convert.ToBoolean(vserule.GetValue("ENABLERULE"));
            String enablestr="";
            if (enabled)
               enablestr="Enabled";
            else
               enablestr="<b>Disabled</b>";
            
                  // The Priority column gets the row position i, not the stored plugin index.
                  myDT.LoadDataRow(new object[]{
                     GetImage(recordid) + "&nbsp;",
                     recordid,
                     ((object)vserule.GetValue("DISPLAYNAME")).ToString(),
                     recordid.Substring(recordid.LastIndexOf("/")+1),
                     enablestr,
                     i}, true);
                  // The style index matches the row just added, since rows are appended in order.
                  if (updateRowStyle)
                  {
                  if (!enabled)
                     control.setRowStyle(myDT.Rows.Count-1, "itemDisabledDeq", "", "");
                  else
                     control.setRowStyle(myDT.Rows.Count-1, "item", "", "");
                  }
            vserule.Close();
            }
         control.setViewMode(false, true, true, false);
         control.setClearSelections(true);
         control.setLeftClickEvent(true);
         
         }
      private void CloseVSRules()
         {
         if (vseplugins != null)
            vseplugins.Close();
         if (vserules != null)
            vserules.Close();
         vseplugins = null;
         vserules = null;
         }
      private void BindList()
         {
         control.DataSource = myDT;
			control.DataBind();
         }
		public override string ContextMetaData
			{
			get
				{
				string stylesheetURL = Page.ResolveUrl(Host.GetParameter("stylesheet")); 
				string TabStripURL = Page.ResolveUrl(@"~/Themes/WindowsXPSingle/Styles/TabStrip.css");
				
				string retValue = 
					"<LINK href='" + stylesheetURL + "' type=\"text/css\" rel=\"stylesheet\"> " +
					@"<link rel=""stylesheet"" type=""text/css"" href=""" + TabStripURL + @""">" ;
				
				return retValue;
				}
			}

		
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
			{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
			{
         this.BTN_Enable.Click += new System.EventHandler(this.BTN_Enable_Click);
         this.BTN_Disable.Click += new System.EventHandler(this.BTN_Disable_Click);
         this.BTN_Properties.Click += new System.EventHandler(this.BTN_Properties_Click);
         this.control.ItemPage+= new EventHandler(DataGrid1_ItemPage);
         this.control.ContextClick+= new EventHandler(DataGrid1_ContextClick);
         this.Load += this.Page_Load;
         this.PreRender += new System.EventHandler(this.VirusscanList_PreRender);
			}
		#endregion
		
      /// <summary>
      /// Rebuilds the list, then reads the item command as a row number with the same offset of 3;
      /// example "4" selects row 1. The encoded "&lt;Virus Scan&gt;" ID becomes "virusscan", which
      /// the settings page maps back.
      /// </summary>
      private void DataGrid1_ItemPage(object sender, EventArgs e)
         {
         
         EnumVSRules(true);
            string x=control.getItemCommand();
            string recordid=myDT.Rows[int.Parse(x)-3].ItemArray.GetValue(3).ToString();
              if (recordid=="&lt;Virus Scan&gt;")
                 recordid="virusscan";
              string RedirectUrl=Host.GetOriginalPath();
              RedirectUrl=RedirectUrl.Replace("virusscanlist","virusscan");
              CloseVSRules();
              Page.Response.Redirect(RedirectUrl + "?engine=" + recordid);
         }

      /// <summary>
      /// The context command holds the row in the characters from the third up to the first
      /// underscore and the menu item after "_i"; example "ab2_i6" opens row 2's settings. Item 0
      /// enables and 1 disables that row; 3 enables the selected rows and moves the row up; 4
      /// disables the selected rows and moves it down.
      /// </summary>
      private void DataGrid1_ContextClick(object sender, EventArgs e)
         {
         EnumVSRules(false);
         string x=control.getContextCommand();
         string strx=x.Substring(2,x.IndexOf("_")-2);
         string stry=x.Substring(x.IndexOf("_i")+2);
         int y=int.Parse(stry);
         string recordid=myDT.Rows[int.Parse(strx)].ItemArray.GetValue(3).ToString();
         if (recordid=="&lt;Virus Scan&gt;")
            recordid="virusscan";
         if (y==0)
            EnableRule(myDT.Rows[int.Parse(strx)].ItemArray.GetValue(1).ToString());
         if (y==1)
            DisableRule(myDT.Rows[int.Parse(strx)].ItemArray.GetValue(1).ToString());
         if (y==3)
            {
            // Each entry marked "1" selects the myDT row at the same position.
            ArrayList list=control.getSelectedItems();
            for (int i=0; i<list.Count; i++)
               {
               if (list[i].ToString().Equals("1"))
                  EnableRule(myDT.Rows[i].ItemArray.GetValue(1).ToString());
               }
            }
         if (y==4)
            {
            ArrayList list=control.getSelectedItems();
            for (int i=0; i<list.Count; i++)
               {
               if (list[i].ToString().Equals("1"))
                  DisableRule(myDT.Rows[i].ItemArray.GetValue(1).ToString());
               }
            }
         if (y==6)
            {
            string RedirectUrl=Host.GetOriginalPath();
            RedirectUrl=RedirectUrl.Replace("virusscanlist","virusscan");
            CloseVSRules();
            Page.Response.Redirect(RedirectUrl + "?engine=" + recordid);
            }
         if (y==3)
            MoveUp(myDT.Rows[int.Parse(strx)].ItemArray.GetValue(1).ToString());
         if (y==4)
            MoveDown(myDT.Rows[int.Parse(strx)].ItemArray.GetValue(1).ToString());
         // Rebuilt with styles so the list shows the changed status and order.
         EnumVSRules(true);
         BindList();
         }
      /// <summary>
      /// Finds the engine's entry, then the entry whose index is one less, and swaps the two.
      /// Example: with indexes 0, 1 and 2, the engine at 2 gets 1 and the one at 1 gets 2. At the
      /// top no partner exists, and the plugin rule is written unchanged.
      /// </summary>
      private void MoveUp(string rule)
         {
            bool stop = false;
            for (int i= 0; i<vserules.Count; i++)
               {
               if (rule.Replace("&lt;","<").Replace("&gt;",">")==((object)vserules.GetValue("PLUGINRULEID", i)).ToString())
                  {
                  int index=Convert.ToInt32(vserules.GetValue("PLUGININDEX",i));
                  for (int y=0; y<vserules.Count; y++)
                     {
                     if (Convert.ToInt32(vserules.GetValue("PLUGININDEX",y))==index-1)
                        {
                        vserules.SetValue("PLUGININDEX", i, index-1);
                        vserules.SetValue("PLUGININDEX", y, index);
                        stop = true;
                        break;
                        }
                     }
                  }
               if (stop) break;
               }
            
         vseplugins.SetValueEx("VSE_PLUGIN", vserules);
         m_cs.Write(vseplugins, false);
         }
      /// <summary>
      /// Mirror of MoveUp: swaps with the entry whose index is one more, and rewrites the plugin
      /// rule even when the engine is already last.
      /// </summary>
      private void MoveDown(string rule)
         {
            bool stop = false;
            for (int i= 0; i<vserules.Count; i++)
               {
               if (rule.Replace("&lt;","<").Replace("&gt;",">")==((object)vserules.GetValue("PLUGINRULEID", i)).ToString())
                  {
                  int index=Convert.ToInt32(vserules.GetValue("PLUGININDEX",i));
                  for (int y=0; y<vserules.Count; y++)
                     {
                     if (Convert.ToInt32(vserules.GetValue("PLUGININDEX",y))==index+1)
                        {
                        vserules.SetValue("PLUGININDEX", i, index+1);
                        vserules.SetValue("PLUGININDEX", y, index);
                        stop = true;
                        break;
                        }
                     }
                  }
               if (stop) break;
               }
            
         vseplugins.SetValueEx("VSE_PLUGIN", vserules);
         m_cs.Write(vseplugins, false);
         }
      private void BTN_Properties_Click(object sender, System.EventArgs e)
         {
         // No engine parameter is added, so the settings page takes its engine from the
         // ScanEngineID host parameter.
         string RedirectUrl=Host.GetOriginalPath();
         RedirectUrl=RedirectUrl.Replace("virusscanlist","virusscan");
         CloseVSRules();
         Page.Response.Redirect(RedirectUrl);
         }
      private void EnableRule(string rule)
         {
         IRule oRule;
         // The record ID is decoded from its HTML-encoded form back to the real rule path.
         oRule=m_cs.Read(rule.Replace("&lt;","<").Replace("&gt;",">"));
         oRule.SetValue("ENABLERULE", true);
         m_cs.Write(oRule, false);
         oRule.Close();
         }
      private void DisableRule(string rule)
         {
         IRule oRule;
         oRule=m_cs.Read(rule.Replace("&lt;","<").Replace("&gt;",">"));
         oRule.SetValue("ENABLERULE", false);
         m_cs.Write(oRule, false);
         oRule.Close();
         }
         
      private void VirusscanList_PreRender(object sender, System.EventArgs e)
         {
         // Redirects end the request earlier, so this only runs on requests that render.
         vseplugins.Close();
         vserules.Close();
         }
      private void BTN_Enable_Click(object sender, System.EventArgs e)
         {
         // Rebuilds myDT without styles so the selection positions map to rows.
         EnumVSRules(false);
         ArrayList list=control.getSelectedItems();
         for (int i=0; i<list.Count; i++)
            {
            if (list[i].ToString().Equals("1"))
               EnableRule(myDT.Rows[i].ItemArray.GetValue(1).ToString());
            }
         // Redirecting to the same path reloads the list with fresh state instead of rebinding
         // here.
         CloseVSRules();
         Page.Response.Redirect(Host.GetOriginalPath());
         }
      private void BTN_Disable_Click(object sender, System.EventArgs e)
         {
         EnumVSRules(false);
         ArrayList list=control.getSelectedItems();
         for (int i=0; i<list.Count; i++)
            {
            if (list[i].ToString().Equals("1"))
               DisableRule(myDT.Rows[i].ItemArray.GetValue(1).ToString());
            }
         // Same reload as after enabling, so the list shows the new status.
         CloseVSRules();
         Page.Response.Redirect(Host.GetOriginalPath());
         }
      }
}
