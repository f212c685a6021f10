/*
 * Backs the page that lists all mail monitoring entries. Page_Load checks the licence and
 * localizes the single tab. The static web methods read the list, set or clear an entry's
 * IsEnabled flag or delete an entry through the remoting helper. Each method that makes a change
 * ends by calling LoadList, so the caller receives the list as it is now stored; errors inside
 * their try blocks are logged, not thrown.
 */
using MEC.Configuration.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class MailMonitoringList : System.Web.UI.Page
    {
        protected Label expiry_label;
        protected Label lblError;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected MailMonitoringListGeneral pv1;
        protected MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
             this.StringsProvider1.EndInit();
        
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            String lblString = "";
            // Same licence handling as the edit page: a failed check disables the tab content, and
            // any returned message is shown.
            if (!MasterClass.GetPageLicenseInfo(ref lblString, FeatureType.Any, StringsProvider1))
            {
                this.RadMultiPage1.Enabled = false;
            }
            if (lblString.Length > 0)
            {
                expiry_label.Text = lblString;
                expiry_label.Visible = true;
            }
            //Translate tabs
            this.RadTabStrip1.Tabs.FindTabByValue("MailMonitoringList").Text = this.StringsProvider1.GetString("/MailMonitoringList_aspx.MailMonitoringListTab");
        }

        /// <summary>
        /// If the remoting call fails, the error is logged and null is returned, so callers must
        /// handle a null list.
        /// </summary>
        [WebMethod]
        public static List<MailMonitoringObj> LoadList()
        {
            try
            {
                return MasterClass.GetRemotingHelperInstance().GetMailMonitoringList();
            }
            catch (Exception ex)
            {
                MasterClass.LogError("LoadList - " + ex);
            }

            return null;
        }

        /// <summary>
        /// The entry is fetched before the try block, so a failed fetch goes to the caller instead
        /// of the log; false marks the save as an update to an existing entry.
        /// </summary>
        [WebMethod]
        public static List<MailMonitoringObj> EnableItem(Int32 id)
        {            
            MailMonitoringObj mailMonitoringItem = MasterClass.GetRemotingHelperInstance().GetMailMonitoringInfo(id);
            try
            {
                mailMonitoringItem.IsEnabled = true;
                MasterClass.GetRemotingHelperInstance().SetMailMonitoringInfo(mailMonitoringItem, false);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("EnableItem: " + ex);
            }

            return LoadList();
        }

        /// <summary>
        /// Works like EnableItem but clears the flag, and here the fetch is inside the try, so any
        /// failure is logged and the current list is still returned.
        /// </summary>
        [WebMethod]
        public static List<MailMonitoringObj> DisableItem(Int32 id)
        {
            try
            {
                MailMonitoringObj mailMonitoringItem = MasterClass.GetRemotingHelperInstance().GetMailMonitoringInfo(id);
                mailMonitoringItem.IsEnabled = false;
                MasterClass.GetRemotingHelperInstance().SetMailMonitoringInfo(mailMonitoringItem, false);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("DisableItem: " + ex);
            }

            return LoadList();
        }

        /// <summary>
        /// Deletes by rewriting the whole list: the first entry with a matching Id is removed and
        /// the rest stored with SetMailMonitoringList. If no entry matches, First throws, the error
        /// is logged and nothing is written.
        /// </summary>
        [WebMethod]
        public static List<MailMonitoringObj> DeleteItem(Int32 id)
        {            
            List<MailMonitoringObj> lst = LoadList();

            try
            {
                IEnumerable<MailMonitoringObj> queryResult = lst.Where(item => item.Id == id);
                lst.Remove(queryResult.First());

                MasterClass.GetRemotingHelperInstance().SetMailMonitoringList(lst);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("DeleteItem: " + ex);
            }

            return LoadList();
        }
    }
}
