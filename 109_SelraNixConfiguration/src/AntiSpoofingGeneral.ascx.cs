/*
 * A TabPage that edits anti-spoofing settings: enable flags and a list of authorised SMTP servers.
 * The server list is kept in view state between postbacks. InitPage copies the flags and the list
 * from the settings object into the controls and view state. The add, remove and select-all
 * handlers change the view-state list and rebind the grid. SavePage writes the flags, the current
 * list and the ids of removed stored entries into the object it receives. Entries added on the
 * page get id -1, so only entries with a positive id are recorded as deleted.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class AntiSpoofingGeneral : TabPage
    {
        protected Literal PrefixContainer;
        protected Label LbAntiSpoofDesc;
        protected Label lblOptionsHeader;
        protected CheckBox CbEnableAntiSpoofing;
        protected Label LbIpAddHeader;
        protected Label LbSmtpServer;
        protected TextBox TxtSmtpServer;
        protected Label LbSmtpDesc;
        protected TextBox TxtSmtpDesc;
        protected Button BtnAddSmtpServer;
        protected Label lbIpListHeader;
        protected RadGrid GrdAuthIpAdd;
        protected Button BtnRemoveIp;
        protected CheckBox CbEnableGetFromPermServer;
        protected CheckBox CbAllowAuthenticatedConnections;
        protected Literal SuffixContainer;
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/AntiSpoofingGeneral_ascx.Title"), "~/Img/antiSpoofing.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            if (!IsPostBack)
            {
                ExchangeInfoObj exchangeInfoObj = MasterClass.GetRemotingHelperInstance().GetExchangeInfo();
                // The authenticated-connections option is hidden when no Exchange version, or
                // Exchange 2007, is reported; this is checked only on the first load.
                if (exchangeInfoObj.ExchangeVersion == ExchangeVersion.None || exchangeInfoObj.ExchangeVersion == ExchangeVersion.Exchange2007)
                {
                    CbAllowAuthenticatedConnections.Visible = false;
                }
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
        }

        public override object SavePage(object obj)
        {
            // The argument must be an AntiSpoofingObj, or the cast throws InvalidCastException.
            AntiSpoofingObj antiSpoofingObj = (AntiSpoofingObj)obj;
            antiSpoofingObj.IsEnabled = CbEnableAntiSpoofing.Checked;
            antiSpoofingObj.IsPermServerEnabled = CbEnableGetFromPermServer.Checked;
            antiSpoofingObj.Ips = GetCurrentList();
            // DeletedIps holds the ids of stored entries removed since the load, or an empty list
            // if none were removed.
            antiSpoofingObj.DeletedIps = GetDeletedList();
            antiSpoofingObj.IsAllowAuthenticatedConnections = CbAllowAuthenticatedConnections.Checked;
            return base.SavePage(obj);
        }

        public override void InitPage(string tabId, object obj, bool postback)
        {
            AntiSpoofingObj antiSpoofingObj = (AntiSpoofingObj)obj;
            this.CbEnableAntiSpoofing.Checked = antiSpoofingObj.IsEnabled;
            this.CbEnableGetFromPermServer.Checked = antiSpoofingObj.IsPermServerEnabled;
            this.CbAllowAuthenticatedConnections.Checked = antiSpoofingObj.IsAllowAuthenticatedConnections;
            // The list goes into view state before binding, so later postback handlers edit that
            // same list.
            SaveCurrentList(antiSpoofingObj.Ips);
            Rebind(antiSpoofingObj.Ips);
        }

        protected void BtnRemoveIp_Click(object sender, EventArgs e)
        {
            List<IpPermiterServer> currentList = GetCurrentList();
            List<int> deletedList = GetDeletedList();
            foreach (GridDataItem gridDataItem in GrdAuthIpAdd.Items)
            {
                // The row's CbIpItem checkbox is searched for recursively, because it may sit
                // below the row's direct children.
                CheckBox checkBox = (CheckBox)this.FindControl(gridDataItem, "CbIpItem");
                if (checkBox != null && checkBox.Checked)
                {
                    MasterClass.LogDebug("Removing: " + gridDataItem["IpAddress"].Text);
                    string domain = gridDataItem["IpAddress"].Text;
                    // Rows are matched to list entries by the address text shown in the grid, and
                    // the first entry with that address is removed.
                    int index = currentList.FindIndex((IpPermiterServer wbD) => wbD.IpAddress == domain);
                    if (index >= 0)
                    {
                        // Only ids above zero belong to stored records. New entries with id -1 are
                        // simply dropped from the list.
                        if (currentList[index].Id > 0)
                        {
                            deletedList.Add(currentList[index].Id);
                        }
                        currentList.RemoveAt(index);
                    }
                }
            }
            // When there are no deletions, nothing is written to view state, and GetDeletedList
            // keeps returning a new empty list.
            if (deletedList.Count > 0)
            {
                SaveDeletedList(deletedList);
            }
            SaveCurrentList(currentList);
            Rebind(currentList);
        }

        protected void GrdAuthIpAdd_ItemDataBound(object sender, GridItemEventArgs e)
        {
            GridHeaderItem gridHeaderItem;
            // An exact type check is used here. Header cells get localized titles and then return,
            // which skips the encoding step below.
            if (e.Item.GetType() == typeof(GridHeaderItem))
            {
                gridHeaderItem = (GridHeaderItem)e.Item;
                gridHeaderItem["IpAddress"].Text = this.StringsProvider1.GetString("/AntiSpoofingGeneral_ascx.GrdTbIpAddress");

                gridHeaderItem["Description"].Text = this.StringsProvider1.GetString("/AntiSpoofingGeneral_ascx.GrdTbDescription");
                return;
            }
            GridDataItem item = e.Item as GridDataItem;
            if (item != null)
            {
                // Address and description text is HTML-encoded so that values entered by users
                // render as text, not markup.
                item["IpAddress"].Text = System.Web.HttpUtility.HtmlEncode(item["IpAddress"].Text);
                item["Description"].Text = System.Web.HttpUtility.HtmlEncode(item["Description"].Text);
            }
        }

        private void Rebind(List<IpPermiterServer> tmp)
        {
            this.GrdAuthIpAdd.DataSource = tmp;
            this.GrdAuthIpAdd.DataBind();
        }

        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox != null)
            {
                // The header checkbox state is kept under its own view-state key. Every entry's
                // IsSelected flag is set to match, and then the list is saved and rebound.
                this.ViewState["whitelist_TopCheckBox"] = checkBox.Checked;
                List<IpPermiterServer> currentList = GetCurrentList();
                foreach (IpPermiterServer current in currentList)
                {
                    current.IsSelected = checkBox.Checked;
                }
                this.SaveCurrentList(currentList);
                this.Rebind(currentList);
            }
        }

        protected void BtnAddSmtpServer_Click(object sender, EventArgs e)
        {
            // Null text counts as empty. Input that is blank after trimming is ignored, and the
            // fields are not cleared.
            string smtpServer = (this.TxtSmtpServer.Text ?? string.Empty).Trim();
            string smtpDescription = SanitizeSmtpDescription(this.TxtSmtpDesc.Text);
            if (smtpServer.Length > 0)
            {
                List<IpPermiterServer> currentList = GetCurrentList();
                // The duplicate check uses exact, case-sensitive string equality. A duplicate is
                // only logged, but the inputs are still cleared and the grid is rebound.
                if (currentList.FindIndex((IpPermiterServer p) => p.IpAddress == smtpServer) < 0)
                {
                    // Id -1 marks an entry that is not yet stored, so removing it adds nothing to
                    // the deleted list.
                    currentList.Add(new IpPermiterServer(-1, smtpServer, smtpDescription));
                    SaveCurrentList(currentList);
                    MasterClass.LogDebug("IP Saved: " + smtpServer);
                }
                else
                {
                    MasterClass.LogDebug("Not Unique: " + smtpServer);
                }
                this.TxtSmtpServer.Text = string.Empty;
                this.TxtSmtpDesc.Text = string.Empty;
                this.Rebind(currentList);
            }
        }

        /// <summary>
        /// Trims the text and removes every angle bracket; for example, " &lt;b&gt;relay&lt;/b&gt;
        /// " becomes "brelay/b". Null becomes an empty string.
        /// </summary>
        private static string SanitizeSmtpDescription(string description)
        {
            description = (description ?? string.Empty).Trim();
            return description.Replace("<", string.Empty).Replace(">", string.Empty);
        }

        #region Helpers

        /// <summary>
        /// When no list is stored, it returns a new empty list that is not saved. Changes persist
        /// only after SaveCurrentList is called.
        /// </summary>
        private List<IpPermiterServer> GetCurrentList()
        {
            if (this.ViewState["ipList"] == null)
            {
                return new List<IpPermiterServer>();
            }
            return (List<IpPermiterServer>)this.ViewState["ipList"];
        }

        private void SaveCurrentList(List<IpPermiterServer> updated)
        {
            this.ViewState["ipList"] = updated;
        }

        /// <summary>
        /// Like GetCurrentList, it returns an unsaved empty list when the key is missing.
        /// </summary>
        private List<int> GetDeletedList()
        {
            if (this.ViewState["ipDeletedList"] == null)
            {
                return new List<int>();
            }
            return (List<int>)this.ViewState["ipDeletedList"];
        }

        private void SaveDeletedList(List<int> updated)
        {
            this.ViewState["ipDeletedList"] = updated;
        }

        /// <summary>
        /// Checks the control's own naming scope first, then searches each child depth-first. It
        /// returns the first match, or null if none is found.
        /// </summary>
        private System.Web.UI.Control FindControl(System.Web.UI.Control control, string controlName)
        {
            System.Web.UI.Control found = control.FindControl(controlName);
            if (found == null)
            {
                foreach (System.Web.UI.Control current in control.Controls)
                {
                    found = this.FindControl(current, controlName);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
            return found;
        }
        #endregion

    }
}
