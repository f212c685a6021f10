/*
 * Lets the user edit greylist email exclusions, each an address tagged as sender or recipient, and
 * the whitelist-exclusion flag. InitPage copies a GreylistObj's exclusions into a list of
 * GreyListExclusionBind rows kept in session state. The add, remove and select-all handlers change
 * that session list, and grdRules redraws it through grdRules_NeedDataSource. SavePage copies the
 * checkbox, appends every session row back to the record's EmailExclusions and drops the session
 * entry, so InitPage must run before the handlers and SavePage last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MEC.Configuration.Base;
using Telerik.Web.UI;
using System.Text;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration {
    public class GreyListEmailExclusions : TabPage {
        protected Label PrefixContainer;
        protected Label lblEmailAddresses;
        protected Label LbDirectionDesc;
        protected RadioButton rbFrom;
        protected RadioButton rbTo;
        protected Label lblEditEmailsTitle;
        protected TextBox TXB_Emails;
        protected Label lbAddError;
        protected Button BTN_EmailsADD;
        protected Label lblEmailListHeader;
        protected RadGrid grdRules;
        protected Button BTN_EmailsREMOVE;
        protected Label lblOptionsHeader;
        protected CheckBox chkEmailExcludeWhiteList;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        protected RadAjaxManager RadAjaxManager1;
        protected RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected HtmlInputHidden hiddenInput1;

        protected void Page_Load(object sender, EventArgs e) {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/GreyListEmailExclusions_ascx._ctl0:Header"), "~/Img/greylist_email_exclusions.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
        }

        public override void InitPage(string tabId, object obj, bool postback) {
            GreylistObj record = (GreylistObj) obj;

            chkEmailExcludeWhiteList.Checked = record.IsEmailExlude;

            // A list holding only one entry whose text is empty is treated as having no entries,
            // so no blank row shows in the grid.
            if ((record.EmailExclusions.Count == 1) && (record.EmailExclusions[0].ToString() == "")) {
                record.EmailExclusions.Clear();
            }

            List<GreyListExclusionBind> tmp = new List<GreyListExclusionBind>();
            foreach( GreyListExclusion e in record.EmailExclusions ) {
                tmp.Add(new GreyListExclusionBind(e));
            }

            // The session copy is what every later handler and grdRules_NeedDataSource read; the
            // grid is also bound here directly.
            SaveList(tmp);
            grdRules.DataSource = tmp;
            grdRules.DataBind();
        }

        /// <summary>获取暂存的数据</summary>
        private List<GreyListExclusionBind> GetList() {
            // Without an InitPage call in this session the key is missing, an empty list comes
            // back and the handlers work on no rows.
            if (Session["TheGreyListExclusion"] != null) {
                return (List<GreyListExclusionBind>) Session["TheGreyListExclusion"];
            }
            return new List<GreyListExclusionBind>();
        }

        /// <summary>暂存数据</summary>
        private void SaveList(List<GreyListExclusionBind> tmp) {
            Session["TheGreyListExclusion"] = tmp;
        }

        public override object SavePage(object obj) {
            GreylistObj record = (GreylistObj) obj;

            record.IsEmailExlude = chkEmailExcludeWhiteList.Checked;

            // Rows are appended to whatever EmailExclusions already holds; IsSelected and ImgUrl
            // are not carried over.
            List<GreyListExclusionBind> tmp = GetList();
            foreach( GreyListExclusionBind e in tmp ) {
                record.EmailExclusions.Add(new GreyListExclusion(e.Exclusion, e.GreyListExclusionDirection));
            }

            // Removing the key ends the edit; GetList then returns an empty list until InitPage
            // stores a new one.
            Session.Remove("TheGreyListExclusion");
            return record;
        }

        protected override void OnInit(EventArgs e) {
            base.OnInit(e);
            ((ISupportInitialize) StringsProvider1).BeginInit();
            ((ISupportInitialize) StringsProvider1).EndInit();
        }

        /// <summary>
        /// 处理 Rebind 的 NeedDataSource 事件，以自动处理分页、排序(to, from, email)
        /// </summary>
        /// <param name="sender">触发事件的对象</param>
        protected void grdRules_NeedDataSource(object sender, GridNeedDataSourceEventArgs e) {
            try {
                // Errors are logged and not rethrown, so the grid keeps whatever data source it
                // had.
                grdRules.DataSource = GetList();
                grdRules.MasterTableView.Columns[2].HeaderText = StringsProvider1.GetString("/GreyListEmailExclusions_ascx.GridEmailHeader");
            } catch (Exception err) {
                MasterClass.LogError("grdRules_NeedDataSoruce: " + err);
            }
        }

        protected void ToggleSelectedState(object sender, EventArgs e) {
            lbAddError.Text = "";
            CheckBox headerCheckBox = (sender as CheckBox);
            // Kept in ViewState so grdRules_ItemDataBound can restore the header checkbox after
            // the rebind below.
            ViewState["blocklist_TopCheckBox"] = headerCheckBox.Checked;
            List<GreyListExclusionBind> tmp = GetList();

            // Every row is marked, including rows on pages not shown, so a later remove deletes
            // them too.
            for (int i = 0; i < tmp.Count; i++) {
                tmp[i].IsSelected = headerCheckBox.Checked;
            }
            SaveList(tmp);
            grdRules.DataSource = tmp;
            grdRules.DataBind();
        }

        /// <summary> 添加一个 电子邮件地址 </summary>
        protected void BTN_EmailsADD_Click(object sender, EventArgs e) {
            lbAddError.Text = "";
            TXB_Emails.Text = TXB_Emails.Text.Trim();
            // The trimmed address must be longer than three characters and pass
            // MasterClass.IsEmailValid; otherwise the invalid-address message shows.
            if ((TXB_Emails.Text.Trim().Length > 3) && ( MasterClass.IsEmailValid(TXB_Emails.Text, false) )) {
                GreyListExclusionDirection direction;
                List<GreyListExclusionBind> tmp = GetList();
                if (rbFrom.Checked)
                    direction = GreyListExclusionDirection.Sender;
                else
                    direction = GreyListExclusionDirection.Recipient;
                //Prevent duplicate entries
                var duplicatedIps = tmp.Where(greyListItem => greyListItem.Exclusion.Trim().ToUpper() == TXB_Emails.Text.Trim().ToUpper() && greyListItem.GreyListExclusionDirection == direction);
                if(duplicatedIps.Count() > 0)
                {
                    lbAddError.Text = StringsProvider1.GetString("/HtmlThreatWhiteList_ascx.JsDuplicateEntr");
                    return;
                }
                tmp.Add(new GreyListExclusionBind() {
                    Exclusion = TXB_Emails.Text,
                    GreyListExclusionDirection = direction
                });
                SaveList(tmp);
                TXB_Emails.Text = string.Empty;
                // Rebind makes the grid raise grdRules_NeedDataSource, which reads the list just
                // saved.
                grdRules.Rebind();
            } else {
                lbAddError.Text = StringsProvider1.GetString("actionsInvalidEmail");
            }
        }

        protected void BTN_EmailsREMOVE_Click(object sender, EventArgs e) {
            lbAddError.Text = "";
            try {
                List<GreyListExclusionBind> tmp = GetList();

                // Only rows on the current page are read; row i maps to list index i +
                // CurrentPageIndex * PageSize, so with PageSize 10, row 3 on page index 1 is list
                // index 13.
                for (int i = 0; i < grdRules.Items.Count; i++) {
                    CheckBox isSelectedCheckBox = (CheckBox)FindControl(grdRules.Items[i], "chkIsEnabled");

                    if (isSelectedCheckBox != null && isSelectedCheckBox.Checked) {
                        tmp[i + grdRules.CurrentPageIndex * grdRules.PageSize].IsSelected = true;
                    } else {
                        tmp[i + grdRules.CurrentPageIndex * grdRules.PageSize].IsSelected = false;
                    }
                }

                // Rows on other pages keep their earlier IsSelected value, so rows marked by
                // ToggleSelectedState are removed as well.
                int z = tmp.RemoveAll(wb => wb.IsSelected == true);

                if (z > 0) {
                    grdRules.Rebind();
                }
            } catch (Exception err) {
                // Any exception is logged at debug level and not rethrown; the stored header state
                // below is cleared either way.
                MasterClass.LogDebug("Error: GreyListEmailExclusion BTN_EmailsREMOVE_Click: " + err);
            }

            ViewState.Remove("blocklist_TopCheckBox");
        }


        /// <summary>
        /// Depth-first search: tries the control's own FindControl, then recurses into each child
        /// and returns the first match, or null when none is found.
        /// </summary>
        private Control FindControl(Control control, string controlName) {
            Control ctrl = control.FindControl(controlName);

            if (ctrl == null) {
                foreach (Control c in control.Controls) {
                    ctrl = FindControl(c, controlName);
                    if (ctrl != null)
                        break;
                }
            }

            return ctrl;
        }

        protected void grdRules_ItemDataBound(Object sender, GridItemEventArgs e) {
            // Only the header row is touched, and only after ToggleSelectedState has stored a
            // state.
            if ((e.Item.GetType() == typeof( GridHeaderItem )) &&
                (ViewState["blocklist_TopCheckBox"] != null)) {
                CheckBox topCheckBox = (CheckBox)FindControl(e.Item, "chkHeader");
                topCheckBox.Checked = (bool)ViewState["blocklist_TopCheckBox"];
            }
        }

        protected void grdRules_DataBound(object sender, EventArgs e) {
            // The email column header is set again after binding, as in grdRules_NeedDataSource.
            grdRules.MasterTableView.Columns[2].HeaderText = StringsProvider1.GetString("/GreyListEmailExclusions_ascx.GridEmailHeader");
        }


    }

    /// <summary>
    /// Row model for the grid: one exclusion with its direction, the icon path for that direction,
    /// and the row's selection mark.
    /// </summary>
    class GreyListExclusionBind {
        public bool IsSelected { get; set; }
        public string Exclusion { get; set; }

        private GreyListExclusionDirection greyListExclusionDirection;
        public GreyListExclusionDirection GreyListExclusionDirection {
            get {
                return greyListExclusionDirection;
            }
            set {
                greyListExclusionDirection = value;
                // Recipient and Sender each pick an icon; any other value leaves ImgUrl as it was.
                switch (value) {
                    case GreyListExclusionDirection.Recipient:
                        ImgUrl = "../../img/whitelist_recipient.gif";
                        break;
                    case GreyListExclusionDirection.Sender:
                        ImgUrl = "../../img/whitelist_sender.gif";
                        break;
                }
            }
        }
        
        public string ImgUrl { get; set; }

        public GreyListExclusionBind() {
            IsSelected = false;
        }

        public GreyListExclusionBind(GreyListExclusion tmp) {
            IsSelected = false;
            Exclusion = tmp.Exclusion;
            // Assigned through the property so ImgUrl is set from the direction.
            GreyListExclusionDirection = tmp.GreyListExclusionDirection;
        }
    }
}
