/*
 * Runs a popup that searches the directory and copies the users the admin picks into fields on the
 * window that opened it. The search button posts back to Button1_Click, which asks a remoting
 * object for matches. It renders three parts: a visible table with a checkbox per result, a hidden
 * table holding one address per row in the same order, and alias popups. The close button runs the
 * script that Page_Load registers. That script walks the visible and hidden tables side by side
 * and writes each checked row into the opener's text box and list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Security.Principal;
using MEC.ConfigurationServices;
using LANDETRO.Common.Web.FEViews;
using SelraNix.ML.Configuration;
using SelraNix.Quarantine;
namespace Configuration
{
	public class UserLookup3 : BaseView
	{
		protected System.Web.UI.WebControls.TextBox TextBox1;
		protected System.Web.UI.WebControls.Label LBL_Table;

		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected System.Web.UI.WebControls.Button Button2;
		protected System.Web.UI.WebControls.Button Button1;

	
		/// <summary>
		/// The script reads two element ids from the query string. field1 names a text box that
		/// gets each picked address followed by ";". field2 names a list that gets one option per
		/// pick. JavaScriptStringEncode keeps those values inside the script's string literals.
		/// Visible row i pairs with hidden row i-1 because the visible table starts with a header
		/// row. An address that already matches an option, ignoring case, is skipped. The option
		/// text is "name (email)", or only the email when the name cell is empty.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			string textScript = @"<script language=javascript type=text/javascript> 
function closeWindow() 
 {
var callerDoc = window.opener.document; 
var testBox = callerDoc.getElementById(""" + HttpUtility.JavaScriptStringEncode(Request.QueryString["field1"]) + @"""); 
var txtBox = callerDoc.getElementById(""" + HttpUtility.JavaScriptStringEncode(Request.QueryString["field2"]) + @"""); 
var checktable = document.getElementById(""usersList""); 
var hiddentable = document.getElementById(""userGuids""); 
var i = 0; 
var trs = checktable.getElementsByTagName(""tr""); 
var trsh = hiddentable.getElementsByTagName(""tr""); 
for(i=1;i<trs.length;i++) 
{ 
tds = trs[i].getElementsByTagName(""td""); 
cbs = tds[0].getElementsByTagName(""input""); 
tdsh = trsh[i-1].getElementsByTagName(""td""); 
if (cbs[0].checked==true) 
{
var useremail = tdsh[0].innerText;
var exists = false; 
for (j=0; j<txtBox.options.length; j++) 
{ 
if (useremail.toLowerCase() == txtBox.options(j).value.toLowerCase()) 
	exists=true; 
} 
if (exists != true) 
{ 
var extension = callerDoc.createElement(""OPTION""); 
extension.value=useremail;
if (tds[2].innerText!="""") 
{ 
extension.text=tds[2].innerText+"" (""+tds[3].innerText+"")""; 
} 
else 
{ 
extension.text=tds[3].innerText; 
} 
txtBox.options.add(extension);
testBox.value = testBox.value+useremail+"";"";
}
}
}
window.close();
 }
</script>
";
			if (!this.Page.IsClientScriptBlockRegistered("texthtmlScript")) 
			{ 
				this.Page.RegisterStartupScript("texthtmlScript", textScript); 
			} 
			qSubRoot sR = new qSubRoot();
			this.PrefixContainer.Text = sR.getTopContainer(this.Page,"User Lookups","Configure Users","~/Img/users.gif","~/Img/tabLeftOn.gif","~/Img/tabMiddleOn.gif","~/Img/tabRightOn.gif","~/Img/tabRightOnBack.gif","100%","450");
			this.SuffixContainer.Text = sR.getLowContainer();
			// The search posts back only when the page's client function checkLength returns true.
			this.Button1.Attributes.Add("onclick","return checkLength()");
			// Button2 only runs the client script and closes the popup. It has no server-side
			// Click handler.
			this.Button2.Attributes.Add("onclick","closeWindow();");
			
		}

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
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Button1_Click(object sender, System.EventArgs e)
		{
			// The close button is shown only after a search, so closeWindow always finds both
			// tables.
			Button2.Visible=true;
			Type serverType = typeof(RemotingHelper);
			// The remoting URL comes from the host parameter "RemotingUtil". GetObject only builds
			// a proxy, so connection errors surface at FindUser.
			RemotingHelper serverClass = (RemotingHelper)Activator.GetObject(serverType, Host.GetParameter("RemotingUtil"));
			ArrayList arr = new ArrayList();
			// If FindUser throws, the page shows an error message instead of the result tables,
			// and the close button stays hidden.
			try
			{
				arr = serverClass.FindUser(TextBox1.Text,2);
			}
			catch
			{
				Button2.Visible=false;
				LBL_Table.Text="The directory search failed. Please try again.";
				return;
			}
			//include the title table
			//include the table with the ADusers
			//include hidden table with email aliases
			//include show/hide div tags
			string htmlTable = "<table class=\"userlookupTable\" cellspacing=\"0\" id=\"usersList\" bordercolor=\"silver\" border=\"0\" style=\"BORDER-RIGHT:silver 1px solid; BORDER-TOP:silver 1px solid; BORDER-LEFT:silver 1px solid; BORDER-BOTTOM:silver 1px solid\" rules=\"rows\">";
			string divTags = "";
			string hiddenTable = "<div class=\"userlookupAliases\" style=\"VISIBILITY: hidden; POSITION: absolute; TOP: 0px; LEFT: 0px\"><table id=\"userGuids\">";
			htmlTable+="<tr class=\"userlookupHeaderRow\" bgcolor=\"gainsboro\"><td width=\"10px\" align=\"left\"><input id=\"CheckboxAll\" type=\"checkbox\" onclick=\"checkAll(this)\"></td>" + 
				"<td width=\"10px\" align=\"left\"></td>";
			htmlTable+="<td width=\"200px\" align=\"left\">Name</td>";
			htmlTable+="<td width=\"250px\" align=\"left\">Email Address</td><td width=\"100px\"align=\"left\">Email Aliases</td>";
			htmlTable+="</tr>";
			for (int i=0;i<arr.Count;i++)
			{
				// Each entry holds five strings. [0] is the kind ("ADGroup", "PublicFolder",
				// anything else counts as a user), [1] is the name, [2] the email, [3] the
				// ";"-separated aliases, and [4] is the value later copied to the opener.
				string[] entry = (string[])arr[i];
				string imgName = "";
				if (entry[0]=="ADGroup")
				{
					imgName = "unsgroup.gif";
				}
				else if (entry[0]=="PublicFolder")
				{
					imgName = "unspfolder.gif";
				}
				else
				{
					imgName="unsuser.gif";
				}
				htmlTable+="<tr class=\"userlookupItemRow\">";
				// A lone result is pre-checked, so the admin can press close straight away. Every
				// checkbox gets the id CheckBox0; the script finds them by position, not by id.
				if (arr.Count==1)
				{
					htmlTable+="<td class=\"userlookupItemCellText\" width=\"10px\" onmouseover = \"this.style.cursor = 'hand';\"><input onclick=\"\" id=\"CheckBox0\" type=\"checkbox\" checked></td>";
				}
				else
				{
					htmlTable+="<td class=\"userlookupItemCellText\" width=\"10px\" onmouseover = \"this.style.cursor = 'hand';\"><input onclick=\"\" id=\"CheckBox0\" type=\"checkbox\"></td>";
				}
				// clickedRow receives i+1, the row's index in usersList counting the header as 0.
				// For example, the first result is row 1.
				htmlTable+="<td class=\"userlookupItemCellText\" width=\"10px\" onclick = \"clickedRow("+(i+1).ToString()+");\" onmouseover = \"this.style.cursor = 'hand';\"><img src=\"" + Page.ResolveUrl("~/Img/"+imgName) + "\"></td><td class=\"userlookupItemCellText\" width=\"200px\" onclick = \"clickedRow(" + (i+1).ToString() + ");\" onmouseover = \"this.style.cursor = 'hand';\">" + HttpUtility.HtmlEncode(entry[1]) + "</td>" +
					"<td class=\"userlookupItemCellText\" width=\"250px\" onclick = \"clickedRow(" + (i+1).ToString() + ");\" onmouseover = \"this.style.cursor = 'hand';\">" + HttpUtility.HtmlEncode(entry[2]) + "</td>";
				if (entry[0]!="ADGroup")
				{
					// Aliases are offered only when the alias string is longer than two
					// characters. For example, "" or ";" gives an empty cell.
					if (entry[3].Length>2)
					{
						htmlTable+="<td class=\"userlookupItemCellText\" width=\"100px\"align=left><span onmouseover=\"showAliases('aliasList"+i.ToString()+"');\" onmouseout=\"hideAliases('aliasList"+i.ToString()+"');\">Aliases...</span></td>";
					}
					else
					{
						htmlTable+="<td class=\"userlookupItemCellText\" width=\"100px\"align=left>&nbsp;</td>";
					}
				}
				else
				{
					htmlTable+="<td class=\"userlookupItemCellText\" width=\"100px\"align=left>AD Group</td>";
				}
				htmlTable+="</tr>";
				// The hidden row is appended in the same loop step as the visible row, which keeps
				// the two tables aligned for closeWindow.
				hiddenTable+="<tr><td>" + HttpUtility.HtmlEncode(entry[4]) + "</td></tr>";
				// The span id aliasList{i} matches the showAliases call above. Semicolons become
				// line breaks after HTML encoding, one alias per line.
				divTags+="<span id=\"aliasList"+i.ToString()+"\" style=\"Z-INDEX: 100; VISIBILITY: hidden; WIDTH: 100px; CURSOR: hand; POSITION: absolute; HEIGHT: 100px; BACKGROUND-COLOR: #FFFFA1; BORDER-RIGHT: black thin solid; BORDER-TOP: black thin solid; BORDER-LEFT: black thin solid; BORDER-BOTTOM: black thin solid; PADDING-RIGHT: 5px; PADDING-LEFT: 5px; PADDING-BOTTOM: 5px; PADDING-TOP: 5px\" onmouseout=\"this.style.visibility = 'hidden';\"><table><tr><td>" + HttpUtility.HtmlEncode(entry[3]).Replace(";","<BR>") + "</td></tr></table></span>";
			}
			hiddenTable+="</TABLE></div>";
			htmlTable+="</TABLE>";
			LBL_Table.Text=htmlTable + divTags + hiddenTable;
			TextBox1.Text="";
		}
		/// <summary>
		/// Returns usertext unchanged when it has no "(". Otherwise it returns the text from the
		/// first "(" onward, with ")" characters trimmed from both ends.
		/// </summary>
		private string ExtractEmail(string usertext)
		{
			string email = usertext;
			if (usertext.IndexOf("(")>-1)
			{
				email = usertext.Substring(usertext.IndexOf("(")).Trim(')');
			}
			return email;
		}
		/// <summary>
		/// Emits the stylesheet named by the host parameter "stylesheet", plus the tab strip CSS
		/// the popup's container uses.
		/// </summary>
		public override string ContextMetaData
		{
			get
			{
				string sXSLUrl = this.Page.ResolveUrl(Host.GetParameter("stylesheet"));
				return "<LINK href='"+ sXSLUrl +"' type=\"text/css\" rel=\"stylesheet\"> <link rel=\"stylesheet\" type=\"text/css\" href=\"" + this.Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css") + "\">";
			}
		}
	}
}
