/*
 * Edits the shared settings list of local domains as a tab page and keeps the working list in view
 * state between postbacks. InitPage seeds that list and binds the grid. The add, remove and
 * select-all handlers each read the list, change it, save it back and call Rebind, and SavePage
 * writes the list into the settings object. The grid binding events hide two generated columns,
 * HTML-encode the text cells and restore checkbox states. Page_Load also registers a client-side
 * domain format check.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using MEC.Configuration.Base;
using System.Collections.Generic;
using System.Text;

namespace SelraNix.Configuration
{
    /// <summary>
    ///		Summary description for LocalDomains.
    /// </summary>

    public partial class LocalDomains31 : TabPage
    {
        #region methods

        protected void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/LocalDomains_ascx.Title"), "~/Img/local_domains.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            
            //fill in the validator
            string jsCode = "<script type=\"text/javascript\">\r\n" +
                "function validateDomain()\r\n{\r\n" +
                "\tvar domaintxt = document.getElementById(\"" + this.txtDomain.ClientID + "\");" +
                "\tvar domainregex = /^[A-Za-z0-9][\\w\\.-]*[0-9A-Za-z]$/;\r\n" +
                "\tif (domainregex.test(domaintxt.value)==true)\r\n" +
                "\t{\r\n\t\treturn true;\r\n\t}\r\n" +
                "\telse\r\n\t{\r\n\t\talert(\"" + this.StringsProvider1.GetString("/LocalDomains_ascx.jsAlertDomainInvlaid") + "\");\r\n\t\treturn false;\r\n\t}\r\n" +
                "}" +
                "\r\n</script>";
            // The script embeds txtDomain's client ID and a localized alert. It accepts values
            // that start and end with a letter or digit and have only word characters, dots and
            // hyphens between, so "a" fails and "mail.example.com" passes. The block is keyed by
            // this control's type and "ld", so registering the same pair twice on one page has no
            // further effect.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "ld", jsCode);

        }

        /// <summary>
        /// Standard initialisation for a mailessentials tab
        /// </summary>
        /// <param name="tabid"></param>
        /// <param name="obj"></param>
        /// <param name="postback"></param>
        public override void InitPage(string tabid, object obj, bool postback)
        {
            MasterClass.LogDebug("LocalDomains.ascx InitPage");

            // obj must be a SharedSettingsObj; any other type throws InvalidCastException at this
            // cast.
            MEC.Configuration.Base.SharedSettingsObj settings = (MEC.Configuration.Base.SharedSettingsObj)obj;

            // The later handlers read the list back from view state rather than from the settings,
            // so this seeding has to happen before they run.
            SaveItemsInViewState(settings.LocalDomains);

            this.Rebind();
        }

        /// <summary>
        /// Standard save for a mailessentials tab
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override object SavePage(object obj)
        {
            MasterClass.LogDebug("LocalDomains.ascx SavePage");

            MEC.Configuration.Base.SharedSettingsObj settings = (MEC.Configuration.Base.SharedSettingsObj)obj;

            // The view state list replaces the settings' list as a whole, so adds and removes made
            // since InitPage take effect only through this call; the same object is returned.
            settings.LocalDomains = this.GetItemsFromViewState();

            return obj;
        }
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            
            // InitializeComponent runs the strings provider's BeginInit/EndInit pair before
            // base.OnInit, so the provider is ready by Page_Load.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

        }
        #endregion

        #region Custom Methods
        protected void btnAddDomain_Click(object sender, EventArgs e)
        {
            this.lblAddError.Text = "";

            bool validDomain = false;

            //trim leading and trailing spaces
            this.txtDomain.Text = this.txtDomain.Text.Trim();

            // A null description is treated as empty, so only the angle-bracket check can reject
            // it.
            string description = (this.txtDescription.Text ?? string.Empty).Trim();
            
            if (!IsValidLocalDomainDescription(description))
            {
                this.lblAddError.Text = "Description contains invalid characters.";
                return;
            }

            // add in checks for domain name validaty
            if (this.txtDomain.Text.Length > 2)
            {
                // The domain must be longer than two characters and have a dot away from both
                // ends. "a.b" passes because its inner text is ".", while ".ab" and "ab." fail
                // because their inner texts are "a" and "b".
                if (this.txtDomain.Text.Substring(1, this.txtDomain.Text.Length - 2).IndexOf('.') > -1)
                {
                    validDomain = true;
                }
            }

            if (!validDomain)
            {
                this.lblAddError.Text = this.StringsProvider1.GetString("/LocalDomains_ascx.EnterValidDomain");
                return;
            }
            MEC.Configuration.Base.SharedSettingsDomainsObj newDomain = new MEC.Configuration.Base.SharedSettingsDomainsObj(this.txtDomain.Text, description);

            List<MEC.Configuration.Base.SharedSettingsDomainsObj> Domains = GetItemsFromViewState();

            //raise error if duplicate ignoring case
            bool isNewDomain = true;
            foreach (MEC.Configuration.Base.SharedSettingsDomainsObj domain in Domains)
            {
                // Both sides are lowercased before comparing, so "Example.COM" counts as a
                // duplicate of "example.com".
                if (domain.Domain.ToLower() == newDomain.Domain.ToLower())
                {
                    //duplicate
                    isNewDomain = false;
                    break;
                }
            }

            // On a duplicate, the typed values stay in the text boxes and only the error is shown;
            // the list is saved and rebound either way.
            if (isNewDomain)
            {
                Domains.Add(newDomain);

                //clear the fields
                this.txtDomain.Text = "";
                this.txtDescription.Text = "";
            }
            else
            {
                this.lblAddError.Text = this.StringsProvider1.GetString("/LocalDomains_ascx.EnterUniqueDomain");
            }
            
            this.SaveItemsInViewState(Domains);
            
            this.Rebind();
        }

        private List<MEC.Configuration.Base.SharedSettingsDomainsObj> GetItemsFromViewState()
        {
            //if nothing retrieve nothing
            if (ViewState["items"] != null)
            {
                // If nothing has been stored yet, for example before InitPage, the result is null
                // rather than an empty list.
                return (List<MEC.Configuration.Base.SharedSettingsDomainsObj>)ViewState["items"];
            }
            else
            {
                return null;
            }
        }

        private void SaveItemsInViewState(List<MEC.Configuration.Base.SharedSettingsDomainsObj> domains)
        {
            ViewState["items"] = domains;
        }

        private void Rebind()
        {
            //get domain list from viewState
            this.grdRules.DataSource = GetItemsFromViewState();
            this.grdRules.DataBind();
            // Generated column headers equal to "description" or "domain", ignoring case, get
            // localized captions; all other headers are left unchanged.
            for (int i = 0; i < grdRules.MasterTableView.AutoGeneratedColumns.Length; i++)
            {
                switch (grdRules.MasterTableView.AutoGeneratedColumns[i].HeaderText.ToLowerInvariant())
                {
                    case "description":
                        grdRules.MasterTableView.AutoGeneratedColumns[i].HeaderText = StringsProvider1.GetString("/LocalDomains_ascx.Description");
                        break;
                    case "domain":
                        grdRules.MasterTableView.AutoGeneratedColumns[i].HeaderText = StringsProvider1.GetString("/LocalDomains_ascx.Domain");
                        break;
                }
            }
        }
        #endregion

        protected void ToggleSelectedState(object sender, EventArgs e)
        {
            CheckBox checkHeader = (sender as CheckBox);
            // The header checkbox state is kept in view state so that grdRules_ItemDataBound can
            // restore it on the header after the rebind below.
            ViewState["TopCheckBox"] = checkHeader.Checked;
            
            List<MEC.Configuration.Base.SharedSettingsDomainsObj> Domains = GetItemsFromViewState();

            foreach (MEC.Configuration.Base.SharedSettingsDomainsObj domain in Domains)
            {
                domain.IsSelected = checkHeader.Checked;
            }
            this.SaveItemsInViewState(Domains);
            this.Rebind();
        }
        protected void grdRules_DataBound(object sender, EventArgs e)
        {
            // This runs after each bind and hides the first and fourth generated columns by
            // position, so it depends on the column order of the bound type.
            grdRules.MasterTableView.AutoGeneratedColumns[0].Visible = false;
            grdRules.MasterTableView.AutoGeneratedColumns[3].Visible = false;
            
        }

        protected void grdRules_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item.GetType() != typeof(Telerik.Web.UI.GridHeaderItem))
            {
                int rowIndex = e.Item.RowIndex;
                GridDataItem item = e.Item as GridDataItem;
                if (item != null)
                {
                    // The cell text is HTML-encoded before display, so a value such as a<b appears
                    // literally instead of being parsed as markup.
                    item["Domain"].Text = HttpUtility.HtmlEncode(item["Domain"].Text);
                    item["Description"].Text = HttpUtility.HtmlEncode(item["Description"].Text);

                    // alternative using IsEnabled ot IsSelected id diff
                    CheckBox isEnabled = (CheckBox)FindControl(item, "chkIsEnabled");
                    // The grid row index is turned into a list index by halving it and subtracting
                    // one: RowIndex 2 gives 0, 4 gives 1 and 6 gives 2.
                    int i = (rowIndex / 2) - 1;

                    List<MEC.Configuration.Base.SharedSettingsDomainsObj> Domains = GetItemsFromViewState();
                    isEnabled.Checked = Domains[i].IsSelected;
                }
            }
            else
            {
                // The header restores the select-all checkbox only after it has been toggled once;
                // before that, view state holds nothing and the header is left alone.
                if (ViewState["TopCheckBox"] != null)
                {
                    CheckBox checkHeader = (CheckBox)FindControl(e.Item, "chkHeader");
                    checkHeader.Checked = (bool)ViewState["TopCheckBox"];
                }
            }
        }
        private static bool IsValidLocalDomainDescription(string description)
        {
            return description.IndexOf('<') < 0 &&
                   description.IndexOf('>') < 0;
        }
        private System.Web.UI.Control FindControl(System.Web.UI.Control control, string controlName)
        {
            // The search is depth-first: the control's own FindControl runs first, then each child
            // is searched recursively. It returns the first match, or null when none is found.
            System.Web.UI.Control c = control.FindControl(controlName);
            if (c == null)
            {
                foreach (System.Web.UI.Control ctrl in control.Controls)
                {
                    c = FindControl(ctrl, controlName);
                    if (c != null)
                    {
                        break;
                    }
                }
            }
            return c;
        }
        protected void btnRemove_Click(object sender, EventArgs e)
        {
           
            int CurrentIndex = 0;

            List<MEC.Configuration.Base.SharedSettingsDomainsObj> Domains = GetItemsFromViewState();

            List<int> removeList = new List<int>();

            // CurrentIndex advances once per grid item, checked or not, so it counts item
            // positions in grid order.
            foreach (GridDataItem item in (this.grdRules.Items as GridItemCollection))
            {
                // alternative using IsEnabled ot IsSelected id diff
                CheckBox checkEnabled = (CheckBox)FindControl(item, "chkIsEnabled");

                if (checkEnabled != null)
                {
                    if (checkEnabled.Checked)
                    {
                        int i = CurrentIndex;
                        // Inserting at the front keeps removeList in descending order, so higher
                        // indexes are removed first and the lower ones stay valid: checked items 0
                        // and 2 give [2, 0], which removes 2 and then 0.
                        removeList.Insert(0, i);//reverse order for item removal
                        
                        
                    }
                    CurrentIndex = CurrentIndex + 1;
                }
                else
                {
                    //not checkbox is a header
                    CurrentIndex = CurrentIndex + 1;
                }
            }

            if (removeList.Count >0)
            {
                foreach (int removeItem in removeList)
                {
                    Domains.RemoveAt(removeItem);
                }
            }

            SaveItemsInViewState(Domains);

            this.Rebind();
        }

    }
}
