/*
 * Shows and edits the greylist on/off flag of a GreylistObj. InitPage sets chkGreyList from
 * IsEnabled, and SavePage writes the checkbox back to the same object and returns it. Page_Load
 * builds the localized container header and footer around the tab.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;
using System.Text;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration {
    public class GreyListGeneral : TabPage {
        protected Label PrefixContainer;
        protected Label lblGreylistDesc;
        protected Panel PN_Options;
        protected Label lblOptionsHeader;
        protected CheckBox chkGreyList;
        protected Panel PN_Note;
        protected Label lblNoteHeader;
        protected Label lblNoteDesc;
        protected MEStringsProvider StringsProvider1;
        protected Label SuffixContainer;

        protected void Page_Load(object sender, EventArgs e) {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/GreyListGeneral_ascx._ctl0:Header"), "~/Img/greylist.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        public override void InitPage(string tabId, object obj, bool postback) {

            GreylistObj record = (GreylistObj)obj;

            chkGreyList.Checked = record.IsEnabled;

        }


        public override object SavePage(object obj) {

            GreylistObj record = (GreylistObj)obj;

            // The record passed in is changed and returned; no other field is touched.
            record.IsEnabled = chkGreyList.Checked;

            return record;

        }

        /// <summary>
        /// Runs the strings provider's ISupportInitialize begin and end pair; OnInit runs before
        /// Page_Load, which reads the header text from the provider.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
    }
}
