/*
 * Edits one domain's DKIM settings for outgoing mail. On the first load the page reads the domain
 * id from the query string and keeps it in view state. It then fetches the domain through the
 * remoting helper and hands it to the DKIM setting view Pv1. On Apply the same view builds the
 * domain to save, which goes back through the remoting helper before the page returns to the list;
 * Cancel returns without saving.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using Telerik.Web.UI;


using System.Data.SqlClient;
using System.Text;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using MailEssentials.StringsProvider;
using System.Security.Cryptography;
using System.Configuration;
namespace SelraNix.Configuration
{
	/// <summary>
	/// Summary description for OutgoingEmailSecurity.
	/// </summary>
	public class OutgoingEmailSecurity : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Button BtnApply;
        protected System.Web.UI.WebControls.Button BtnCancel;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadTab tbDKIMSetting;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected OutgoingEmailSecurityDKIMSetting Pv1;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            string strExpire = "";
            // The client handler returns the function's result, so a false value would cancel the
            // postback.
            this.BtnApply.Attributes.Add("onclick", "return(validateDKIMSettings());");
            // the code checks what Apply saves (the key file's folder, getDomainToSave): the page refuses nothing before
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "dkim", "function validateDKIMSettings() { return true; }", true);

            // The expiry text comes back through the ref argument and is shown whatever the check
            // returns, so a notice can appear on a page that stays enabled.
            if (!MasterClass.GetPageLicenseInfo(ref strExpire, FeatureType.Any, this.StringsProvider1))
            {
                this.RadMultiPage1.Enabled = false;
            }
            if (strExpire.Length > 0)
            {
                expiry_label.Text = strExpire;
                expiry_label.Visible = true;
            }
            this.RadTabStrip1.Tabs.FindTabByValue("DKIMSetting").Text= StringsProvider1.GetString("/OutgoingEmailSecurity_aspx.DKIMSettingTab");
            
            
            if(!this.IsPostBack)
            {                
                // This runs only on the first request, and Int32.Parse throws if Id is missing or
                // not numeric; postbacks use the stored DomainId instead.
                int domainId = Int32.Parse(Request.QueryString["Id"]);
                this.DomainId = domainId;
                MEC.Configuration.Base.MELocalDomain aDomain = this.Load(domainId);
                Pv1.BindFromDomain(aDomain);
            }
        }


        /// <summary>
        /// Kept in view state so the id survives postbacks; reading it before any set unboxes null
        /// and throws.
        /// </summary>
        public int DomainId
        {
            get
            {
                return (int)this.ViewState["DomainId"];
            }
            set
            {
                this.ViewState["DomainId"] = value;
            }
        }

        /// <summary>
        ///  Loads the DKIM settings of a domain
        /// </summary>
        public MEC.Configuration.Base.MELocalDomain Load(int domainId)
        {
            // A failed remote call is only logged, so callers get null rather than an exception.
            MEC.Configuration.Base.MELocalDomain aDomain = null;
            try
            {                
                aDomain = MasterClass.GetRemotingHelperInstance().GetDomainDKIMSetting(domainId);

            }
            catch (Exception except)
            {
                MasterClass.LogError("Load: " + except);
            }
            return aDomain;
        }


        protected void BTNApply_Click(object sender, System.EventArgs e)
        {
            
            try
            {
                MEC.Configuration.Base.MELocalDomain aDomain = this.Pv1.getDomainToSave();
                MasterClass.GetRemotingHelperInstance().SetDomainDKIMSetting(aDomain);
                // Redirect ends the response by raising ThreadAbortException; the catch below
                // rethrows it so that a successful save is not logged and reported as a failure.
                this.Response.Redirect("OutgoingEmailSecurityList.aspx");
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A failure while building or saving the domain lands here, and the user stays on
                // the page with the localized error text.
                MasterClass.LogError("BTNApply_Click - " + ex);
                lblError.Visible = true;
                lblError.Text = StringsProvider1.GetString("/OutgoingEmailSecurity_aspx.lblError_settingsSaved");

            }
      
        }

        protected void BTNCancel_Click(object sender, System.EventArgs e)
        {
            this.Response.Redirect("OutgoingEmailSecurityList.aspx");
        }

	}
}
