/*
 * Code-behind for the exclusions tab of the disclaimer editor. On every load it only sets the
 * header and footer labels that frame the tab's content, using a localized title and an icon path.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class DisclaimerExclusions : UserControl
    {
        protected Label PrefixContainer;
        protected Label lblEmailAddress;
        protected TextBox txtEmail;
        protected TextBox txtResolved;
        protected TextBox txtUserOrGroup;
        protected ListBox lsbEmailAddresses;
        protected HiddenField hdfEmailAddressesText;
        protected HiddenField hdfEmailAddressesValue;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion

		/// <summary>
		/// DisclaimerExclusions user control load action.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
            // The title is looked up by resource key on every request, postbacks included.
            // getTopContainerHeader receives the page, the text and the image path, and its
            // returned markup goes into the prefix label.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/DisclaimerExclusions_ascx.Header"), "~/Img/disclaimer_exclusions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }
    }
}
