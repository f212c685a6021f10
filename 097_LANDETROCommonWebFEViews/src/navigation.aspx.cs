/*
 * Builds a navigation tree page. On the first load it transforms the request's FEHost tree with an
 * XSLT file named in AppSettings and loads the result into a RadTreeView. Node and context-menu
 * captions starting with '$' are replaced by localized strings. The context menu either opens a
 * new-filter page in the clicked node's folder or removes a user node; after a removal the tree is
 * rebuilt by calling Page_Load again and the parent node is selected.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Xsl;
using Telerik.WebControls;

using LANDETRO.Common.Web.FECore;
using LANDETRO.Common.Web.Localization;

namespace LANDETRO.Common.Web.FEViews
{
	public class navigation : System.Web.UI.Page
	{
		private const string _cat="Navigation";
		protected Telerik.WebControls.RadTreeView TreeView;
		protected LANDETRO.Common.Web.FEViews.ActionForm Form1;
        protected LANDETRO.Common.Web.Localization.StringsProvider simpleStrings;

		protected FEHost _host=null;
		/// <summary>
		/// Startup script templates; string.Format fills {0} with a URL.
		/// </summary>
		string OpenNewFilterScript = @"
					<SCRIPT language=""javascript"">
						OpenURL('{0}')
					</SCRIPT>";
		string SelectNodeScript = @"
					<SCRIPT language=""javascript"">
						SelectNode('{0}')
					</SCRIPT>";

		/// <summary>
		/// Set by RemoveFilter so that Page_Load rebuilds the tree even on a postback.
		/// </summary>
		bool bForceReload=false;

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.simpleStrings = new LANDETRO.Common.Web.Localization.StringsProvider();
			((System.ComponentModel.ISupportInitialize)(this.simpleStrings)).BeginInit();
			this.TreeView.NodeBound += new Telerik.WebControls.RadTreeView.RadTreeViewEventHandler(this.TreeView_NodeBound);
			this.TreeView.NodeContextClick += new Telerik.WebControls.RadTreeView.RadTreeViewEventHandler(this.TreeView_NodeContextClick);
			this.TreeView.Load += new EventHandler(this.TreeView_Load);
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.simpleStrings)).EndInit();
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!Page.IsPostBack || bForceReload)
			{
				System.Diagnostics.Trace.WriteLine("Loading FEHost",_cat);
				// Without an FEHost in Items the tree is left unloaded.
				if(Context.Items["FEHost"]!=null)
				{
					_host=(FEHost)Context.Items["FEHost"];

					System.Diagnostics.Trace.WriteLine("Loading transformation from: " + ConfigurationSettings.AppSettings["XSLTreePath"],_cat);
					XslTransform xsl=new XslTransform();
					string xslpath=ConfigurationSettings.AppSettings["XSLTreePath"];
					// A setting containing '~' or '/' is taken as a virtual path and mapped to a
					// physical one; other values are loaded as given.
					if(xslpath.IndexOfAny(new char[]{'~','/'}) !=-1)
					{//the path is relative, map it to real
						xslpath=Request.MapPath(xslpath);
					}
					xsl.Load(xslpath);

					System.Diagnostics.Trace.WriteLine("Transforming",_cat);
					StringWriter sw=new StringWriter();
					xsl.Transform(_host.GetTree(), null, sw, null);
					
					System.Diagnostics.Trace.WriteLine("Populating tree",_cat);
					TreeView.LoadXmlString(sw.ToString());

					// Calls SelectSavedNode in the browser; a timeout of 0 defers it until the
					// current script has finished.
					string script=@"
					<SCRIPT language=""javascript"">
						window.setTimeout('SelectSavedNode()', 0);
					</SCRIPT>";

					Page.RegisterStartupScript("treenavigate", script);
					System.Diagnostics.Trace.WriteLine("Completed",_cat);
				}
			}
		}

		private void TreeView_NodeContextClick(object o, Telerik.WebControls.RadTreeNodeEventArgs e)
		{
			switch(e.ContextMenuItemID)
			{
				case "AddFilter":
				{
					string src=e.NodeClicked.Href;
					// Cuts the href just after its last .aspx (+5 is the length of .aspx), then
					// keeps the folder. For example, /app/views/list.aspx?id=3 gives /app/views,
					// so /app/views/newfilter.aspx is opened.
					src=src.Substring(0,src.LastIndexOf(".aspx")+5);
					string dir=src.Substring(0,src.LastIndexOf('/'));

                    Page.RegisterStartupScript("NewFilterNavigation", string.Format(OpenNewFilterScript, dir + "/newfilter.aspx"));
				}
				break;
				
				case "RemoveFilter":
				{
					string href=e.NodeClicked.Href;
					string src=href.Substring(0,href.LastIndexOf(".aspx")+5);
					string dir=src.Substring(0,src.LastIndexOf('/'));
					// Strips the folder and its slash; with the href above, list.aspx?id=3 is
					// passed to RemoveUserNode.
					string FEJustHref=href.Remove(0,dir.Length + 1);
					_host=(FEHost)Context.Items["FEHost"];
					_host.RemoveUserNode(FEJustHref);
					
					bForceReload = true;

					// Rebuilds the tree at once, so the removed node is gone from this response.
					Page_Load(null, null);

					Page.RegisterStartupScript("SelectNodeNavigation", string.Format(SelectNodeScript, e.NodeClicked.Parent.Href));
				}
				break;
			}
		}

		private void TreeView_NodeBound(object o, Telerik.WebControls.RadTreeNodeEventArgs e)
		{
			string title=e.NodeBound.Text;
			// A caption such as $key is a lookup key into simpleStrings; a missing or empty string
			// leaves the caption as it is.
			if(title[0]=='$')
			{
				string key=title.Substring(1);
				string s=simpleStrings.GetString(key);
				if(s!=null && s!="")
				{
					e.NodeBound.Text=s;
				}
			}
		}

		private void TreeView_Load(object sender, System.EventArgs e)
		{
			// Applies the same '$' key lookup to every context menu item caption.
			foreach(Telerik.WebControls.RadTreeViewContextMenu.ContextMenu mnu in TreeView.ContextMenus)
			{
				foreach(Telerik.WebControls.RadTreeViewContextMenu.ContextMenuItem itm in mnu.Items)
				{
					string title=itm.Text;
					if(title[0]=='$')
					{
						string key=title.Substring(1);
						string s=simpleStrings.GetString(key);
						if(s!=null && s!="")
						{
							itm.Text=s;
						}
					}
				}
			}
		}
	}
}
