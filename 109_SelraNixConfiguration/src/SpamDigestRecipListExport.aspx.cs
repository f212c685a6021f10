/*
 * Writes the recipient list that SpamDigestRecipList left in session state as a downloadable XML
 * rowset, with one z:row per address carrying its email and id attributes. The session entry is
 * removed after it is read, so a repeated request returns an empty rs:data element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.HtmlControls;

namespace SelraNix.Configuration
{
    public class SpamDigestRecipListExport : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Buffered content is cleared so that only the XML reaches the browser, and the
                // content-disposition header turns the response into a file download.
                Response.ClearContent();
                Response.ContentType = "text/xml";
                Response.AddHeader("content-disposition", "attachment;filename=exported_digest_list.xml");
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
                sb.AppendLine("<rs:data>");

                Dictionary<int, string> emails;
                if (Session["DigestListEmails"] != null)
                {
                    emails = (Dictionary<int, string>)Session["DigestListEmails"];
                }
                else
                {
                    emails = new Dictionary<int, string>();
                }
                Session.Remove("DigestListEmails");
                foreach (KeyValuePair<int, string> item in emails)
                {
                    // The ampersand is replaced first so the entities added afterwards are not
                    // escaped a second time; the values end up inside single-quoted attributes.
                    string escapedEmail = item.Value.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;");
                    sb.AppendLine(string.Format("<z:row email='{0}' id='{1}'/>", escapedEmail, item.Key));
                }
                sb.AppendLine("</rs:data>");
                sb.AppendLine("</xml>");
                Response.Write(sb.ToString());
                // Response.End stops the request by throwing ThreadAbortException, which the first
                // catch swallows so that a normal finish is not logged as an error.
                Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other error discards the partial output and answers with status 500.
                Response.Clear();
                Response.StatusCode = 500;
                MasterClass.LogError(ex.ToString());
            }
        }
    }
}
