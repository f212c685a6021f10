/*
 * Provides the general tab for a decompression rule: an enable box, quarantine or delete radio
 * buttons and an auto-sanitize box. The host page calls InitPage with the loaded DEQInfo to set
 * the controls, and SavePage to copy them back into the DEQInfo it passes along. Page_Load
 * registers client script that validates through CheckLogFile and greys out the action controls
 * while the rule is unchecked.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	public class DeqOptions31 : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.CheckBox CHK_Enable;
		protected System.Web.UI.WebControls.Literal LtActions;
		protected System.Web.UI.WebControls.Literal LtPleaseSelectAction;
		protected System.Web.UI.WebControls.RadioButton RB_Quarantine;
		protected System.Web.UI.WebControls.RadioButton RB_Delete;
		protected System.Web.UI.WebControls.CheckBox chkAutoSanitize;
		protected System.Web.UI.WebControls.Label SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		protected void  Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text=MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DeqOptions1_ascx.Title"),"~/Img/decompression.gif");			
			SuffixContainer.Text=MasterClass.getLowContainerHeader();
			

			// Client IDs are embedded at render time so the script finds the container-prefixed
			// controls. checkInput returns true when CheckLogFile throws, for example when that
			// function is absent, so the postback is not blocked then.
			string javaScript = @"<script type=""text/javascript"">
   function checkInput()
   {
   	try
   	{
   		if (CheckLogFile()==true)
   			return true;
   		else
   			return false;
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
   EnableDisableControl(RB_Quarantine, CHK_Enable.checked);
   EnableDisableControl(RB_Delete, CHK_Enable.checked);
   EnableDisableControl(chkAutoSanitize, CHK_Enable.checked);
   }

</script>";

			// Registered under the key deq1, so it is emitted once per page for this type.
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "deq1", javaScript);
		}


		public override void  InitPage(string tabId, System.Object obj, bool postback)
		{
			DEQInfo deqInfo=(DEQInfo)obj;	
			CHK_Enable.Text = deqInfo.rulestring;
			CHK_Enable.Checked=deqInfo.enabled;
			chkAutoSanitize.Checked=deqInfo.isAutoSantize;
			// Action type 0 selects quarantine, 1 selects delete and 5 clears both; any other
			// value leaves the radios as the markup or view state set them.
			if (deqInfo.actiontype==0) 
			{
				RB_Quarantine.Checked=true;
				RB_Delete.Checked=false;		
			}
			if (deqInfo.actiontype==5) 
			{
				RB_Quarantine.Checked=false;
				RB_Delete.Checked=false;
			}
			if (deqInfo.actiontype==1) 
			{
				RB_Delete.Checked=true;
				RB_Quarantine.Checked=false;
			}
		}
	
		public override System.Object SavePage(System.Object obj)
		{
			DEQInfo deqInfo=(DEQInfo)obj;
			deqInfo.enabled=CHK_Enable.Checked;
			deqInfo.isAutoSantize = chkAutoSanitize.Checked;
			// actiontype changes only when a radio is checked, otherwise the incoming value is
			// kept; if both were checked, DELETE wins because it is assigned last.
			if (RB_Quarantine.Checked) 
			{
				deqInfo.actiontype=DEQInfo.QUARANTINE;
			}
			if (RB_Delete.Checked) 
			{
				deqInfo.actiontype=DEQInfo.DELETE;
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
