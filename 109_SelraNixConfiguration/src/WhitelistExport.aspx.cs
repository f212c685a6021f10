/*
 * Serves every global whitelist entry as a downloadable XML rowset file. It clears any pending
 * output and marks the response as an XML attachment, then loads the entries from the whitelist
 * store under the product's Data folder. It writes one z:row element per entry and ends the
 * response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.GWL;

namespace SelraNix.Configuration
{
    public class WhitelistExport : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=exported_whitelist.xml");

            CDBFactory fact = new CDBFactory(MailEssentials.ControlLists.SetupType.LOCAL_FILE_SYSTEM);
            CGWL_DBHandler GwlHdlr = fact.GetGlobalWhitelistDB(); 
            // The store is opened on the local file system, rooted at the Data subfolder of the
            // product folder reported by the remoting helper.
            string tmpDataFolder = System.IO.Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, @"Data\");
            GwlHdlr.Init(tmpDataFolder);
            List<MEC.Configuration.Base.ControlLists.GlobalWhitelist> gwlValues = GwlHdlr.GetAllGlobalWhitelist();
            Response.Write("<xml xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
            Response.Write("<rs:data>");
            foreach (var wlblEntry in gwlValues)
            {
                int convertedType = wlblEntry.Type;
				
                // Ampersands are escaped first, so the entities added by the later replacements
                // are not escaped again; for example a&'b becomes a&amp;'b and then a&amp;&apos;b.
                Response.Write(string.Format("<z:row description='{0}' entry='{1}' type='{2}'/>", 
                    wlblEntry.Description.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"),
                    wlblEntry.Email.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;"),
                    convertedType));
            }
            Response.Write("</rs:data>");
            Response.Write("</xml>");
            // Ending the response here keeps any further page output out of the downloaded file.
            Response.End();
        }
    }
}
