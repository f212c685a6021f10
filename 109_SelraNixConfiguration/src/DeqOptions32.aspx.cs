/*
 * Provides the tab that edits a decompression rule's numeric limit or, for the password-protected
 * rule, its exclusion list, along with the enable, action and auto-sanitize settings. The field
 * shown is chosen by comparing the rule caption set by the host page with the same localized
 * strings. InitPage fills the controls from a DEQInfo and keeps the caption in session state so
 * SavePage can pick the same field on postback. Exclusions travel between server and client as a
 * semicolon-terminated list in a hidden input.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	public class DeqOptions32 : TabPage
	{	
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.CheckBox CHK_Enable;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Literal LtDecEngDesc;
		protected System.Web.UI.WebControls.Panel PanelInput;
		protected System.Web.UI.WebControls.Label LBL_Desc2;
		protected System.Web.UI.WebControls.TextBox TXB_Value;
		protected System.Web.UI.WebControls.Literal LtSelectActionToTake;
		protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
		protected System.Web.UI.WebControls.RadioButton RB_Delete;

		protected System.Web.UI.WebControls.CheckBox chkAutoSanitize;

        protected System.Web.UI.WebControls.Panel pnlExclusions;
        protected System.Web.UI.WebControls.CheckBox chkEnableExclusions;
        protected System.Web.UI.WebControls.Literal ltrExclusionsDest;
        protected System.Web.UI.WebControls.Label lblFileNameTitle;
        protected System.Web.UI.WebControls.TextBox txtExtension;
        protected System.Web.UI.WebControls.ListBox lbExtensions;

		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput2;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		/// <summary>
		/// Caption of the rule being edited; InitPage sets it, and SavePage reloads it from session
		/// state because the field does not survive a postback.
		/// </summary>
		protected string rulestring;
		private const int MinSizeOfFilesInMB = 0;
		/// <summary>
		/// Upper bound in MB for the uncompressed-size limit: 2047 × 1048576 = 2,146,435,072 bytes
		/// still fits in an int, while 2048 MB would be 2,147,483,648 and overflow.
		/// </summary>
		private const int MaxSizeOfFilesInMB = 2047;
		private const int BytesInMegabyte = 1048576;
		
		protected void  Page_Load(object sender, System.EventArgs e)
		{			
			PrefixContainer.Text=MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DeqOptions2_ascx.Title"),"~/Img/decompression.gif");			
			SuffixContainer.Text=MasterClass.getLowContainerHeader();
			// checkInput runs only after CheckLogFile passes; it then requires the trimmed value
			// to be a non-empty, whole, non-negative number and, when hiddenDeqRule holds rule 4,
			// no more than 2047. An exception makes it return true. enableDisableDaqGen greys out
			// the action, value and exclusion controls while the rule is unchecked; when it is
			// checked, it enables the exclusion table only if exclusions are enabled.
			string javaScript = @"<script type=""text/javascript"">
function checkInput()
{
	try
	{
	if (CheckLogFile()==true)
	{
	var valuebox = document.getElementById(""" + TXB_Value.ClientID + @""");
	var deqrule = document.getElementById(""hiddenDeqRule"");
	if (valuebox != null)
	{
		valuebox.value = trm(valuebox.value);
		if (isNaN(valuebox.value) || valuebox.value == """")
		{
			alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/DeqOptions2_ascx.js:OnlyWholePosNum")) + @"');
			return false;
		}
		else
		{
			if ((valuebox.value.indexOf(""."")!=-1) || (valuebox.value<0))
			{
				alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/DeqOptions2_ascx.js:OnlyWholePosNum")) + @"');
				return false;
			}
			else
			{
				if (deqrule.value==4 && valuebox.value>2047)
				{
					alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/DeqOptions2_ascx.js:CannotBeLarger")) + @"');
					return false;	
				}
				else
				{
					return true;
				}
			}
		}
	}
	}
	else
	{
		return false;
	}
	}
	catch (exception)
	{
		return true;
	}
}
   function enableDisableDaqGen()
   {
	    var CHK_Enable = document.getElementById(""" + CHK_Enable.ClientID + @""");
	    var RB_Quarantine = document.getElementById(""" + RB_Quarantine.ClientID + @""");
	    var RB_Delete = document.getElementById(""" + RB_Delete.ClientID + @""");
	    var chkAutoSanitize = document.getElementById(""" + chkAutoSanitize.ClientID + @""");
	    var TXB_Value = document.getElementById(""" + TXB_Value.ClientID + @""");
	    var chkEnableExclusions = document.getElementById(""" + chkEnableExclusions.ClientID + @""");
	    var tblExclusions = document.getElementById(""tblExclusions"");
       var pnlExclusions = document.getElementById(""" + pnlExclusions.ClientID + @""");
       EnableDisableControl(RB_Quarantine, CHK_Enable.checked);
       EnableDisableControl(RB_Delete, CHK_Enable.checked);
       EnableDisableControl(chkAutoSanitize, CHK_Enable.checked);
       EnableDisableControl(TXB_Value, CHK_Enable.checked);
       EnableDisableChildren(pnlExclusions, CHK_Enable.checked);
       if (CHK_Enable.checked) EnableDisableChildren(tblExclusions, chkEnableExclusions.checked);
   }

</script>";
			
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "deq2", javaScript);
		}		
		

		public override void InitPage(string tabId, object obj, bool postback)
		{
			
			DEQInfo deqInfo=(DEQInfo)obj;	
			this.rulestring = deqInfo.rulestring;
			CHK_Enable.Text = deqInfo.rulestring;
			// The session key includes the deqrule value, so different rules edited in one session
			// keep separate captions.
			Session["rulestring" + Request.QueryString["deqrule"]] = deqInfo.rulestring;

			// At most one of these three captions can match; each chooses the label and which
			// stored limit goes into the value box.
			if (deqInfo.rulestring == StringsProvider1.GetString("/Decompression_aspx.grdDataRecursive")) 
			{
				LBL_Desc2.Text = StringsProvider1.GetString("/DeqOptions2_ascx.MaxNoRecuringArchives");
				TXB_Value.Text=deqInfo.recursivefiles.ToString();
			}
			if (deqInfo.rulestring == StringsProvider1.GetString("/Decompression_aspx.grdDataUncompressed")) 
			{
				LBL_Desc2.Text = StringsProvider1.GetString("/DeqOptions2_ascx.MaxUnCompSize");
				// Stored in bytes, shown in whole megabytes by integer division: 5,242,880 becomes
				// 5 and 1,500,000 becomes 1.
				TXB_Value.Text=(deqInfo.sizeoffiles / BytesInMegabyte).ToString();
			}
			if (deqInfo.rulestring == StringsProvider1.GetString("/Decompression_aspx.grdDataAmountOfFiles")) 
			{
				LBL_Desc2.Text = StringsProvider1.GetString("/DeqOptions2_ascx.InNoFilesExceed");
				TXB_Value.Text=deqInfo.comprfiles.ToString();
			}
			// The password-protected rule shows the exclusion panel instead of the value input.
			// The attachment and content filtering rule hides Panel1 and leaves the exclusion
			// panel as the markup has it. Every other rule hides the exclusions.
			if (deqInfo.rulestring == StringsProvider1.GetString("/Decompression_aspx.grdDataPassWordProtected")) 
			{
			    pnlExclusions.Visible = true;
			    PanelInput.Visible = false;
			}
			else if (deqInfo.rulestring == StringsProvider1.GetString("/DeqOptions_aspx.AttAndContFilRules"))
			{
			    Panel1.Visible = false;
			}
			else
			{
			    pnlExclusions.Visible = false;
			}
			CHK_Enable.Checked=deqInfo.enabled;
			
			// Only action types 0 and 1 set the radios; other values leave them unchanged.
			if (deqInfo.actiontype==0) 
			{
				RB_Quarantine.Checked=true;
				RB_Delete.Checked=false;
			}
			if (deqInfo.actiontype==1) 
			{
				RB_Delete.Checked=true;
				RB_Quarantine.Checked=false;
			}

			chkAutoSanitize.Checked = deqInfo.isAutoSantize;
			chkEnableExclusions.Checked = deqInfo.isExclusionsEnabled;

			// The list box and hidden field are rebuilt from scratch, with each entry followed by
			// a semicolon, so exclusions exe and bat give exe;bat; which SavePage parses back.
			lbExtensions.Items.Clear();
			hiddenInput2.Value = "";
			for	(int i=0;i <deqInfo.exclusions.Count;i++)
			{
				lbExtensions.Items.Add(deqInfo.exclusions[i].ToString());
				hiddenInput2.Value = hiddenInput2.Value + deqInfo.exclusions[i].ToString() + ";";
			}
		}

		
		public override object SavePage(object obj)
		{
			DEQInfo deqInfo=(DEQInfo)obj;
			
			deqInfo.enabled=CHK_Enable.Checked;

			if (RB_Quarantine.Checked) 
			{
				deqInfo.actiontype=DEQInfo.QUARANTINE;
			}
			if (RB_Delete.Checked) 
			{
				deqInfo.actiontype=DEQInfo.DELETE;
			}
			
			// The caption comes from the session entry that InitPage wrote for this deqrule value.
			rulestring = Convert.ToString(Session["rulestring" + Request.QueryString["deqrule"]]);


			if (rulestring == StringsProvider1.GetString("/Decompression_aspx.grdDataRecursive")) 
			{
				int recursiveValue;
				// Text that does not parse leaves the field at the value already in the passed
				// object.
				if (int.TryParse(TXB_Value.Text, out recursiveValue))
					deqInfo.recursivefiles = recursiveValue;
			}

			if (rulestring == StringsProvider1.GetString("/Decompression_aspx.grdDataUncompressed")) 
			{
				long val;
				bool parsed = long.TryParse(TXB_Value.Text, out val);
				//Values outside of the range are always allowed, however,
				//incoming 32 bit signed maximum values mean the "unlimited max" value, which overflow when converting to bytes.
				//Instead of overflowing, we will just set it to the maximum.
				if (val < MinSizeOfFilesInMB)
				{
					val = MinSizeOfFilesInMB;
				}
				else if (val > MaxSizeOfFilesInMB)
				{
					val = MaxSizeOfFilesInMB;
				}
				// Only a parsed value is stored. The clamp keeps the product within int range:
				// 5000 clamps to 2047 and gives 2,146,435,072 bytes, and -3 clamps to 0.
				if (parsed)
					deqInfo.sizeoffiles = (int)val * BytesInMegabyte;
			}

			if (rulestring == StringsProvider1.GetString("/Decompression_aspx.grdDataAmountOfFiles")) 
			{
				int comprValue;
				if (int.TryParse(TXB_Value.Text, out comprValue))
					deqInfo.comprfiles = comprValue;
			}

			deqInfo.isAutoSantize = chkAutoSanitize.Checked;
			deqInfo.isExclusionsEnabled = chkEnableExclusions.Checked;
			// Exclusions are rebuilt from the posted hidden field, not from the list box.
			deqInfo.exclusions.Clear();
			if (hiddenInput2.Value.Length > 0)
			{
				// Parses a semicolon-terminated list: exe;bat; becomes exe\x6bat\x6, the trailing
				// separator is removed, and the split gives exe and bat. Every entry, the last
				// included, must end with a semicolon, since the final character is dropped
				// unconditionally; empty entries from doubled semicolons are skipped.
				string exclusionsText = hiddenInput2.Value.Replace(";", "\x6");
				exclusionsText = exclusionsText.Remove(exclusionsText.Length - 1);
				string[] exclusionEntries = exclusionsText.Split('\x6');
				for (int i = 0; i < exclusionEntries.Length; i++)
				{
					if (exclusionEntries[i]!="")
						deqInfo.exclusions.Add(exclusionEntries[i]);
				}
			}

			return deqInfo;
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
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

		}
	}
}
