/*
 * Provides a web form tab for editing one attachment-checking rule: its name, which mail
 * directions to check, whether to block all attachments, a listed set or everything except a list,
 * and optional size limits. InitPage copies an AttachmentRuleInfo into the controls, and SavePage
 * copies the controls back into the same object. The list of file names is edited in the browser
 * by the script that Page_Load registers, and that script keeps the list box and the hidden field
 * hiddenInput2 in step. Server code reads only hiddenInput2, a string in which each entry is
 * followed by a semicolon. Import reads an XML rowset file into that string, and export writes the
 * string out in the same format.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text; 
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
	/// <summary>
	/// Tab of the rule editor: InitPage fills the controls from an AttachmentRuleInfo and SavePage
	/// writes them back, so both must map the same fields.
	/// </summary>
	public class AttachmentCheckingAdd1 : TabPage
	{	
		protected System.Web.UI.WebControls.Literal		PrefixContainer;
		protected System.Web.UI.WebControls.Literal		LBL_Title;
		protected System.Web.UI.WebControls.Label		LBL_RuleName;
		protected System.Web.UI.WebControls.TextBox		TXB_RuleName;
		protected System.Web.UI.WebControls.Literal		LtEmailChecking;
		protected System.Web.UI.WebControls.CheckBox	CHK_Inbound;
		protected System.Web.UI.WebControls.CheckBox	CHK_Outbound;
		protected System.Web.UI.WebControls.CheckBox	CHK_Internal;
		protected System.Web.UI.WebControls.Literal		LtAttachmentBlocking;
		/// <summary>
		/// The three radio buttons choose the blocking mode; SavePage stores each one's checked
		/// state as a separate flag.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButton RB_BlockAll;
		protected System.Web.UI.WebControls.RadioButton			RB_BlockList;
        protected System.Web.UI.WebControls.RadioButton RB_BlockExcept;
		protected System.Web.UI.WebControls.Label		LbEnterFileNames;
		protected System.Web.UI.WebControls.Label		LBL_ExtDesc;
		protected System.Web.UI.WebControls.TextBox		TXB_AddExtension;
		protected System.Web.UI.WebControls.ListBox		LB_Ext;
		protected System.Web.UI.WebControls.Button    BtnExportExt;
		protected System.Web.UI.WebControls.Label		lbDescEmailUpload;
		protected System.Web.UI.WebControls.FileUpload FuExtensions;
		protected System.Web.UI.WebControls.Label		LbError;
		protected System.Web.UI.WebControls.Button		BtnImportExension;
        protected System.Web.UI.WebControls.Literal LtOptions;
        protected System.Web.UI.WebControls.CheckBox CHK_FileSize;
		/// <summary>
		/// Size in kilobytes as typed; SavePage multiplies it by 1024 to get bytes.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox		TXB_FileSize;
        protected System.Web.UI.WebControls.CheckBox chkFileTypeSize;
        protected System.Web.UI.WebControls.TextBox txtMaxFileTypeSize;
		protected System.Web.UI.WebControls.Label		lblFilterBy;
		/// <summary>
		/// Item values are integers that SavePage casts to AttachmentRuleCheckType and that
		/// Page_Load also uses as keys for the localized item text.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList ddlFilterBy;
		protected System.Web.UI.WebControls.Literal		SuffixContainer;
		/// <summary>
		/// Supplies every localized string used here, both in server messages and in the generated
		/// script.
		/// </summary>
		protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Holds the file name list as "a;b;" text, with a semicolon after each entry. The browser
        /// script rewrites it on every add or remove, so it, not the list box, is what the server
        /// reads.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput2;
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Wraps the tab in the shared container header and footer, with the localized title
			// and icon.
			PrefixContainer.Text =	MasterClass.getTopContainerHeader(this.Page,StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.Title"),"~/Img/attachment_checking.gif");
			SuffixContainer.Text=	MasterClass.getLowContainerHeader();

			// Loads the remoting client settings from web.config only if no well-known client
			// types are registered yet, so later loads in the same process do not configure it
			// again.
			if	(System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
			{
				System.Runtime.Remoting.RemotingConfiguration.Configure(Server.MapPath("~/web.config"),false);
			}
			// The Internal direction is offered only in Exchange mode; elsewhere it is cleared so
			// that SavePage stores false.
			if	(!MasterClass.IsMEInstalledInExchangeMode())
			{
				CHK_Internal.Checked = false;
				CHK_Internal.Visible = false;
			}
			
			//show/hide controls
			string javascript = @"<script type=""text/javascript"">
function CheckRuleName()
{
	var rulename = document.getElementById(""" + TXB_RuleName.ClientID + @""");	
	rulename.value=trm(rulename.value);
	if (rulename.value == """")
	{
		alert('" + StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.RuleCannotBeEmpty").Replace("\\", "\\\\").Replace("'", "\\'") + @"');
		return false;
	}
	else
		return true;
}
			
function addExtension()
{
	var extensionstr = document.getElementById(""" + TXB_AddExtension.ClientID + @""");
	var extensionstring = trm(extensionstr.value);
	
	if (extensionstring != """")
	{
       if (!checkFileFormat(extensionstring)) 
       {
           alert('" + StringsProvider1.GetString("invalidFileFormat").Replace("\\", "\\\\").Replace("'", "\\'") + @"');    
           return false;    
       }
		if (checkIfExists(extensionstring)==true)
		{
			var extension = document.createElement(""OPTION"");
			extension.text=extensionstring;
			extension.value=extensionstring;
			var kkkk = document.getElementById(""" + LB_Ext.ClientID + @""");
			kkkk.options.add(extension);
			var hiddenInputfield = document.getElementById(""" + hiddenInput2.ClientID + @""");
			hiddenInputfield.value=hiddenInputfield.value+extensionstring+"";"";
			extensionstring="""";
		}
	}
	extensionstr.value="""";
	
}

function removeExtension()
{
	var extensionlist = document.getElementById(""" + LB_Ext.ClientID + @""");
	if (extensionlist.selectedIndex>-1)
	{
		extensionlist.remove(extensionlist.selectedIndex);
		updateHiddenInput();
	}
}
function updateHiddenInput()
{
	var hiddenInputfield = document.getElementById('" + hiddenInput2.ClientID + @"');
	var extensions = document.getElementById('" + LB_Ext.ClientID + @"');
	hiddenInputfield.value='';
	for (i=0;i<extensions.options.length;i++)
	{
		hiddenInputfield.value=hiddenInputfield.value+extensions.options[i].value+';';
	}
	//alert (hiddenInputfield.value);
}

function checkIfExists(extension)
{
	var listboxext = document.getElementById(""" + LB_Ext.ClientID + @""");
	for (i=0; i<listboxext.options.length; i++)
	{
		if (listboxext.options[i].value.toLowerCase()==extension.toLowerCase())
		{
			alert(""" + StringsProvider1.GetString("sameEntryError") + @""");
			return false;
		}
	}
	return true;
}
function setRemoveEnabled()
{
	var btnremove = document.getElementById(""BTNRemove"");
	var lbext = document.getElementById(""" + LB_Ext.ClientID + @""");
	if (lbext.selectedIndex!=-1)
		EnableDisableControl(btnremove, true);
	else
		EnableDisableControl(btnremove, false);
}

function setFileSizeEnabled()
{
	var chkfilesize = document.getElementById(""" + CHK_FileSize.ClientID + @""");
	var chkmaxfilesize = document.getElementById(""" + chkFileTypeSize.ClientID + @""");
	var rbblockall = document.getElementById(""" + RB_BlockAll.ClientID + @""");
	var rbblocklist = document.getElementById(""" + RB_BlockList.ClientID + @""");
	var rbblockexcept = document.getElementById(""" + RB_BlockExcept.ClientID + @""");
	var lbextensions = document.getElementById(""" + LB_Ext.ClientID + @""");
	var btnremove = document.getElementById(""BTNRemove"");
	var btnadd = document.getElementById(""BTNAdd"");
	var txbadd = document.getElementById(""" + TXB_AddExtension.ClientID + @""");
	var lblex = document.getElementById(""" + LBL_ExtDesc.ClientID + @""");
	var txbfilesize = document.getElementById(""" + TXB_FileSize.ClientID + @""");
	var txbmaxfilesize = document.getElementById(""" + txtMaxFileTypeSize.ClientID + @""");
	
	EnableDisableControl(rbblockall, !chkfilesize.checked);
	EnableDisableControl(rbblocklist, !chkfilesize.checked);
	EnableDisableControl(rbblockexcept, !chkfilesize.checked);
	EnableDisableControl(lbextensions, !chkfilesize.checked);
	EnableDisableControl(btnremove, !chkfilesize.checked);
	EnableDisableControl(btnadd, !chkfilesize.checked);
	EnableDisableControl(txbadd, !chkfilesize.checked);
	EnableDisableControl(lblex, !chkfilesize.checked);
	EnableDisableControl(chkmaxfilesize, !chkfilesize.checked);
	EnableDisableControl(txbmaxfilesize, !chkfilesize.checked);
	EnableDisableControl(txbfilesize, chkfilesize.checked);
	
	var labels = document.getElementsByTagName(""label"")
	for (i=0; i<labels.length; i++)
	{
		if ((labels[i].htmlFor == """ + RB_BlockAll.ClientID + @""") || (labels[i].htmlFor == """ + RB_BlockList.ClientID + @""") || (labels[i].htmlFor == """ + RB_BlockExcept.ClientID + @""") || (labels[i].htmlFor == """ + chkFileTypeSize.ClientID + @"""))
			EnableDisableControl(labels[i], !chkfilesize.checked);
	}
	
	
	if (!chkfilesize.checked)
	{
		setMaxFileSizeEnabled();
	}
	
	
}

function setMaxFileSizeEnabled()
{
	var chkmaxfilesize = document.getElementById(""" + chkFileTypeSize.ClientID + @""");
	var rbblocklist = document.getElementById(""" + RB_BlockList.ClientID + @""");
	var txbmaxfilesize = document.getElementById(""" + txtMaxFileTypeSize.ClientID + @""");
	var rbblockall = document.getElementById(""" + RB_BlockAll.ClientID + @""");
	var TXB_AddExtension = document.getElementById(""" + TXB_AddExtension.ClientID + @""");
	var BTNAdd = document.getElementById('BTNAdd');
	var LB_Ext = document.getElementById(""" + LB_Ext.ClientID + @""");
	var BTNRemove = document.getElementById('BTNRemove');
	var BtnExportExt = document.getElementById(""" + BtnExportExt.ClientID + @""");
	var FuExtensions = document.getElementById(""" + FuExtensions.ClientID + @""");
	
	EnableDisableControl(chkmaxfilesize, rbblocklist.checked);
	EnableDisableControl(txbmaxfilesize, rbblocklist.checked);
	EnableDisableControl(TXB_AddExtension, !rbblockall.checked);
	EnableDisableControl(BTNAdd, !rbblockall.checked);
	EnableDisableControl(LB_Ext, !rbblockall.checked);
	EnableDisableControl(BTNRemove, !rbblockall.checked);
	EnableDisableControl(BtnExportExt, !rbblockall.checked);
	EnableDisableControl(FuExtensions, !rbblockall.checked);
   if (rbblocklist.checked)                                        
   {                                                               
       EnableDisableControl(txbmaxfilesize, chkmaxfilesize.checked);  
   }                                                               
	
	var labels = document.getElementsByTagName(""label"")
	for (i=0; i<labels.length; i++)
	{
		if ((labels[i].htmlFor == """ + chkFileTypeSize.ClientID + @"""))
			EnableDisableControl(labels[i], rbblocklist.checked);
	}
	
	
}

function checkFileSize()
{
	var filechk = document.getElementById(""" + CHK_FileSize.ClientID + @""");
	var filebox = document.getElementById(""" + TXB_FileSize.ClientID + @""");
	var filetypechk = document.getElementById(""" + chkFileTypeSize.ClientID + @""");
	var filetypebox = document.getElementById(""" + txtMaxFileTypeSize.ClientID + @""");
	if (filechk.checked==true)
	{
		if (filebox.value=="""" || isNaN(filebox.value) || filebox.value > 2097151 || filebox.value < 0 || filebox.value.indexOf(""."")>0)
		{
			alert(""" + StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.jsAlertValidInterger1") + @""");
			return false;
		}	
		
	}
	if (filetypechk.checked==true)
	{
		if (filetypebox.value=="""" || isNaN(filetypebox.value) || filetypebox.value > 2097151 || filetypebox.value < 0 || filetypebox.value.indexOf(""."")>0)
		{
			alert(""" + StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.jsAlertValidInterger2") + @""");
			return false;
		}	
		
	}
	return true;
}
function CheckUpload(elem) {
    var validExtensions = new Array();
    validExtensions[0] = 'xml';
    var isValid = checkFileExtensionFromArray(elem, validExtensions);
    var importbtn = document.getElementById('" + BtnImportExension.ClientID + @"');
    if (isValid) {
        if (elem.id == '" + FuExtensions.ClientID + @"') {
            EnableDisableControl(importbtn, true);
        }
    }
    else
    {
       if ($.browser.msie) {
            $('#" + FuExtensions.ClientID + @"').replaceWith($('#" + FuExtensions.ClientID + @"').clone());
        }
        else {
            $('#" + FuExtensions.ClientID + @"').val('');
        }
       EnableDisableControl(importbtn, false);
    }
    return isValid;
}
function IsFileNameListFull() 
{
	var LB_Ext = document.getElementById('" + LB_Ext.ClientID + @"');
   if (LB_Ext.options.length > 0) 
       return true; 
   else 
   { 
       alert('" + StringsProvider1.GetString("noItemsExport").Replace("\\", "\\\\").Replace("'", "\\'") + @"'); 
       return false; 
   } 
}
</script>";

			// Registered under the key "ac" for this control type, so the page emits the script
			// once. Localized texts placed inside single-quoted script literals first have
			// backslashes and apostrophes escaped. The size check in the script caps values at
			// 2097151 KB, and 2097151 × 1024 = 2,147,482,624 bytes, which stays under int.MaxValue
			// (2,147,483,647) in SavePage.
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(),"ac",javascript);
			// Red marks errors by default; a successful import switches the label to black.
			LbError.ForeColor = Color.Red;

            // Replaces each filter option's text with the localized string keyed by its value,
            // e.g. value "1" reads "/AttachmentCheckingAdd1_ascx.ddlFilterBy1".
            foreach (ListItem item in ddlFilterBy.Items)
            {
                item.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.ddlFilterBy" + item.Value);
            }			
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the PreRender handler that rebuilds the
		/// list box is attached before later page events.
		/// </summary>
		protected override void OnInit(EventArgs e)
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
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.PreRender += new System.EventHandler(this.AttachmentCheckingAdd1_PreRender);
		}
		
		
		/// <summary>
		/// Overwrites the rule's extension list with the contents of hiddenInput2, then copies each
		/// control into the rule. The object passed in is cast to AttachmentRuleInfo, changed and
		/// returned.
		/// </summary>
		public override object SavePage(object obj)
		{
			AttachmentRuleInfo info = (AttachmentRuleInfo) obj;
			// The list is cleared first, so removals made in the browser are saved and entries are
			// not added twice.
			info.extensions.Clear();
			String[] ext = hiddenInput2.Value.Split(new char[] {';'});
			// The trailing semicolon leaves an empty last element, which the loop skips:
			// "exe;bat;" splits into ["exe","bat",""] and adds two entries.
			for(int i=0; i<(ext.Length - 1); i++)
			{
				info.extensions.Add(ext[i]);
			}
			info.rulename = TXB_RuleName.Text;
			info.checkinbound = CHK_Inbound.Checked;
			info.checkoutbound = CHK_Outbound.Checked;
			info.isCheckInternal = CHK_Internal.Checked;
			info.blockall = RB_BlockAll.Checked;
			info.blockexcept = RB_BlockExcept.Checked;
			info.blockthis = RB_BlockList.Checked;
			info.blockfilesgreater = CHK_FileSize.Checked;
			if (CHK_FileSize.Checked)
			{
				// int.Parse throws if the text is not a whole number. Only a checked box parses
				// its text, so a stale value in a disabled box is never read. For example, 10 KB
				// becomes 10240 bytes.
				info.filesize = (int.Parse(TXB_FileSize.Text))*1024;
			}
			else
			{
				// Zero is stored when the limit is off, and InitPage then shows "0".
				info.filesize = 0;
			}
            info.isCheckFileTypeSize = chkFileTypeSize.Checked;
            if (chkFileTypeSize.Checked)
            {
                info.fileTypeSize = (int.Parse(txtMaxFileTypeSize.Text)) * 1024;
            }
            else
            {
                info.fileTypeSize = 0;
            }
			// The selected value must parse as an integer that names an AttachmentRuleCheckType
			// member, or the cast gives an unnamed value.
			info.checktype = (AttachmentRuleCheckType)int.Parse(ddlFilterBy.SelectedValue);
			return info;
		}
		/// <summary>
		/// Fills the controls from an AttachmentRuleInfo. It rebuilds the list box and hiddenInput2
		/// together, so both start with the same entries in the same order.
		/// </summary>
		public override void InitPage(string tabId, object obj, bool postback)
		{
			AttachmentRuleInfo info = (AttachmentRuleInfo) obj;
			TXB_RuleName.Text = info.rulename;
			CHK_Inbound.Checked = info.checkinbound;
			CHK_Outbound.Checked = info.checkoutbound;
			CHK_Internal.Checked = info.isCheckInternal;
			RB_BlockAll.Checked = info.blockall;
			RB_BlockExcept.Checked = info.blockexcept;
			RB_BlockList.Checked = info.blockthis;
			CHK_FileSize.Checked = info.blockfilesgreater;
			// Integer division turns bytes back to kilobytes and drops any remainder, e.g. 1536
			// bytes shows as "1".
			TXB_FileSize.Text = (info.filesize/1024).ToString();
            chkFileTypeSize.Checked = info.isCheckFileTypeSize;
            txtMaxFileTypeSize.Text = (info.fileTypeSize / 1024).ToString();
			// Throws if no item of the dropdown has this value, so every check type a rule can
			// hold needs a matching list item.
			ddlFilterBy.SelectedValue = ((int)info.checktype).ToString();
			LB_Ext.Items.Clear();
			// The field is reset before the loop, because the loop appends to it and would
			// otherwise duplicate entries from an earlier load.
			hiddenInput2.Value="";
			for(int i=0; i<info.extensions.Count; i++)
			{
				LB_Ext.Items.Add(info.extensions[i].ToString());
				hiddenInput2.Value = hiddenInput2.Value + info.extensions[i].ToString()+';';
			}
			
		}
		/// <summary>
		/// Adds the typed text to the list box as it is. It does not update hiddenInput2, so
		/// SavePage will not see this entry.
		/// </summary>
		private void BTN_Add_Click(object sender, System.EventArgs e)
		{
			LB_Ext.Items.Add(TXB_AddExtension.Text);
			TXB_AddExtension.Text="";
		}

		/// <summary>
		/// A selection is required: with none, SelectedIndex is -1 and RemoveAt throws.
		/// </summary>
		private void BTN_Remove_Click(object sender, System.EventArgs e)
		{
			LB_Ext.Items.RemoveAt(LB_Ext.SelectedIndex);
		}
		/// <summary>
		/// Options added by the browser script are not in view state, so after a postback the list
		/// box would lose them. This restores them from hiddenInput2 before rendering.
		/// </summary>
		protected void AttachmentCheckingAdd1_PreRender(object sender, System.EventArgs e)
		{
			if (base.Page.IsPostBack)
			{
				String[] ext = hiddenInput2.Value.Split(new char[] {';'});
				for(int i=0; i<(ext.Length-1); i++)
				{
					ListItem item = new ListItem(ext[i].ToString(), ext[i].ToString());
					// ListItem equality compares both text and value. Items added by string have
					// text equal to value, so an entry that is already shown is matched and not
					// added again.
					if (!LB_Ext.Items.Contains(item))
					{
						LB_Ext.Items.Add(ext[i]);
					}
				}
			}
		}

		/// <summary>
		/// Merges the file names in an uploaded XML rowset file into the list. The result or error
		/// is shown in LbError, and the label text is cleared first so that no message from an
		/// earlier click remains.
		/// </summary>
		protected void BtnImportExension_Click(object sender, System.EventArgs e)
		{
			int	iItemsCount = 0;
			LbError.Text = "";
			if(FuExtensions.HasFile)
			{
				// Only the file name is checked, and case does not matter. The contents are
				// validated only by parsing.
				if(FuExtensions.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						//load xml
						XmlDocument xmlFile = new  XmlDocument();
						//disable xml external resolver
						xmlFile.XmlResolver = null;
						xmlFile.Load(FuExtensions.FileContent);
						// Matches elements by their qualified name "rs:data", the same prefix that
						// the export writes. Only the first match is read.
						XmlNodeList _xmlNodeList = xmlFile.GetElementsByTagName("rs:data");
			
						if(_xmlNodeList.Count > 0)
						{			
							// The list box is rebuilt from hiddenInput2 before the imported rows
							// are added. Entries of two characters or fewer are left out here, but
							// they remain in hiddenInput2, and PreRender adds them back to the
							// list box.
							LB_Ext.Items.Clear();
							String[] ext = hiddenInput2.Value.Split(new char[] {';'});
                            foreach (string item in ext)
                            {
                                if (item != "||" && item != ";" && item.Length>2)
                                {
                                    LB_Ext.Items.Add(item);
                                }
                            }
							XmlNode _xmlNode = _xmlNodeList.Item(0);
							if(_xmlNode != null)
							{
								foreach(XmlNode _node in _xmlNode.ChildNodes)
								{
									if(_node.Attributes["entry"] != null)
									{
										// Turns the five XML entity sequences back into
										// characters, reversing the escaping that
										// BtnExportLExt_Click applies to each entry.
										string text = _node.Attributes["entry"].Value.Replace("&amp;","&").Replace("&apos;","'").Replace("&quot;","\"").Replace("&lt;","<").Replace("&gt;",">");
										if (text != "||")
										{
											// An entry is added only if MasterClass.Contains does
											// not find it in hiddenInput2 and it has at least two
											// characters. Any entry that is skipped sets the
											// "already in list" message, even if it was skipped
											// only for being short.
											if (!MasterClass.Contains(hiddenInput2.Value, text) && text.Length>=2)
											{
												LB_Ext.Items.Add(text);
												// Appends to hiddenInput2 in the same "entry;" form
												// the script uses, so SavePage and later imports see
												// the entry.
												hiddenInput2.Value = hiddenInput2.Value + text + ";";
												iItemsCount++;
											}
											else
												LbError.Text = StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.AlreadyInList");
										}
									}							
								}
							}
							LbError.ForeColor = Color.Black;
							// Puts the count of entries actually added before any "already in
							// list" message. For example, 3 new entries and 1 repeat show the
							// count 3 followed by that message.
							LbError.Text=string.Format(StringsProvider1.GetString("importedXItems"),iItemsCount) + " " + LbError.Text;
						}
						else
						{
							LbError.Text = this.StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoItems");
						}
					}
					catch(Exception ex)
					{
						// Any failure to load or read the XML gives the same message, and the full
						// exception is logged.
						LbError.Text = this.StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.FileCannotBeParsed");
						MasterClass.LogError("AttachmentCheckingAdd1_ascx BtnImportExension_Click: " + ex);
					}
				}
				else
				{
					LbError.Text = this.StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.IncorectFile");
					return;
				}
			}
			else
			{
				LbError.Text = this.StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
			}
		}

		/// <summary>
		/// Sends the current list as a downloaded XML rowset file, exported_ext.xml, in the format
		/// the import reads. The response is cleared first and ended last, so no page markup is
		/// mixed into the file.
		/// </summary>
		protected void BtnExportLExt_Click(object sender, System.EventArgs e)
		{
			Response.ClearContent();
			Response.ContentType = "text/xml";
			Response.AddHeader("content-disposition", "attachment;filename=exported_ext.xml");
			StringBuilder	sBuilder=new StringBuilder();
			sBuilder.AppendLine("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
			sBuilder.AppendLine("<rs:data>");
			String[] ext = hiddenInput2.Value.Split(new char[] {';'});
			foreach (string item in ext)
			{
				// Escapes "&" before the other four characters, so the "&" inside the new entity
				// sequences is not escaped a second time.
				string text = item.Replace("&","&amp;").Replace("'","&apos;").Replace("\"","&quot;").Replace("<","&lt;").Replace(">","&gt;");
				// Skips entries shorter than two characters, including the empty element after the
				// trailing semicolon, and skips the "||" value, which the import also ignores.
				if (text != "||" && text.Length>=2)
				{
					sBuilder.AppendLine("<z:row entry='"+text+"'/>");
				}
			}
			sBuilder.AppendLine("</rs:data>");
			sBuilder.AppendLine("</xml>");
			Response.Write(sBuilder.ToString());
			// Ends the response, so the rest of the page is not rendered into the download.
			Response.End();
		}
	}
}
