/*
 * Answers a polling request with the status text of one virus-scan engine update, chosen by the id
 * query-string value and written as the whole response body. The remoting helper fetches the
 * status message, and MasterClass turns it into localized text; without an id the body is empty.
 * Errors are only traced, and the response is ended in every case.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Summary description for XmlVirusScanDownloadStatus.
    /// </summary>
    public class XmlVirusScanDownloadStatus :System.Web.UI.Page
    {

        private static void SetResponseNoCache(System.Web.HttpResponse response)
        {
            // Setting expiry and last-modified a day back, together with no-store, keeps browsers
            // and proxies from serving an old status to repeated polls.
            response.Cache.SetExpires(System.DateTime.Now.AddDays(-1));
            response.Cache.SetLastModified(System.DateTime.Now.AddDays(-1));
            response.Cache.SetNoStore();
        }


        private void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Remoting is configured from web.config only when no well-known client types are
                // registered yet, so an application domain that already holds them is not
                // configured again on later polls.
                if (System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
                {
                    System.Runtime.Remoting.RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
                }
                MEC.Configuration.Base.IRemotingHelper RemotingHelper = MasterClass.GetRemotingHelperInstance();
                if (Request.QueryString["id"] != null)
                {                    
                    SetResponseNoCache(Response);
                    MEC.Configuration.Base.UpdateStatusMessage message = RemotingHelper.GetVSEngineUpdates(Request.QueryString["id"]);
                    MailEssentials.StringsProvider.MEStringsProvider locStrProvider = new MailEssentials.StringsProvider.MEStringsProvider();
                    locStrProvider.BeginInit();
                    Response.Write(MasterClass.ConvertUpdateStatusConstToString(message, locStrProvider));
                }
                else
                {
                    SetResponseNoCache(Response);
                    Response.Write("");
                    
                }
                
            }

            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error from XMLVirusScanDownloadStatus.aspx : " + ex.Message, "ConfigurationUI");

            }
            // Placed outside the try so it runs after errors as well; Response.End raises
            // ThreadAbortException, which the catch above would otherwise intercept.
            Response.End();




        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
    }
}
