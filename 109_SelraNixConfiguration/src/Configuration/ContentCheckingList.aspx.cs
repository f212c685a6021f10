/*
 * Lists the content-checking rules from the remote configuration service in priority order, and
 * handles moving, enabling, disabling, deleting and opening them. Every request rebuilds myDT
 * through EnumCCRules. Row k of myDT must match row k of the list control, because the move, edit
 * and button handlers turn control row numbers back into rule IDs through myDT column 3. A move
 * swaps a rule's priority with its nearest neighbour's, and a deletion shifts every higher
 * priority down by one to close the gap. After each change the page redirects to itself or
 * re-enumerates, so the list shows the stored order.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using LANDETRO.Common.Web.FEItemList;
using LANDETRO.Common.Web.FEViews;
using System.Data;
using MEC.ConfigurationServices;
using SelraNix.ML.Configuration;
using SelraNix.Quarantine;

namespace Configuration
{
	public class ContentCheckingList : LANDETRO.Common.Web.FEViews.BaseView
	{
		protected Label PrefixContainer;
		protected System.Web.UI.WebControls.Button BTN_AddAttRule;
		protected System.Web.UI.WebControls.Button BTN_Delete;
		protected System.Web.UI.WebControls.Button BTN_Enable;
		protected System.Web.UI.WebControls.Button BTN_Disable;
		protected Label SuffixContainer;
		protected System.Web.UI.HtmlControls.HtmlInputHidden __EVENTTARGET;
		protected System.Web.UI.HtmlControls.HtmlInputHidden __EVENTARGUMENT;
		protected LANDETRO.Common.Web.FEViews.ItemListView control;
		/// <summary>
		/// Remoting proxy to the configuration service, created again on each Page_Load; every
		/// read, write and delete on this page goes through it.
		/// </summary>
		public ConfigurationService m_cs;
		public RemotingHelper serverClass;
		public Type serverType;
		/// <summary>
		/// Columns are Rule (HTML with icon and name), Status, Priority and ID, in ascending
		/// priority order; EnumCCRules rebuilds it on every request.
		/// </summary>
		private DataTable myDT;

		private void Page_Load(object sender, System.EventArgs e)
		{
			qSubRoot r = new qSubRoot();
			PrefixContainer.Text = r.getTopContainer(this.Page, "Content Checking", "Content Checking", "~/Img/contentcheckingwindow.gif", "~/Img/tabLeftOn.gif", "~/Img/tabMiddleOn.gif", "~/Img/tabRightOn.gif", "~/Img/tabRightOnBack.gif", "575", "500");
			SuffixContainer.Text = r.getLowContainer();

			serverType = typeof(ConfigurationService);
			m_cs  = (ConfigurationService)Activator.GetObject(
				serverType,Host.GetParameter("RemotingURI"));				
				
			this.control.setTrailingColumns(2);

			if (!Page.IsPostBack)
			{
				EnumCCRules(true);
				BindList();
			}
			else
			{
				// On postback, myDT is rebuilt first without styling. The move handling below and
				// the button and item handlers then use it to map row numbers to rule IDs.
				EnumCCRules(false);
				if (Request.Params["__EVENTTARGET"] != null)
				{
					string _event = Request.Params["__EVENTTARGET"].ToString();
					if(_event.StartsWith("moveUp"))
					{
						// The row number follows "__ctl" (5 characters) in the event target and is
						// offset by 3 from the myDT index: a target ending in "__ctl5" gives myDT
						// row 2.
						string row = _event.Substring(_event.IndexOf("__ctl") + 5);
						MoveUp(myDT.Rows[System.Convert.ToInt32(row) - 3].ItemArray.GetValue(3).ToString());
					}
					if (Request.Params["__EVENTTARGET"].ToString().StartsWith("moveDown"))
					{
						string row = _event.Substring(_event.IndexOf("__ctl") + 5);
						MoveDown(myDT.Rows[System.Convert.ToInt32(row) - 3].ItemArray.GetValue(3).ToString());
					}
					// Re-reads after any event target so the list shows the new order, this time
					// with row styles.
					EnumCCRules(true);
					BindList();
				}
			}			
			// The Delete button runs the client-side RemoveConfirm function first and posts back
			// only if it returns true.
			BTN_Delete.Attributes.Add("onclick", "return(RemoveConfirm());");
		}

		public override string ContextMetaData
		{
			get
			{
				string t = Page.ResolveUrl(Host.GetParameter("stylesheet"));
				string s = "<LINK href='" + t + "' type=\"text/css\" rel=\"stylesheet\"> <link rel=\"stylesheet\" type=\"text/css\" href=\"" + Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css")    + "\"" + ">";

				return s;
			}
		}

		protected override void OnInit(EventArgs e)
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
			this.BTN_AddAttRule.Click += new System.EventHandler(this.BTN_AddAttRule_Click);
			this.BTN_Delete.Click += new System.EventHandler(this.BTN_Delete_Click);
			this.BTN_Enable.Click += new System.EventHandler(this.BTN_Enable_Click);
			this.BTN_Disable.Click += new System.EventHandler(this.BTN_Disable_Click);
			this.control.ItemPage += new System.EventHandler(this.control_ItemPage);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void EnumCCRules(bool updateRowStyle)
		{
			myDT = new DataTable("Rules");
			IEnumRules e = null;
			try
			{
				e = m_cs.EnumRules("","contentchecking");
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("error:" + Host.GetOriginalPath() + "- Could not access Configuration Services, " + ex.Message, "ConfigurationUI");
				// Redirect with endResponse true ends the request here, so the enumeration below
				// is not reached when the service call fails.
				Page.Response.Redirect("/mailsecurity/error.aspx?id=1", true);
			}
			myDT.Columns.Add("Rule");
			myDT.Columns.Add("Status");
			myDT.Columns.Add("Priority");
			myDT.Columns.Add("ID");
			ArrayList _list = new ArrayList();
			while (e.MoveNext())
			{
				IRule r = e.CurrentRule;
				// Entries are "priority;recordid" strings, so ContentCheckingSorter can order them
				// by priority and the ID can be split back out afterwards.
				_list.Add(r.GetValue("PRIORITY").ToString() + ";" + r.GetValue("RECORDID") );
			}
			e.Close();
			_list.Sort(new ContentCheckingSorter());
			for (int t = 0; t < _list.Count; t++)
			{
				// Each rule is read again by its ID, in sorted order, to get its enable flag and
				// display name.
				IRule r = m_cs.Read( _list[t].ToString().Split(Convert.ToChar(";"))[1] );
				bool enable = Convert.ToBoolean(r.GetValue("ENABLERULE"));
				string status = "";

				if (enable == true)
				{
					status = "Enabled";
				}
				else
				{
					status = "<b>Disabled</b>";
				}
				myDT.LoadDataRow(new object[] {"<img src=\"" + Page.ResolveUrl("~/Img/contentchecking.gif") + "\">&nbsp;" + HttpUtility.HtmlEncode(r.GetValue("DISPLAYNAME").ToString()), status, r.GetValue("PRIORITY").ToString(), r.GetValue("RECORDID").ToString()}, true);
				if (updateRowStyle)
				{
					if (enable == false)
					{
						// Rows.Count - 1 is the index of the row just loaded, so each style lines
						// up with its sorted row.
						control.setRowStyle(myDT.Rows.Count - 1, "itemDisabledDeq", "", "");
					}
					else
					{
						control.setRowStyle(myDT.Rows.Count - 1, "item", "", "");
					}
				}
			}			
			control.setViewMode(false, true, true, false);
			control.setClearSelections(true);
			control.setLeftClickEvent(true);
		}

		private void BindList()
		{
			control.DataSource = myDT;
			control.DataBind();
		}

		/// <summary>
		/// Swaps the rule's priority with the highest priority below it. With priorities 1, 2, 3
		/// and the rule at 3, p1 becomes 2: the rule at 2 gets 3 and the moved rule gets 2. Nothing
		/// changes when no lower priority exists and p1 stays -1.
		/// </summary>
		private void MoveUp(string rule)
		{
			IRule rmove = m_cs.Read(rule);
			int p0 = Convert.ToInt32(rmove.GetValue("PRIORITY"));
			int p1 = -1;
			IEnumRules ers = m_cs.EnumRules("", "contentchecking");
			bool isBigger = false;
			while (ers.MoveNext())
			{
				IRule r= ers.CurrentRule;
				int val = Convert.ToInt32(r.GetValue("PRIORITY"));
				// The rule itself has val equal to p0, so isBigger is set whenever that rule is
				// among the enumerated ones.
				if (val >= p0)
				{
					isBigger = true;
				}
				else if (val > p1)
				{
					p1 = val;
				}
			}
			if (isBigger == true && p1 > -1)
			{
				// Reset rewinds the enumeration for a second pass; every rule holding p1 is given
				// p0 before the moved rule takes p1.
				ers.Reset();
				while (ers.MoveNext())
				{
					IRule r= ers.CurrentRule;
					if (Convert.ToInt32(r.GetValue("PRIORITY")) == p1)
					{
						r.SetValue("PRIORITY", p0);
						m_cs.Write( r, false);
					}
				}
				rmove.SetValue("PRIORITY", p1);
				m_cs.Write( rmove, false);
			}
			ers.Close();
		}

		/// <summary>
		/// Mirror of MoveUp: p1 becomes the smallest priority above the rule's, and Int32.MaxValue
		/// left unchanged means the rule is already last. With 1, 2, 3 and the rule at 1, the rule
		/// at 2 gets 1 and the moved rule gets 2.
		/// </summary>
		private void MoveDown(string rule)
		{
			IRule r_d = m_cs.Read(rule);
			int p0 = Convert.ToInt32(r_d.GetValue("PRIORITY"));
			int p1 = Int32.MaxValue;
			IEnumRules ers = m_cs.EnumRules("", "contentchecking");
			while (ers.MoveNext())
			{
				IRule r= ers.CurrentRule;
				int val = Convert.ToInt32(r.GetValue("PRIORITY"));
				if (val > p0 && val < p1)
				{
					p1 = val;
				}
			}
			if (p1 < Int32.MaxValue)
			{
				ers.Reset();
				while (ers.MoveNext())
				{
					IRule r= ers.CurrentRule;
					if (Convert.ToInt32(r.GetValue("PRIORITY")) == p1)
					{
						r.SetValue("PRIORITY", p0);
						m_cs.Write( r, false);
					}
				}
				r_d.SetValue("PRIORITY", p1);
				m_cs.Write( r_d, false);
			}
			ers.Close();
		}

		private void control_ItemPage(object sender, System.EventArgs e)
		{
			EnumCCRules(false);
			string itemcommand = control.getItemCommand();
			string t = Host.GetOriginalPath();
			// The editor page's path is this page's path with "contentcheckinglist" replaced by
			// "contentchecking".
			t = t.Replace("contentcheckinglist", "contentchecking");
			// The item command is the control row number. Minus 3 gives the myDT index, as in
			// Page_Load, and column 3 holds the rule ID passed to the editor.
			Page.Response.Redirect(t + "?rule=" + myDT.Rows[System.Convert.ToInt32(itemcommand) - 3].ItemArray.GetValue(3).ToString(), true);
		}
	
		private void BTN_AddAttRule_Click(object sender, System.EventArgs e)
		{
			string t = Host.GetOriginalPath();
			t = t.Replace("contentcheckinglist", "contentchecking");
			// Opens the same editor page with rule=new in place of a rule ID.
			Page.Response.Redirect(t + "?rule=new", true);
		}

		private void BTN_Delete_Click(object sender, System.EventArgs e)
		{
			EnumCCRules(false);
			// getSelectedItems holds one entry per row, with "1" meaning selected. Index k is used
			// directly as the myDT row, so the selection order must match the sorted enumeration.
			ArrayList rowsToDelete = control.getSelectedItems();
			for (int k = 0; k < rowsToDelete.Count; k++)
			{
				if( rowsToDelete[k].ToString().Equals("1") )
				{
					// IDs were captured in myDT before any deletion, so the rows this loop still
					// reads are unaffected, although each RemoveRule renumbers priorities in the
					// store.
					RemoveRule(myDT.Rows[k].ItemArray.GetValue(3).ToString());
				}
			}
			// Redirecting back to the same page makes the next request rebuild the list from the
			// updated store.
			Page.Response.Redirect(Host.GetOriginalPath());
		}

		private void BTN_Enable_Click(object sender, System.EventArgs e)
		{
			EnumCCRules(false);
			ArrayList rowsToDelete = control.getSelectedItems();
			for (int k = 0; k < rowsToDelete.Count; k++)
			{
				if( rowsToDelete[k].ToString().Equals("1") )
				{
					EnableRule(myDT.Rows[k].ItemArray.GetValue(3).ToString());
				}
			}
			Page.Response.Redirect(Host.GetOriginalPath());
		}
		private void BTN_Disable_Click(object sender, System.EventArgs e)
		{
			EnumCCRules(false);
			ArrayList rowsToDelete = control.getSelectedItems();
			for (int k = 0; k < rowsToDelete.Count; k++)
			{
				if( rowsToDelete[k].ToString().Equals("1") )
				{
					DisableRule(myDT.Rows[k].ItemArray.GetValue(3).ToString());
				}
			}
			Page.Response.Redirect(Host.GetOriginalPath());
		}
		
		private void EnableRule(string rule)
		{
			// Any HTML-encoded angle brackets in the ID are decoded before the lookup.
			IRule r = m_cs.Read(rule.Replace("&lt;", "<").Replace("&gt;", ">"));
			r.SetValue("ENABLERULE", true);
			m_cs.Write(r, false);
			r.Close();
		}

		private void DisableRule(string rule)
		{
			IRule r = m_cs.Read(rule.Replace("&lt;", "<").Replace("&gt;", ">"));
			r.SetValue("ENABLERULE", false);
			m_cs.Write(r, false);
			r.Close();
		}
	
		/// <summary>
		/// The priority is read before Delete, while the rule still exists; UpdatePriorities then
		/// closes the gap it leaves.
		/// </summary>
		private void RemoveRule(string id)
		{
			IRule r = m_cs.Read( id );
			int p0 = Convert.ToInt32(r.GetValue("PRIORITY"));
			m_cs.Delete(id);
			UpdatePriorities(p0);
			r.Close();
		}
		
		/// <summary>
		/// Every rule above the deleted priority moves down by one: deleting 2 from 1, 2, 3, 4
		/// leaves 1, 2, 3.
		/// </summary>
		private void UpdatePriorities(int deletedpriority)
		{
			IEnumRules ers = m_cs.EnumRules("", "contentchecking");
			while (ers.MoveNext())
			{
				IRule r= ers.CurrentRule;
				int val = Convert.ToInt32(r.GetValue("PRIORITY"));
				if (val > deletedpriority)
				{
					r.SetValue("PRIORITY", val-1);
					m_cs.Write(r, false);
				}
			}
			ers.Close();
		}
	}
}
