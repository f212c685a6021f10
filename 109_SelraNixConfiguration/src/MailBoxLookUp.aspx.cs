/*
 * Hosts a mailbox lookup tab and serves a static page method that searches directory mailbox users
 * by text. Page_Load localizes the header, the footer and the tab whose value is "tbUserLookups".
 * SearchUsers URL-decodes the text, escapes filter characters with EscapeLdapFilterValue and wraps
 * the result in * wildcards for a contains match on alias, proxy address, mail or display name.
 * That condition is ANDed with an AccountDisabled condition of "*", and each result carries a
 * display name and primary SMTP address. Any exception is logged and yields an empty list, the
 * same result as no matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MEC.Sid;
using System.Web;
using System.Web.Services;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    /// <summary>
    /// This web page generates the UI of user lookup page
    /// </summary>
    public class MailboxLookup : System.Web.UI.Page
    {
        protected Telerik.Web.UI.RadTabStrip rtsLookups;
        protected Telerik.Web.UI.RadMultiPage mpLookups;
        protected Telerik.Web.UI.RadPageView rpvLookups;
        protected System.Web.UI.WebControls.Label prefixContainer;
        protected System.Web.UI.WebControls.Label suffixContainer;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        #region Protected Methods

        /// <summary>
        /// This is page load event for the page
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">Event Arguments</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The header uses the localized lookup title and the users icon.
            prefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/ACLUserLookup_ascx.Title"), "~/Img/configure_users.gif");
            suffixContainer.Text = MasterClass.getLowContainer();
            // If the tab strip has no tab with this value, the next line fails on the missing tab.
            Telerik.Web.UI.RadTab rtUserLookups = this.rtsLookups.Tabs.FindTabByValue("tbUserLookups");
            rtUserLookups.Text = this.StringsProvider1.GetString("/ACLUserLookup_ascx.smallTitle");
        }

        #endregion Protected Methods

        protected override void OnInit(EventArgs e)
        {
            // Prepares the strings provider before base.OnInit.
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
            base.OnInit(e);
        }

        #region Ajax Operations

        /// <summary>
        /// This web method triggers the search method 
        /// with search filter text
        /// </summary>
        /// <param name="searchText">string</param>
        /// <returns>
        /// Returns the matching result items
        /// </returns>
        [WebMethod]
        public static List<ADItem> SearchUsers(string searchText)
        {
            // Decoding happens before escaping, so an encoded "%2A" becomes "*" and is then
            // escaped as a literal rather than acting as a wildcard.
            searchText = HttpUtility.UrlDecode(searchText);
            try
            {
                // Searching "a*b" builds the value "*a\2ab*", which matches names containing the
                // literal text a*b.
                List<ADItem> results = GetSId.GetADItems(new GetSId.FilterLogic(
                    GetSId.ADOperator.AND,
                    new KeyValuePair<GetSId.ADFilters, string>(GetSId.ADFilters.AccountDisabled, "*"),
                    new KeyValuePair<GetSId.ADFilters, string>(GetSId.ADFilters.Alias_ProxyAddress_Mail_DisplayName, "*" + EscapeLdapFilterValue(searchText) + "*")),
                new GetSId.ObjectClassLogic(GetSId.ObjectClassType.User_nonComputer_ADAM_Mailbox),
                new GetSId.SelectPopertiesCollection(GetSId.SelectProperties.Display_Name, GetSId.SelectProperties.Primary_SMTP_Email),
                -1, null).ToList();
                return results;                
            }
            catch(Exception ex)
            {
                // The full exception text is logged, and the caller receives no error detail.
                MasterClass.LogError("SearchUsers - ", ex.ToString());
                // An empty list is returned on failure, so the client shows no matches.
                return new List<ADItem>();
            }
        }

        /// <summary>
        /// Escapes the special characters of an LDAP filter value (RFC 4515)
        /// </summary>
        /// <param name="value">string</param>
        /// <returns>The escaped value</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty values are returned unchanged, and an empty search becomes the
            // pattern "**".
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // Backslash, asterisk, parentheses and NUL are each replaced by a backslash and
                // their two-digit hex code. All other characters are copied as they are.
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            // The result is at least as long as the input and grows by two characters for each
            // escaped one.
            return escaped.ToString();
        }

        #endregion Ajax Operations
    }
}
