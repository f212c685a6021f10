/*
 * Serves the page that edits one disclaimer rule, plus the two page methods its client script
 * calls to load and save that rule. Page_Load shows any license expiry notice and localizes the
 * four tab captions. It also stores the Id query value and a localized default name in the
 * session. Load and Save are static and read those session values back rather than page state, so
 * Page_Load must run in the same session before either is called. Load returns a blank default
 * object for "new" or the stored rule. Save decodes the client's URL-encoded fields, copies them
 * onto a new or fetched object, and passes it to the remoting helper with an insert/update flag.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class Disclaimer : Page
    {
        protected Label expiry_label;
        protected Label lblError;
        protected Panel PN_Space;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected DisclaimerGeneral pv1;
        protected RadPageView Pageview2;
        protected DisclaimerHTML Pv2;
        protected RadPageView Pageview3;
        protected DisclaimerPlainText Pv3;
        protected RadPageView Pageview4;
        protected DisclaimerExclusions Pv4;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Both keys live in the per-user ASP.NET session, so each editing user keeps their own id
        /// and default name.
        /// </summary>
        private const string IdSessionKey = "Disclaimer.ID";
        private const string NewDisclaimerSessionKey = "Disclaimer.NewDisclaimer";

		#region Property
        /// <summary>
        /// Static, yet per-user because it goes through HttpContext.Current.Session. The page
        /// methods can reach it only because they are marked EnableSession = true. It holds the raw
        /// Id query value, for example "new" or "7".
        /// </summary>
        public static string ID
        {
            get { return (string)HttpContext.Current.Session[IdSessionKey]; }
            set { HttpContext.Current.Session[IdSessionKey] = value; }
        }
        public static string NewDisclaimer
        {
            get { return (string)HttpContext.Current.Session[NewDisclaimerSessionKey]; }
            set { HttpContext.Current.Session[NewDisclaimerSessionKey] = value; }
        }
		#endregion
		
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion

		/// <summary>
		/// Disclaimer page load action.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
            string expiryNotification = "";
            // GetPageLicenseInfo fills expiryNotification by reference; an empty result leaves the
            // label hidden.
            MasterClass.GetPageLicenseInfo(ref expiryNotification, FeatureType.Any, StringsProvider1);
            if (expiryNotification.Length > 0)
            {
                expiry_label.Text = expiryNotification;
                expiry_label.Visible = true;
            }

            // Tabs are found by their markup values, so each of the four must exist; otherwise
            // FindTabByValue yields null and the assignment throws.
            RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/Disclaimer_aspx.GeneralTab");
            RadTabStrip1.Tabs.FindTabByValue("HTML").Text = StringsProvider1.GetString("/Disclaimer_aspx.HTMLTab");
            RadTabStrip1.Tabs.FindTabByValue("PlainText").Text = StringsProvider1.GetString("/Disclaimer_aspx.PlainTextTab");
            RadTabStrip1.Tabs.FindTabByValue("Exclusions").Text = StringsProvider1.GetString("/Disclaimer_aspx.ExclusionsTab");

            // Overwritten on every load, postbacks included; a request without an Id parameter
            // stores null.
            ID = Request.QueryString["Id"];
			NewDisclaimer = StringsProvider1.GetString("/Disclaimer_aspx.NewDisclaimer");
        }

		/// <summary>
		/// Loads disclaimer information.
		/// </summary>
		/// <returns></returns>
		[System.Web.Services.WebMethod(EnableSession = true)]
        public static DisclaimerObj Load()
        {
            DisclaimerObj disclaimer = new DisclaimerObj();

			// The comparison ignores case, so "NEW" also opens a blank rule. ID is read with no
			// null check, so Page_Load must have stored it first.
			if (ID.ToLower(CultureInfo.InvariantCulture) == "new")
			{
                disclaimer.HTML = string.Empty;
                disclaimer.HTMLEncoding = DisclaimerEncoding.utf8;
                // Uses the localized default name that Page_Load saved in the session.
                disclaimer.Name = NewDisclaimer;                
                disclaimer.Position = DisclaimerPosition.Bottom;
                disclaimer.Text = string.Empty;
                disclaimer.TextEncoding = DisclaimerEncoding.utf8;
                disclaimer.Type = DisclaimerType.Domain;
                disclaimer.UserOrGroupOrDomain = string.Empty;
			}
			else
			{
                // Any other value must parse as an integer; text such as "abc" throws
                // FormatException out of the page method.
                disclaimer = MasterClass.GetRemotingHelperInstance().GetDisclaimerInfo(Int32.Parse(ID));                
			}

            return disclaimer;
        }

		/// <summary>
		/// Saves disclaimer information.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="type"></param>
		/// <param name="userGroupOrDomain"></param>
		/// <param name="position"></param>
		/// <param name="html"></param>
		/// <param name="HTMLEncoding"></param>
		/// <param name="plainText"></param>
		/// <param name="plainTextEncoding"></param>
		/// <param name="exclusions"></param>
		[System.Web.Services.WebMethod(EnableSession = true)]
        public static void Save(string name, int type, string userGroupOrDomain, int position, string html,
                                int HTMLEncoding, string plainText, int plainTextEncoding, string exclusions)
        {
            // The client sends these five text fields URL-encoded. Exclusions are decoded before
            // they are split, so an encoded comma also separates: "a%2Cb" becomes "a,b" and yields
            // two exclusions.
            name = System.Web.HttpUtility.UrlDecode(name);
            userGroupOrDomain = System.Web.HttpUtility.UrlDecode(userGroupOrDomain);
            html = System.Web.HttpUtility.UrlDecode(html);
            plainText = System.Web.HttpUtility.UrlDecode(plainText);
            exclusions = System.Web.HttpUtility.UrlDecode(exclusions);
            DisclaimerObj disclaimer = new DisclaimerObj();
            bool isNew = true;

			if (ID.ToLower(CultureInfo.InvariantCulture) != "new")
			{
                // Id is set only to fetch the stored rule, and that object then replaces this one.
                // Its IsEnabled and any fields not overwritten below are kept, and isNew stays
                // false so SetDisclaimerInfo updates rather than inserts.
                disclaimer.Id = Int32.Parse(ID);
                disclaimer = MasterClass.GetRemotingHelperInstance().GetDisclaimerInfo(disclaimer.Id);
                isNew = false;
			}
			else
			{
                // A new rule saved from this editor starts out enabled.
                disclaimer.IsEnabled = true;
			}
            
            disclaimer.Name = name;
            // The integers are cast straight to the enums with no range check, so the client must
            // send values that match the enum members.
            disclaimer.Type = (DisclaimerType)type;
            disclaimer.UserOrGroupOrDomain = userGroupOrDomain;
            disclaimer.Position = (DisclaimerPosition)position;
            disclaimer.HTML = html;
            disclaimer.HTMLEncoding = (DisclaimerEncoding)HTMLEncoding;
            disclaimer.Text = plainText;
            disclaimer.TextEncoding = (DisclaimerEncoding)plainTextEncoding;
            // Existing exclusions are discarded and rebuilt from the posted text rather than
            // merged.
            disclaimer.Exclusions.Clear();

			string[] lines = exclusions.Split(',');
			foreach (string line in lines)
			{
				if (!string.IsNullOrWhiteSpace(line))
				{
					DisclaimerExclusion exclusion = new DisclaimerExclusion();
                    exclusion.DisclaimerId = disclaimer.Id;
					exclusion.Object = line;
                    disclaimer.Exclusions.Add(exclusion);
				}
			}
            MasterClass.GetRemotingHelperInstance().SetDisclaimerInfo(disclaimer, isNew);
        }
    }
}
