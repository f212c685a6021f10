/*
 * Shows an error page: the header links a stylesheet named by a host parameter plus a fixed
 * tab-strip sheet, and on load the "stat" request parameter picks the localized message for the
 * body.
 */
using System;
namespace SelraNix.Quarantine
{
	public class warningpage : LANDETRO.Common.Web.FEViews.BaseView
	{
        protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label back;
        protected System.Web.UI.WebControls.Label pageContents;
	public override string ContextMetaData
	{
		get
		{
			// ResolveUrl turns an app-relative path such as "~/x.css" into a URL the browser can
			// use.
			string url = (((System.Web.UI.Control)this.Page)).ResolveUrl(Host.GetParameter("stylesheet"));
			return "<LINK href='" + url + "' type=\"text/css\" rel=\"stylesheet\">" + "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + (((System.Web.UI.Control)this.Page)).ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css") + "\">";
		}
	}


        private  void  Page_Load ( object  sender ,  System.EventArgs  e )
        {
            // The empty default lets a missing parameter reach the errorUnknown branch instead of
            // calling Equals on null.
            string stat   = "";
            if (this.Page.Request.Params["stat"] != null)
            {
                stat   = this.Page.Request.Params["stat"].Trim();
            }

            // The match is exact after trimming, so " 404 " selects error404 while "4040" falls to
            // errorUnknown.
            if (stat.Equals("500"))
            {
                pageContents.Text  =  StringsProvider1.GetString(null, "error500");  
            }
            else   if  (stat.Equals("404"))
            {

                pageContents.Text  =  StringsProvider1.GetString(null, "error404");  
            }
            else
            {
                pageContents.Text  =  StringsProvider1.GetString(null, "errorUnknown");  
            }
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            // Page_Load is wired here, before base.OnInit runs.
            InitializeComponent();
            base.OnInit(e);
        }
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
	}
}
