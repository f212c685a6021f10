/*
 * Streams every global blocklist entry as an XML download in the ADO rowset layout, with one z:row
 * element per entry carrying description, entry and type attributes. Page_Load clears the response
 * and sets the XML content type and attachment file name. It then opens the database handler on
 * the Data folder under the product folder, writes the rows and ends the response so no page
 * markup follows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using MEC.Configuration.Base;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.GBL;
using MEC.Configuration.Base.ControlLists;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Summary description for Export.
    /// </summary>
    public class BlocklistExport : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Removes anything already buffered so the download starts with the xml element.
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=exported_blocklist.xml");

            Response.Write("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
            Response.Write("<rs:data>");

            CDBFactory factory = new CDBFactory(MailEssentials.ControlLists.SetupType.Blacklist);
            CGBL_DBHandler globalBlacklistDB = factory.GetGlobalBlacklistDB();
            // The path ends with a separator, so a product folder of C:\P gives C:\P\Data\ for
            // Init.
            string dataDirPath = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, @"Data\");
            globalBlacklistDB.Init(dataDirPath);

            List<GlobalBlacklist> listBl = globalBlacklistDB.GetAllGlobalBlacklist();
            foreach (GlobalBlacklist gbl in listBl)
            {
                int type = gbl.Type;
                // Both text fields are escaped for a single-quoted attribute. The ampersand is
                // replaced first so the ampersands added by later replacements are not escaped
                // again; for example, A&B<1> becomes A&amp;B&lt;1&gt;. Type is an int and needs no
                // escaping.
                Response.Write(string.Format("<z:row description='{0}' entry='{1}' type='{2}'/>", gbl.Description.Replace("&", "&amp;")
                                                                                                        .Replace("'", "&apos;")
                                                                                                        .Replace("\"", "&quot;")
                                                                                                        .Replace("<", "&lt;")
                                                                                                        .Replace(">", "&gt;"),
                                                                                               gbl.Email.Replace("&", "&amp;")
                                                                                                        .Replace("'", "&apos;")
                                                                                                        .Replace("\"", "&quot;")
                                                                                                        .Replace("<", "&lt;")
                                                                                                        .Replace(">", "&gt;"),
                                                                                               type));
        }

            Response.Write("</rs:data>");
            Response.Write("</xml>");

            // Ends the request here, so nothing after the closing xml tag is written.
            Response.End();
        }

    }
}
