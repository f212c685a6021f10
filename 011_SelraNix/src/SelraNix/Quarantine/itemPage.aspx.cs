/*
 * Shows the details of one quarantined mail item and runs actions on it, using a remote quarantine
 * store reached through .NET Remoting. On a first GET, Page_Load does one of two things. It either
 * streams a requested item or part back as a download (downloadData, sendStream), or it loads the
 * item's properties, threat lists and parts and turns them into labels, HTML tables, hidden inputs
 * and generated JavaScript. Text bodies become tabs that are written into a frame, and every other
 * part becomes an attachment row. The long item id reaches postbacks through ViewState, where the
 * button handlers call the store and then redirect. A license expiry check runs at the end of
 * every load.
 */
namespace SelraNix.Quarantine
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Common.Web.FEViews;
	using System.Configuration;
	using System.Collections;

	using SelraNix.ML.QSS;
	using System.IO;
	using System.Text;
	using MEC;
	using System.Text.RegularExpressions;
	using MEC.Configuration;
	
	using LANDETRO.Utils;

	/// <summary>
	/// Its control fields are bound by the page markup. The other fields are filled during a
	/// request, and only ViewState carries values into a later postback.
	/// </summary>
	public class itemPage : LANDETRO.Common.Web.FEViews.BaseView
	{
		/// <summary>
		/// Becomes true only after the scrubber has been created and configured. cleanScript checks
		/// it and, when it is false, shows an error text instead of the HTML body.
		/// </summary>
		private bool htmlscInit = false;
		/// <summary>
		/// Threat priority above which a part's HTML body is shown as escaped source rather than
		/// rendered. It is read from the host parameter in Page_Load, with 550 used when the
		/// parameter is absent or cannot be parsed.
		/// </summary>
		private int threatPriorityLimit = 0;
		/// <summary>
		/// Long item id taken from the longID request parameter. Every store call uses it, and it
		/// is copied into ViewState so the button handlers can use it on postback.
		/// </summary>
		public String itemID;
		/// <summary>
		/// Short item id read from the item properties. It appears in the container title and in
		/// generated download file names, and is empty when the property is missing.
		/// </summary>
		public String sItemID;
		///RemotingStub stuff
		public IQuarantineStore serverClass;
		public Type serverType;
		public String remotingURI;

		protected System.Web.UI.WebControls.Button ApproveButton;
		protected System.Web.UI.WebControls.Button DeleteButton;
		protected System.Web.UI.WebControls.Button ResubmitButton;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label txtModule;
		protected System.Web.UI.WebControls.Label moduleLBL;
		protected System.Web.UI.WebControls.Label txtAllModules;
		protected System.Web.UI.WebControls.Label txtDate;
		protected System.Web.UI.WebControls.Label dateLBL;
		protected System.Web.UI.WebControls.Label senderLBL;
		protected System.Web.UI.WebControls.Label subjectLBL;
		protected System.Web.UI.WebControls.Label txtTo;
		protected System.Web.UI.WebControls.Label toLBL;
		protected System.Web.UI.WebControls.Label txtAttachments;
		protected System.Web.UI.WebControls.Label attachmentTable;
		protected System.Web.UI.WebControls.Label texthtmlpartheader;
		protected System.Web.UI.WebControls.Label txtFrom;
		protected System.Web.UI.WebControls.Label txtSubject;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.Button BackButton;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label downloadEmailTxtLabel;
		protected System.Web.UI.WebControls.Label ContainerPrefix;
		protected System.Web.UI.WebControls.Label ContainerSuffix;
		/// <summary>
		/// Item management interface obtained from the remote store. Page_Load and each button
		/// handler fetch it before use, and every item, part and threat call goes through it.
		/// </summary>
		public IQuarManageItem manager;
		/// <summary>
		/// Created only on a first GET that is not a download, so HTML can be scrubbed only in that
		/// path.
		/// </summary>
		private CHTMLScrubberClass htmlsc;
		protected System.Web.UI.WebControls.Image itemWarningIcon;
		protected System.Web.UI.WebControls.Label itemThreatDetail;
		protected System.Web.UI.WebControls.Label txtAllItemThreats;
		/// <summary>
		/// Extra text appended to the scrubber failure message that replaces an HTML body when the
		/// scrubber could not be configured.
		/// </summary>
		private string htmlscError="";
		protected System.Web.UI.WebControls.Image allModulesExpand;
		protected System.Web.UI.WebControls.Image itemLevelExpand;
		protected System.Web.UI.WebControls.Label txtSource;
		protected System.Web.UI.WebControls.Label sourceLBL;
		protected System.Web.UI.WebControls.Label infoStore_HTML;
		/// <summary>
		/// Recomputed for each part in the display loop. It starts true and turns false when any
		/// threat on that part has a priority above threatPriorityLimit.
		/// </summary>
		private bool displaySource = false;
		protected System.Web.UI.WebControls.Button ApproveStripBtn;
		protected System.Web.UI.WebControls.Button DeleteNotifyBtn;
		/// <summary>
		/// True for source classes "10" and "20". In that mode one downloadEmail() function is
		/// appended to the main script, instead of being registered per part through
		/// registerDownloadEmailCode.
		/// </summary>
		private bool gatewayMode = false;
		/// <summary>
		/// Resolves the host's stylesheet parameter into a URL the browser can request.
		/// </summary>
		public String cssPathURL
		{
			get
			{
				return Page.ResolveUrl(Host.GetParameter("stylesheet"));
			}
		}

		#region base overrides
		public override string PageTitle
		{
			get
			{
				return "LANDETRO MailSecurity [Quarantined Item Details]";
			}
		}

		/// <summary>
		/// Returns two stylesheet link tags, each resolved against the application root, for the
		/// base view to emit.
		/// </summary>
		public override string ContextMetaData
		{
			get
			{
				string al;
				al = Page.ResolveUrl("~/Styles/msecwi.css");
				return "<LINK href='"+al+"' type=\"text/css\" rel=\"stylesheet\">"+
				"<link rel=\"stylesheet\" type=\"text/css\" href=\""+Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css")+"\">";		 
			}
		}
		#endregion

		/// <summary>
		/// Returns whatever the strings provider gives for the key. A null result is passed through
		/// as null.
		/// </summary>
		public string getValueFromKey(string key)
		{
			string temp = StringsProvider1.GetString(null,key);
			if(temp != null)
			{
				return temp;
			}
			return null;
		}

		/// <summary>
		/// Reads the whole stream in 50 KB blocks and decodes it with one Decoder, so a multi-byte
		/// character split across two reads is joined in the next call. The stream is not closed
		/// here; the caller closes it.
		/// </summary>
		private StringBuilder getStreamString(Stream partData,int codePageValue)
		{
			// A positive code page selects that encoding. Zero or less selects UTF-8. Page_Load
			// always passes 0.
			Encoding eReader = codePageValue > 0 ? Encoding.GetEncoding(codePageValue) : new UTF8Encoding(true);
			Decoder decoder = eReader.GetDecoder();
			StringBuilder sb = new StringBuilder();
			System.Diagnostics.Trace.WriteLine(eReader.EncodingName,"QFE_ItemDetails");
			byte[] buffer = new byte[51200];
			// Sized for the worst case of a full buffer, so one GetChars call can never overflow
			// the char array.
			char[] chars = new char[eReader.GetMaxCharCount(buffer.Length)];
			int dataLength = 0;
			while(true)
			{
				dataLength = partData.Read(buffer,0,buffer.Length);
				if(dataLength<=0)
				{
					break;
				}
				int charCount = decoder.GetChars(buffer,0,dataLength,chars,0);
				sb.Append(chars,0,charCount);
			}
			return sb;
		}

		/// <summary>
		/// Maps the whole-item marker "-1" to an empty string and returns any real part number
		/// unchanged.
		/// </summary>
		private string getPartNumString(string partNum)
		{
			if(partNum.Equals("-1")) return "";
			else return partNum;
		}

		/// <summary>
		/// Builds a JavaScript snippet that downloads the item or a part. It does this by pointing
		/// the hidden dataDownloadFrame at this page's URL with download query parameters, which
		/// downloadData then serves. A non-zero malicious flag wraps the snippet in a confirm()
		/// using the downloadWarning text.
		/// </summary>
		private string downloadEmailCode(string sItemID, string fileName, string partNum, int malicious)
		{
			string holderCode = null;

			if (malicious != 0)
			{
				holderCode = "if (confirm('"+StringsProvider1.GetString(null, "downloadWarning")+"')){";
			}
			else
			{
				holderCode = "{";
			}

			// An empty file name is replaced from the short id, so sItemID "42" gives
			// "item42.eml".
			if(fileName.Length==0)
			{
				fileName = "item" + sItemID + ".eml";
			}
			// The itemID parameter comes from ViewState, not from the sItemID argument. All four
			// parameters must be non-empty for downloadData to treat the request as a download.
			string args = "?contentType=Application/x-msdownload&fileName="+fileName+"&itemID="+
				scriptUrlValue(ViewState["itemID"].ToString())+"&partNumber="+partNum;
			// Keeps the current path without its query string and appends the new query, so the
			// request comes back to this same page.
			holderCode += "df = document.getElementById(\"dataDownloadFrame\");df.src = this.window.location.href.substring(0,this.window.location.href.indexOf('?')) + '"+args+"';";
			holderCode += "}";
			return holderCode;
		}

		/// <summary>
		/// URL-encodes the value and backslash-escapes any single quote left afterwards, so the
		/// result can sit inside a single-quoted JavaScript string.
		/// </summary>
		private static string scriptUrlValue(string value)
		{
			return HttpUtility.UrlEncode(value).Replace("'","\\'");
		}

		/// <summary>
		/// Cuts strings longer than the limit and appends "...". For example, ("abcdef", 3) gives
		/// "abc...". A null string throws.
		/// </summary>
		public static string truncateString(string str, int stringSize)
		{
			if (str.Length > stringSize)
			{
				return str.Substring(0, stringSize) + "...";
			}
			else
			{
				return str;
			}
		}
		/// <summary>
		/// Prepares a body part so it can be stored in a double-quoted hidden input value. The
		/// result depends on the content type: plain text is escaped, HTML is scrubbed and then
		/// escaped, and any other type is returned as read.
		/// </summary>
		private string cleanScript(StringBuilder streamContents,string cType)
		{
			string newString=null;

			if(cType.Equals("text/plain"))
			{
				// "&" is replaced first, so the entities added by the following replacements are
				// not escaped a second time.
				streamContents = streamContents.Replace("&","&amp;");
				streamContents = streamContents.Replace("\"","&quot;");
				// "&jlt;" and "&jgt;" survive the browser's decoding of the attribute value.
				// clickedTD turns them back into "&lt;" and "&gt;" before writing to the frame, so
				// text that was a literal "<" still displays as a character rather than becoming
				// markup.
				streamContents = streamContents.Replace("<","&jlt;");
				streamContents = streamContents.Replace(">","&jgt;");
                // Only CRLF pairs become line breaks; a lone "\n" is left as it is.
                streamContents = streamContents.Replace("\r\n", "<br>");		 
				newString = streamContents.ToString();			
			}
			else if(cType.Equals("text/html"))
			{
 				// Without a configured scrubber, the HTML is never passed on as written; an error
 				// text takes its place.
 				if(htmlscInit)
				{
					object objOutput = string.Empty;
					object objState = null;
					
					newString = streamContents.ToString();
                    // The scrubbed markup comes back through the objOutput ref argument, which
                    // starts as an empty string.
                    htmlsc.Scrub(newString,ref objOutput,"",ref objState);	 
					newString = (string) objOutput;                    
				}
				else
				{
					newString = "Error Loading HTML content. Scrubber failed.<br><br>" + htmlscError;
				}				
				// The scrubbed markup keeps its tags. Escaping "&" and double quotes lets it sit
				// inside the hidden input's value, and the browser restores both when it reads the
				// attribute.
				newString = newString.Replace("&","&amp;");
				newString = newString.Replace("\"","&quot;");
				newString = newString.Replace("&lt;","&jlt;");
				newString = newString.Replace("&gt;","&jgt;");
			}
			else
			{
				newString = streamContents.ToString();
			}
			 
			return newString;
		}

		/// <summary>
		/// Turns a byte count in string form into a size with one unit, rounded to two decimals.
		/// </summary>
		private string formatNumber(string filelength)
		{
			string[] sSize = new string[4];
			sSize[3] = "Gb";
			sSize[2] = "Mb";
			sSize[1] = "Kb";
			sSize[0] = "b";

			if(filelength != "")
			{
				try
				{
					long lSize = long.Parse(filelength);
					int i = 3;
					double lNewSize = 0;
					// Tries GB, then MB, then KB, then bytes, and returns the first unit where the
					// value is above 1. For example, "1536" gives 1.5 in the KB step, so the
					// result is "1.5Kb". "1024" is exactly 1 in the KB step, so it falls to bytes
					// and gives "1024b".
					while (i > -1)  
					{
						lNewSize = lSize / System.Math.Pow(1024, i );  
						if (lNewSize>1)
						{
							return (System.Math.Round(lNewSize, 2) + sSize[i] );
						}
						i--;
					}
					// Reached for counts of 1 or less, such as "1" giving "1b" or "0" giving "0b".
					return (filelength + sSize[0]);
				}
				catch(Exception)
				{
					// Any text that long.Parse rejects shows as "0b".
					return ("0" + sSize[0]); 
				}			 
			}
			else
			{
				// An empty length string yields just "b".
				return sSize[0];
			}
		}

		/// <summary>
		/// Puts the page into its "item unavailable" state. It hides the body frame and download
		/// button through a startup script, hides the action buttons and header labels, and
		/// replaces the body and attachment areas with the already-deleted texts. It is used on
		/// resynch, on a failed part, and on any error during loading.
		/// </summary>
		private void hidePageItems()
		{
			string finalJavaScript = "<SCRIPT language=javascript type=text/javascript>var textHTMLFrame = document.getElementById(\"texthtmlpartFrame\");" +
				"textHTMLFrame.style.visibility = \"hidden\";" +
				"var emailDownloadB = document.getElementById(\"sdownloadButton\");" +
				"emailDownloadB.style.visibility = \"hidden\";" +
				"</SCRIPT>";

			// The script key stops a second call in the same request from adding the hiding script
			// again.
			if(!Page.IsClientScriptBlockRegistered("hidingCodeScript"))
			{			
				Page.RegisterStartupScript("hidingCodeScript",finalJavaScript);
			}

			ApproveButton.Visible = false;
			DeleteButton.Visible = false;
			ResubmitButton.Visible = false;
			ApproveStripBtn.Visible = false;
			DeleteNotifyBtn.Visible = false;
			txtAllModules.Visible = false;
			dateLBL.Visible = false;
			subjectLBL.Visible = false;
			senderLBL.Visible = false;
			sourceLBL.Visible = false;
			toLBL.Visible = false;
			moduleLBL.Visible = false;
			downloadEmailTxtLabel.Visible = false;
			texthtmlpartheader.Text = StringsProvider1.GetString(null,"itemAlreadyDeletedNoBody");
			attachmentTable.Text = StringsProvider1.GetString(null,"itemAlreadyDeletedNoAtta");
			allModulesExpand.Visible = false;

		}

		/// <summary>
		/// Writes the stream to the response as an attachment with a URL-encoded file name and an
		/// explicit length. The stream is closed in every case.
		/// </summary>
		private void sendStream(System.IO.Stream itemStream, string rfileName,string contentType)
		{		
			// Only the parts around the last dot are encoded, so the extension keeps its literal
			// dot. For example, "my file.doc" becomes "my+file.doc".
			int index = rfileName.LastIndexOf(".");
			string filename="";
			if(index!=-1)
			{
				filename = HttpUtility.UrlEncode(rfileName.Substring(0,index))+ "." + HttpUtility.UrlEncode(rfileName.Substring(index+1));
			}
			else
			{
				filename = HttpUtility.UrlEncode(rfileName);
			}

			// Encoded names longer than 230 characters are replaced by a fixed prefix plus the
			// last five characters of the raw name, which keeps a typical extension such as
			// ".xlsx".
			if(filename.Length>230)
			{
				filename = "_longfilename_"+rfileName.Substring(rfileName.Length -5);
			}
			System.Diagnostics.Trace.WriteLine("encoded filename before adding to header is :: "+filename,"QFE_ItemDetails");

			try
			{
			// Non-empty streams are copied in 50 KB blocks with a flush after each block. An empty
			// stream still produces an attachment response, but with no body and no Content-Length
			// header.
			if(itemStream.Length>0)
			{
				Response.Clear();		
				Response.AddHeader("Content-Disposition", "attachment;filename=" + filename );
				Response.AddHeader("Content-Length", itemStream.Length.ToString());
				Response.ContentType = "application/octet-stream";
				byte[] buffer = new byte[51200];
				int dataLength = itemStream.Read(buffer, 0, buffer.Length);
				while(dataLength>0)
				{	
					Response.OutputStream.Write(buffer, 0, dataLength );
					Response.Flush();	
					dataLength = itemStream.Read(buffer,0,buffer.Length);
				}
				itemStream.Close();
				Response.Close();
			}
			else
			{	
				Response.Clear();		
				Response.AddHeader("Content-Disposition", "attachment;filename=" + filename );
				Response.ContentType = "application/octet-stream";
				byte[] buffer = new byte[0];
				Response.BinaryWrite(buffer);
				Response.Close();
			}
			}
			finally
			{
				// Runs even if writing to the response throws, so the remote stream is always
				// released.
				itemStream.Close();
			}
		}

		/// <summary>
		/// Returns true when the request was a download and has been answered, which tells
		/// Page_Load to skip building the page. Returns false when the request was not a download
		/// or the download failed.
		/// </summary>
		private bool downloadData()
		{
			try
			{
				string itemID = "";
				string partNum = "";
				string fileName = "";
				string contentType = "";
				System.Diagnostics.Trace.WriteLine("Checking for data download request", "QFE_ItemDetails");
				if (Request.Params["contentType"] != null)
				{
					contentType = Request.Params["contentType"];
				}
				if(Request.Params["fileName"] != null)
				{
					fileName = Request.Params["fileName"];
				}
				if (Request.Params["itemID"] != null)
				{
					itemID = Request.Params["itemID"];
				}
				if (Request.Params["partNumber"] != null)
				{
					partNum = Request.Params["partNumber"];
				}

				// All four parameters must be present and non-empty. A normal page visit carries
				// none of them, so it goes to the false branch.
				if(itemID.Length>0 && partNum.Length>0 && contentType.Length>0 && fileName.Length>0)
				{
					System.Diagnostics.Trace.WriteLine("Remotely requestign data for : " 
						+ "itemID = " + itemID
						+ " partNumber = " + partNum
						+ " filename = " + fileName
						+ " contentType = " +contentType
						,"QFE_ItemDetails");
					Stream partData=null;
					// "-1" asks for the whole stored item. Any other value is parsed as a part
					// index, and a value that is not a number throws into the catch below.
					if(partNum.Equals("-1"))
					{
						manager.getItemData(itemID,out partData);
					}
					else
					{
						manager.getItemPartData(itemID,int.Parse(partNum),out partData);
					}

					System.Diagnostics.Trace.WriteLine("Stream retrieved ok.","QFE_ItemDetails");
					sendStream(partData,fileName,contentType);
					System.Diagnostics.Trace.WriteLine("Sending stream." , "QFE_ItemDetails");
					try
					{
						// Response.End stops the request by raising an exception. Catching it here
						// means it is only traced.
						Response.End();
					}
					catch(System.Exception)
					{
						System.Diagnostics.Trace.WriteLine("Ending Response..." , "QFE_ItemDetails");
					}
					return true;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("No data download request.", "QFE_ItemDetails");
					return false;
				}
			}
			catch(Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Error : " + e.Message, "QFE_ItemDetails");
				return false;
			}
		}

		/// <summary>
		/// Fills the To label with a one-column table holding one row per recipient. Fewer than
		/// four recipients get the small span class and four or more get the large one, so 3
		/// recipients give recipientSpanSmall. The sender argument is not read.
		/// </summary>
		private void generateAddressInfoHTML(string senderName, System.Collections.ArrayList recipientNames)
		{
			string generatedHTML = "<table border=0 cellpadding=2 cellpadding=1 width=\"100%\">";
			if(recipientNames.Count<4)
			{
				toLBL.CssClass = "recipientSpanSmall";
			}
			else
			{
				toLBL.CssClass = "recipientSpanLarge";
			}
			for(int i=0;i<recipientNames.Count;i++)
			{
				generatedHTML += "<tr>" +
					"<td width=\"100%\">" + recipientNames[i].ToString() + "</td>" +
					"</tr>";
			}
			generatedHTML += "</table>";
			toLBL.Text = generatedHTML;
		}

		/// <summary>
		/// Registers a downloadEmail() function that always asks for confirmation first. The block
		/// is keyed, so only the first registration in a request takes effect, and the first body
		/// or attachment processed decides the file name.
		/// </summary>
		private void registerDownloadEmailCode(string itemID, string emailFileName)
		{
			string tempCode = "<script>" +
								"function downloadEmail()" +
								"{ " +
								downloadEmailCode(itemID,emailFileName,"-1",1) +
								"} " +
								"</script>";

			Page.RegisterClientScriptBlock("downloadItemScript",tempCode);
		}

		#region "Page_Load"

		/// <summary>
		/// Builds the whole page on a first GET that is not a download. The steps run in this
		/// order: read the threat limit, connect to the store, initialise the scrubber, load the
		/// item properties, header fields and modules, then process the parts in priority order,
		/// register the scripts, show item-level threats and finally check the license. Postbacks
		/// run only the connection and license steps, because the controls keep their content
		/// through ViewState.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{	
			allModulesExpand.ImageUrl = Page.ResolveUrl("~/Img/SinglePlus.gif");
			itemLevelExpand.ImageUrl = Page.ResolveUrl("~/Img/SinglePlus.gif");

			try
			{
				// The limit controls whether HTML bodies are rendered or shown as source. A
				// missing parameter gives 550, and a value that is not a number also gives 550
				// through the catch.
				if(Host.GetParameter("threatPriorityLimit")!=null)
				{
					threatPriorityLimit = int.Parse(Host.GetParameter("threatPriorityLimit"));
					System.Diagnostics.Trace.WriteLine("Using config threatPriorityLimit of " + threatPriorityLimit.ToString()
						,"QFE_ItemDetails");
				}
				else
				{
					threatPriorityLimit = 550;
					System.Diagnostics.Trace.WriteLine("Value not defined in config. Using default threatPriorityLimit of " + threatPriorityLimit.ToString()
						,"QFE_ItemDetails");
				}
			}
			catch(Exception )
			{
				threatPriorityLimit = 550;
				System.Diagnostics.Trace.WriteLine("Error getting config value. Using default threatPriorityLimit of " + threatPriorityLimit.ToString()
					,"QFE_ItemDetails");
			}


			System.Diagnostics.Trace.WriteLine("Loading Item details page","QFE_ItemDetails");
			// The container is first built without the item id so the page has a frame even if
			// loading fails. It is built again once sItemID is known.
			qSubRoot subrootObj = new qSubRoot();
			ContainerPrefix.Text = subrootObj.getTopContainer(Page ,"Quarantined email",StringsProvider1.GetString(null,"qtitle") + " ","~/Img/quarantined_email.gif","~/Img/tabLeftOn.gif","~/Img/tabMiddleOn.gif","~/Img/tabRightOn.gif","~/Img/tabRightOnBack.gif","100%","900");

			ContainerSuffix.Text = subrootObj.getLowContainer();

			try
			{
				// Without a RemotingURI parameter, manager stays null, and the first store call
				// throws into the outer catch, which shows the loading error.
				if(Host.GetParameter("RemotingURI")!=null)
				{
					remotingURI = Host.GetParameter("RemotingURI");
					System.Diagnostics.Trace.WriteLine("Connecting to remoting URI " + remotingURI, "QFE_ItemDetails");
					serverType = typeof(IQuarantineStore);
					serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
					manager = serverClass.getQuarManageItem();
				}
			// downloadData is called only on a first GET, because && stops evaluating on a
			// postback. When it serves a download, no page content is built.
			if(!Page.IsPostBack && downloadData()==false)
			{
				htmlscError = "";
				// A failure here leaves htmlscInit false, so HTML bodies later show the scrubber
				// error text while the rest of the page still loads.
				try
				{
					System.Diagnostics.Trace.WriteLine("Initializing scrubber object.", "QFE_ItemDetails");
					htmlsc = new CHTMLScrubberClass();                    
					System.Diagnostics.Trace.WriteLine("Retrieving product registry key", "QFE_ItemDetails");
					string sKey = "";
					if (ConfigurationSettings.AppSettings["wwwConfKey"] != null)
					{
						sKey = ConfigurationSettings.AppSettings["wwwConfKey"];
					}
					System.Diagnostics.Trace.WriteLine("key = " + (sKey.Length > 0 ? "(set)" : "(empty)"), "QFE_ItemDetails");
					// The scrubber is configured from the XML settings file under Settings, using
					// the key from the appSettings wwwConfKey entry when that entry is present.
					htmlsc.Config(Server.MapPath(Page.ResolveUrl("~/Settings/scrubconfig.xml")), sKey);
					htmlscInit = true;
					System.Diagnostics.Trace.WriteLine("Scrubber Init ok.", "QFE_ItemDetails");
				}
				catch(Exception ex)
				{
					htmlscError = htmlscError + "Scrubber Init Error. <br>";
					System.Diagnostics.Trace.WriteLine("Scrubber Init error : " + ex.Message, "QFE_ItemDetails");
				}
				// Both values must be present to enable navigation back to a folder or search.
				// Without them the page is treated as opened from a notification email, the Back
				// button is hidden, and the action handlers redirect to the notification agent
				// instead.
				if(Request.QueryString["pastPageValue"]!=null && Request.QueryString["pastPageCategory"]!=null)
				{
					ViewState["pastPageValue"] = Request.QueryString["pastPageValue"];		
					ViewState["pastPageCategory"] = Request.QueryString["pastPageCategory"];
					System.Diagnostics.Trace.WriteLine("Page called from folder or quick search", "QFE_ItemDetails");
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Page called from notification email.", "QFE_ItemDetails");
					BackButton.Visible = false;
				}
				itemID = Request.Params["longID"];
				ViewState["itemID"] = itemID;
				System.Diagnostics.Trace.WriteLine("Rquesting item properties from QSS", "QFE_ItemDetails");
				QSSRESULT res;
				Hashtable ht = null;
				// QSS_RESYNCH means the item no longer exists and QSS_MAINTENANCE means the store
				// is unavailable. Any other result is treated as success, and ht is read.
				res = manager.getItemProps(itemID,out ht);
				if(res.Equals(QSSRESULT.QSS_RESYNCH))
				{
					hidePageItems();
					Label1.Visible = true;
					Label1.Text = Label1.Text + "<br>" + StringsProvider1.GetString(null,"itemAlreadyDeleted") + "<br><br>";					
					System.Diagnostics.Trace.WriteLine("QSS returned re-synch", "QFE_ItemDetails");
				}
				else if(res.Equals(QSSRESULT.QSS_MAINTENANCE))
				{
					System.Diagnostics.Trace.WriteLine("QSS returned maintenance status", "QFE_ItemDetails");
					Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Extracting itemProps entries.", "QFE_ItemDetails");
					// A missing short id leaves sItemID empty. The rebuilt title then holds only
					// the title text.
					if(ht.ContainsKey(ItemSchema.PROPID_ItemIdShort))
					{
						sItemID = ht[ItemSchema.PROPID_ItemIdShort].ToString();
					}
					else
					{
						sItemID = "";
					}
					ViewState["sitemID"] = sItemID;
					ContainerPrefix.Text = subrootObj.getTopContainer(Page ,"Quarantined email",StringsProvider1.GetString(null,"qtitle") + " " + sItemID.Trim(),"~/Img/quarantined_email.gif","~/Img/tabLeftOn.gif","~/Img/tabMiddleOn.gif","~/Img/tabRightOn.gif","~/Img/tabRightOnBack.gif","100%","900");
					// Removes the horizontal rule the container builder emits, but only in the
					// title built with the id.
					ContainerPrefix.Text = ContainerPrefix.Text.Replace("<hr>","");

					// source
					if( ht[ItemSchema.PROPID_ItemSourceClassId] != null)
					{
						if( ht[ItemSchema.PROPID_ItemSourceClassId].ToString().Equals("10"))
						{
							// gateway
							sourceLBL.Text = "Gateway (SMTP)";
							infoStore_HTML.Visible = false;
							gatewayMode = true;
						}
						else if (ht[ItemSchema.PROPID_ItemSourceClassId].ToString().Equals("20"))
						{
							// transport
							sourceLBL.Text = "Information Store (Transport)";
							infoStore_HTML.Visible = false;
							gatewayMode = true;
						}
						else
						{
							gatewayMode = false;
							sourceLBL.Text = "Information Store (VSAPI)";
							
							// disable controls
							ApproveButton.Enabled = false;
							ResubmitButton.Enabled = false;
							ApproveStripBtn.Enabled = false;
							DeleteNotifyBtn.Enabled = false;

							string msg_InfoStoreDatabase = "N/A";
							string msg_InfoStoreMailbox = "N/A";
							string msg_InfoStoreFolder = "N/A";
							string msg_InfoStoreLocation = "N/A";

							// Each value defaults to "N/A" and is HTML-encoded when present. The
							// folder name is read only when there is no mailbox name, and the
							// table row below follows the same choice.
							if(ht[ItemSchema.PROPID_ItemDatabaseName]!=null)
							{
								msg_InfoStoreDatabase = HttpUtility.HtmlEncode(ht[ItemSchema.PROPID_ItemDatabaseName].ToString());
							}
							if(ht[ItemSchema.PROPID_ItemMailboxName]!=null)
							{
								msg_InfoStoreMailbox = HttpUtility.HtmlEncode(ht[ItemSchema.PROPID_ItemMailboxName].ToString());
							}
							else if(ht[ItemSchema.PROPID_ItemFolderName]!=null)
							{
								msg_InfoStoreFolder = HttpUtility.HtmlEncode(ht[ItemSchema.PROPID_ItemFolderName].ToString());
							}
							if(ht[ItemSchema.PROPID_ItemUrlName]!=null)
							{
								msg_InfoStoreLocation = HttpUtility.HtmlEncode(ht[ItemSchema.PROPID_ItemUrlName].ToString());
							}
							
							infoStore_HTML.Visible = true;

							StringBuilder sb = new StringBuilder();
							sb.Append("<br><table class=\"grouptable\">");
							sb.Append("<tr><td class=\"grouptable_cell_header\">");
							sb.Append(StringsProvider1.GetString(null,"txtInformationStoreLocation"));
							sb.Append("</td></tr><tr><td class=\"grouptable_cell_item\">");
							sb.Append("<table class = \"monitortable\">");
							sb.Append("<tr>");
							sb.Append("<td width = \"75\" class=\"monitortable_cell_header\">");
							sb.Append(StringsProvider1.GetString(null,"txtDatabaseLabel"));
							sb.Append("</td>");
							sb.Append("<td class=\"monitortable_cell_item\">");
							sb.Append(msg_InfoStoreDatabase);
							sb.Append("</td>");
							sb.Append("</tr>");

							sb.Append("<tr>");
							sb.Append("<td class=\"monitortable_cell_header\">");
							if(ht[ItemSchema.PROPID_ItemMailboxName]!=null)
							{
								sb.Append(StringsProvider1.GetString(null,"txtMailboxLabel"));
								sb.Append("</td>");
								sb.Append("<td class=\"monitortable_cell_item\">");
								sb.Append(msg_InfoStoreMailbox);
							}
							else
							{
								sb.Append(StringsProvider1.GetString(null,"txtFolderLabel"));
								sb.Append("</td>");
								sb.Append("<td class=\"monitortable_cell_item\">");
								sb.Append(msg_InfoStoreFolder);
							}
							sb.Append("</td>");
							sb.Append("</tr>");

							sb.Append("<tr>");
							sb.Append("<td class=\"monitortable_cell_header\">");
							sb.Append(StringsProvider1.GetString(null,"txtLocationLabel"));
							sb.Append("</td>");
							sb.Append("<td class=\"monitortable_cell_item\">");
							sb.Append(msg_InfoStoreLocation);
							sb.Append("</td>");
							sb.Append("</tr>");
							sb.Append("</table>");
							sb.Append("</td></tr></table>");
							infoStore_HTML.Text = sb.ToString();
						}
					}
					else
					{
						// When the item has no source class, both source labels are hidden.
						sourceLBL.Visible = false;
						txtSource.Visible = false;
					}
					System.Diagnostics.Trace.WriteLine("Source ok.", "QFE_ItemDetails");

					// senders
					string senderAddress = "";
					if( ht["http://schemas.landetro.com/selranix/item/deliverytimepart/itemdisplaysrcaddr"]!=null)
					{
						senderLBL.Text = HttpUtility.HtmlEncode(ht["http://schemas.landetro.com/selranix/item/deliverytimepart/itemdisplaysrcaddr"].ToString());
					}
					Regex swallow = new Regex(@"((?<=(\[EX:))|(?<=(\[SMTP:))|(?<=(\[X-UPN:))|(?<=(\[X-ML:))|(?<=(\[X-DN:)))(.*?)((?=\]\s*?;?\s*?\Z)|(?=\]\s*?;?\s*?\[EX:)|(?=\]\s*?;?\s*?\[SMTP:)|(?=\]\s*?;?\s*?\[X-UPN:)|(?=\]\s*?;?\s*?\[X-ML:)|(?=\]\s*?;?\s*?\[X-DN:))");
					Match m = swallow.Match(senderLBL.Text);
					if(m.Success)
					{
						senderLBL.Text = m.Value;
					}
					else
					{
						// When the pattern finds nothing in the label text, the sender shows
						// "N/A".
						senderLBL.Text = "N/A";
					}
					senderAddress = senderLBL.Text;
					// The full address is kept before the label is shortened to 60 characters.
					senderLBL.Text = truncateString(senderLBL.Text,60);
					System.Diagnostics.Trace.WriteLine("Sender ok.", "QFE_ItemDetails");

					// recipients
					if( ht["http://schemas.landetro.com/selranix/item/deliverytimepart/itemdisplaydstaddr"]!=null)
					{
						// The text is encoded before the pattern runs. Brackets and colons are not
						// changed by encoding, so the tags still match.
						toLBL.Text = HttpUtility.HtmlEncode(ht["http://schemas.landetro.com/selranix/item/deliverytimepart/itemdisplaydstaddr"].ToString());
					}
					else
					{
						toLBL.Text = "N/A";
					}
					System.Collections.ArrayList recipientArray = new ArrayList();
					swallow = new Regex(@"((?<=(\[EX:))|(?<=(\[SMTP:))|(?<=(\[X-UPN:))|(?<=(\[X-ML:))|(?<=(\[X-DN:)))(.*?)((?=\]\s*?;?\s*?\Z)|(?=\]\s*?;?\s*?\[EX:)|(?=\]\s*?;?\s*?\[SMTP:)|(?=\]\s*?;?\s*?\[X-UPN:)|(?=\]\s*?;?\s*?\[X-ML:)|(?=\]\s*?;?\s*?\[X-DN:))");
					MatchCollection cc = swallow.Matches(toLBL.Text);
					for(int i=0;i<cc.Count;i++)
					{
						recipientArray.Add(cc[i].Value);
						System.Diagnostics.Trace.WriteLine("From arraylist cnt :: " + recipientArray[i].ToString(),"QFE_ItemDetails");
					}
					generateAddressInfoHTML(senderAddress,recipientArray);

					System.Diagnostics.Trace.WriteLine("Recipient ok.", "QFE_ItemDetails");

					// date
					string deliveryTime = "";
					if( ht["http://schemas.landetro.com/selranix/item/deliverytime"]!=null)
					{
						deliveryTime = ht["http://schemas.landetro.com/selranix/item/deliverytime"].ToString();
					}
					// The delivery time is shown exactly as the store returned it, with no
					// formatting or encoding.
					dateLBL.Text = deliveryTime;
					System.Diagnostics.Trace.WriteLine("Date ok.", "QFE_ItemDetails");

					// Subject

					string subject = "";
					if( ht["http://schemas.landetro.com/selranix/item/subject"]!=null)
					{
						subject = ht["http://schemas.landetro.com/selranix/item/subject"].ToString();
					}
					// The subject is encoded before truncation, so the 60-character limit counts
					// entity text as well.
					subjectLBL.Text = truncateString(HttpUtility.HtmlEncode(subject),60);
					System.Diagnostics.Trace.WriteLine("Date ok.", "QFE_ItemDetails");

	
					// modules

					string module = "";
					if( ht[ItemSchema.PROPID_ItemTopThreatPlugInDisplayName]!=null)
					{
						module = ht[ItemSchema.PROPID_ItemTopThreatPlugInDisplayName].ToString();
					}
					moduleLBL.Text = HttpUtility.HtmlEncode(module);
					System.Diagnostics.Trace.WriteLine("Module ok.", "QFE_ItemDetails");


					System.Diagnostics.Trace.WriteLine("Populating module list. QSS request for item full threat list...","QFE_ItemDetails");

					ArrayList threatList = null;
					// The full threat list is turned into one table row per distinct plug-in
					// display name, in first-seen order. For example, names A, B, A give rows A
					// and B. The rows go into the allModulesText hidden input.
					res = manager.getItemFullThreatList(itemID,out threatList);
					if(res.Equals(QSSRESULT.QSS_MAINTENANCE))
					{
						System.Diagnostics.Trace.WriteLine("Redirecting to maintenance page.", "QFE_ItemDetails");
						Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
					}
					string allModulesValue = "";
					ArrayList removeDuplicates = new ArrayList();
					System.Diagnostics.Trace.WriteLine("Threat list retrieved ok. (" + threatList.Count.ToString() + ") entries", "QFE_ItemDetails");
					for(int i = 0;i<threatList.Count;i++)
					{
						Hashtable threatItemProps = (Hashtable)threatList[i];
						if((threatItemProps["ThreatPlugInDisplayName"]!=null))
						{
							if(!removeDuplicates.Contains(threatItemProps["ThreatPlugInDisplayName"].ToString()))
							{
								removeDuplicates.Add(threatItemProps["ThreatPlugInDisplayName"].ToString());
								allModulesValue = allModulesValue + "<tr><td class ='monitortable_cell_item'>" + HttpUtility.HtmlEncode(threatItemProps["ThreatPlugInDisplayName"].ToString()) + "</td></tr>";
							}
						}
					}

					// The part count must be present and numeric; otherwise the outer catch shows
					// the loading error.
					int nItemPartCount = int.Parse(ht[ItemSchema.PROPID_ItemPartCount].ToString());
					// This script is embedded inside a JavaScript string that clickedTD writes
					// into the body frame, which is why its quotes and braces are
					// backslash-escaped. On load it hides the data view. showMessage then toggles
					// between the threat report and the part data, using the reportOrData hidden
					// input to remember the current view.
					string showMessageScript = "var reportChoiceToHide = document.getElementById(\\\"selectReport\\\"); reportChoiceToHide.style.visibility = \\\"hidden\\\";"
						+ "var dataContentsToHide = document.getElementById(\\\"dataContainer\\\"); dataContentsToHide.style.visibility = \\\"hidden\\\";"
						+ "function showMessage()\\{"
						+ "var currentView = parent.frames[\\\"texthtmlpartFrame\\\"].document.getElementById(\\\"reportOrData\\\"); "
						+ "if (currentView.value == \\\"report\\\") \\{ "
						+ "var reportChoiceToHide = document.getElementById(\\\"selectReport\\\"); reportChoiceToHide.style.visibility = \\\"visible\\\";"
						+ "var dataContentsToHide = document.getElementById(\\\"dataContainer\\\"); dataContentsToHide.style.visibility = \\\"visible\\\";"
						+ "var dataChoiceToHide = document.getElementById(\\\"selectData\\\"); dataChoiceToHide.style.visibility = \\\"hidden\\\";"
						+ "var reportContentsToHide = document.getElementById(\\\"reportContainer\\\"); reportContentsToHide.style.visibility = \\\"hidden\\\";"
						+ "currentView.value = \\\"data\\\"\\} "
						+ "else \\{ "
						+ "var reportChoiceToHide = document.getElementById(\\\"selectReport\\\"); reportChoiceToHide.style.visibility = \\\"hidden\\\";"
						+ "var dataContentsToHide = document.getElementById(\\\"dataContainer\\\"); dataContentsToHide.style.visibility = \\\"hidden\\\";"
						+ "var dataChoiceToHide = document.getElementById(\\\"selectData\\\"); dataChoiceToHide.style.visibility = \\\"visible\\\";"
						+ "var reportContentsToHide = document.getElementById(\\\"reportContainer\\\"); reportContentsToHide.style.visibility = \\\"visible\\\";"
						+ "currentView.value = \\\"report\\\"\\} "
						+ "\\}";
					// The main client script begins with a hidden input that stores the module
					// rows. clickedTD shows a tab's content in texthtmlpartFrame. When the tab's
					// hidden report is non-empty, it writes a page with report and data views, and
					// escapes the data unless the displaySource flag is "true". Otherwise it
					// writes the hidden text directly, after turning the &jlt; and &jgt; markers
					// back into entities. The first call opens tab 0, and its flag placeholder is
					// replaced once all parts are processed.
					string javascript = "<input type=hidden id=\"allModulesText\" value=\"" + allModulesValue + "\"> \r" 
						+ "<input type=hidden id=\"selectedReportID\" value=\"\"> \r"
						+ "<SCRIPT language=javascript type=text/javascript>clickedTD(null,\"tbtextHolder0\",\"tbhiddenReport0\",\"<!boolVal>\"); \r"
						+ "var numMoves = -1;\r"
						+ "var numReps = 0;\r"
						+ "function clickedTD(cell,hiddenText,hiddenReport,displaySource) \r"
						+ " { \r"
						+ "var hiddenTextContainer = document.getElementById(hiddenText); \r"
						+ "var hiddenReportContainer = document.getElementById(hiddenReport); \r"
						+ "try\r"
						+ "{\r"
						+ "if (hiddenReportContainer.value.length > 0) \r"
						+ "{ \r"
						+ "var reportView = \"<html>\";\r"
						+ "reportView += \"<head>\"\r"
						+ "reportView += \"<LINK href='"+Page.ResolveUrl("~/Styles/msecwi.css")+"' type='text/css' rel='stylesheet'>\"\r"
						+ "reportView += \"</head>\"\r"
						+ "reportView += \"<body>\";\r"
						+ "reportView += \" <input type=hidden id=\\\"reportOrData\\\" value=\\\"report\\\"> \"; "
						+ "if (displaySource == \"true\")\r"
						+ "{\r"
						+ "reportView += \" <span id = \\\"selectData\\\" onmouseover=\\\"this.className='viewbarhover';\\\" onclick=\\\"showMessage()\\\" onmouseout=\\\"this.className='viewbar'\\\" class=\\\"viewbar\\\">&nbsp;&nbsp;"+getValueFromKey("seeQuarPart")+"</span>"
						+ "<span id = \\\"selectReport\\\" onmouseover=\\\"this.className='viewbarhover';\\\" onclick=\\\"showMessage()\\\" onmouseout=\\\"this.className='viewbar'\\\" class=\\\"viewbar\\\">&nbsp;&nbsp;"+getValueFromKey("seeQuarReport")+"</span>"
						+ "<span style=\\\"LEFT: 10px; POSITION: absolute; TOP: 30px;\\\" id=\\\"reportContainer\\\">\" + hiddenReportContainer.value + \"</span>"
						+ "<span style=\\\"LEFT: 10px; POSITION: absolute; TOP: 30px;\\\" id=\\\"dataContainer\\\"> \" + hiddenTextContainer.value +\" </span>\";\r"
						+ "}\r"					
						+ "else\r"
						+ "{\r"
						+ "reportView += \" <span id = \\\"selectData\\\" onmouseover=\\\"this.className='viewbarhover';\\\" onclick=\\\"showMessage()\\\" onmouseout=\\\"this.className='viewbar'\\\" class=\\\"viewbar\\\">&nbsp;&nbsp;"+getValueFromKey("seeQuarPart")+"</span>"
						+ "<span id = \\\"selectReport\\\" onmouseover=\\\"this.className='viewbarhover';\\\" onclick=\\\"showMessage()\\\" onmouseout=\\\"this.className='viewbar'\\\" class=\\\"viewbar\\\">&nbsp;&nbsp;"+getValueFromKey("seeQuarReport")+"</span>"
						+ "<span style=\\\"LEFT: 10px; POSITION: absolute; TOP: 30px;\\\" id=\\\"reportContainer\\\">\" + hiddenReportContainer.value + \"</span>"
						+ "<span style=\\\"LEFT: 10px; POSITION: absolute; TOP: 30px;\\\" id=\\\"dataContainer\\\"> \" + hiddenTextContainer.value.replace(/</g,\"&lt;\").replace(/>/g,\"&gt;\") +\" </span>\";\r"
						+ "}\r"
						+ "reportView += \"<script language=javascript type=text/javascript>\"; \r"
						+ "reportView += \" " + showMessageScript + " \"; \r"
						+ " reportView += \"<\\/script>\";\r"
						+ "reportView += \"<\\/body>\";\r"
						+ "reportView += \"<\\/html>\";\r"
						+ "numMoves = numMoves - 1;\r"
						+ "frames[\"texthtmlpartFrame\"].document.open(\"text/html\"); \r"
						+ "frames[\"texthtmlpartFrame\"].document.clear(); \r"
						+ "frames[\"texthtmlpartFrame\"].document.write(reportView); \r"
						+ "frames[\"texthtmlpartFrame\"].document.close(); \r"
						+ "} \r"
						+ "else \r"
						+ "{ \r"
						+ "frames[\"texthtmlpartFrame\"].document.open(\"text/html\"); \r"
						+ "frames[\"texthtmlpartFrame\"].document.clear(); \r"
						+ "frames[\"texthtmlpartFrame\"].document.write(hiddenTextContainer.value.replace(/&jlt;/g,\"&lt;\").replace(/&jgt;/g,\"&gt;\")); \r"
						+ "frames[\"texthtmlpartFrame\"].document.close(); \r"
						+ "} \r"
						+ "if (cell) \r"
						+ "{ \r"
						+ " var headerTable = document.getElementById(\"headerTable\"); \r"
						+ "var tdis = headerTable.getElementsByTagName(\"td\") \r"
						+ "var cellIndex = 0;tdis[0].className = \"tabInactive\"; \r"
						+ "for (i=1;i<tdis.length-1;i++) \r"
						+ "{ \r"
						+ "\ttdis[i].className = \"tabInactive\"; \r"
						+ "} \r"
						+ "if (cell == tdis[0]) {cell.className = \"tabActive\";}\r"
						+ "else {cell.className = \"tabActive\";} \r"
						+ "} \r"
						+ "}\r"
						+ "catch (exception)\r"
						+ "{\r"
						+ "}\r"
						+ "}";
					// In gateway mode, downloadEmail() for the whole item is part of this script
					// and always asks for confirmation. In other modes it is registered while the
					// parts are processed.
					if(gatewayMode)
					{
						javascript = javascript +
							"function downloadEmail() " +
							"{ " +
							downloadEmailCode(sItemID,"","-1",1) +
							"} ";
										
					}
					// These helpers are called from the generated markup. downloadItemPart points
					// the download frame at itempage.aspx with the part's query, and asks for
					// confirmation when malicious is '1'. showAllModulesSpan and
					// cellFullReportClicked expand and collapse report tables, swapping the plus
					// and minus icons.
					javascript = javascript + "function downloadItemPart(itemID,filename,partID,malicious) "
						+ "{  filename = escape(filename);"
						+ "if (malicious == '1')"
						+ "{ "
						+ " if (confirm('" + StringsProvider1.GetString(null,"downloadWarning") + "')) "
						+ "{df = document.getElementById(\"dataDownloadFrame\");df.src = 'itempage.aspx?contentType=Application/x-msdownload&fileName='+filename+'&itemID='+itemID+'&partNumber='+partID;} "
						+ "} "
						+ "else "
						+ "{ "
						+ " df = document.getElementById(\"dataDownloadFrame\");df.src = 'itempage.aspx?contentType=Application/x-msdownload&fileName='+filename+'&itemID='+itemID+'&partNumber='+partID;"
						+ "} "
						+ "  "
						+ "} "
						+ "var allModulesVisible = false;"
						+ "function showAllModulesSpan(callerID) "
						+ "{ "
						+ "var report = document.getElementById(\"allModulesText\"); "	
						+ "var allModulesCell = document.getElementById(\"allModulesCell\"); "
						+ "if (!allModulesVisible)"
						+ "{"			
						+ "var code = \"<table class='monitortable'><tr><td class='monitortable_cell_header'>Scan Modules:</td></tr>\" + report.value + \"</table>\"; "
						+ " allModulesCell.innerHTML = code;"
						+ "var allModulesCaller = document.getElementById(callerID); "
						+ "allModulesCaller.src = \"" +  Page.ResolveUrl("~/Img/SingleMinus.gif") + "\"; "
						+ "allModulesVisible = true;"
						+ "}"
						+ "else"
						+ "{"
						+ "allModulesCell.innerHTML = '';"
						+ "var allModulesCaller = document.getElementById(callerID); "
						+ "allModulesCaller.src = \"" +  Page.ResolveUrl("~/Img/SinglePlus.gif") + "\"; "
						+ "allModulesVisible = false;"
						+ "}"
						+ "} "
						+ "function cellFullReportClicked(reportID,cellID,callerID) "
						+ "{ "
						+ "var report = document.getElementById(reportID); "	
						+ "var myCell = document.getElementById(cellID); "
						+ "var code = \"<table class='monitortable'><tr><td class='monitortable_cell_header'>Module</td><td class='monitortable_cell_header'>Threat</td></tr>\" + report.value + \"</table>\"; "
						+ " if (myCell.innerHTML.length == 0)"
						+ "{"
						+ "myCell.innerHTML = code; "
						+ "var caller = document.getElementById(callerID); "
						+ "caller.src = \"" +  Page.ResolveUrl("~/Img/SingleMinus.gif") + "\"; "
						+ "}"
						+ "else"
						+ "{"
						+ "myCell.innerHTML = ''; "
						+ "var caller = document.getElementById(callerID); "
						+ "caller.src = \"" +  Page.ResolveUrl("~/Img/SinglePlus.gif") + "\"; "
						+ "}"
						+ "} "						
						+ "function closeSpan() "
						+ "{ "
						+ "var mySpan = document.getElementById(\"FTReport\"); "
						+ "mySpan.style.visible = \"hidden\"; "
						+ "} "
						+ "function showCurrentReport() "
						+ "{ "
						+ "var selectedRepotID = document.getElementById(\"selectedReportID\");" 
						+ "fullReportClicked(selectedRepotID.value) "
						+ "} "
						+ "</SCRIPT>";

					attachmentTable.Text = "<table class = 'monitortable'><tr><td class=\"monitortable_cell_header\"></td><td class=\"monitortable_cell_header\">Filename (size)</td><td class=\"monitortable_cell_header\">Threat Description</td></tr>";

					texthtmlpartheader.Text = "<table id = \"headerTable\"  cellspacing=\"0\" cellpadding=\"0\" width=\"99.7%\"><tr>";
					// firstOne stays true until a body tab is added, which makes the first tab
					// active and lets it decide displayBody. numTextPairs numbers the tabs for
					// their hidden-input ids.
					bool firstOne = true;
					bool displayBody = true;
					string cssclass = "";
					int numTextPairs = 0;
					ArrayList bodyPropsHolder = new ArrayList();
					ArrayList priorityIndex = new ArrayList();
					System.Diagnostics.Trace.WriteLine("Item has " + nItemPartCount.ToString() + " parts.", "QFE_ItemDetails");
					PriorityIndex holder;
					// Loads each part's properties and a sort key. Each property table is kept in
					// bodyPropsHolder and its key in priorityIndex, so the sorted keys can find
					// their tables again.
					for(int i=0;i<nItemPartCount;i++)
					{
						try
						{
							res = manager.getItemPartProps(itemID,i,out ht);
							if(res.Equals(QSSRESULT.QSS_MAINTENANCE))
							{
								Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
							}
							// Records the part's real index in its own table, because later store
							// calls must use this value rather than the position after sorting.
							ht.Add("itemPartIndex",i);
							// The key is the part's threat priority, or 0 when it has none, with
							// 10000 added for text/plain parts. For example, a plain text part
							// with priority 0 gets 10000 and an HTML part with priority 600 gets
							// 600.
							if((ht!=null) && (ht["ThreatPriority"]!=null))
							{
								if(ht["PartContentType"]!=null && ht["PartContentType"].ToString().ToLower().Equals("text/plain"))
								{
									holder = new PriorityIndex(i,(int)ht["ThreatPriority"] + 10000);
								}
								else
								{
									holder = new PriorityIndex(i,(int)ht["ThreatPriority"]);
								}
							}
							else if(ht["PartContentType"]!=null && ht["PartContentType"].ToString().ToLower().Equals("text/plain"))
							{
								holder = new PriorityIndex(i,10000);
							}
							else
							{
								holder = new PriorityIndex(i,0);
							}
							priorityIndex.Add(holder);
							bodyPropsHolder.Add(ht);
						}
						catch(Exception )
						{
							// A part whose properties cannot be read is skipped, and a line naming
							// its 1-based position is added to the message label.
							Label1.Visible = true;
							Label1.Text = Label1.Text + "<br>Error retrieving item part " + (i+1).ToString() + " out of " + nItemPartCount.ToString() + "<br>";
						}
					}
					// Orders the parts by PriorityIndex's own comparison. The loop below then
					// emits tabs and attachment rows in that order.
					priorityIndex.Sort();
					System.Diagnostics.Trace.WriteLine("Parts sorted ok.", "QFE_ItemDetails");
					Stream partData = null;
					int attsCounter = 0;
					for(int j=0;j<priorityIndex.Count;j++)
					{
						try
						{
							System.Diagnostics.Trace.WriteLine("Processing part " + j.ToString(),"QFE_ItemDetails");
							ht = (Hashtable)bodyPropsHolder[((PriorityIndex)priorityIndex[j]).index];
							System.Diagnostics.Trace.WriteLine("partProps retrieved ok.","QFE_ItemDetails");
							string finalBodyString="";
							ArrayList details = new ArrayList();
							// Fetches this part's threats. They decide displaySource and provide
							// the report rows shown for the body tab or the attachment.
							res = manager.getItemPartThreatList(itemID,(int)ht["itemPartIndex"],out details);
	
							if(res.Equals(QSSRESULT.QSS_MAINTENANCE))
							{
								Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
							}
							displaySource = true;
							
							string viewThreatDetailsHtml="";
							string partStringReport = "";
							if(details!=null && details.Count>0)
							{
								for(int byterator = 0;byterator<details.Count;byterator++)
								{
									Hashtable det = (Hashtable)details[byterator];
									// Any threat priority above the limit switches this part to
									// source view. For example, with the limit at 550, threats at
									// 300 and 600 give displaySource false.
									if( int.Parse(det["ThreatPriority"].ToString()) > threatPriorityLimit)
									{
										System.Diagnostics.Trace.WriteLine("threat priority in part threatlist exceeds limit. Displaying source for part " 
											+ byterator.ToString(),"QFE_ItemDetails");
										displaySource = false;
									}
									partStringReport = partStringReport 
										+ "<tr><td class='monitortable_cell_item'>" + HttpUtility.HtmlEncode(det["ThreatPlugInDisplayName"].ToString()) + "</td>"
										+ "<td class='monitortable_cell_item'>" + HttpUtility.HtmlEncode(det["ThreatDetail"].ToString()) + "</td></tr>";
								}
								viewThreatDetailsHtml = "<p class='message_info'>The message body might contain malicious content. Instead of displaying the message body, the threat description is being shown. The following table shows the threat details for this message body. To view the actual message body, please click the link above.</p><table class='monitortable'>"+
									"<tr><td class='monitortable_cell_header'>Plugin</td><td  class='monitortable_cell_header'>Threat</td></tr>" + partStringReport + "</table>";
								
								// Encoded so the report HTML can sit in a double-quoted value
								// attribute. The browser decodes it once, and the script receives
								// the original table markup.
								partStringReport = HttpUtility.HtmlEncode(partStringReport);
								viewThreatDetailsHtml = HttpUtility.HtmlEncode(viewThreatDetailsHtml);
							}
							if(ht!=null)
							{
								System.Diagnostics.Trace.WriteLine("Reading common (body/attachemnt) props","QFE_ItemDetails");
								string pType="";
								if (ht["PartContentType"] != null)
								{
									pType = ht["PartContentType"].ToString().ToLower();
								}	
								else
								{
									pType = "application/octet-stream";
								}

								if(firstOne){cssclass = "tabActive";}
								else{cssclass = "tabInactive";}
								
								string pDName = "";
								if(ht["PartDisplayName"]!=null)
								{
									pDName = ht["PartDisplayName"].ToString();
								}
								// The tooltip gets the full encoded name, while the visible link
								// text is truncated to 25 characters before encoding.
								string pDNameFullEncoded = HttpUtility.HtmlEncode(pDName);
								pDName = truncateString(pDName,25);
								pDName = HttpUtility.HtmlEncode(pDName);
								

								string pFileName = "";
								if(ht["PartFileName"]!=null)
								{
									pFileName = ht["PartFileName"].ToString();
								}
								// URL-encoding, escaping single quotes and then HTML-encoding lets
								// the name sit inside a single-quoted JavaScript argument that
								// itself sits inside a double-quoted onclick attribute.
								pFileName = HttpUtility.UrlEncode(pFileName);
								pFileName = pFileName.Replace("'","\\'");
								pFileName = HttpUtility.HtmlEncode(pFileName);
						

								// Only text/plain and text/html parts without a file name become
								// body tabs. Text parts that have a file name fall through and are
								// listed as attachments.
								if(pType.Equals("text/plain") || pType.Equals("text/html"))
								{
									if(pFileName.Length==0)
									{
										System.Diagnostics.Trace.WriteLine("Displaying body","QFE_ItemDetails");
										System.Diagnostics.Trace.WriteLine("ctype    :: " + pType,"QFE_ItemDetails");
										System.Diagnostics.Trace.WriteLine("filename :: " + pFileName,"QFE_ItemDetails");
										/* Get text Body content */
										res = manager.getItemPartData(itemID,(int)ht["itemPartIndex"],out partData);
										if(res.Equals(QSSRESULT.QSS_MAINTENANCE))
										{
											Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
										}
										StringBuilder partBody;
										try
										{
											// The stream is closed in the finally block even when
											// decoding throws.
											partBody = getStreamString(partData,0);
										}
										finally
										{
											partData.Close();
										}
										finalBodyString = cleanScript(partBody,pType);

										/* Retrieve Report field */
										string replyTitle="";
										string replyValue = "true";
										if (pType.Equals("text/html"))
										{
											if(gatewayMode==false)
											{
												// Outside gateway mode, the first body or attachment
												// to register decides what downloadEmail() saves. An
												// HTML body registers it as itemHTML.htm.
												registerDownloadEmailCode(sItemID,"itemHTML.htm");
											}
											// Rendered HTML is allowed only when no threat
											// exceeded the limit. Otherwise the body is encoded
											// once more, so the frame shows it as source, and
											// "false" is passed to clickedTD so it also escapes
											// the data view.
											if(displaySource.Equals(true))
											{
												replyTitle="HTML&nbsp;Body";
												if(firstOne)
												{
													displayBody = true;
												}
												replyValue = "true";
											}
											else
											{
												replyTitle="HTML&nbsp;Source";
												finalBodyString = HttpUtility.HtmlEncode(finalBodyString);
												if(firstOne)
												{
													displayBody = false;
												}
												replyValue = "false";
											}
										}
										else
										{
											if(gatewayMode==false)
											{
												registerDownloadEmailCode(sItemID,"itemText.txt");
											}
											replyTitle="Text&nbsp;Body";
											// Plain text is always encoded again here. For
											// example, "a<b" becomes "a&jlt;b" in cleanScript and
											// "a&amp;jlt;b" here. The browser reads it back as
											// "a&jlt;b", and clickedTD writes "a&lt;b", which
											// displays as "a<b".
											finalBodyString = HttpUtility.HtmlEncode(finalBodyString);
										}
										// A warning icon is added to the tab only when the part
										// has threat details. Both forms store the body and the
										// report in hidden inputs with the same numbered ids.
										if(viewThreatDetailsHtml.Length>0)
										{
											texthtmlpartheader.Text = texthtmlpartheader.Text  
												+ "<td onclick=\"clickedTD(this,'tbtextHolder"+numTextPairs.ToString()
												+ "','tbhiddenReport"+numTextPairs.ToString()+"','"+replyValue+"');\" class=\"" +  cssclass + "\"><img border=\"0\" src=\"" + Page.ResolveUrl("~/Img/warning.gif")+ "\">&nbsp;"
												+ "<a href=\"#\" >" + replyTitle + "</a>"
												+ "<input type=hidden id=\"tbtextHolder"+numTextPairs.ToString()+"\" value=\"" + finalBodyString + "\">"
												+ "<input type=hidden id=\"tbhiddenReport"+numTextPairs.ToString()+"\" value=\"" + viewThreatDetailsHtml + "\">"
												+ "</td>";
										}
										else
										{
											texthtmlpartheader.Text = texthtmlpartheader.Text  
												+ "<td onclick=\"clickedTD(this,'tbtextHolder"+numTextPairs.ToString()
												+ "','tbhiddenReport"+numTextPairs.ToString()+"','"+replyValue+"');\" class=\"" +  cssclass + "\"> " 
												+ "<a href=\"#\" >" + replyTitle + "</a>"
												+ "<input type=hidden id=\"tbtextHolder"+numTextPairs.ToString()+"\" value=\"" + finalBodyString + "\">"
												+ "<input type=hidden id=\"tbhiddenReport"+numTextPairs.ToString()+"\" value=\"" + viewThreatDetailsHtml + "\">"
												+ "</td>";
										}

										firstOne = false;
										numTextPairs++;
										// Body parts stop here, so they never also appear in the
										// attachment table.
										continue;
									}
								}
								System.Diagnostics.Trace.WriteLine("Displaying attachemnt","QFE_ItemDetails");
								System.Diagnostics.Trace.WriteLine("ctype    :: " + pType,"QFE_ItemDetails");
								System.Diagnostics.Trace.WriteLine("filename :: " + pFileName,"QFE_ItemDetails");
								// An attachment with no display name uses its encoded file name.
								// If both are empty it uses "nofilename".
								if(pDName.Length==0)
								{
									if(pFileName.Length>0)
									{
										pDName = pFileName;
									}
									else
									{
										pDName = "nofilename";
									}
								}

								if(pFileName.Length==0)
								{
									pFileName = "nofilename";
								}
								if(gatewayMode==false)
								{
									registerDownloadEmailCode(sItemID,pFileName);
								}
								string pLengthString = "";
								if(ht["PartContentLength"]!=null)
								{
									pLengthString = ht["PartContentLength"].ToString();
								}
								pLengthString = formatNumber(pLengthString);
								/* Attachemnts display */

								string pThreatError = "";
								if(ht["PartTopThreatError"]!=null)
								{
									pThreatError = ht["PartTopThreatError"].ToString();
								}
								pThreatError = HttpUtility.HtmlEncode(pThreatError);
								
								string pThreatPlugin = "";
								if(ht["PartTopThreatPlugInDisplayName"]!=null)
								{
									pThreatPlugin = ht["PartTopThreatPlugInDisplayName"].ToString();
								}
								pThreatPlugin = HttpUtility.HtmlEncode(pThreatPlugin);
								
								// Attachments with threats get an expand icon, a download that
								// asks for confirmation, the encoded report in a hidden input and
								// an empty row for cellFullReportClicked to fill. Attachments
								// without threats get a plain download and the scannedOk text.
								if(partStringReport.Length>0)
								{
									attachmentTable.Text = attachmentTable.Text +"<tr>";
									
									attachmentTable.Text = attachmentTable.Text +"<td valign=top class=\"monitortable_cell_item\" width=\"15px\">" +
										"<a border=0 id=\"\" href=\"#\" onclick=\"cellFullReportClicked('hiddenReport"+(int)ht["itemPartIndex"]+"','viewContainer"+(int)ht["itemPartIndex"]+"','imageCaller"+(int)ht["itemPartIndex"]+"');\" id='threatDetails'><img border=0 id='imageCaller" + (int)ht["itemPartIndex"] + "' src='" + Page.ResolveUrl("~/Img/SinglePlus.gif") + "'></a></td>";
									attachmentTable.Text = attachmentTable.Text + "<td valign=top class=\"monitortable_cell_item\"><a href = '#' " 
										+ "onclick=\"downloadItemPart('"+HttpUtility.HtmlEncode(scriptUrlValue(itemID))+"','"+pFileName+"','"+(int)ht["itemPartIndex"]+"','1')\" " 
										+ "oncontextmenu=\"return false;\" " + subrootObj.getToolTipCode(pDNameFullEncoded, pDName)+ " >" + pDName;
									attachmentTable.Text = attachmentTable.Text + "</a>&nbsp;(" + pLengthString + ")&nbsp;<img src='" + Page.ResolveUrl("~/Img/warning.gif") + "'></td>";
									attachmentTable.Text = attachmentTable.Text + "<td valign=top class=\"monitortable_cell_item\">"+pThreatError+"<input type=hidden id='hiddenReport"+(int)ht["itemPartIndex"]+"' "
										+ "value=\"" + partStringReport + "\">";
									attachmentTable.Text += "</tr>";
									attachmentTable.Text += "<tr>";										
									attachmentTable.Text = attachmentTable.Text + "<td class=\"monitortable_cell_item\"></td><td colspan=2 id=\"viewContainer"+(int)ht["itemPartIndex"]+"\"></td>";
									attachmentTable.Text += "</tr>";
								}
								else
								{
									attachmentTable.Text = attachmentTable.Text +"<tr>";
									attachmentTable.Text = attachmentTable.Text +"<td valign=top class=\"monitortable_cell_item\" width=\"15px\"></td>";
									attachmentTable.Text = attachmentTable.Text + "<td valign=top class=\"monitortable_cell_item\"><a href = '#' onclick = \"downloadItemPart('"+HttpUtility.HtmlEncode(scriptUrlValue(itemID))+"','"+
										pFileName+"','"+(int)ht["itemPartIndex"]+"','0');\"  " +
										" oncontextmenu=\"return false;\" " + subrootObj.getToolTipCode(pDNameFullEncoded, pDName) + ">" + pDName + "</a>&nbsp;(" + pLengthString + ")</td>";									
									attachmentTable.Text = attachmentTable.Text + "<td valign=top class=\"monitortable_cell_item\"><table width='100%' border=0 cellpadding='0' cellspacing='0'><tr><td width='400px' class = 'message_nothreat' >("+getValueFromKey("scannedOk")+")</td></tr></table></td>";									
									attachmentTable.Text += "</tr>";


								}
								
								attsCounter = attsCounter+1;
							}
							else
							{
								System.Diagnostics.Trace.WriteLine("no PartContentType","QFE_ItemDetails");
							}
						}
						catch(Exception ex)
						{
							// An error on any part switches the whole page to the unavailable
							// state and adds the failing position to the message label. The loop
							// then continues with the next part.
							hidePageItems();
							Label1.Visible = true;
							Label1.Text = Label1.Text + "<br>" + StringsProvider1.GetString(null,"itemPartError") + "&nbsp;" + j + "." ; 							
							System.Diagnostics.Trace.WriteLine("Error Processing part " + j.ToString() + " : " + ex.Message, "QFE_ItemDetails");
						}
					}
					// Sets the flag for the initial clickedTD call from displayBody, which only
					// the first body tab sets.
					if(displayBody)
					{
						javascript = javascript.Replace("<!boolVal>","true");
					}
					else
					{
						javascript = javascript.Replace("<!boolVal>","false");
					}
					if(!Page.IsClientScriptBlockRegistered("texthtmlScript"))
					{
						Page.RegisterStartupScript("texthtmlScript",javascript);
					}
					// No body tab was added, so the header shows the nodisplayparts text and a
					// startup script hides the frame.
					if(firstOne)
					{
						texthtmlpartheader.Text = "<table><tr><td class=\"control_label\">" + 
							StringsProvider1.GetString(null,"nodisplayparts") + 
							"</td></tr></table>";

						String hideFrame = "<SCRIPT language=javascript type=text/javascript>var textHTMLFrame = document.getElementById(\"texthtmlpartFrame\");\r" +
							"textHTMLFrame.style.visibility = \"hidden\";\r" +
							"</SCRIPT>";
						Page.RegisterStartupScript("frameHidingCodeScript",hideFrame);
					}
					else
					{
						texthtmlpartheader.Text = texthtmlpartheader.Text + "<td class=\"tabRest\">&nbsp;</td></tr></table>";
					}
					// The table is closed only when at least one attachment row was written.
					// Otherwise the whole table is replaced by the noattachments text.
					if(attsCounter>0)
					{
						attachmentTable.Text +="</table>";
					}
					else
					{
						attachmentTable.Text = "<table><tr><td class=\"control_label\">" + 
							StringsProvider1.GetString(null,"noattachments") + 
							"</td></tr></table>";
					}
				
					// Item-level threats are shown separately. The first threat's error text goes
					// into the detail label, and all threats go into the itemLevelReport hidden
					// input as table rows. A failure here only hides these controls.
					try
					{
						System.Diagnostics.Trace.WriteLine("Processing Item level threats ", "QFE_ItemDetails");
						ArrayList itemLevelThreats = null;
						manager.getItemRootThreatList(itemID,out itemLevelThreats);
						System.Diagnostics.Trace.WriteLine("Item level threat list has " + (itemLevelThreats!=null ? itemLevelThreats.Count : 0), "QFE_ItemDetails");
						if(itemLevelThreats!=null && itemLevelThreats.Count>0)
						{
							Hashtable firstThreat = (Hashtable)itemLevelThreats[0];
							itemThreatDetail.Text = " " + HttpUtility.HtmlEncode((string)firstThreat[ItemSchema.PROPNAME_ThreatError]) + " ";
							
							string threatsHtml = "";
							for(int itr=0;itr<itemLevelThreats.Count;itr++)
							{
								Hashtable oneThreat = (Hashtable)itemLevelThreats[itr];
								threatsHtml = threatsHtml 
									+ "<tr><td class='monitortable_cell_Item'>" + HttpUtility.HtmlEncode((string)oneThreat[ItemSchema.PROPNAME_ThreatPlugInDisplayName]) +  "</td>"
									+ "<td class='monitortable_cell_Item'>" + HttpUtility.HtmlEncode((string)oneThreat[ItemSchema.PROPNAME_ThreatError]) + "</td>"
									+ "</tr>";																
							}
							Page.RegisterClientScriptBlock("itemLevelReport","<input type='hidden' id='itemLevelReport' value=\"" + threatsHtml + "\">");
							itemWarningIcon.Visible = true;
							itemWarningIcon.ImageUrl = Page.ResolveUrl("~/img/warning.gif");
							itemLevelExpand.Visible = true;
							itemThreatDetail.Visible = true;
						}
					}
					catch(Exception ex)
					{
						System.Diagnostics.Trace.WriteLine("ErroR processing item level threats " + ex.Message, "QFE_ItemDetails");
						itemWarningIcon.Visible = false;
						txtAllItemThreats.Visible = false;
						itemLevelExpand.Visible = false;
						itemThreatDetail.Visible = false;
					}
				}
			}
			}
			catch(Exception ex)
			{
				// Any error while connecting or loading, including ones rethrown from the steps
				// above, replaces the page content with the loading error text.
				System.Diagnostics.Trace.WriteLine("Remoting error " + ex.Message,"QFE_ItemDetails");
				hidePageItems();
				Label1.Visible = true;
				Label1.Text = "<br>" + StringsProvider1.GetString(null,"exceptionLoadingData") + "<br><br>";
			}


			/* license key stuffs */
			try
			{
				System.Diagnostics.Trace.WriteLine("Initialising License Key management. ","QFE_ItemDetails");
				// The license service address comes from the RemotingUtil appSetting and is
				// contacted on every load, including postbacks.
				string url = ConfigurationSettings.AppSettings["RemotingUtil"];						
				System.Diagnostics.Trace.WriteLine("Web Config supplied remote address is :: " +url,"QFE_ItemDetails");
				Type serviceType = typeof(RemotingHelper);
				RemotingHelper service = (RemotingHelper) Activator.GetObject(serviceType, url);
				bool expired = true;
				int messageCode = -1;
				System.Diagnostics.Trace.WriteLine("Calling remote method.","QFE_ItemDetails");
				service.checkProductExpiry(ref messageCode, ref expired);				
				System.Diagnostics.Trace.WriteLine("expired value is :: "+expired,"QFE_ItemDetails");
				System.Diagnostics.Trace.WriteLine("messageCode value is :: "+messageCode,"QFE_ItemDetails");
			
				string msg="";
				// Message codes 0, 1 and 2 select license texts. Any other code leaves the message
				// empty, and the warning then shows an empty span.
				if(messageCode==0)
				{
					msg = StringsProvider1.GetString("LicenseMessage.m0");
				}
				else if(messageCode==1)
				{
					msg = StringsProvider1.GetString("LicenseMessage.m1");
				}
				else if(messageCode==2)
				{
					msg = StringsProvider1.GetString("LicenseMessage.m2");
				}
				// An expired license adds the warning above the container and disables Resubmit.
				// The other actions stay available.
				if(expired==true)
				{				
					ContainerPrefix.Text = "<span class=\"message_warning\">" + msg + "</span><br/><br/>" + ContainerPrefix.Text;
					ResubmitButton.Enabled = false;
				}
			}
			catch(Exception ex)
			{
				// If the check cannot run, the page acts as if the license has expired, showing
				// the m1 text and disabling Resubmit.
				System.Diagnostics.Trace.WriteLine("Error calling remote method :: " +ex.Message,"QFE_ItemDetails");
				string msg = StringsProvider1.GetString("LicenseMessage.m1") + "<br/><br/>";
				ContainerPrefix.Text = "<span class=\"message_warning\">" + msg + "</span><br/><br/>" + ContainerPrefix.Text;
				ResubmitButton.Enabled = false;
			}
		}
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Event handlers are wired before the base initialisation, so Page_Load and the button
		/// clicks are attached when the page lifecycle starts.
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ApproveButton.Click += new System.EventHandler(this.ApproveButton_Click); 
			this.ApproveStripBtn.Click += new System.EventHandler(this.ApproveStripBtn_Click); 
			this.ResubmitButton.Click += new System.EventHandler(this.ResubmitButton_Click); 
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			this.DeleteNotifyBtn.Click += new System.EventHandler(this.DeleteNotifyBtn_Click);
			this.BackButton.Click += new System.EventHandler(this.BackButton_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region handle buttons
		/// <summary>
		/// Asks the store to discard the item named in ViewState. Like the other action handlers,
		/// it redirects to the maintenance page, or to the notification agent with "deleted" or
		/// "error" when the page came from a notification email. When the page came from a folder
		/// or search, it returns there through BackButton_Click.
		/// </summary>
		private void DeleteButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Deleting item...","QFE_ItemDetails");
				remotingURI = Host.GetParameter("RemotingURI");			
				serverType = typeof(IQuarantineStore);
				serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
				manager = serverClass.getQuarManageItem();
				QSSRESULT qssRes = manager.discardItem((string)ViewState["itemID"]);
				if(qssRes.Equals(QSSRESULT.QSS_MAINTENANCE))
				{
					System.Diagnostics.Trace.WriteLine("Redirecting to maintenance.", "QFE_ItemDetails");
					Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
				}
				string action = Host.GetOriginalPath();
				// A hidden Back button marks an entry from a notification email, because Page_Load
				// hides it when no back-navigation values were given.
				if (!BackButton.Visible)
				{
					if(!qssRes.Equals(QSSRESULT.QSS_OK))
					{
						System.Diagnostics.Trace.WriteLine("Deleting failed. Redirecting to notification warning page.","QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=error"));
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Deleting ok. Redirecting to notification message page.", "QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=deleted"));
					}
				}
				else
				{
					BackButton_Click(sender, e);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Deleting failed : " + ex.Message, "QFE_ItemDetails");
				Label1.Text = "<br>" + StringsProvider1.GetString(null,"exceptionDeletingItem");
			}
		}

		/// <summary>
		/// Approves the item through the store. Result handling and redirects match
		/// DeleteButton_Click, with "approved" as the success action.
		/// </summary>
		private void ApproveButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Approving item...","QFE_ItemDetails");
				remotingURI = Host.GetParameter("RemotingURI");
				serverType = typeof(IQuarantineStore);
				serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
				manager = serverClass.getQuarManageItem();
				QSSRESULT qssRes = manager.approveItem((string)ViewState["itemID"]);
				if(qssRes.Equals(QSSRESULT.QSS_MAINTENANCE))
				{
					System.Diagnostics.Trace.WriteLine("Redirecting to maintenance.", "QFE_ItemDetails");
					Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
				} 
				string action = Host.GetOriginalPath();
				if (!BackButton.Visible)
				{
					if(!qssRes.Equals(QSSRESULT.QSS_OK))
					{
						System.Diagnostics.Trace.WriteLine("Approval failed. Redirecting to notification warning page.", "QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=error"));
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Approval ok. Redirecting to notification message page.", "QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=approved"));
					}
				}
				else
				{
					BackButton_Click(sender, e);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Approval failed : " + ex.Message, "QFE_ItemDetails");
				Label1.Text = "<br>" + StringsProvider1.GetString(null,"exceptionApprovingItem");
			}
		}

		/// <summary>
		/// Returns to the folder or search the user came from, using the category and value saved
		/// in ViewState and rewriting this page's path to quarantine.aspx with the matching query.
		/// Category "1" with value "abc" gives "…/quarantine.aspx?searchuser=abc".
		/// </summary>
		private void BackButton_Click(object sender, System.EventArgs e)
		{
			string action = Host.GetOriginalPath();
			try
			{
				System.Xml.XmlNode itemNode = Host.GetNode();
				string itemString = itemNode.ParentNode.InnerXml;
				// Category "0" goes back to a folder only when the host's node tree still contains
				// a link to that folder. Otherwise it falls through to the tree-refresh branch.
				if(ViewState["pastPageCategory"].Equals("0") && itemString.IndexOf("quarantine.aspx?folderID="+ViewState["pastPageValue"].ToString()) != -1)
				{
					action=action.Replace("itemPage.","quarantine.");
					action = action + "?folderID=" + ViewState["pastPageValue"];			
					Page.Response.Redirect(action);
				}
				else if(ViewState["pastPageCategory"].Equals("1"))
				{
					action=action.Replace("itemPage.","quarantine.");
					action = action + "?searchuser=" + ViewState["pastPageValue"];			
					Page.Response.Redirect(action);
				}
				else if(ViewState["pastPageCategory"].Equals("2"))
				{
					action=action.Replace("itemPage.","quarantine.");
					action = action + "?searchreason=" + ViewState["pastPageValue"];			
					Page.Response.Redirect(action);
				}
				else if(ViewState["pastPageCategory"].Equals("3"))
				{
					action=action.Replace("itemPage.","quarantine.");
					action = action + "?searchsubject=" + ViewState["pastPageValue"];			
					Page.Response.Redirect(action);
				}
				else
				{
					// The fallback rewrites the path to qsubroot and asks the left frame's
					// RefreshAndOpen to show it, when that frame exists.
					action = action.Replace("itemPage.","qsubroot.");
					string activationScript = "<SCRIPT language='javascript'>" +
						"var fra = window.parent.frames['fraLeftFrame'];" +
						"if(fra!=null)"+
						"{" +
						"fra.window.RefreshAndOpen('"+action+"');" +
						"}" +
						"</SCRIPT>"; 
					Page.RegisterStartupScript("treeOpenScript",activationScript);					
				}
			}
			catch(Exception )
			{
				Label1.Visible = true;
				Label1.Text = "Error retrieving past page location.";
			}
		}
		/// <summary>
		/// Resubmits the item through the store. Result handling and redirects match
		/// DeleteButton_Click, with "resubmitted" as the success action.
		/// </summary>
		private void ResubmitButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Resubmitting item...","QFE_ItemDetails");
				remotingURI = Host.GetParameter("RemotingURI");
				serverType = typeof(IQuarantineStore);
				serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
				manager = serverClass.getQuarManageItem();
				QSSRESULT qssRes = manager.resubmitItem((string)ViewState["itemID"]);
				if(qssRes.Equals(QSSRESULT.QSS_MAINTENANCE))
				{
					System.Diagnostics.Trace.WriteLine("Redirecting to maintenance.","QFE_ItemDetails");
					Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
				} 
				string action = Host.GetOriginalPath();
				if (!BackButton.Visible)
				{
					if(!qssRes.Equals(QSSRESULT.QSS_OK))
					{
						System.Diagnostics.Trace.WriteLine("Re-submission failed. Redirecting to notification warning page.","QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=error"));
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Re-submission ok. Redirecting to notification message page.", "QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=resubmitted"));
					}
				}
				else
				{
					BackButton_Click(sender, e);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Re-submission failed : " + ex.Message, "QFE_ItemDetails");
				Label1.Text = "<br>" + StringsProvider1.GetString(null,"exceptionResubmittingItem");
			}
		}
		
		/// <summary>
		/// Uses approveItem with an extra "action" property of "deletenotify" rather than a
		/// separate store method. The success redirect reports "deletenotified".
		/// </summary>
		private void DeleteNotifyBtn_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Delete Notify item...","QFE_ItemDetails");
				remotingURI = Host.GetParameter("RemotingURI");			
				serverType = typeof(IQuarantineStore);
				serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
				manager = serverClass.getQuarManageItem();
				Hashtable additionalProps = new Hashtable();
				additionalProps.Add("action","deletenotify");
				QSSRESULT qssRes = manager.approveItem((string)ViewState["itemID"],additionalProps);
				if(qssRes.Equals(QSSRESULT.QSS_MAINTENANCE))
				{
					System.Diagnostics.Trace.WriteLine("Redirecting to maintenance.", "QFE_ItemDetails");
					Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
				}
				string action = Host.GetOriginalPath();
				if (!BackButton.Visible)
				{
					if(!qssRes.Equals(QSSRESULT.QSS_OK))
					{
						System.Diagnostics.Trace.WriteLine("Delete Notify failed. Redirecting to notification warning page.","QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=error"));
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Delete Notify ok. Redirecting to notification message page.", "QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=deletenotified"));
					}
				}
				else
				{
					BackButton_Click(sender, e);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Delete Notify failed : " + ex.Message, "QFE_ItemDetails");
				Label1.Text = "<br>" + StringsProvider1.GetString(null,"exceptionDeleteNotifyItem");
			}
		}
		/// <summary>
		/// Also goes through approveItem, with the "action" property set to "stripapprove". The
		/// success redirect reports "stripapproved".
		/// </summary>
		private void ApproveStripBtn_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Stip Approve item...","QFE_ItemDetails");
				remotingURI = Host.GetParameter("RemotingURI");			
				serverType = typeof(IQuarantineStore);
				serverClass = (IQuarantineStore) Activator.GetObject(serverType, remotingURI);
				manager = serverClass.getQuarManageItem();
				Hashtable additionalProps = new Hashtable();
				additionalProps.Add("action","stripapprove");
				QSSRESULT qssRes = manager.approveItem((string)ViewState["itemID"],additionalProps);
				if(qssRes.Equals(QSSRESULT.QSS_MAINTENANCE))
				{
					System.Diagnostics.Trace.WriteLine("Redirecting to maintenance.", "QFE_ItemDetails");
					Page.Response.Redirect(Page.ResolveUrl("~/maintanance.aspx"));
				} 
				string action = Host.GetOriginalPath();
				if (!BackButton.Visible)
				{
					if(!qssRes.Equals(QSSRESULT.QSS_OK))
					{
						System.Diagnostics.Trace.WriteLine("Strip Approve failed. Redirecting to notification warning page.","QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=error"));
					}
					else
					{
						System.Diagnostics.Trace.WriteLine("Strip Approve ok. Redirecting to notification message page.", "QFE_ItemDetails");
						Page.Response.Redirect(action.Replace("itemPage.aspx","notificationagent.aspx?longID=0&action=stripapproved"));
					}
				}
				else
				{
					BackButton_Click(sender, e);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Strip Approve failed : " + ex.Message, "QFE_ItemDetails");
				Label1.Text = "<br>" + StringsProvider1.GetString(null,"exceptionDeleteNotifyItem");
			}
		}

		#endregion 
       
	}
}
