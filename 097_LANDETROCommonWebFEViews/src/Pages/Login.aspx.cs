/*
 * Handles the sign-in form. OnInit fills the page title, labels and button text from the localized
 * strings provider. The submit handler then checks the typed credentials through the remoting
 * helper obtained from MasterClass. When the user management object reports Active Directory, a
 * bare name is first qualified with the local domain, and a passing check must also resolve a SID
 * through CanGetSID. A successful login issues the forms authentication ticket and redirects;
 * otherwise the wrong-credentials text goes into lblError.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using System.Security.Principal;
using System.Resources;
using System.Diagnostics;
using System.Security.Permissions;
using MEC.Sid;

namespace LANDETRO.Common.Web.FEViews.Pages
{
    public class LogIn : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lblLogin;
        protected System.Web.UI.WebControls.Label lblUsernameTitle;
        protected System.Web.UI.WebControls.TextBox txtUsername;
        protected System.Web.UI.WebControls.Label lblPasswordTitle;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        protected System.Web.UI.WebControls.Button btnSubmit;
        protected System.Web.UI.WebControls.Label lblError;
        /// <summary>
        /// Built in OnInit rather than in markup; the click handler relies on it being ready before
        /// it runs.
        /// </summary>
        protected MEStringsProvider stringsProvider;

        #region handlers
        protected void Page_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Picks the directory or non-directory path on each request by asking the remoting
        /// helper's user management object. Every failure shows the same error label text.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            MEC.Configuration.Base.IRemotingHelper myRemotingHelper = MasterClass.GetRemotingHelperInstance();

            // Kept apart from the text box because the directory path may rewrite it with a domain
            // prefix, and this value becomes the forms authentication name.
            string logUsername = txtUsername.Text;
			System.Diagnostics.Trace.WriteLine("Log in - username - " + logUsername, "FEViews");
			
			System.Diagnostics.Trace.WriteLine("Log in - default url - " + FormsAuthentication.DefaultUrl, "FEViews");
			if (myRemotingHelper.GetUserManagementObject().UsingActiveDirectory == true)
			{
				try
				{
					// A name with neither '@' nor '\' gets the local domain prefix, e.g. 'alice'
					// becomes '<domain>\alice', while 'alice@corp' or 'corp\alice' pass unchanged.
					// The text box is updated so a redisplayed form shows the qualified name.
					if (!(txtUsername.Text.Contains('@')) && !(txtUsername.Text.Contains('\\')))
					{
						logUsername = GetSId.GetLocalDomain() + @"\" + txtUsername.Text;
						txtUsername.Text = logUsername;
						System.Diagnostics.Trace.WriteLine("Log in - username with domain - " + logUsername, "FEViews");
					}

					System.Diagnostics.Trace.WriteLine("Log in - using AD", "FEViews");
                    // The third argument is true here and false in the other branch; the result
                    // only counts if CanGetSID also succeeds.
                    bool isAuthent = myRemotingHelper.IsAuthenticate(logUsername, txtPassword.Text, true);

					if (isAuthent)
                    {
                        // The user must also be mapped to a domain user whose SID can be resolved.
                        isAuthent = CanGetSID(logUsername);
                    }
					System.Diagnostics.Trace.WriteLine("Log in - isAuthented - " + isAuthent.ToString(), "FEViews");
					                    
                    if (isAuthent)
                    {
						// Passing false makes the authentication cookie non-persistent, so it does
						// not outlive the browser session.
						FormsAuthentication.RedirectFromLoginPage(logUsername, false);
						System.Diagnostics.Trace.WriteLine("Log in - redirected", "FEViews");
					}
					else
					{
						lblError.Text = stringsProvider.GetString("/LogIn_aspx.WrongCredentialsError");
						System.Diagnostics.Trace.WriteLine("Log in - Wrong Credentials", "FEViews");
					}
				}
				catch (Exception ie)
				{
					// Any exception from the domain lookup, authentication or SID check lands here
					// and is shown to the user as wrong credentials, with the detail only in the
					// trace.
					lblError.Text = stringsProvider.GetString("/LogIn_aspx.WrongCredentialsError");
					System.Diagnostics.Trace.WriteLine("Warning: " + ie, "FEViews");
				}
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Log in - not using AD", "FEViews");
                // Unlike the directory branch, this has no try block, so an exception from the
                // remoting call propagates out of the handler, and no SID check is made.
                bool isAuthent = myRemotingHelper.IsAuthenticate(logUsername, txtPassword.Text, false);
				System.Diagnostics.Trace.WriteLine("Log in - isAuthented - " + isAuthent.ToString(), "FEViews");

				if (isAuthent)
                {
					FormsAuthentication.RedirectFromLoginPage(logUsername, false);
					System.Diagnostics.Trace.WriteLine("Log in - redirected", "FEViews");
				}
				else
				{
					lblError.Text = stringsProvider.GetString("/LogIn_aspx.WrongCredentialsError");
					System.Diagnostics.Trace.WriteLine("Log in - Wrong Credentials", "FEViews");
				}

			}

		}
		
        #endregion

        #region methods
		protected override void OnInit(EventArgs e)
		{
			// BeginInit and EndInit are called in that order before any GetString call, and all
			// labels are set before base.OnInit runs.
			stringsProvider = new MEStringsProvider();
			stringsProvider.BeginInit();
			stringsProvider.EndInit();

			this.Page.Title = stringsProvider.GetString("/LogIn_aspx.PageTitle");
			lblUsernameTitle.Text = stringsProvider.GetString("/LogIn_aspx.lblUsernameTitle");
			lblPasswordTitle.Text = stringsProvider.GetString("/LogIn_aspx.lblPasswordTitle");
			// the text is replicated as it bugs out when displaying it in the title of the buttonbuttons
			lblLogin.Text = btnSubmit.Text = stringsProvider.GetString("/LogIn_aspx.btnSubmit");

			base.OnInit(e);
		}
		
		/// <summary>
		/// Returns true only when GetSId yields a non-empty SID. A null or empty result and any
		/// thrown exception both give false, each with its own trace message.
		/// </summary>
		private bool CanGetSID(string username)
		{
			
			try
			{
				string userSID = GetSId.GetSID(username);
				if (!String.IsNullOrEmpty(userSID))
				{
					System.Diagnostics.Trace.WriteLine("Log in - Sid retrievable - " + userSID, "FEViews");
					return true;
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("Log in - Sid NOT retrievable - 1", "FEViews");
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine("Log in - Sid NOT retrievable - 2: " + e, "FEViews");
			}
			return false;
		}

        #endregion
		
    }
}
