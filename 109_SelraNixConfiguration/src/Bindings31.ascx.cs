/*
 * Shows the configured SMTP servers as a radio list and lets the user pick the binding instance.
 * InitPage fills the list from the settings object and selects either a value left in Session by
 * the last save or the stored setting. SavePage writes the choice back one-based and also keeps it
 * in Session. Between the two, the zero-based index travels through the hidden field
 * bindinginstance, which the client script from Page_Load keeps in step with radio clicks.
 * txtError flags the case where no server could be selected.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Web.Services;
using System.Security.Cryptography.X509Certificates;

using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
	public class Bindings31 : TabPage 
	{
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.RadioButtonList RadioButtonList1;
		/// <summary>
		/// Holds the zero-based index of the chosen radio item as text, with "-1" meaning no valid
		/// selection; it is written by InitPage and the client script and read by Page_Load and
		/// SavePage.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden bindinginstance;
		protected System.Web.UI.WebControls.Label LBL_Desc;
		protected System.Web.UI.WebControls.Label LBL_BindingError;
		protected System.Web.UI.WebControls.Literal PrefixContainer;
		protected System.Web.UI.WebControls.Literal SuffixContainer;
		/// <summary>
		/// Set to "1" by InitPage when nothing could be selected; the client RunMethods then only
		/// repairs the selection instead of also recording it as the previous binding.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden txtError;
		protected System.Web.UI.WebControls.ListBox ListBox1;

        #region Page Generated Code
        /// <summary>
        /// Attaches Page_Load to the Load event; because this runs from OnInit, Page_Load would
        /// never run without it.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/bindings_ascx.Title"), "~/Img/bindings.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            string LE = System.Environment.NewLine;
            // PopulateHiddenField copies the checked radio's index into bindinginstance, or -1
            // when getSelectedRadio finds none. SetBindingChanged sets the page's bindingchanged
            // field to "yes" when the radio at previousBinding is no longer checked. BindingError
            // acts only when the hidden value is -1: it checks the first radio, stores "0" and
            // marks the binding as changed.
            string src = "<script type=\"text/javascript\">" + LE +
                "var previousBinding;" + LE +
                "function checkinstance()" + LE +
                "{" + LE +
                "   var bindingch = document.getElementById(\"ctl00_ContentPlaceHolder1_bindingchanged\");" + LE +
                "	if (bindingch.value == \"yes\"){" + LE +
                "		return true;" + LE +
                "	}else{" + LE +
                "		return false;" + LE +
                "	}" + LE +
                "}" + LE + LE +
                "function PopulateHiddenField(){	var bindinghidden = document.getElementById(\"" + bindinginstance.ClientID + "\");" + LE +
                "	bindinghidden.value = getSelectedRadio(document.getElementsByName(\"" + RadioButtonList1.UniqueID + "\"));" + LE +
                "	SetBindingChanged();}" + LE +
                "function getSelectedRadio(buttonGroup) {" + LE +
                "	if (buttonGroup[0]) { " + LE +
                "		for (var i = 0; i < buttonGroup.length; i++) {" + LE +
                "			if (buttonGroup[i].checked) {" + LE +
                "				return i" + LE +
                "			}" + LE +
                "		}" + LE +
                "	} else {" + LE +
                "		if (buttonGroup.checked) { return 0; } " + LE +
                "	}" + LE +
                "	return -1;" + LE +
                "}" + LE +
                "function SetBindingChanged()" + LE +
                "{" + LE +
                "	try{" + LE +
                "		var bindinghidden = document.getElementById(\"" + RadioButtonList1.ClientID + "\");" + LE +
                "		cbs = bindinghidden.getElementsByTagName(\"input\");" + LE +
                "		var bindingch = document.getElementById(\"ctl00_ContentPlaceHolder1_bindingchanged\");" + LE +
                "		if (cbs[parseInt(previousBinding)].checked != true)" + LE +
                "		{" + LE +
                "			bindingch.value=\"yes\";" + LE +
                "		}" + LE +
                "		else" + LE +
                "		{" + LE +
                "			bindingch.value=\"\";" + LE +
                "		}" + LE +
                "	}catch(exception){}" + LE +
                "}" + LE +
                "function GetPreviousBinding()" + LE +
                "{" + LE +
                "	var bindinghidden = document.getElementById(\"" + bindinginstance.ClientID + "\");" + LE +
                "	return bindinghidden.value;" + LE +
                "}" + LE +
                "function BindingError()" + LE +
                "{" + LE +
                "	try{" + LE +
                "		var bindinghidden = document.getElementById(\"" + bindinginstance.ClientID + "\");" + LE +
                "		var oldbinding;" + LE +
                "		oldbinding = bindinghidden.value;" + LE +
                "		var rdoList = document.getElementById(\"" + RadioButtonList1.ClientID + "\");" + LE +
                "		cbs = rdoList.getElementsByTagName(\"input\");" + LE +
                "		if (parseInt(oldbinding) != -1)" + LE +
                "		{}" + LE +
                "		else" + LE +
                "		{" + LE +
                "			var bindingch = document.getElementById(\"ctl00_ContentPlaceHolder1_bindingchanged\");" + LE +
                "			bindingch.value=\"yes\";" + LE +
                "			cbs[0].checked = true;" + LE +
                "			previousBinding = -1;" + LE +
                "			bindinghidden.value = \"0\";" + LE +
                "		}" + LE +
                "	}" + LE +
                "	catch(exception){}" + LE +
                "}" + LE +
                "function RunMethods()" + LE +
                "{" + LE +
                "	var hiddenError = document.getElementById(\"" + txtError.ClientID + "\");" + LE +
                "	if (hiddenError.value != \"1\"){" + LE + 
                "		BindingError();" + LE +
                "		PopulateHiddenField();" + LE +
                "		previousBinding = GetPreviousBinding();" + LE +
                "	}else{" + LE +
                "		BindingError();" + LE +
                "	}" + LE +
                "}" + LE +
                "</script>";
               
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "bindingscript", src);
            // Each click on the list refreshes the hidden index and the changed flag on the
            // client.
            RadioButtonList1.Attributes.Add("onClick", "PopulateHiddenField();");
			try
			{
				// Restores the selection from the posted hidden index; a value that fails to parse
				// or that the list rejects as out of range falls back to the first server.
				RadioButtonList1.SelectedIndex = int.Parse( bindinginstance.Value );
			}
			catch( Exception )
			{
				RadioButtonList1.SelectedIndex = 0;
			}
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
            MasterClass.LogDebug("Bindings.ascx InitPage");
            // first, clear out radiobutton list
			RadioButtonList1.Items.Clear();
			
			// Gives the ToString call below a value to work on on the first visit.
			if (Session["SMTPBinding"] == null)
			{
				Session["SMTPBinding"] = "";
			}

			SharedSettingsObj config = (SharedSettingsObj) obj;
			// Items follow the order of config.SmtpServers, so an item's zero-based index plus one
			// is the stored binding number.
			for (int i=0; i < config.SmtpServers.Count; i ++)
			{
				RadioButtonList1.Items.Add( config.SmtpServers[i].ToString() );
			}
			try
			{
                // A value saved by SavePage in this session wins over the stored setting. Both are
                // one-based; for example, 2 selects index 1 and writes "1" to the hidden field.
                String sesBinding = Session["SMTPBinding"].ToString().Trim();
                if (sesBinding != "")
                { 
                    RadioButtonList1.SelectedIndex = Convert.ToInt32(sesBinding) - 1;
                    bindinginstance.Value = Convert.ToString(Convert.ToInt32(sesBinding) - 1);
                }
                else
                {
                    RadioButtonList1.SelectedIndex = config.BindingInstance - 1;
                    bindinginstance.Value = Convert.ToString(config.BindingInstance - 1);
                }
			}
			catch (Exception ex)
			{
				// A non-numeric value or an index the list rejects lands here and leaves nothing
				// selected after Items.Clear, which the check below then handles.
				System.Diagnostics.Trace.WriteLine("InitPage: " + ex.Message, "ConfigurationUI");
			}
			
			// The pending value is used once, so a later load falls back to
			// config.BindingInstance.
			Session["SMTPBinding"] = "";

			IRemotingHelper remoteInstance = MasterClass.GetRemotingHelperInstance();
			ExchangeInfoObj exInfo = remoteInstance.GetExchangeInfo();
			
			// With no selection and ModExch below 3, the error label shows and the first item is
			// selected on screen. The hidden field gets -1 and txtError gets "1", so the client
			// BindingError marks the binding as changed.
			if (RadioButtonList1.SelectedIndex < 0 && exInfo.ModExch < 3 )
			{
				LBL_BindingError.Visible = true;
				RadioButtonList1.SelectedIndex = 0;
				bindinginstance.Value = "-1";
				txtError.Value = "1";
			}
			else
			{
				LBL_BindingError.Visible = false;
				txtError.Value = "";
			}
		}
        
		public override object SavePage(object obj)
		{
            MasterClass.LogDebug("Bindings.ascx SavePage");
			SharedSettingsObj config = (SharedSettingsObj) obj;
			int tmp = 0;
			// A value that fails to parse leaves tmp at 0; the hidden field is zero-based and
			// BindingInstance one-based, so "-1" saves 0 and "0" saves 1.
			int.TryParse (bindinginstance.Value, out tmp);
            config.BindingInstance = tmp + 1;

			// Kept in Session so the next InitPage shows this choice instead of the stored
			// setting.
			Session["SMTPBinding"] = config.BindingInstance;
			return config;
		}

		public override bool ValidatePage()
		{
			// No server-side checks, so any posted hidden value is accepted.
			return true;  
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Windows Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
	}
}
