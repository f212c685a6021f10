/*
 * User control for the auto-reply list page that fills its prefix and suffix labels with the
 * container header and footer markup. The top header carries the localized auto-replies
 * description and the list image. The strings provider is initialized in OnInit so that Page_Load
 * can use it.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;
using SelraNix.Configuration;

namespace SelraNix.Configuration
{
    public partial class AutoReplyListGeneral : System.Web.UI.UserControl
    {
        #region Event Handlers

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The prefix and suffix labels hold the markup that frames the control's content.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/EmailManagementCategory_aspx.lblAutoRepliesDesc"), "~/Img/auto_reply_list.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        #endregion
    }
}
