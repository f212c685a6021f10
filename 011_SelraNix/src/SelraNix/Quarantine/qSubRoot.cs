/*
 * Renders a quarantine summary view inside a host framework. The view lists the quarantine folders
 * found beside the current node of the host's navigation XML, with item counts, and a table of
 * search folders showing their auto-purge state. Page_Load does the work in a fixed order: it
 * handles any posted delete request, wraps the content in container HTML, reads the node level,
 * and opens a .NET Remoting proxy to the quarantine store. It then builds the listing on first
 * load and finally checks license expiry through a second remoting endpoint. Each listed folder
 * goes through getNumItemsFromFolder. That method either builds a canned filter (today, yesterday,
 * this week, all items) or loads a stored one, then asks the store for a snapshot count. The
 * button handlers redirect to sibling pages by rewriting the file name in the host's original
 * path.
 */
namespace SelraNix.Quarantine
{
	using System;
	using LANDETRO.Common.Web.FEViews;
	using LANDETRO.Common.Web.FECore;
	using LANDETRO.Common.Web.Localization;
	using SelraNix.ML.QSS;
	using System.Configuration;

	/// <summary>
	/// Page fields are bound to controls in the markup; StringsProvider1 supplies every localized
	/// caption, keyed by name.
	/// </summary>
	public class qSubRoot: BaseView
	{
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label title;
        protected System.Web.UI.WebControls.CheckBox c1;
        protected System.Web.UI.WebControls.Label txtSender;
        protected System.Web.UI.WebControls.TextBox senderBox;
        protected System.Web.UI.WebControls.CheckBox c2;
        protected System.Web.UI.WebControls.Label txtRecipients;
        protected System.Web.UI.WebControls.TextBox recipientsBox;
        protected System.Web.UI.WebControls.CheckBox c3;
        protected System.Web.UI.WebControls.Label txtReport;
        protected System.Web.UI.WebControls.TextBox reportBox;
        protected System.Web.UI.WebControls.Image topleft;
        protected System.Web.UI.WebControls.Image topright;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		/// <summary>
		/// Taken from the host parameter "RemotingURI" on each load and also kept in ViewState.
		/// </summary>
		string remotingURI;
		/// <summary>
		/// Remoting proxy created in Page_Load; getNumItemsFromFolder calls through it, so it must
		/// be set before any folder count is requested.
		/// </summary>
		public IQuarantineStore serverClass;
		
		protected System.Web.UI.WebControls.Label warningLabel;
		public Type serverType;
		protected System.Web.UI.WebControls.Label ContainerPrefix;
		protected System.Web.UI.WebControls.Label ContainerSuffix;
		protected System.Web.UI.WebControls.Button newFolder;
		protected System.Web.UI.WebControls.Label AsterixLabel1;
		protected System.Web.UI.WebControls.Label AsterixLabel2;
		protected System.Web.UI.WebControls.Label AsterixLabel3;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Button Button2;
		protected System.Web.UI.WebControls.TextBox AddressTextBox;
		protected System.Web.UI.WebControls.TextBox ReasonTextBox;
		protected System.Web.UI.WebControls.Label addressSearchLabel;
		protected System.Web.UI.WebControls.Label reasonSearchLabel;
		protected System.Web.UI.WebControls.Label searchSubTitle;
		protected System.Web.UI.WebControls.Label subjectSearchLabel;
		protected System.Web.UI.WebControls.TextBox SubjectTextBox;
		protected System.Web.UI.WebControls.Button Button3;
		
		/// <summary>
		/// Builds a standalone HTML error page: two stylesheet links resolved against the
		/// application root, the message placed inside a warning span as given, and a Back button
		/// that runs history.go(-1).
		/// </summary>
		public string sendWarningResponse(string message, System.Web.UI.Page page)
		{
			string str_out = "";
			str_out = @"<HTML>
<HEAD>
	<title>
		Error
	</title>
	<link href='" + page.ResolveUrl("~/styles/styles.css") + @"' type=""text/css"" rel=""stylesheet"">
	<LINK href='" + page.ResolveUrl("~/styles/qssStyles.css") + @"' type=""text/css"" rel=""stylesheet"">
</HEAD>
<body>
	<script language=""javascript"">
	function goBack()
	{
		history.go('-1');
	}
	</script>
	<br>
	<span id=""pageContents"" class=""warning"">" + message + @"</span>
	<br><br>
	<BUTTON class=""buttonStyle"" id=""backButton"" onclick=""goBack();"" type=""button""><span id=""back"">Back</span></BUTTON>
</body>
</HTML>
";
			return str_out;
		}
		
