/*
 * Code-behind for the page that lists auto-reply rules. Page_Load disables the editor when the
 * licence check fails, shows any expiry text and localizes the tab. Each web method goes through
 * the remoting helper. The delete and enable methods return a freshly loaded list, so the client
 * redraws from stored state. Exceptions are logged and not rethrown, so failures reach the client
 * only as stale data or null.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MEC.Configuration.Base;
using System.Web.Services;
using MEC;

namespace SelraNix.Configuration
{
    public partial class AutoReplyList : System.Web.UI.Page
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
            string expiry = "";
            if (!MasterClass.GetPageLicenseInfo(ref expiry, FeatureType.Any, this.StringsProvider1))
                this.RadMultiPage1.Enabled = false;

            if (expiry.Length > 0)
            {
                this.expiry_label.Text = expiry;
                this.expiry_label.Visible = true;
            }

            RadTabStrip1.Tabs.FindTabByValue("AutoReply").Text = StringsProvider1.GetString("/AutoReplyList_aspx.AutoReplyTab");
        }

        #endregion

        #region Web Methods

        [WebMethod]
        public static AutoRepliesObj LoadList()
        {
            try
            {
                AutoRepliesObj arObj = MasterClass.GetRemotingHelperInstance().GetAutoReplyList();
                return arObj;
            }
            catch (Exception x)
            {
                MasterClass.LogError("LoadList - " + x);
            }
            // Reached only when the fetch threw.
            return null;
        }

        [WebMethod]
        public static AutoRepliesObj DeleteAutoReply(int id)
        {
            try
            {
                MasterClass.GetRemotingHelperInstance().DeleteAutoReplyInfo(id);
            }
            catch (Exception x)
            {
                MasterClass.LogError("Error: " + x);
            }

            // The list is reloaded even when the delete failed, showing the rules as they are
            // actually stored.
            return LoadList();
        }

        [WebMethod]
        public static AutoRepliesObj SaveAutoReplies(bool isEnabled)
        {
            // The whole list is read, only IsEnabled is changed, and the list is written back. If
            // LoadList returned null, the next line throws, and that exception is caught and
            // logged.
            AutoRepliesObj arObj = LoadList();

            try
            {
                arObj.IsEnabled = isEnabled;
                
                MasterClass.GetRemotingHelperInstance().SetAutoReplyList(arObj);
            }
            catch (Exception x)
            {
                MasterClass.LogError("Error: " + x);
            }

            return LoadList();
        }

        #endregion
    }
}
