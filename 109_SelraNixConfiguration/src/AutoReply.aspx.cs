/*
 * Code-behind for the page that edits one auto-reply rule. Page_Load checks the licence, shows any
 * expiry text and localizes the tab, then copies the query-string Id into session state. The
 * client then calls the Load and Save web methods. These are static and get no query string, so
 * they read that same session value to decide whether to work on a new rule ("new") or on the
 * stored rule with that numeric id. The page must therefore be loaded in the session before either
 * method is called.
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
    public partial class AutoReply : System.Web.UI.Page
    {
        #region Event Handlers

        /// <summary>
        /// The strings provider is initialized here so that Page_Load can look up localized text
        /// with GetString.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string expiry = "";
            // The licence check fills expiry through ref; if the check fails, the whole multipage
            // editor is disabled, but the expiry label is still shown.
            if (!MasterClass.GetPageLicenseInfo(ref expiry, FeatureType.Any, this.StringsProvider1))
                this.RadMultiPage1.Enabled = false;
            if (expiry.Length > 0)
            {
                this.expiry_label.Text = expiry;
                this.expiry_label.Visible = true;
            }
            RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/AutoReply_aspx.GeneralTab");


            // This stores the id in the session for the web methods, so a later load of this page
            // in the same session replaces the id they use.
            ID = Request.QueryString["Id"];
        }
        #endregion

        /// <summary>
        /// Backed by the session key "AutoReplyId"; it is null until Page_Load has run in the
        /// current session.
        /// </summary>
        public static string ID
        {
            get { return HttpContext.Current.Session["AutoReplyId"] as string; }
            set { HttpContext.Current.Session["AutoReplyId"] = value; }
        }
        #region Web Methods

        [WebMethod(EnableSession = true)]
        public static AutoReplyObj Load()
        {
            var arObj = new AutoReplyObj();

            // "new" in any letter case returns an object with empty text fields; any other value
            // must parse as an integer, or int.Parse throws.
            if (ID.ToLowerInvariant() == "new")
            {
                arObj.From = string.Empty;
                arObj.SentTo = string.Empty;
                arObj.Subject = string.Empty;
                arObj.SubjectContainsText = string.Empty;
                arObj.Text = string.Empty;
            }
            else
            {
                arObj = MasterClass.GetRemotingHelperInstance().GetAutoReplyInfo(int.Parse(ID));

            }

            return arObj;
        }

        [WebMethod(EnableSession = true)]
        public static void Save(string sentTo, bool isSubjectContains, string subjectContains, string from, string subject, string text,
            string attachments, bool isIncludeTrackingNumber, bool isIncludeEmailSent)
        {
            try
            {
                sentTo = HttpUtility.UrlDecode(sentTo);
                subjectContains = HttpUtility.UrlDecode(subjectContains);
                from = HttpUtility.UrlDecode(@from);
                subject = HttpUtility.UrlDecode(subject);
                text = HttpUtility.UrlDecode(text);
                // Normalizes line endings to CRLF: "a\r\nb\rc" becomes "a\nb\nc" and then
                // "a\r\nb\r\nc". Collapsing \r\n first keeps the last step from turning it into
                // \r\r\n.
                text = text?.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
                attachments = HttpUtility.UrlDecode(attachments);


                var arObj = new AutoReplyObj();

                bool isAdd = true;
                // For an existing rule, the stored object is fetched and its fields are
                // overwritten below, and isAdd becomes false so the save acts as an update.
                if (!String.Equals(ID, "new", StringComparison.OrdinalIgnoreCase))
                {
                    arObj.Id = int.Parse(ID);
                    arObj = MasterClass.GetRemotingHelperInstance().GetAutoReplyInfo(arObj.Id);
                    isAdd = false;
                }

                arObj.SentTo = sentTo;
                arObj.IsSubjectContains = isSubjectContains;
                arObj.SubjectContainsText = subjectContains;
                arObj.From = from;
                arObj.Subject = subject;
                arObj.Text = text;
                arObj.IsGenerateTrackingNumber = isIncludeTrackingNumber;
                arObj.IsIncludeEmailSent = isIncludeEmailSent;

                // Attachments are rebuilt from the comma list and blank pieces are dropped, so
                // "a.txt,,b.pdf" yields two entries.
                arObj.Attachments.Clear();

                string[] attaches = attachments.Split(',');
                foreach (string a in attaches)
                {
                    if (!String.IsNullOrWhiteSpace(a))
                        arObj.Attachments.Add(a);
                }

                MasterClass.GetRemotingHelperInstance().SetAutoReplyInfo(arObj, isAdd);
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so the client call still sees the
                // failure.
                MasterClass.LogError("Error - " + e);
                throw;
            }
        }

        #endregion
    }
}
