/*
 * Backs the list server overview page. Two static web methods let client script load the
 * configured list servers and delete one by id, while Page_Load gates the tabbed area behind a
 * license check and localizes the tab caption. DeleteListServer ends by calling LoadList, so each
 * delete answers with the refreshed list.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Xml.Serialization;
using System.Text;

namespace SelraNix.Configuration
{
	public partial class ListServerList : System.Web.UI.Page
    {
        #region Web method calls
        [WebMethod]
        public static System.Collections.Generic.List<MEC.Configuration.Base.ListServerObj> LoadList()
        {
            //loads list of list servers
            try
            {
                System.Collections.Generic.List<MEC.Configuration.Base.ListServerObj> listServers = MasterClass.GetRemotingHelperInstance().GetListServerList();
                return listServers;
            }
            catch (Exception x)
            {
                // Failures are logged and swallowed, so callers get null rather than an exception
                // and must cope with a null list.
                MasterClass.LogError("LoadList - " + x);
            }

            return null;
        }
        [WebMethod]
        public static System.Collections.Generic.List<MEC.Configuration.Base.ListServerObj> DeleteListServer(string id)
        {
                try
                {

                    MasterClass.GetRemotingHelperInstance().DeleteListServerInfo(id);

                }
                catch (Exception e)
                {
                    MasterClass.LogError("Error: " + e);
                    // Rethrowing after logging stops the reload below from running, so a failed
                    // delete reaches the caller as an error instead of a list.
                    throw;
                }
            
            
            //reload the list
            return LoadList();
        }
        #endregion
        #region methods
        #region init
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
		protected void Page_Load(object sender, System.EventArgs e)
		{
            #region license check
            //only enable page with required license
            string expiryDate = "";
            // The license call fills expiryDate by reference; without a license the multipage is
            // disabled but still rendered.
            if (!MasterClass.GetPageLicenseInfo(ref expiryDate, FeatureType.Any, StringsProvider1))
            {
                //nolicense
                RadMultiPage1.Enabled = false;
                
            }
            // The expiry text is shown whenever it is non-empty, whether or not the license check
            // passed.
            if (expiryDate.Length > 0)
            {
                this.expiry_label.Text = expiryDate;
                this.expiry_label.Visible = true;
                
            }
            #endregion

            this.RadTabStrip1.Tabs.FindTabByValue("ListServers").Text = this.StringsProvider1.GetString("/ListServerList_aspx.ListServersTab");
           
		}
		#endregion
		#endregion
	}
}