		#region fe2 stuff
		public override string PageTitle
		{
			get
			{
				return "LANDETRO MailSecurity [Quarantine]";
			}
		}        
        
		/// <summary>
		/// Returns the opening half of the page frame, tab strip first and then header; the markup
		/// leaves a table cell and a DIV open, which getLowContainer must close afterwards.
		/// </summary>
		public string getTopContainer( System.Web.UI.Page mp, string smallTitle, string Title, string Icon,
			string leftImage, string middleImage, 
			string rightImage,string rightbackImage,
			string Width, string Height)
		{
			return (this.getTopContainerTab(mp,smallTitle, leftImage, middleImage, rightImage, rightbackImage, Width, Height) + this.getTopContainerHeader(mp,Title, Icon));
		}

		public string getTopContainerTab( System.Web.UI.Page mp,string smallTitle, string leftImage, string middleImage, 
			string rightImage,string rightbackImage,
			string Width, string Height)
		{
			string str_out="";
			
			// Placeholders in <%name%> form are filled by the Replace calls below; Width is
			// concatenated directly into both width attributes.
			str_out=@"<TABLE id=""mainTopTbl"" style=""TABLE-LAYOUT: fixed"" cellSpacing=""0"" cellPadding=""0"" width=""" + Width + @""">" +
						@"<TBODY>" +
							@"<TR>" +
								@"<TD width=""" + Width + @""">" +
									@"<TABLE class=""TabStripLabelsStyle"" cellSpacing=""0"" cellPadding=""0"" width=""100%"" border=""0"">" +
										@"<TBODY>" +
											@"<TR>" +
												@"<TD>" +
													@"<TABLE class=""TabLabelSelectedStyle"" cellSpacing=""0"" cellPadding=""0"" width=""100%"" border=""0"">" +
														@"<TBODY>" +
															@"<TR>" +
																@"<TD><img border=0 src=""<%leftimage%>""></TD>" +
																@"<TD class=""TabLabelSelectedInnerStyle"" noWrap align=""center"" width=""140px"" background=""<%middleimage%>""><%smallTitle%></TD>" +
																@"<TD><img border=0 src=""<%rightimage%>""/></TD>" +
																@"<TD background = ""<%rightbackimage%>"" width=""100%"" align=right></TD>" +
															@"</TR>" +
														@"</TBODY>" +
													@"</TABLE>" +
												@"</TD>" +
											@"</TR>" +
										@"</TBODY>" +
									@"</TABLE>" +
								@"</TD>" +
							@"</TR>" +
							@"<TR>" +
								@"<TD class=""TabStripContentStyle"" id=""tab1"" vAlign=""top"" width=""100%"">";
			// Image paths pass through ResolveUrl, so app-relative values such as
			// "~/Img/tabLeftOn.gif" become paths the browser can load.
			str_out = str_out.Replace("<%smallTitle%>", smallTitle);
			str_out = str_out.Replace("<%leftimage%>", mp.ResolveUrl(leftImage));
			str_out = str_out.Replace("<%middleimage%>", mp.ResolveUrl(middleImage));
			str_out = str_out.Replace("<%rightimage%>", mp.ResolveUrl(rightImage));
			str_out = str_out.Replace("<%rightbackimage%>", mp.ResolveUrl(rightbackImage));
			str_out = str_out.Replace("<%width%>", Width);
			str_out = str_out.Replace("<%height%>", Height);
			
			return str_out;
		}

		public string getTopContainerHeader( System.Web.UI.Page mp,string Title, string Icon)
		{
			// Opens the content DIV and the outer panel cell, and leaves that cell open so the
			// page body lands inside it.
			string str_out=@"<DIV id=""contentDIV"" style=""WIDTH: 100%;"">" +
					@"<table class=""paneltable"">" +
						@"<tr>" +
							@"<td class=""paneltable_cell_item"">" +
								@"<table class=""headertable"">" +
									@"<tr>" +
										@"<td class=""headertable_cell_icon""><IMG src=""<%icon%>""></td>" +
										@"<td class=""headertable_cell_description""><%Title%></td>" +
									@"</tr>" +
								@"</table>" +
								@"<br>";
			str_out = str_out.Replace("<%Title%>",Title);
			str_out = str_out.Replace("<%icon%>", mp.ResolveUrl(Icon));
			return str_out;
		}

		/// <summary>
		/// Closes the header markup before the tab markup, the reverse of the order getTopContainer
		/// opened them, so the tags nest correctly.
		/// </summary>
		public string getLowContainer()
		{
			return ( getLowContainerHeader() + getLowContainerTab() );
		}

		public string getLowContainerTab()
		{
			return @"</TD></TR></TBODY></TABLE>";
		}

		public string getLowContainerHeader()
		{
			return @"</TD></TR></TABLE></DIV>";
		}
		/// <summary>
		/// Emits two link tags: the host-chosen stylesheet from the "stylesheet" parameter and the
		/// fixed tab strip stylesheet.
		/// </summary>
		public override string ContextMetaData 
		{
			get 
			{
				string stylesheet = this.Page.ResolveUrl(this.Host.GetParameter("stylesheet"));
				string str_out = "<LINK href='" + stylesheet + @"' type=""text/css"" rel=""stylesheet"">" + 
                            "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + this.Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css")+ "\">";
				return str_out;
			}
		}
		#endregion
		
		/// <summary>
		/// Fills a filter definition for the built-in folder IDs that isSpecialFolderCase accepts.
		/// Auto-purge is switched off first for every ID. Dates are written as MM/dd/yyyy with the
		/// invariant culture and compared against "ItemDeliveryDatePart". An unrecognised ID gets
		/// no conditions, and a null ID throws at the first Equals.
		/// </summary>
		public static void getCannedFilterDefinition(string folderID, ref IQuarFilterDef fdef)
		{
			fdef.AutoPurgeEnabled = false; //never purge this filter

			if( folderID.Equals("today") )
			{
				// Single equality on today's date, for example "03/14/2024" when run on that day.
				string day = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo );
				//remove all day parts
				QuarSimpleFilter qf = new QuarSimpleFilter( "ItemDeliveryDatePart",FILTEROPERATORS.EQUAL, day );
				qf.SaveToFilterDef( fdef );

			}
			else if( folderID.Equals("yesterday") )
			{
				// One day is subtracted from the current local time, so month and year boundaries
				// roll over correctly.
				DateTime dt = DateTime.Now;
				dt = dt.AddDays(-1);

				string day = dt.ToString("MM/dd/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo );
				//remove all day parts
				QuarSimpleFilter qf = new QuarSimpleFilter( "ItemDeliveryDatePart",FILTEROPERATORS.EQUAL, day );
				qf.SaveToFilterDef( fdef );

			}
			else if( folderID.Equals("allitems") )
			{
				// An OR expression with no conditions added.
				QuarComplexFilter qf = new QuarComplexFilter( EXPRESSIONOPERATORS.OR ); 
				qf.SaveToFilterDef( fdef );
			}
			else if( folderID.Equals("thisweek") )
			{
				// Upper bound of the range, today's date.
				string day = DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo );

				//we need to get the Monday of this week
				//loop thru - less or equals
				DateTime tmpDT = DateTime.Now;
				while( !System.DayOfWeek.Monday.Equals( tmpDT.DayOfWeek ) )
				{
					tmpDT = tmpDT.AddDays(-1);
				}

				string day7 = tmpDT.ToString("MM/dd/yyyy", System.Globalization.DateTimeFormatInfo.InvariantInfo );


				//remove all day parts
				QuarComplexFilter qcf = new QuarComplexFilter(EXPRESSIONOPERATORS.AND);
				// AND of the two bounds gives Monday through today inclusive.
				qcf.addCondition( new QuarSimpleFilter( "ItemDeliveryDatePart",FILTEROPERATORS.GREATEREQUAL,day7) );
				qcf.addCondition( new QuarSimpleFilter( "ItemDeliveryDatePart",FILTEROPERATORS.SMALLEREQUAL,day) );
				qcf.SaveToFilterDef( fdef );

			}
		}

		/// <summary>
		/// Wraps the strings provider so that a missing key yields an empty string instead of null.
		/// </summary>
		string getLocalText(string key)
		{
		
			if(StringsProvider1.GetString(null, key) != null)
				return StringsProvider1.GetString(null, key);
			else
			
				return "";
		}

		
		/// <summary>
		/// Defines openLink, which the folder links' javascript: hrefs call. It asks the frame
		/// named fraLeftFrame to refresh and open the given path, and does nothing when that frame
		/// is absent.
		/// </summary>
		private void registerRedirectScript()
		{
			string scriptString = @"<SCRIPT language='javascript'> 
						function openLink(pagePath)
						{
							var fra = window.parent.frames['fraLeftFrame'];
							if(fra!=null)
							{
								fra.window.RefreshAndOpen(pagePath);
							}
					    }
				</SCRIPT>";
			// Registered under a fixed key, so repeated calls add the script only once.
			Page.RegisterStartupScript("treeOpenScript",scriptString); 
		}
		
		/// <summary>
		/// Removes the named user node from the host's tree, then registers a script that refreshes
		/// the left frame. On any exception the error text goes to Label1 and the response
		/// redirects back to the original path.
		/// </summary>
		private void deleteItem(string pageName)
		{
			string page = Host.GetOriginalPath();
			try
			{
				Host.RemoveUserNode(pageName, "");
				//add a Reload Entire Tree script here
				string output = string.Format(OpenNewFilterScript,page);				
				Page.RegisterClientScriptBlock("NewFilterNavigation",output);
			}
			catch(Exception excp) 
			{
				Label1.Text = excp.ToString();
				Page.Response.Redirect(page);
			}
		}
		
		/// <summary>
		/// Callers pass name already truncated and HTML-encoded, and the full name is encoded here
		/// before the comparison. A title attribute with the full name is therefore emitted only
		/// when truncation shortened the label.
		/// </summary>
		public string getToolTipCode(string fullname, string name)
		{
			fullname = System.Web.HttpUtility.HtmlEncode(fullname);
			if(!fullname.Equals(name))
				return "title = \"" + fullname + "\"";
			else
				return "";

		}
		/// <summary>
		/// Builds the search folder table. It has three columns: link, item count and auto-purge
		/// text. It takes only nodes that carry a Name attribute and whose Page contains
		/// "quarantine.aspx?folderID". Any exception is traced and ends the loop, and the table is
		/// still closed with whatever rows were already written.
		/// </summary>
		private string processSearchFolders(System.Xml.XmlNodeList subNodeList, string nlevel)
		{	
			System.Diagnostics.Trace.WriteLine("Processing sub filter list...","QFE_Root");

			string str_out = "<br><span class=\"control_label\">Current search folders:</span><br><br>" + 
							"<table class=\"monitortable\"><tr><td width = \"60%\" class=\"monitortable_cell_header\">" + StringsProvider1.GetString(null, "filterName") + "</TD>" + 
							"<td class=\"monitortable_cell_header\">" + StringsProvider1.GetString(null, "numItems") + 
							"</TD><td class=\"monitortable_cell_header\">" +StringsProvider1.GetString(null, "autopurging") + "</TD></tr>";

			try
			{
				int idx = 0;
				System.Xml.XmlAttributeCollection attributes;
				for(idx = 0; idx < subNodeList.Count; idx++)
				{
					attributes = subNodeList.Item(idx).Attributes;
					// A node with a Name but no Page attribute throws here, and the catch below
					// handles it.
					if(attributes.GetNamedItem("Name") != null && attributes.GetNamedItem("Page").Value.ToString().IndexOf("quarantine.aspx?folderID") != -1 )
					{	string fullname = attributes.GetNamedItem("Name").Value.ToString();
						string shortname = (itemPage.truncateString(fullname, 38));
						shortname = System.Web.HttpUtility.HtmlEncode(shortname);
						System.Diagnostics.Trace.WriteLine("Processing sub filter [" + idx.ToString() + "] -- " + shortname,"QFE_Root");
						string page = attributes.GetNamedItem("Page").Value.ToString();
						string bpage = Host.GetOriginalPath();
						
						// For levels "0" and "1" the link target swaps qsubroot.aspx in the
						// original path for the node's Page; any other level keeps the original
						// path.
						if(nlevel.Equals("0"))
						{
							bpage = bpage.Replace("qsubroot.aspx", page);
						}
						else if(nlevel.Equals("1"))
						{
							bpage = bpage.Replace("qsubroot.aspx", page);
						}


						string folderID="";
						// Takes everything after "folderID="; its 9 characters are skipped, so
						// "quarantine.aspx?folderID=today" yields "today".
						if(page.IndexOf("folderID=")!= -1)
							folderID = page.Substring(page.IndexOf("folderID=") + 9);

						str_out = str_out + @"<tr><td class=""monitortable_cell_item""><A href=""javascript:openLink('" + bpage + "');\" " +
															 getToolTipCode(fullname,shortname) + @">" + 
															shortname + "</A></td>"; 
						
						//get the count of items in this folder
						string enabledString="";
						int numItems = 0;
						numItems = getNumItemsFromFolder(folderID, out enabledString);
						str_out = str_out + @"<td class=""monitortable_cell_item"">" + numItems.ToString();
						str_out = str_out + "</td>";
						str_out = str_out + @"<td class=""monitortable_cell_item"">" + enabledString;
						str_out = str_out + "</td></tr>";
					}
				}

			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Error processing sub filter list :: " + e.Message,"QFE_Root");
			}
			str_out = str_out + "</table>";
			return str_out;
		}

		/// <summary>
		/// True only for the four IDs that getCannedFilterDefinition handles, matched
		/// case-sensitively; a null ID falls to default and gives false.
		/// </summary>
		public static bool isSpecialFolderCase(string folderID)
		{
			bool rVal = false;
			switch(folderID)
			{
				case "today":
					rVal = true;
					break;
				case "yesterday":
					rVal = true;
					break;
				case "thisweek":
					rVal = true;
					break;
				case "allitems":
					rVal = true;
					break;
				default:
					rVal = false;
					break;
			}
			return rVal;

		}

		/// <summary>
		/// Returns the item count for one folder and sets enabledString to the auto-purge text.
		/// Special IDs get a fresh definition filled by getCannedFilterDefinition, and other IDs
		/// are loaded from the store. A missing definition or any exception yields 0 and an empty
		/// string.
		/// </summary>
		private int getNumItemsFromFolder(string folderID, out string enabledString)
		{

				// Default text, kept only if the code below neither overwrites it nor fails.
				enabledString = StringsProvider1.GetString(null, "autopurgingEnabled");

				QSSRESULT resultSet;

				int numItems = 0;

				try
				{
					System.Diagnostics.Trace.WriteLine("Processing filter " + folderID, "QFE_Root");

					IQuarFilterManager  qfMan = serverClass.getQuarFilterManager();

                    IQuarFilterDef  fdef = null;

					if( qSubRoot.isSpecialFolderCase( folderID ) )
					{
						qfMan.createFilterDef( out fdef );
						qSubRoot.getCannedFilterDefinition( folderID, ref fdef );				
					}
					else
					{
						qfMan.loadFilterDef(folderID, out fdef);
					}

					if ( fdef != null )
					{
						if(fdef.AutoPurgeEnabled)
							enabledString = StringsProvider1.GetString(null, "autopurgingEnabled").Replace("(*)",fdef.AutoPurgeInterval.ToString());
						else
							enabledString = StringsProvider1.GetString(null, "autopurgingDisabled");

							
						// The count shown is the out value of getNumPages on a snapshot built with
						// a null second argument and 1 as the last.
						IQuarSnapShotFromFilter sqsff = qfMan.getQuarSnapShotFromFilter( fdef, null, 1 );

						resultSet = sqsff.getNumPages(out numItems);
						// A maintenance result sends the browser to the maintenance page.
						if(resultSet.Equals(QSSRESULT.QSS_MAINTENANCE))
						{
							System.Diagnostics.Trace.WriteLine("Redirecting to maintenance","QFE_Root");
							Page.Response.Redirect(this.Page.ResolveUrl("~/maintanance.aspx"));
						}
					}
					else
					{
						numItems = 0;
						enabledString = "";
						System.Diagnostics.Trace.WriteLine("Filter definition does not exist. QuarFilterManager.loadFilterDef returned null.", "QFE_Root");	
					}
				}
				catch(Exception qe)
				{
					numItems = 0;
					enabledString = "";
					System.Diagnostics.Trace.WriteLine("Error :: " + qe.Message,"QFE_Root");			
				}
			
				return numItems;

		}
		
		
		/// <summary>
		/// Runs on every request, first request and postback alike; the folder listing itself is
		/// built only on the first request.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            System.Diagnostics.Trace.WriteLine("page loading...", "QFE_Root");
            // A posted DELETEPAGENAME field names a node to remove; only its first value is used,
            // and an empty value is traced and ignored.
            if (this.Page.Request.Form.GetValues("DELETEPAGENAME") != null)
			{
				string name = this.Page.Request.Form.GetValues("DELETEPAGENAME")[0].ToString();
				if(name.Length > 0)
				{	System.Diagnostics.Trace.WriteLine("deleting " + name,"QFE_Root");
					this.deleteItem(name);
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("empty pagename for deletion","QFE_Root");
				}
			}

            // Header and footer frame markup go into labels placed around the page body.
            ContainerPrefix.Text = this.getTopContainer(this.Page,
                "Quarantine",
                StringsProvider1.GetString(null, "mainTitle") ,
                "~/Img/quarantine.gif",
                
                "~/Img/tabLeftOn.gif",
                "~/Img/tabMiddleOn.gif",
                "~/Img/tabRightOn.gif",
                "~/Img/tabRightOnBack.gif",
                "100%",
                "550"
                        );

			ContainerSuffix.Text = this.getLowContainer();

			// The level decides the layout: "0" lists folders plus search folders, "1" lists
			// search folders only. It is saved to ViewState for newFolder_Click.
			if(Host.GetParameter("nodelevel")!=null)
            {
				nlevel = Host.GetParameter("nodelevel");
				System.Diagnostics.Trace.WriteLine("node level is " + nlevel,"QFE_Root");
				this.ViewState["nlevel"] = nlevel;
			}
			else
				System.Diagnostics.Trace.WriteLine("null node level","QFE_Root");
		
			this.registerRedirectScript();
			
			remotingURI = Host.GetParameter("RemotingURI"); 
			System.Diagnostics.Trace.WriteLine("setting remoting connection to " + remotingURI,"QFE_Root");
			this.ViewState["remotingURI"] = remotingURI;
			serverType = typeof(SelraNix.ML.QSS.IQuarantineStore);
			// Activator.GetObject returns a proxy for the object at remotingURI; calls on it go to
			// the remote store.
			serverClass   =  (IQuarantineStore)Activator.GetObject(serverType, remotingURI); 
			
			System.Xml.XmlNodeList nodeList = null;
			System.Xml.XmlNodeList subNodeList = null;
			System.Diagnostics.Trace.WriteLine("Getting xml node ","QFE_Root");
			System.Xml.XmlNode parentNode;
			try
			{
				// The folders to list are the siblings of the current node, reached through its
				// parent. If this fails, the level becomes "-1", which matches neither listing
				// branch.
				parentNode = Host.GetNode();
				parentNode = parentNode.ParentNode;
				nodeList = parentNode.ChildNodes;
			}
			catch(Exception nerr)
			{
				System.Diagnostics.Trace.WriteLine("Error retrieving node folders :: " + nerr.Message,"QFE_Root");
				nlevel="-1";
			}
			try
			{

				if(!Page.IsPostBack)
				{
					Label1.Text = Label1.Text + @"<table class=""grouptable""><tr><td class=""grouptable_cell_header"">" + StringsProvider1.GetString(null, "subtitle")+ @"</td></tr>" +
																@"<tr><td class=""grouptable_cell_item"">";

					// Level "0" shows folder links with counts but no auto-purge column. A node
					// whose Page contains "qsubroot.aspx" supplies the search folder list, and the
					// last such node wins.
					if ("0".Equals(nlevel) )
					{
						Label1.Text = Label1.Text + "<table class=\"monitortable\">" + 
							"<tr><td class=\"monitortable_cell_header\">" + getLocalText("filterName") + "</TD>" + 
							"<td class=\"monitortable_cell_header\">" + getLocalText("numItems") + "</TD></tr>";

						int idx = 0;
						System.Xml.XmlAttributeCollection attributes;
						for(idx = 0; idx < nodeList.Count; idx++)
						{
							attributes = nodeList.Item(idx).Attributes;
							if(attributes.GetNamedItem("Name") != null && attributes.GetNamedItem("Page").Value.ToString().IndexOf("quarantine.aspx?folderID") != -1 )
							{
								string name = attributes.GetNamedItem("Name").Value.ToString();
								string label = (itemPage.truncateString(name, 38));
								label = System.Web.HttpUtility.HtmlEncode(label);
		
								string page = attributes.GetNamedItem("Page").Value.ToString();
								string bpage = Host.GetOriginalPath();
								bpage = bpage.Replace("qsubroot.aspx", page);	

								string folderID="";
								if(page.IndexOf("folderID=")!= -1)
								folderID = page.Substring(page.IndexOf("folderID=") + 9);
								

								Label1.Text = Label1.Text + @"<tr><td class=""monitortable_cell_item"" width = ""60%""><A href=""javascript:openLink('" 
											+ bpage + "');\" " + getToolTipCode(name,label) + ">" + label 
											+ "</A></td>"; 

								string enabledString = "";
								int numItems = getNumItemsFromFolder(folderID, out enabledString);
								Label1.Text = Label1.Text + @"<td class=""monitortable_cell_item"">" + numItems.ToString();
								Label1.Text = Label1.Text + "</td></tr>";

							}
							else if(attributes.GetNamedItem("Name") != null && attributes.GetNamedItem("Page").Value.ToString().IndexOf("qsubroot.aspx") != -1 )
							{
								subNodeList = nodeList.Item(idx).ChildNodes;
							}
						}
						Label1.Text = Label1.Text + "</table>";
                    
                        // The search folder table is appended only when that node has more than
                        // one child.
                        if(subNodeList!=null && subNodeList.Count > 1)
						{
							Label1.Text = Label1.Text + this.processSearchFolders(subNodeList, nlevel);
						}
					}
					else if("1".Equals(nlevel))
					{
						// At level "1" the siblings are themselves the search folders.
						Label1.Text = Label1.Text + this.processSearchFolders(nodeList, nlevel) ;
					}
					Label1.Text = Label1.Text + "</td></tr></table>";
				}			
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("ERROR :: (Page_Load) :: " + ex.Message);
				// Any listing failure replaces the whole label content with the error message.
				Label1.Text = "Unable To connect to Server : A server error occured when accessing the requesed page.<p><b>Detailed description of this error: </b> - " + ex.Message;
			}
			// License check against a separate endpoint named by the "RemotingUtil" app setting.
			// These locals shadow the fields, so serverClass still refers to the quarantine store
			// afterwards.
			try
			{
				System.Diagnostics.Trace.WriteLine("Initialising License Key management. ","QFE_Root");

				string remoteAddress = System.Configuration.ConfigurationSettings.AppSettings["RemotingUtil"];

				System.Diagnostics.Trace.WriteLine("Web Config supplied remote address is :: " + remoteAddress,"QFE_Root");			
				
				Type serverType = typeof(MEC.Configuration.RemotingHelper);
				MEC.Configuration.RemotingHelper serverClass = (MEC.Configuration.RemotingHelper)Activator.GetObject(serverType, remoteAddress); 

				// Defaults apply if the remote call leaves the values unchanged: expired with code
				// -1, which maps to no message.
				bool expired = true;
				int messageCode = -1;

				System.Diagnostics.Trace.WriteLine("Calling remote method.","QFE_Root");

				serverClass.checkProductExpiry(ref messageCode, ref expired); //returns true if product is to expire, + message to display to user

				System.Diagnostics.Trace.WriteLine("expired value is :: " + expired.ToString(),"QFE_Root");
				System.Diagnostics.Trace.WriteLine("messageCode value is :: " + messageCode.ToString(),"QFE_Root");
			
				string mess = "";
				// Codes 0, 1 and 2 pick a localized message; any other code leaves it empty.
				if(messageCode == 0)
					mess = StringsProvider1.GetString("LicenseMessage.m0");
				if(messageCode == 1)
					mess = StringsProvider1.GetString("LicenseMessage.m1");
				if(messageCode == 2)
					mess = StringsProvider1.GetString("LicenseMessage.m2");

				// The warning is placed ahead of the frame markup, above the tab strip.
				if(expired)
					ContainerPrefix.Text = "<span class=\"message_warning\">" + mess + "</span><br/><br/>" + ContainerPrefix.Text;

			}
			catch(Exception lm_remote_ex)
			{
				System.Diagnostics.Trace.WriteLine("Error calling remote method :: " + lm_remote_ex.Message,"QFE_Root");			

				// On a remote failure the m1 message plus the exception text is shown as a warning
				// regardless of expiry.
				string mess = StringsProvider1.GetString("LicenseMessage.m1") + "<br/><br/>" + lm_remote_ex.Message;
				ContainerPrefix.Text = "<span class=\"message_warning\">" + mess + "</span><br/><br/>" + ContainerPrefix.Text;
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
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Button3.Click += new System.EventHandler(this.Button3_Click);
			this.Button2.Click += new System.EventHandler(this.Button2_Click);
			this.newFolder.Click += new System.EventHandler(this.newFolder_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Both level branches redirect to the newfilter page in the same directory; without a
		/// saved level the click does nothing.
		/// </summary>
		private void newFolder_Click(object sender, System.EventArgs e)
		{
			string page = Host.GetOriginalPath();
			if(this.ViewState["nlevel"] != null)
			{
				if(this.ViewState["nlevel"].Equals("1"))
				{
					Page.Response.Redirect(page.Replace("qsubroot.", "newfilter."));
				}
				else
				{
					Page.Response.Redirect(page.Replace("qsubroot.", "newfilter."));
				}
			}
		}

		/// <summary>
		/// Address search: the trimmed text is URL-encoded and passed to the quarantine page as
		/// searchuser; blank input shows a warning instead.
		/// </summary>
		private void Button1_Click(object sender, System.EventArgs e)
		{
			if(AddressTextBox.Text.Trim().Length > 0)
			{
				string page = Host.GetOriginalPath();
				page = page.Replace("qsubroot.", "quarantine.");
				page += "?searchuser=" + System.Web.HttpUtility.UrlEncode(AddressTextBox.Text.Trim());
				Page.Response.Redirect(page);
			}
			else
			{
				warningLabel.Visible = true;
				warningLabel.Text = "Address field is empty. Please enter a keyword to search.";
			}
		}

		/// <summary>
		/// Same flow as the address search, passing the reason text as searchreason.
		/// </summary>
		private void Button2_Click(object sender, System.EventArgs e)
		{
			if(ReasonTextBox.Text.Trim().Length > 0)
			{
				string page = Host.GetOriginalPath();
				page = page.Replace("qsubroot.", "quarantine.");
				page += "?searchreason=" + System.Web.HttpUtility.UrlEncode(ReasonTextBox.Text.Trim());
				Page.Response.Redirect(page);
			}
			else
			{
				warningLabel.Visible = true;
				warningLabel.Text = "Reason field is empty. Please enter a keyword to search.";
			}
		}

		/// <summary>
		/// Same flow, passing the subject text as searchsubject.
		/// </summary>
		private void Button3_Click(object sender, System.EventArgs e)
		{
			if(SubjectTextBox.Text.Trim().Length > 0)
			{
				string page = Host.GetOriginalPath();
				page = page.Replace("qsubroot.", "quarantine.");
				page += "?searchsubject=" + System.Web.HttpUtility.UrlEncode(SubjectTextBox.Text.Trim());
				Page.Response.Redirect(page);
			}
			else
			{
				warningLabel.Visible = true;
				warningLabel.Text = "Subject field is empty. Please enter a keyword to search.";
			}
		}

		/// <summary>
		/// Holds "0", "1", "-1" after a node lookup failure, or null when the host gave no level.
		/// </summary>
		private string nlevel;
		private string OpenNewFilterScript = @"
					<SCRIPT language=""javascript"">
						var fra = window.parent.frames['fraLeftFrame'];
						if(fra!=null)
						{{
							fra.window.Refresh();
						}}
					</SCRIPT>";

	}
}
