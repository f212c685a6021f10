/*
 * Streams the body keyword whitelist that is held in session under "body_keyword_Whitelist" as a
 * downloadable XML rowset. Each keyword becomes one z:row element whose entry attribute holds the
 * keyword. If the session entry is absent, the file contains an empty rs:data element. The entry
 * is removed after writing, so a second request without refilling the session exports nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using System.Text; 

namespace SelraNix.Configuration
{
    public class WhitelistBodyKeywordExport : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=exported_body_keyword_whitelist.xml");

                    StringBuilder xmlData = new StringBuilder();

                    xmlData.AppendLine("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
                    xmlData.AppendLine("<rs:data>");

                    List<WhitelistKeywordObj> whiteListObj = new List<WhitelistKeywordObj>();
                    if (Session["body_keyword_Whitelist"] != null)
                    {
                        whiteListObj = (List<WhitelistKeywordObj>)Session["body_keyword_Whitelist"];
                    }
                    foreach (WhitelistKeywordObj item in whiteListObj)
                    {
                        // The ampersand is replaced first so that entities created by the later
                        // replacements are not escaped twice. For example, a<b&c becomes
                        // a&lt;b&amp;c.
                        xmlData.AppendLine("<z:row entry='" + item.Keyword.Replace("&", "&amp;")
                            .Replace("'", "&apos;")
                            .Replace("\"", "&quot;")
                            .Replace("<", "&lt;")
                            .Replace(">", "&gt;")
                             + "'/>");
                    }

                    xmlData.AppendLine("</rs:data>");
                    xmlData.AppendLine("</xml>");

                    Session.Remove("body_keyword_Whitelist");
                    Response.Write(xmlData.ToString());
                    // Ends the response so that no page markup follows the XML.
                    Response.End();

        }
    }
}
