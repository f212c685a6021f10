/*
 * Sends the session's keyword list as a downloadable XML rowset, one escaped row per keyword, or
 * an empty rowset when no list is stored.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Web.UI;

namespace SelraNix.Configuration
{
    public class PhishingExport : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Clearing first keeps buffered page markup out of the download; Response.End later
            // stops further output.
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=exported_keywords.xml");

            var text = new StringBuilder();
            text.AppendLine("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
            text.AppendLine("<rs:data>");

            List<string> strings = new List<string>();
            if (Session["Keywords"] != null)
            {
                strings = (List<string>)Session["Keywords"];
            }

            foreach (string s in strings)
            {
                // Escaping turns quotes, ampersands and angle brackets into entities so a keyword
                // cannot break the single-quoted attribute.
                text.AppendLine(string.Format("<z:row entry='{0}'/>", SecurityElement.Escape(s)));
            }
            text.AppendLine("</rs:data>");
            text.AppendLine("</xml>");

            Response.Write(text.ToString());
            Response.End();
        }
    }
}
