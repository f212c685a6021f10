/*
 * Shows the attachment-checking rules from the remote configuration service as a list ordered by
 * priority, and applies the administrator's actions to them. Every request rebuilds a DataTable
 * through EnumACRules. Each handler finds a rule's record ID by its row position in that table, so
 * the table must be rebuilt before any index is used. Moving a rule swaps the priority values of
 * two neighbouring rules, and a deletion shifts every higher priority down by one to close the
 * gap. Button actions end with a redirect to this same page, while list and context actions
 * re-enumerate and rebind in place.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MEC.ConfigurationServices.Base;
using MEC.ConfigurationServices;
using SelraNix.ML.Configuration;
using SelraNix.Quarantine;
using LANDETRO.Common.Web.FEViews;
using System.Security.Principal;


namespace Configuration
{
	/// <summary>
	///		Summary description for AttachmentCheckingList2.
	/// </summary>
	public class AttachmentCheckingList2 :  BaseView
	{

		/// <summary>
		/// Proxy to the remote configuration service, obtained afresh on each Page_Load; every
		/// read, write, enumeration and delete on this page goes through it.
		/// </summary>
		public 	ConfigurationService m_cs;
		public 	RemotingHelper serverClass;
		public 	Type serverType;
		protected ItemListView 	control;
		protected Button BTN_AddAttRule;
		protected Button BTN_Delete;
		protected Button BTN_Enable;
		protected Button BTN_Disable;
		protected Label PrefixContainer;
		protected Label SuffixContainer;
		protected HtmlInputHidden __EVENTTARGET;
		protected HtmlInputHidden __EVENTARGUMENT;
		/// <summary>
		/// Rows are in ascending priority order with the columns Rule, Status, Priority and ID;
		/// handlers read column 3 to get a rule's record ID from its row index.
		/// </summary>
		private  DataTable myDT;

		private void Page_Load(object sender, System.EventArgs e)
		{
			qSubRoot myPage=new qSubRoot();			
			// The header and footer markup wrap the list in a window frame with the given title,
			// icons and sizes.
			PrefixContainer.Text=myPage.getTopContainer(Page, "Attachment Checking","Attachment Checking", "~/Img/attachmentwindow.gif", "~/Img/tabLeftOn.gif", "~/Img/tabMiddleOn.gif", "~/Img/tabRightOn.gif", "~/Img/tabRightOnBack.gif", "575", "500");
			SuffixContainer.Text=myPage.getLowContainer();

		//#################################################################################################
		//Remoting functions and objects
		serverType = typeof(MEC.ConfigurationServices.ConfigurationService);
		m_cs =  (ConfigurationService) Activator.GetObject(serverType, Host.GetParameter("RemotingURI"));

		//Control Attributes

			control.setTrailingColumns(2);
            if (!Page.IsPostBack)
            {
                // First request: build the table with row styles and bind it.
                EnumACRules(true);
                BindList();
            }
            else
            {
                // Postback: rebuild the table without styles, so that row indexes can be resolved
                // before any move is applied.
                EnumACRules(false);
                if (Request.Params["__EVENTTARGET"] != null)
                {
                    string target = Request.Params["__EVENTTARGET"].ToString();

                    if (target.StartsWith("moveUp"))
                    {
                        // The number after "__ctl" in the event target, minus 3, is the row index;
                        // for example, a target ending in "__ctl5" moves row 2.
                        string position = target.Substring(target.IndexOf("__ctl") + 5);
                        MoveUp(myDT.Rows[Convert.ToInt32(position) - 3].ItemArray.GetValue(3).ToString());
                    }

                    if (Request.Params["__EVENTTARGET"].ToString().StartsWith("moveDown"))
                    {
                        string position = target.Substring(target.IndexOf("__ctl") + 5);
                        MoveDown(myDT.Rows[Convert.ToInt32(position) - 3].ItemArray.GetValue(3).ToString());
                    }
                    
                    // Rebuild with styles after a possible move, so the list shows the new order.
                    EnumACRules(true);
                    BindList();
                }
            }
            //Add confirmation message to delete operation
            BTN_Delete.Attributes.Add("onclick", "return(RemoveConfirm());");
		}
		//End of Control Attributes
		//#################################################################################################

		//#################################################################################################
		//Read Data
		private void EnumACRules(bool updateRowStyle)
		{
			// A new table is made on every call, so its rows always reflect the service's current
			// state.
			myDT= new DataTable("Rules");
			//create the data table;
			IEnumRules myRules=null;
			try
			{ 
				myRules=m_cs.EnumRules("","attachauth");
			}
			catch(Exception ex)
			{
				// If the service cannot be reached, the failure is traced, and the redirect with
				// true ends the response, so the enumeration below is not reached.
				System.Diagnostics.Trace.WriteLine("error:" + Host.GetOriginalPath()  + "- Could not access Configuration Services, " + ex.Message, "ConfigurationUI");
				Response.Redirect("/mailsecurity/error.aspx?id=1",true);				
			}
			myDT.Columns.Add("Rule");
			myDT.Columns.Add("Status");
			myDT.Columns.Add("Priority");
			myDT.Columns.Add("ID");

			System.Collections.ArrayList orderedRules=new System.Collections.ArrayList();
			//Fill the data table
			while(myRules.MoveNext())
			{
				IRule myRule=myRules.CurrentRule;
				// Each entry has the form "priority;recordid", so AttachmentSorter can order
				// entries by the numeric priority and the ID can be split back out afterwards.
				orderedRules.Add(myRule.GetValue("PRIORITY") .ToString() + ";" + myRule.GetValue("RECORDID"));
			}
			myRules.Close();
			orderedRules.Sort(new AttachmentSorter());
			for(int i=0;i<orderedRules.Count;i++)
			{
				// Each rule is read again by its ID in sorted order, so row i of the table holds
				// the i-th rule by ascending priority.
				IRule myRule=m_cs.Read(orderedRules[i].ToString().Split(';')[1]);
				bool enabled=Convert.ToBoolean(myRule.GetValue("ENABLERULE"));
				string status="";
				if(enabled)
					status="Enabled";
				else
					status="<b>Disabled</b>";
				// The Rule column carries HTML: an icon followed by the rule's display name.
				myDT.LoadDataRow(new Object[] {
					"<img src=\"" + Page.ResolveUrl("~/Img/attachment.gif") + "\">&nbsp;" + HttpUtility.HtmlEncode(myRule.GetValue("DISPLAYNAME").ToString()),
					status,
					myRule.GetValue("PRIORITY").ToString() ,
					myRule.GetValue("RECORDID").ToString()		
						 
				}, true);
				myRule.Close();
				//update rows style [if enabled normal style if diabled use grayish style]
				if(updateRowStyle)
				{ 
					// The style index is the row just loaded, so styles line up with table rows;
					// disabled rules get the grayish class.
					if(!enabled)
						control.setRowStyle(myDT.Rows.Count-1, "itemDisabledDeq","","");
					else
						control.setRowStyle(myDT.Rows.Count-1, "item","","");
				}
			}
		//set control attributes
			control.setViewMode(false, true, true, false);
			control.setClearSelections(true);
			control.setLeftClickEvent(true);

		}
	    
		//*************************************************************************************	
		// Override Event for Properties Metadata.
		public override string ContextMetaData
		{
			get
			{
				// Adds the configured site stylesheet and the tab strip stylesheet to the page as
				// link tags.
				String style=Page.ResolveUrl(Host.GetParameter("stylesheet"));
			
				return "<LINK href='" + style + "' type=\"text/css\" rel=\"stylesheet\"> <link rel=\"stylesheet\" type=\"text/css\" href=\""
					+ Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css") + "\">";

			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Handlers are wired in InitializeComponent before base.OnInit, so they are attached
			// by the time Load and the control events fire.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.BTN_AddAttRule.Click += new System.EventHandler(this.BTN_AddAttRule_Click);
			this.BTN_Delete.Click += new System.EventHandler(this.BTN_Delete_Click);
			this.BTN_Enable.Click += new System.EventHandler(this.BTN_Enable_Click);
			this.BTN_Disable.Click += new System.EventHandler(this.BTN_Disable_Click);
			this.control.ItemPage += new System.EventHandler(this.control_ItemPage);
			this.control.ContextClick += new System.EventHandler(this.control_ContextClick);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void BindList()
		{
			// Binds whatever myDT last held, so EnumACRules must run first.
			control.DataSource = myDT;
			control.DataBind();
		}


		private void control_ItemPage(object sender, EventArgs e)
		//Destribed Rule Item Page event handler
		{

			// Rebuilt without styles only to map the clicked item to a rule ID; the same minus-3
			// offset as the move links applies before redirecting to the rule editor.
			EnumACRules(false);
			string itemCommand = control.getItemCommand().ToString();
			string thisFileName=Host.GetOriginalPath();
			// The editor page path is this page's path with "attachmentcheckinglist" replaced by
			// "attachmentchecking", and the rule ID goes in the rule query parameter.
			thisFileName=thisFileName.Replace("attachmentcheckinglist","attachmentchecking");
			Page.Response.Redirect(thisFileName + "?rule="+myDT.Rows[Convert.ToInt32(itemCommand)-3].ItemArray.GetValue(3).ToString(),true);
	
		}

		private void control_ContextClick(object sender, EventArgs e)
		{
			EnumACRules(false);
			string contextCommand = control.getContextCommand().ToString();
			// The context command holds the row index from character 2 up to the first underscore,
			// and the action code after "_i". For example, "xx4_i9" gives row 4 and code 9, which
			// removes that rule. Unlike the item link, this index is used without an offset.
			string itemIndex = contextCommand.Substring(2,contextCommand.IndexOf("_")-2);
			string itemCommand = contextCommand.Substring(contextCommand.IndexOf("_i")+2);
			int iItemCommand = Convert.ToInt32(itemCommand);
			// Codes: 0 enables and 1 disables the clicked rule, 3 and 4 enable or disable all
			// selected rows, 10 opens the editor, 6 moves up, 7 moves down and 9 removes.
			if (iItemCommand == 0)
			{
				EnableRule(myDT.Rows[Convert.ToInt32(itemIndex)].ItemArray.GetValue(3).ToString());
			}
			//Disable Rule
			if (iItemCommand == 1)
			{
				DisableRule(myDT.Rows[Convert.ToInt32(itemIndex)].ItemArray.GetValue(3).ToString());
			}
			if (iItemCommand == 3)
			{
				// Selection flags come back in row order; a "1" at position i selects row i of the
				// table.
				ArrayList selectedItems=control.getSelectedItems();
				for(int i=0;i<selectedItems.Count;i++)
					if(selectedItems[i].ToString().Equals("1"))
						EnableRule(myDT.Rows[i].ItemArray.GetValue(3).ToString());
			}
			//Disable Rule
			if (iItemCommand == 4)
			{
				ArrayList selectedItems=control.getSelectedItems();
				for(int i=0;i<selectedItems.Count;i++)
					if(selectedItems[i].ToString().Equals("1"))
						DisableRule(myDT.Rows[i].ItemArray.GetValue(3).ToString());
			}
			//Open Rule Configuration Dialog
			if (iItemCommand == 10)
			{
				string thisFileName=Host.GetOriginalPath();
				thisFileName=thisFileName.Replace("attachmentcheckinglist","attachmentchecking");
				Page.Response.Redirect(thisFileName + "?rule="+myDT.Rows[Convert.ToInt32(itemIndex)].ItemArray.GetValue(3).ToString(),true);
			}
			//Move Rule UP
			if (iItemCommand == 6)
			{
				MoveUp(myDT.Rows[Convert.ToInt32(itemIndex)].ItemArray.GetValue(3).ToString());

			}
			//move Rule Down
			if (iItemCommand == 7)
			{
				MoveDown(myDT.Rows[Convert.ToInt32(itemIndex)].ItemArray.GetValue(3).ToString());
			}
			//Remove Rule
			if (iItemCommand == 9)
			{
				RemoveRule(myDT.Rows[Convert.ToInt32(itemIndex)].ItemArray.GetValue(3).ToString());
			}
			
			// Re-enumerate with styles so the list reflects the change.
			EnumACRules(true);
			BindList();
		}

		private void MoveUp(string rule)
		{
			//this function changes the priority of the selected rule to the nearest bigger priority.
			IRule selectedRule=m_cs.Read(rule);
			// Lower numbers come first in the list, so moving up means swapping with the largest
			// priority below this one. For example, with priorities 1, 2 and 5 and 5 selected, max
			// is 2: the rule at 2 becomes 5 and the selected rule becomes 2.
			int selectedpriority=Convert.ToInt32(selectedRule.GetValue("PRIORITY"));
			//get the max priority not greate than the current selected rule priority
			int max=-1;
			IEnumRules myRules= m_cs.EnumRules("","attachauth");
			bool moveup=false;
			while(myRules.MoveNext())
			{
				IRule myRule=myRules.CurrentRule;
				int tempPriority=Convert.ToInt32(myRule.GetValue("PRIORITY"));
				// The selected rule is itself enumerated, so moveup becomes true once it is found;
				// max stays -1 when no rule has a lower priority, and then nothing changes.
				if(tempPriority>=selectedpriority)
					moveup=true;
				else
				{
					if(tempPriority>max)
						max=tempPriority;
				}
			}
			if(moveup&&max>-1)
			{
				//the rule could be switched with the rule who has the max integer value among all priorities less than
				//the selcted rule priority.
				myRules.Reset();
				while(myRules.MoveNext())
				{
					IRule myRule=myRules.CurrentRule;
					if(Convert.ToInt32(myRule.GetValue("PRIORITY"))==max)
					{
						// Every rule at priority max receives the selected priority.
						myRule.SetValue("PRIORITY",selectedpriority);
						m_cs.Write(myRule,false);
					}
				}
				selectedRule.SetValue("PRIORITY",max);
				m_cs.Write(selectedRule,false);
			}
			myRules.Close();
		}

		private void MoveDown(string rule)
		{
			//this function changes the priority of the selected rule to the nearest smaller priority.
			IRule selectedRule=m_cs.Read(rule);
			// Swaps with the smallest priority above this one. For example, with priorities 1, 2
			// and 5 and 2 selected, min is 5: the rule at 5 becomes 2 and the selected rule
			// becomes 5. If no rule is higher, min stays Int32.MaxValue and nothing is written.
			int selectedpriority=Convert.ToInt32(selectedRule.GetValue("PRIORITY"));
			//get the min priority that is greater than the current selected priority
			int min=Int32.MaxValue;
			IEnumRules myRules= m_cs.EnumRules("","attachauth");
			while(myRules.MoveNext())
			{
				IRule myRule=myRules.CurrentRule;
				int tempPriority=Convert.ToInt32(myRule.GetValue("PRIORITY"));
				if((tempPriority>selectedpriority)&&(tempPriority<min))
					min=tempPriority;
			}
			if(min<Int32.MaxValue)
			{
				//the rule could be switched with the rule who has the mInt value among all priorities greater than
				//the selcted rule priority.
				myRules.Reset();
				while(myRules.MoveNext())
				{
					IRule myRule=myRules.CurrentRule;
					if(Convert.ToInt32(myRule.GetValue("PRIORITY"))==min)
					{
						myRule.SetValue("PRIORITY",selectedpriority);
						m_cs.Write(myRule,false);
					}
				}
				selectedRule.SetValue("PRIORITY",min);
				m_cs.Write(selectedRule,false);
			}
			myRules.Close();
		}

		private void BTN_AddAttRule_Click(object sender, System.EventArgs e)
		{
			string thisFileName=Host.GetOriginalPath();
			thisFileName=thisFileName.Replace("attachmentcheckinglist","attachmentchecking");
			// Passes "new" in place of a record ID.
			Page.Response.Redirect(thisFileName + "?rule=new",true);
		}

		private void EnableRule(string rule)
		{
			// Text encoded as &lt; or &gt; is turned back into angle brackets before the ID is
			// read.
			IRule myRule=m_cs.Read(rule.Replace("&lt;","<").Replace("&gt;",">"));
			myRule.SetValue("ENABLERULE",true);
			m_cs.Write(myRule,false);
			myRule.Close();

		}
		private void DisableRule(string rule)
		{
			IRule myRule=m_cs.Read(rule.Replace("&lt;","<").Replace("&gt;",">"));
			myRule.SetValue("ENABLERULE",false);
			m_cs.Write(myRule,false);
			myRule.Close();
		}

		private void RemoveRule(string id)
		{
			IRule myRule=null;
			myRule=m_cs.Read(id);
			// The priority is taken before the delete, so the gap it leaves can be closed
			// afterwards.
			int deletedpriority=Convert.ToInt32(myRule.GetValue("PRIORITY"));
			m_cs.Delete(id);
			UpdatePriorities(deletedpriority);
			myRule.Close();
		}
		private void UpdatePriorities(int deletedpriority)
		{
			//this function is called when a rule is removed.
			//then the priorities of the rules greater than this priority should be decreased by 1
			IEnumRules myRules= m_cs.EnumRules("","attachauth");
			while(myRules.MoveNext())
			{
				IRule myRule=myRules.CurrentRule;
				int currentpriority=Convert.ToInt32(myRule.GetValue("PRIORITY"));
				if(currentpriority>deletedpriority)
				{
					// For example, deleting priority 2 from 1, 2, 3, 4 lowers the old 3 and 4 by
					// one, leaving 1, 2, 3.
					myRule.SetValue("PRIORITY",currentpriority-1);
					m_cs.Write(myRule,false);
				}
			}
			myRules.Close();
		}
		private void BTN_Delete_Click(object sender, System.EventArgs e)
		{
			// Rebuilt so selection positions map to current rows; the IDs are fixed in the table,
			// so renumbering after each removal does not change which rules the loop targets.
			EnumACRules(false);
			ArrayList selectedItems=control.getSelectedItems();
			for(int i=0;i<selectedItems.Count;i++)
			{
				if(selectedItems[i].ToString().Equals("1"))
				{
					RemoveRule(myDT.Rows[i].ItemArray.GetValue(3).ToString());
				}
			}
			// The redirect makes the next load a fresh non-postback request, which shows the
			// updated list.
			Response.Redirect(Host.GetOriginalPath());
		}

		private void BTN_Enable_Click(object sender, System.EventArgs e)
		{
			EnumACRules(false);
			ArrayList selectedItems=control.getSelectedItems();
			for(int i=0;i<selectedItems.Count;i++)
			{
				if(selectedItems[i].ToString().Equals("1"))
				{
					EnableRule(myDT.Rows[i].ItemArray.GetValue(3).ToString());
				}
			}
			Response.Redirect(Host.GetOriginalPath());
		}

		private void BTN_Disable_Click(object sender, System.EventArgs e)
		{
			EnumACRules(false);
			ArrayList selectedItems=control.getSelectedItems();
			for(int i=0;i<selectedItems.Count;i++)
			{
				if(selectedItems[i].ToString().Equals("1"))
				{
					DisableRule(myDT.Rows[i].ItemArray.GetValue(3).ToString());
				}
			}
			Response.Redirect(Host.GetOriginalPath());
		}

		private void control_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{

		}
	}
}
