using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
	/// <summary>
	/// This web page is used to generate the left navigation panel
	/// </summary>
    public class front : System.Web.UI.Page
    {
        private XmlDocument _doc;
        private XPathNavigator _nav;
        private StringBuilder rows;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected System.Web.UI.WebControls.Literal PrefixContainer;
        protected System.Web.UI.WebControls.Label LtInstruction;
        protected System.Web.UI.WebControls.Literal LtTableRows;
        protected System.Web.UI.WebControls.Literal SuffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/front_aspx.Title"), "~/Img/landetro_app_msec.gif");
            SuffixContainer.Text = MasterClass.getLowContainer();

            //Creates a navigation based on user role.
            this.RadTabStrip1.Tabs[0].Text = this.StringsProvider1.GetString("ProductName");

            bool isFullConfigAdmin = this.Context.User.IsInRole("FullConfigAdmin");
            bool isQuarAdmin = this.Context.User.IsInRole("QuarAdmin");
            bool isReportAdmin = this.Context.User.IsInRole("ReportingAdmin");
            bool isBasicUser = this.Context.User.IsInRole("BasicUser");

            //Loads the treeview menu structure from an XML file, the menu
            //differs for the various user roles. If all roles are removed, it loads
            //the full config admin menu.
            _doc = new XmlDocument();

            if ((!(isFullConfigAdmin) && !(isQuarAdmin) && !(isReportAdmin)))
            {
                _doc.Load(Server.MapPath("~/settings/feconfig-Basic.xml"));
            }
            else
            {
                _doc.Load(Server.MapPath("~/settings/feconfig.xml"));
            }

            IRemotingHelper helper = MasterClass.GetRemotingHelperInstance();
            bool whiteListEnabled;
            bool blackListEnabled;
            //Hide white list and black list UI when both are disabled
            if (!helper.GetWhiteListAndBlackListEnabledStatus(out whiteListEnabled, out blackListEnabled))
            {
                if (!whiteListEnabled && !blackListEnabled)
                {
                    var lb = _doc.SelectSingleNode("/Tree/Node/Node[@id='PWlblnode']");
                    if (lb != null && lb.ParentNode != null)
                    {
                        lb.ParentNode.RemoveChild(lb);
                    }

                }
            }
            try
            {
                if (!helper.IsUsingGFIMESMTP())
                {
                    // Hide SMTP summary UI when using Exchange MTA
                    var exchangeSMTP = _doc.SelectSingleNode("/Tree/Node/Node/Node[@Value='MailSecurity/SmtpServerConfiguration.aspx']");
                    if (exchangeSMTP != null && exchangeSMTP.ParentNode != null)
                    {
                        exchangeSMTP.ParentNode.RemoveChild(exchangeSMTP);
                    }
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("front.aspx: failed to evaluate SMTP relay UI mode: " + ex, "Front");
            }
            _nav = _doc.CreateNavigator();
            _nav.MoveToRoot();
            //To access the root element in treeview

            _nav.MoveToFirstChild();
            //To access the desired node where to start traversing

            _nav.MoveToFirstChild();
            //To access the desired node where to start traversing

            _nav.MoveToFirstChild();
            //To access the desired node where to start traversing

            rows = new StringBuilder();

            do
            {
                if ((_nav.NodeType == System.Xml.XPath.XPathNodeType.Element))
                {
                    bool lastLeftElement = false;
                    // the control is //Node
                    lastLeftElement = this.SendNotToVerifyAndPrint(isFullConfigAdmin, isQuarAdmin, isReportAdmin, isBasicUser);
                    // depending on the current role, not all the elements should be displayed :
                    if (lastLeftElement)
                    {
                        //extra info that is the end of the left panel needed for UI appearance
                        this.PrintEndText();
                    }
                }
            }

            while (_nav.MoveToNext());
            LtTableRows.Text = rows.ToString();
        }

        private bool SendNotToVerifyAndPrint(bool isFullConfigAdmin, bool isQuarAdmin, bool isReportAdmin, bool isBasicUser)
        {
            if (!this.CheckIfNodeShouldBeDisplayed(isFullConfigAdmin, isQuarAdmin, isReportAdmin, isBasicUser))
            {
                return false;
            }
            this.PrintStartTag();

            return false;
        }

        /// <summary>
        /// This function checks whether node should be displayed
        /// </summary>
        /// <param name="isFullConfigAdmin">bool : TRUE if has FullConfigAdmin role </param>
        /// <param name="isQuarAdmin">bool : TRUE if has QuarAdmin role</param>
        /// <param name="isReportAdmin">bool : TRUE if has ReportAdmin role</param>
        /// <param name="isBasicUser">bool : TRUE if has BasicUser role</param>
        /// <returns>bool : TRUE if the node should be displayed, otherwise FALSE</returns>
        /// <remarks></remarks>
        private bool CheckIfNodeShouldBeDisplayed(bool isFullConfigAdmin, bool isQuarAdmin, bool isReportAdmin, bool isBasicUser)
        {
            string authorisation = _nav.GetAttribute("Roles", _nav.NamespaceURI);
            bool isQuarAdminReportAdmin = isReportAdmin & isQuarAdmin;

            if (_nav.GetAttribute("Value", _nav.NamespaceURI) == "MailSecurity/isoptions.aspx" & Application["removeIsOption"] == null)
            {
                return false;
            }
            // everything has to be displayed :
            if (string.IsNullOrEmpty(authorisation) | isFullConfigAdmin)
            {
                return true;
            }
            // For the quarantine role displays only those entries that are between Quarantine and Basic User roles
            // for the basic user : displays only those entries visitible by the third role
            bool is_QuarAdm = authorisation.Contains("QuarAdmin");
            bool is_ReportAdm = authorisation.Contains("ReportingAdmin");
            bool is_BasicUser = authorisation.Contains("BasicUser");
            bool is_FullAdm = authorisation.Contains("FullConfigAdmin");

            // single role on this entry = BasicUser and actual role is not basic
            if ((!(isBasicUser) & is_BasicUser) && !(is_QuarAdm) && !(is_ReportAdm))
            {
                return false;
            }
            // single role on this entry = Full and actual role is Report or Quar role
            if (is_FullAdm && (!(is_ReportAdm) && !(is_QuarAdm)))
            {
                return false;
            }
            if (isQuarAdminReportAdmin)
            {
                // the report and quar role can view entries where report and basic are present
                if (!(is_QuarAdm) && (!(is_ReportAdm) && (!(is_BasicUser) || !(isBasicUser))))
                {
                    return false;
                }
            }
            else if (isQuarAdmin)
            {
                // the quar admin can view entries where quar and basic are present
                if (!(is_QuarAdm) && (!(is_BasicUser) || !(isBasicUser)))
                {
                    return false;
                }
            }
            else if (isReportAdmin)
            {
                // the report admi can view entries where report and basic are present
                if (!(is_ReportAdm) && (!(is_BasicUser) || !(isBasicUser)))
                {
                    return false;
                }
            }//the basic user visualize the basic ones
            if ((!(isBasicUser) & is_BasicUser) && !(isQuarAdmin) && !(isReportAdmin))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function prints the start tag
        /// </summary>
        private void PrintStartTag()
        {
            string settingString = _nav.GetAttribute("Value", _nav.NamespaceURI);
            // wee need to open the .aspx file to this specific page which is located in MailEssentials directory
            //  that's why we need ../
            rows.AppendLine("<tr>");
            rows.AppendLine(" <td>");
            if (string.IsNullOrEmpty(settingString))
            {
                rows.AppendLine(("<a href=\"" + (_nav.GetAttribute("NavigateUrl", _nav.NamespaceURI) + "\" target=\"_blank\">")));
            }
            else
            {
                rows.AppendLine(("<a href=\"javascript:openLink(\'../" + (settingString + "\');\">")));
            }
            rows.AppendLine(("<img src=\'../../img/" + (_nav.GetAttribute("ImageUrl", _nav.NamespaceURI).Replace("../img/tree_", "") + "\' /></a></td>")));
            rows.AppendLine("<td>");

            if (string.IsNullOrEmpty(settingString))
            {
                if (_nav.GetAttribute("NavigateUrl", _nav.NamespaceURI).StartsWith("http"))
                {
                    rows.AppendLine(("<a href=\"" + (_nav.GetAttribute("NavigateUrl", _nav.NamespaceURI) + ("\" target=\"_blank\"  class=\'CatTitle\'>" + (_nav.GetAttribute("Text", _nav.NamespaceURI) + "</a></td></tr>")))));
                }
                else
                {
                    rows.AppendLine(("<a href=\"" + ("../" + (_nav.GetAttribute("NavigateUrl", _nav.NamespaceURI) + ("\" target=\"_blank\"  class=\'CatTitle\'>" + (_nav.GetAttribute("Text", _nav.NamespaceURI) + "</a></td></tr>"))))));
                }
            }
            else
            {
                rows.AppendLine(("<a href=\"javascript:openLink(\'../" + (settingString + ("\');\" class=\'CatTitle\'>" + (_nav.GetAttribute("Text", _nav.NamespaceURI) + "</a></td></tr>")))));
            }
        }

        private void PrintEndText()
        {
            rows.AppendLine("<tr><td></td><td>&nbsp;</td></tr>");
        }

        protected override void OnInit(EventArgs e)
        {
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }
    }
}
