/*
 * Maps VirusScanInfo.actiontype to three radio buttons: 0 is quarantine, 1 delete emails and 2
 * delete files. InitPage sets the buttons from the value, and SavePage writes the value back into
 * the same object and returns it.
 */
using System;
using MailEssentials.StringsProvider;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
	public class VirusScan31 : TabPage
	{
		protected RadioButton RB_Quarantine;
		protected RadioButton RB_DeleteFiles;
		protected MEStringsProvider StringsProvider1;
		protected Label LBL_Title;
		protected Label LBL_Desc1;
        protected RadioButton RB_DeleteEmails;
        private void Page_Load(object sender, EventArgs e)
        {
        }

		protected override void OnInit(EventArgs e)
		{
			// VirusScan
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }

        public override void InitPage(string tabid, object obj, bool postback)
        {
            // load settings 
            var oVSinfo = (VirusScanInfo)obj;
            // Values outside 0 to 2 leave the buttons in their current state.
            if (oVSinfo.actiontype == 0)
            {
                RB_Quarantine.Checked = true;
                RB_DeleteFiles.Checked = false;
                RB_DeleteEmails.Checked = false;
            }
            if (oVSinfo.actiontype == 1)
            {
                RB_Quarantine.Checked = false;
                RB_DeleteFiles.Checked = false;
                RB_DeleteEmails.Checked = true;
            }
            if (oVSinfo.actiontype == 2)
            {
                RB_Quarantine.Checked = false;
                RB_DeleteEmails.Checked = false;
                RB_DeleteFiles.Checked = true;
            }
        }

        // Save to user-interface as VirusScanInfo (file format to save internal machine-level settings)
        public override object SavePage(object obj)
        {
            var oVSinfo = (VirusScanInfo)obj;
            // The checks run in order, so a later checked button would win; with none checked,
            // actiontype is kept.
            if (RB_Quarantine.Checked)
                oVSinfo.actiontype = 0;
            if (RB_DeleteEmails.Checked)
                oVSinfo.actiontype = 1;
            if (RB_DeleteFiles.Checked)
                oVSinfo.actiontype = 2;
            return oVSinfo;
        }
	}
}
