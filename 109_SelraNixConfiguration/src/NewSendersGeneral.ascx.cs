/*
 * Builds the tab page for the new-senders settings. Page_Load wraps the tab in container header
 * and footer markup. InitPage copies the enabled flag from the passed settings object into a
 * checkbox. SavePage writes the checkbox state back into that same object. Both methods cast obj
 * to NewSendersObj, so the caller must pass that type.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using MEC.ConfigurationServices;
using System.Resources;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
	public class NewSendersGeneral : TabPage
	{
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Label lblDesc;
		protected System.Web.UI.WebControls.Panel PN_Options;
		protected System.Web.UI.WebControls.Label lblOptionsHeader;
		protected System.Web.UI.WebControls.CheckBox chkNewSenders;
		protected System.Web.UI.WebControls.Panel PN_Note;
		protected System.Web.UI.WebControls.Label lblNoteHeader;
		protected System.Web.UI.WebControls.Label lblNote;
		protected MEStringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label SuffixContainer;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The header text comes from the strings provider by resource key and is shown with
			// the new-senders image.
			this.PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/NewSendersGeneral_ascx._ctl0:Header"), "~/Img/new_senders.gif");
			this.SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        public override void InitPage(string tabId, object obj, bool postback)
        {
            MEC.Configuration.Base.NewSendersObj ns = (MEC.Configuration.Base.NewSendersObj)obj;

            this.chkNewSenders.Checked = ns.isEnabled;
            // This only greys out the box, and its Checked value still mirrors isEnabled. No
            // branch here sets Enabled back to true.
            if (!ns.CanBeEnabled)
            {
                this.chkNewSenders.Enabled = false;
            }
        }

        public override object SavePage(object obj)
        {
            MEC.Configuration.Base.NewSendersObj ns = (MEC.Configuration.Base.NewSendersObj)obj;
            // This updates the passed object in place and returns that same instance.
            ns.isEnabled = this.chkNewSenders.Checked;
            return ns; 
        }

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            base.OnInit(e);
		}
		#endregion
	}
}
