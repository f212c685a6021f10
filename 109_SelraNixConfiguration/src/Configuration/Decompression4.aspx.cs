using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.Common.Web.FEItemList;
using LANDETRO.Common.Web.FEViews;
using System.Data;
using MEC.ConfigurationServices;
using SelraNix.ML.Configuration;
using SelraNix.Quarantine;

namespace Configuration
{
	public class Decompression4 : LANDETRO.Common.Web.FEViews.BaseView
	{
		protected Label SuffixContainer;
		protected Label PrefixContainer;
		protected System.Web.UI.WebControls.Button BTN_Enable;
		protected System.Web.UI.WebControls.Button BTN_Disable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden __EVENTTARGET;
		protected System.Web.UI.HtmlControls.HtmlInputHidden __EVENTARGUMENT;
		protected LANDETRO.Common.Web.FEViews.ItemListView control;
		public ConfigurationService m_cs;
		public Type serverType;
		private DataTable myDT;

		private void Page_Load(object sender, System.EventArgs e)
		{
			qSubRoot r = new qSubRoot();
			PrefixContainer.Text = r.getTopContainer(this.Page, "Decompression", "Decompression Engine", "~/Img/decompressionwindow.gif", "~/Img/tabLeftOn.gif", "~/Img/tabMiddleOn.gif", "~/Img/tabRightOn.gif", "~/Img/tabRightOnBack.gif", "575", "500");
			SuffixContainer.Text = r.getLowContainer();
			
			Type configType = typeof(ConfigurationService);
			m_cs  = (ConfigurationService)Activator.GetObject(
				configType,Host.GetParameter("RemotingURI"));				

			if (!Page.IsPostBack)
			{
				RenderControl();
			}
		}
		/// <summary>
		/// One slot per check: index i-1 is set to 1 when rule i is disabled, and RenderControl
		/// uses it to style row i-1.
		/// </summary>
		int[] disabledarray = new int[6];

		private string GetImage()
		{
			return "<img src=\"" + Page.ResolveUrl("~/Img/decompression.gif") + "\">&nbsp;";
		}
		
		/// <summary>
		/// Rows are loaded in loop order, so the order of the switch cases has no effect: row 0 is
		/// rule 1 and row 5 is rule 6.
		/// </summary>
		private void RenderControl()
		{
			myDT = new DataTable("Rules");
			myDT.Columns.Add("Description");
			myDT.Columns.Add("Status");
			for (int i = 1; i < 7; i++)
			{
				IRule r = null;
				try
				{
					r = m_cs.Read("Rule://deq/<" + i + ">");
				}
				catch(Exception)
				{
					System.Diagnostics.Trace.WriteLine("error:" + Host.GetOriginalPath() + "- Could not access Configuration Services", "ConfigurationUI");
					// The redirect ends the request, so r is not used when the read fails.
					Page.Response.Redirect("/mailsecurity/error.aspx?id=1", true);
				}
				string id = r.GetValue("RECORDID").ToString();
				string enabled = r.GetValue("ENABLERULE").ToString();
				r.Close();
				string status = "";
				// Both "True" and "-1" count as enabled; any other stored value is shown as
				// Disabled.
				if (enabled == "True" || enabled == "-1")
				{
					status = "Enabled";
				}
				else
				{
					status = "<b>Disabled</b>";
				}
				if (status == "<b>Disabled</b>")
				{
					disabledarray[i-1] = 1;
				}
				switch (i)
				{
					case 6: myDT.LoadDataRow(new object[] { GetImage() + "Scan within archives", status }, true); break;
					case 1: myDT.LoadDataRow(new object[] { GetImage() + "Check password protected archives", status }, true); break;
					case 2: myDT.LoadDataRow(new object[] { GetImage() + "Check corrupted archives", status }, true); break;
					case 3: myDT.LoadDataRow(new object[] { GetImage() + "Check for recursive archives", status }, true); break;
					case 4: myDT.LoadDataRow(new object[] { GetImage() + "Check size of uncompressed files in archives", status }, true); break;
					case 5: myDT.LoadDataRow(new object[] { GetImage() + "Check for amount of files in archives", status }, true); break;
					default: break;
				}
				
			}
				
			control.setViewMode(false, true, true, false);
			control.setClearSelections(true);
			control.setLeftClickEvent(true);
			
			// Styles are set by row index after loading, so rule i gets the style at row i-1.
			for (int i = 0; i < 6; i++)
			{
				if (disabledarray[i] == 1)
				{
					control.setRowStyle(i, "itemDisabledDeq", "", "");
				}
				else
				{
					control.setRowStyle(i, "item", "", "");
				}
			}
			control.DataSource = myDT;
			control.DataBind();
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
			this.BTN_Enable.Click += new System.EventHandler(this.BTN_Enable_Click);
			this.BTN_Disable.Click += new System.EventHandler(this.BTN_Disable_Click);
			this.control.ItemPage += new System.EventHandler(this.DataGrid1_ItemPage);
			this.control.ContextClick += new System.EventHandler(this.DataGrid1_ContextClick);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void DataGrid1_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{

		}


		private void DataGrid1_ItemPage(object sender, System.EventArgs e)
		{
			string t = Host.GetOriginalPath();
			t = t.Replace("decompression", "deqoptions");
			string itemcommand = control.getItemCommand();
			// The command minus 2 gives the rule number: command 3 opens deqrule=1.
			int row = Convert.ToInt32(itemcommand) - 2;
			
			Page.Response.Redirect(t + "?deqrule=" + row, true);
		}
		

		private void DataGrid1_ContextClick(object sender, System.EventArgs e)
		{
			string cmd = control.getContextCommand();
			// The row index sits between position 2 and the first '_', and the action code follows
			// "_i". The rule number is the row index plus 1, so row 2 with code 1 disables rule 3.
			string row = cmd.Substring(2, cmd.IndexOf("_") - 2);
			int rl = Convert.ToInt32(row) + 1;
			string it = cmd.Substring(cmd.IndexOf("_i") + 2);
			int i = Convert.ToInt32(it);
			// Codes 0 and 1 act on the clicked row, 3 and 4 act on all selected rows, and 6 opens
			// the options page; any other code only re-renders.
			if (i == 0)
			{
				EnableRule(rl);
			}
			if (i == 1)
			{
				DisableRule(rl);
			}
			if(i == 3)
			{
				ArrayList rowsToDelete = control.getSelectedItems();
				for (int k = 0; k < rowsToDelete.Count; k++)
				{
					if( rowsToDelete[k].ToString().Equals("1") )
					{
						EnableRule(k+1);
					}
				}
			}
			if(i == 4)
			{
				ArrayList rowsToDelete = control.getSelectedItems();
				for (int k = 0; k < rowsToDelete.Count; k++)
				{
					if( rowsToDelete[k].ToString().Equals("1") )
					{
						DisableRule(k+1);
					}
				}
			}
			if(i == 6)
			{
				string t = Host.GetOriginalPath();
				t = t.Replace("decompression", "deqoptions");
				Page.Response.Redirect(t + "?deqrule=" + rl, true);
				return;
			}
			// Rebuilds the list so the new statuses and styles show; code 6 has already left
			// through its redirect.
			RenderControl();
		}
		
		private void EnableRule(int rule)
		{
			IRule r = m_cs.Read("Rule://deq/<" + rule + ">");
			r.SetValue("ENABLERULE", true);
			m_cs.Write(r, false);
			r.Close();
		}
		
		private void DisableRule(int rule)
		{
			IRule r = m_cs.Read("Rule://deq/<" + rule + ">");
			r.SetValue("ENABLERULE", false);
			m_cs.Write(r, false);
			r.Close();
		}


		private void BTN_Enable_Click(object sender, System.EventArgs e)
		{
			// Selection index k is row k, which holds rule k+1.
			ArrayList rowsToDelete = control.getSelectedItems();
			for (int k = 0; k < rowsToDelete.Count; k++)
			{
				if( rowsToDelete[k].ToString().Equals("1") )
				{
					EnableRule(k+1);
				}
			}
			// Redirects back so the reloaded page shows the new statuses through RenderControl.
			Page.Response.Redirect(Host.GetOriginalPath());
		}
		private void BTN_Disable_Click(object sender, System.EventArgs e)
		{
			ArrayList rowsToDelete = control.getSelectedItems();
			for (int k = 0; k < rowsToDelete.Count; k++)
			{
				if( rowsToDelete[k].ToString().Equals("1") )
				{
					DisableRule(k+1);
				}
			}
			Page.Response.Redirect(Host.GetOriginalPath());
		}
	}
}
