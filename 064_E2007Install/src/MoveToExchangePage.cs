using System;
using System.Text;
using System.Security.AccessControl;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.DirectoryServices.ActiveDirectory;
using System.Text.RegularExpressions;
using System.ServiceProcess;

using Wizard.UI;
using System.Security.Cryptography;
using MEC.Configuration.Base;

using e2k7;

using Microsoft.Win32;
using MEC;

namespace E2007Install
{
	/// <summary>
	/// Wizard page whose handlers are wired in InitializeComponent; all account work happens in the
	/// Finish handler rather than while the user types.
	/// </summary>
	public class MoveToExchangePage : InternalWizardPage
	{
		// contants
		private const string CATEGORY = "e2k7wizard";

		/// <summary>
		/// Shared wizard state, assigned once in the constructor; supplies CleanInstall, ModExch,
		/// MoveToExchangeFolder, IsWizardSilent and the pIE2kxBase object used for every account
		/// and role call.
		/// </summary>
		GlobalData LocalWizardGlobalData;
		/// <summary>
		/// Name of the account create_user makes; set_access_rightTask also compares it, ignoring
		/// case, with the user of an existing role assignment to decide whether that assignment can
		/// be removed without asking.
		/// </summary>
		private const string GFIME_MOVEEXCH_USER = "GFIME_MOVEEXCH_USER";
		/// <summary>
		/// passPhrase, saltValue and initVector are passed unchanged to both EncDec.Encrypt in
		/// save_user and EncDec.Decrypt in SetActive, so a stored password reads back only while
		/// all three stay the same.
		/// </summary>
		private const string passPhrase = "{PASSPHRASE-PLACEHOLDER}"; // can be any string
		private const string saltValue = "{SALT-PLACEHOLDER}"; // can be any string
		private string initVector = "@1B2c3D4e5F6g7H8"; // must be 16 bytes

		// local vars
		bool modified = false;
		bool user_password_modified = false;
		/// <summary>
		/// True from the moment LauchServicesRestart starts the worker until its completion handler
		/// runs; SetImpersonation reads it to choose which success message to show.
		/// </summary>
		bool isRestartServices = false;
		private System.ComponentModel.BackgroundWorker backgroundWorker;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioButtonUseFollowingUser;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.RadioButton radioButtonCreateUser;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.TextBox textBoxUser;
		private System.Windows.Forms.Panel panel;
		/// <summary>
		/// Set by user_exists when the lookup throws; verify_user then skips the "user does not
		/// exist" message, because user_exists has already shown the tools error.
		/// </summary>
		private bool isManagementToolsFail=false;

		/// <summary>
		/// Only reads from WizardGlobalData even though it is passed by ref; the banner text is set
		/// after InitializeComponent has built the page.
		/// </summary>
		public MoveToExchangePage(ref GlobalData WizardGlobalData)
		{
			Trace.WriteLine("MoveToExchangePage::MoveToExchangePage()", CATEGORY);

			InitializeComponent();

			wizardBanner1.Title = WizardGlobalData.MyManager.GetString("MoveToExchangeTitle");
			wizardBanner1.Subtitle = WizardGlobalData.MyManager.GetString("MoveToExchangesubtitle");

			this.LocalWizardGlobalData = WizardGlobalData;
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			Trace.WriteLine("MoveToExchangePage::linkLabel1_LinkClicked()", CATEGORY);

			// UseShellExecute with the "open" verb hands the address to the shell, so the system's
			// default handler opens it.
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.Verb = "open";
			psi.FileName = "http://go.vendor.example/?pageid=ME_EWS";
			psi.UseShellExecute = true;
			Process.Start(psi);
		}

		/// <summary>
		/// Next runs the same handler as Finish, so both buttons validate and save the account the
		/// same way.
		/// </summary>
		private void MoveToExchangePage_WizardNext(object sender, WizardPageEventArgs e)
		{
			Trace.WriteLine("MoveToExchangePage::MoveToExchangePage_WizardNext()", CATEGORY);
			MoveToExchangePage_WizardFinish(sender, e);
		}

		/// <summary>
		/// Chooses defaults by install type. A clean install that does not move to the Exchange
		/// folder skips the page at once. Any other clean install defaults to creating the account.
		/// An upgrade defaults to the entered account, prefilled from the saved values.
		/// </summary>
		private void MoveToExchangePage_SetActive(object sender, CancelEventArgs e)
		{
			Trace.WriteLine("MoveToExchangePage::MoveToExchangePage_SetActive()", CATEGORY);

			// clean install
			if(LocalWizardGlobalData.CleanInstall)
			{
				// clean install - move to exchange folder
				if(LocalWizardGlobalData.MoveToExchangeFolder)
				{
					// set defaults
					this.radioButtonCreateUser.Checked = true;

					this.textBoxUser.Enabled = false;
					this.textBoxPassword.Enabled = false;
				}
				// clean install - no move to exchange folder
				else
				{
					// ignore ... goto next page.
					ClickTheNextButton();
					// Returning here keeps the silent-mode check below from clicking Next a second
					// time.
					return;
				}
			}
			// upgrade
			else
			{
                // disable radioButtonCreateUser when AD is remote and ModExch <=3

                if( !IsLocalAD()  || LocalWizardGlobalData.ModExch <= 3)
                {
                    // On upgrades the create-account option is unavailable when AD is remote or
                    // ModExch is 3 or less, so the text boxes are opened for typing instead.
                    this.radioButtonCreateUser.Enabled = false;
                    this.textBoxUser.Enabled = true;
                    this.textBoxPassword.Enabled = true;
                }

				// retrieve the user/password to use (if present)
				string user = "";
				string password = "";

				// If reading the saved values throws, user stays empty and the else branch below
				// runs.
				try
				{
					e2k7.hlp.GetMoveToExchangeUsernamePassword(out user, out password);
				}
				catch(Exception ex)
				{
					Trace.WriteLine("error: MoveToExchangePage: " + ex.Message, CATEGORY);
				}

				// what did we get back
				if(user.Length > 0)
				{
					// set defaults
					this.textBoxUser.Text = user;
					this.radioButtonUseFollowingUser.Checked = true;
					if(password.Length > 0)
					{
						// Uses the same parameters as save_user so the stored value round-trips to
						// the plain password.
						string decryptedPassword = EncDec.Decrypt(password, passPhrase, saltValue, "SHA1", 2, initVector, 256);
						this.textBoxPassword.Text = decryptedPassword;
					}
				}
				else
				{
					// set defaults
					this.radioButtonUseFollowingUser.Checked = true;
				}
			}

			// Silent mode advances only after the defaults above are in place, so Finish sees
			// them.
			if (LocalWizardGlobalData.IsWizardSilent)
			{
				ClickTheNextButton();
			}
		}

		/// <summary>
		/// Reads ADSettings through a fresh remoting helper on each call. A null RemoteAD or any
		/// exception makes it return true, so AD is treated as local whenever the settings cannot
		/// be read.
		/// </summary>
		private bool IsLocalAD()
		{		
			try
			{
				// Get local settings
				RemotingActivator remoting = new RemotingActivator();
				IRemotingHelper helper = (IRemotingHelper)(remoting.GetObject(typeof(IRemotingHelper)));
				
				ADSettings settings = helper.GetADSettings();
				
				if(settings.RemoteAD == null) 
				{
					Trace.WriteLine("Warning: AD Settings from ADSettings.xml is null. Returning true for Is Local AD", CATEGORY);
					return true;
				}
				else
				{
					Trace.WriteLine(string.Format("Is Local AD from ADSettings.xml: {0}",settings.IsLocalAD), CATEGORY);
				}

				return settings.IsLocalAD;
			}
			catch(Exception ex)
			{
				Trace.WriteLine(string.Format("Error: Failure whilst loading ADSettings.xml: {0}",ex.Message), CATEGORY);
				Trace.WriteLine("Warning: Using AD Settings as LOCAL", CATEGORY);
				return true;
			}
		}

		/// <summary>
		/// Typing in either box sets both change flags; the radio handlers set only modified.
		/// </summary>
		private void textBoxUser_TextChanged(object sender, System.EventArgs e)
		{
			this.modified = true;
			this.user_password_modified = true;
		}

		private void textBoxPassword_TextChanged(object sender, System.EventArgs e)
		{
			this.modified = true;
			this.user_password_modified = true;
		}

		/// <summary>
		/// Creating the account needs no typed credentials, so both boxes are disabled.
		/// </summary>
		private void radioButtonCreateUser_Click(object sender, System.EventArgs e)
		{
			this.textBoxUser.Enabled = false;
			this.textBoxPassword.Enabled = false;
			this.modified = true;
		}

		private void radioButtonUseFollowingUser_Click(object sender, System.EventArgs e)
		{
                this.textBoxUser.Enabled = true;
                this.textBoxPassword.Enabled = true;
            
			this.modified = true;
		}

		private bool verify_user()
		{
			Trace.WriteLine("MoveToExchangePage::verify_user()", CATEGORY);

			string domain = "";
			string user = "";

            // 1. check the user name field is not empty
			if(this.textBoxUser.Text.Length == 0)
			{
                MessageBox.Show(resources.M2EUSEREMPTY, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

            // 2. check the password field is not empty
			if(this.textBoxPassword.Text.Length == 0)
			{
			    MessageBox.Show(resources.M2EPASSWORDEMPTY, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

            // 3. check the username conforms to domain\username
            if(!validate_user_format(this.textBoxUser.Text, ref user, ref domain))
            {
                MessageBox.Show(resources.M2EINVALIDUSERDOMAINFORMAT, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

			// 4. check the user exists
			if(LocalWizardGlobalData.ModExch > 3 && IsLocalAD())
            {
                // A lookup that threw sets isManagementToolsFail, so the check falls through to
                // the authentication step instead of rejecting the user.
                if(!user_exists(this.textBoxUser.Text) && !isManagementToolsFail)
                {
                    MessageBox.Show(resources.M2EUSERDOESNOTEXIST, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

				// 6. ensure the authentication works with the username /password
                if(!authentication_works(this.textBoxUser.Text, this.textBoxPassword.Text))
                {
                    MessageBox.Show(resources.M2EAUTHENTICATIONFAILED, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
            else if(LocalWizardGlobalData.ModExch == 0)
            {
                RemotingActivator remoting = new RemotingActivator();
                IRemotingHelper helper = (IRemotingHelper)(remoting.GetObject(typeof(IRemotingHelper)));

                if(!helper.IsAuthenticate(user, this.textBoxPassword.Text, domain))
                {
                    MessageBox.Show(resources.M2EAUTHENTICATIONFAILED, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }

			return true;
		}
		/// <summary>
		/// The pattern needs exactly one backslash, with a non-empty part on each side and no
		/// spaces, tabs or further backslashes. For "DOMAIN\name", domain becomes "DOMAIN" and user
		/// becomes "name". "name" alone or "A\B\C" fail, and the ref values are then left
		/// unchanged.
		/// </summary>
		private bool validate_user_format(string user_domain, ref string user, ref string domain)
		{
			Trace.WriteLine("MoveToExchangePage::validate_user_format()", CATEGORY);

			Regex regex1 = new Regex(@"^([^\\ \t]+)\\([^\\ \t]+)$");
			Match match;

			match = regex1.Match(user_domain);
            if(match.Success)
            {
                domain = match.Groups[1].Value;
                user = match.Groups[2].Value;
                return true;
            }

            return false;
		}

		/// <summary>
		/// Clears the failure flag on every call. An exception from the lookup shows the tools
		/// message, sets the flag and returns false.
		/// </summary>
		private bool user_exists(string user)
		{
			try
			{
				isManagementToolsFail=false;
				return User_ExistsTask(user);
			}
			catch
			{
				MessageBox.Show(resources.M2EEXCHANGETOOLS);
				isManagementToolsFail = true;
				return false;
			}
		}

		private bool User_ExistsTask(string user)
		{
			Trace.WriteLine("MoveToExchangePage::user_exists(" + user + ")", CATEGORY);

			return LocalWizardGlobalData.pIE2kxBase.UserExists(user);
		}

		// ensure the authentication works with the username /password
		private bool authentication_works(string user, string pw)
		{
			Trace.WriteLine("MoveToExchangePage::authentication_works()", CATEGORY);
			return true;
		}

		/// <summary>
		/// The out values are assigned before the try, so callers get them on every return path.
		/// The domain comes from the current AD domain, and any exception, including a machine
		/// outside a domain, returns false. An existing account is not reused: its mailbox is
		/// removed and the account is recreated, so the new password takes effect. Both paths
		/// finish by granting rights through set_access_right.
		/// </summary>
		private bool create_user(out string user, out string domain, out string pw)
		{
			Trace.WriteLine("MoveToExchangePage::create_user()", CATEGORY);

			domain = "";
			user = GFIME_MOVEEXCH_USER;
			pw = create_password();

			try
			{
				// get domain name
				domain = Domain.GetCurrentDomain().Name;

				// look for the user
				if(!LocalWizardGlobalData.pIE2kxBase.UserExists(user))
				{
					// create mailbox user in domain
					if(!LocalWizardGlobalData.pIE2kxBase.CreateMailboxUser(domain, user, pw))
					{
						MessageBox.Show(this, resources.M2EFAILEDCREATEUSER, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return false;
					}
					// set access rights
					return set_access_right(user, pw);
				}
				else
				{
					// Removing first means the create call below uses the freshly generated
					// password rather than the old one.
					LocalWizardGlobalData.pIE2kxBase.RemoveMailbox(user);
					// create mailbox user in domain
					if(!LocalWizardGlobalData.pIE2kxBase.CreateMailboxUser(domain, user, pw))
					{
						MessageBox.Show(this, resources.M2EFAILEDCREATEUSER, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return false;

					}
					// set access rights
					return set_access_right(user, pw);
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine("error: create_user: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens; with the five-character suffix the
		/// password is 37 characters long.
		/// </summary>
		private string create_password()
		{
			// guid with a suffix to pass password complexity rules
			return Guid.NewGuid().ToString("N") + "pW123";
		}

		/// <summary>
		/// Encrypts the password and then stores it together with the name; any exception is traced
		/// and false is returned, so nothing is left half written by this method.
		/// </summary>
		private bool save_user(string user, string pw)
		{
			Trace.WriteLine("MoveToExchangePage::save_user(" + user + ",********)", CATEGORY);

			try
			{
				// encrypt the password
				string encryptedPassword = EncDec.Encrypt(pw, passPhrase, saltValue, "SHA1", 2, initVector, 256);
				// set the value to the registry
				e2k7.hlp.SetMoveToExchangeUsernamePassword(user, encryptedPassword);
				return true;
			}
			catch(Exception e)
			{
				Trace.WriteLine("error: failed to save user: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Only sets the exchange bit on each id; no other bits change.
		/// </summary>
		private bool add_movetoexchange()
		{
			Trace.WriteLine("MoveToExchangePage::add_movetoexchange()", CATEGORY);

			try
			{
				add_flag("antispam1");
				add_flag("antispam2");
				add_flag("blacklist");
				add_flag("dnsbl");
				add_flag("mailware");
				add_flag("newsenders");
				add_flag("purbl");
				add_flag("spamscore");
				add_flag("spf");
				add_flag("surbl");

				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Each id is handled on its own: replace_flag catches its own errors, so one failing id
		/// does not stop the rest.
		/// </summary>
		private bool replace_movetoexchange()
		{
			Trace.WriteLine("MoveToExchangePage::replace_movetoexchange()", CATEGORY);

			try
			{
				replace_flag("antispam1");
				replace_flag("antispam2");
				replace_flag("blacklist");
				replace_flag("dnsbl");
				replace_flag("mailware");
				replace_flag("newsenders");
				replace_flag("purbl");
				replace_flag("spamscore");
				replace_flag("spf");
				replace_flag("surbl");

				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		private void add_flag(string id)
		{
			Trace.WriteLine("MoveToExchangePage::add_flag(" + id + ")", CATEGORY);

			try
			{
				int flag = e2k7.hlp.GetActionFlag(id);
				// Example: 0x201 becomes 0x205; a value that already has the bit stays the same.
				flag |= 0x04; // ACTION_EXCHANGE
				e2k7.hlp.SetActionFlag(id, flag);
			}
			catch(Exception e)
			{
				Trace.WriteLine("error: failed to add action flag for '" + id + "' : " + e.Message, CATEGORY);
			}
		}

		private void replace_flag(string id)
		{
			Trace.WriteLine("MoveToExchangePage::replace_flag(" + id + ")", CATEGORY);

			try
			{
				int flag = e2k7.hlp.GetActionFlag(id);
				// Example: 0x221 loses 0x20 and 0x200, giving 0x001, and then gains 0x04, giving
				// 0x005.
				flag &= ~0x00000020; // ACTION_FILE_BACKSCATTER
				flag &= ~0x00000200; // ACTION_DELETE
				flag |= 0x00000004; // ACTION_EXCHANGE
				e2k7.hlp.SetActionFlag(id, flag);
			}
			catch(Exception e)
			{
				Trace.WriteLine("error: failed to replace action flag for '" + id + "' : " + e.Message, CATEGORY);
			}
		}

		/// <summary>
		/// ModExch == 4 || &gt;= 5 is the same as ModExch &gt;= 4. On a clean install with ModExch
		/// below 4 nothing is done. A clean install changes the action flags only after an account
		/// has been created or verified. A failed verify cancels the step, but a failed create does
		/// not.
		/// </summary>
		private void MoveToExchangePage_WizardFinish(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Trace.WriteLine("MoveToExchangePage::MoveToExchangePage_WizardFinish()", CATEGORY);

			// clean install ?
			if(LocalWizardGlobalData.CleanInstall == true)
			{
				// clean install - exchange 2007 ?
				if(LocalWizardGlobalData.ModExch == 4 || LocalWizardGlobalData.ModExch >= 5)
				{
					// create user ?
					if(this.radioButtonCreateUser.Checked == true)
					{
						// create user
						string user;
						string domain;
						string pw;
						if(create_user(out user, out domain, out pw))
						{
							// The saved name is prefixed with Environment.UserDomainName, not with
							// the domain that create_user returned.
							user = System.Environment.UserDomainName + @"\" + user;

							// save (move to exchange) username / password
							save_user(user, pw);
	
							// action -> exchnage
							replace_movetoexchange();
						}
					}
					// use following user ?
					else if(this.radioButtonUseFollowingUser.Checked == true)
					{
						if(verify_user())
						{
							// save (move to exchange) username / password
							save_user(this.textBoxUser.Text, this.textBoxPassword.Text);
							// SetImpersonation repeats the checks and grants the rights, showing
							// its own messages; its outcome does not change the flow here.
							SetImpersonation();
							// action -> exchnage
							replace_movetoexchange();
						}
						else
						{
							e.Cancel = true;
						}
					}
				}
			}
			//upgrade
			else
			{
				// On upgrades with ModExch 4 or more, Cancel is set whatever happens, so the page
				// stays open after saving. If the user accepted a service restart, the wizard is
				// closed when that restart completes.
				if(LocalWizardGlobalData.ModExch == 4 || LocalWizardGlobalData.ModExch >= 5)
				{
					// create user ?
					if(this.radioButtonCreateUser.Checked == true)
					{
						// create user
						string user;
						string domain;
						string pw;
						if(create_user(out user, out domain, out pw))
						{
							user = System.Environment.UserDomainName + @"\" + user;

							// save (move to exchange) username / password
							save_user(user, pw);
						}
						e.Cancel = true;
						return;
					}
					// use following user ?
					else if(this.radioButtonUseFollowingUser.Checked == true)
					{
						if(verify_user())
						{
							// save (move to exchange) username / password
							save_user(this.textBoxUser.Text, this.textBoxPassword.Text);
							SetImpersonation();
						}						
						e.Cancel = true;
						return;
					}
				}
				else if(LocalWizardGlobalData.ModExch == 0 || LocalWizardGlobalData.ModExch == 2 || 
					LocalWizardGlobalData.ModExch == 3 || !IsLocalAD())
				{
					if(verify_user())
					{
						// save (move to exchange) username / password
						save_user(this.textBoxUser.Text, this.textBoxPassword.Text);
					}
					else
					{
						e.Cancel = true;
					}
				}
			}
		}

		/// <summary>
		/// Repeats the first three checks of verify_user, then requires the user to exist
		/// regardless of ModExch or AD location. It grants rights to the bare user name and reports
		/// success. On upgrades the message mentions services when the user accepted the restart.
		/// </summary>
		private void SetImpersonation() {
			Trace.WriteLine("MoveToExchangePage::buttonSetImpersonation_Click()", CATEGORY);

			string domain = "";
            string user = "";

			// 1. check the user name field is not empty
			if(this.textBoxUser.Text.Length == 0)
			{
				MessageBox.Show(resources.M2EUSEREMPTY, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

            // 2. check the password field is not empty
			if(this.textBoxPassword.Text.Length == 0)
			{
				MessageBox.Show(resources.M2EPASSWORDEMPTY, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

            // 3. check the username conforms to domain\username
            if(!validate_user_format(this.textBoxUser.Text, ref user, ref domain))
            {
                MessageBox.Show(resources.M2EINVALIDUSERDOMAINFORMAT, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

			// 4. check the user exists
			if(!user_exists(this.textBoxUser.Text))
			{
				MessageBox.Show(resources.M2EUSERDOESNOTEXIST, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			// 5. attempt the action
			bool result = set_access_right(user, this.textBoxPassword.Text);
			if(result == true)
			{
				// Still true here when a restart was accepted, because the worker's completion
				// handler cannot run on the UI thread until this handler returns.
				if(isRestartServices)
				{
					MessageBox.Show(resources.M2EPERMISSIONSUCCESS_SVC, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.None);
				}
				else
				{
					MessageBox.Show(resources.M2EPERMISSIONSUCCESS, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.None);
				}
			}
		}

		/// <summary>
		/// On upgrades the restart prompt appears whether or not granting rights succeeded; clean
		/// installs never prompt.
		/// </summary>
		private bool set_access_right(string user, string pw) {
			bool result = set_access_rightTask(user, pw);

			if(!LocalWizardGlobalData.CleanInstall)
			{
				DialogResult restart = MessageBox.Show(resources.RestartServices, resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
				
				if(restart == DialogResult.Yes)
				{
					LauchServicesRestart();
				}
			}
			return result;
		}

		/// <summary>
		/// Existing grants are looked up by fixed role assignment and scope names. An assignment
		/// whose user is empty or equals the fixed account name is removed without asking. An
		/// assignment for any other user is removed only after confirmation. If its user cannot be
		/// read, an error is shown and false is returned. Rights are then granted with
		/// Environment.UserDomainName and the given user.
		/// </summary>
		private bool set_access_rightTask(string user, string pw)
		{
			Trace.WriteLine("set_access_right(" + user + ",********)", CATEGORY);

			bool bManagementroleassignmentExists = LocalWizardGlobalData.pIE2kxBase.ManagementroleassignmentExists("LANDETRO_MRA_UMP");
			bool bManagementscopeExists = LocalWizardGlobalData.pIE2kxBase.ManagementscopeExists("LANDETRO_MA_UMP");

			Trace.WriteLine("ManagementroleassignmentExists: " + bManagementroleassignmentExists.ToString(), CATEGORY);
			Trace.WriteLine("ManagementscopeExists: " + bManagementscopeExists.ToString(), CATEGORY);

			if(bManagementroleassignmentExists == true)
			{
				string user_actual;

				// get the username from the role assignment
				if(LocalWizardGlobalData.pIE2kxBase.GetManagementroleassignmentUser("LANDETRO_MRA_UMP", out user_actual))
				{
					if(user_actual.Length == 0 || string.Compare(user_actual, GFIME_MOVEEXCH_USER, true) == 0)
					{
						// remove role
						if(LocalWizardGlobalData.pIE2kxBase.RemoveManagementroleassignment("LANDETRO_MRA_UMP") == false)
						{
							MessageBox.Show(string.Format(resources.M2EMRAFAILEDDELETE, "LANDETRO_MRA_UMP"), resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return false;
						}
						// The last argument is true only when the management scope does not exist
						// yet.
						if(LocalWizardGlobalData.pIE2kxBase.SetMailboxUserAccessRight(System.Environment.UserDomainName, user , !bManagementscopeExists ) == false)
						{
							MessageBox.Show(resources.M2EFAILEDSETTINGACCESS, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
							return false;
						}
						// success
						return true;
					}
					else
					{
						DialogResult result = MessageBox.Show(string.Format(resources.M2EMRACONFIRMDELETE, user_actual), resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
						if(result == DialogResult.Yes)
						{
							// remove role
							if(LocalWizardGlobalData.pIE2kxBase.RemoveManagementroleassignment("LANDETRO_MRA_UMP") == false)
							{
								MessageBox.Show(string.Format(resources.M2EMRAFAILEDDELETE, "LANDETRO_MRA_UMP"), resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return false;
							}
							if(LocalWizardGlobalData.pIE2kxBase.SetMailboxUserAccessRight(System.Environment.UserDomainName, user , !bManagementscopeExists ) == false)
							{
								MessageBox.Show(resources.M2EFAILEDSETTINGACCESS, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
								return false;
							}
							// success
							return true;
						}
						else
						{
							return false;
						}
					}
				}
				else
				{
					MessageBox.Show(string.Format(resources.M2EMRAEXISTS, "LANDETRO_MRA_UMP"), resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return false;
				}
			}
			// role == false;
			else
			{
				// With no existing assignment, rights are granted directly.
				if(LocalWizardGlobalData.pIE2kxBase.SetMailboxUserAccessRight(System.Environment.UserDomainName, user, !bManagementscopeExists) == false)
				{
					MessageBox.Show(resources.M2EFAILEDSETTINGACCESS, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Assumes the parent form is a WizardSheet; the cast throws otherwise. The click runs the
		/// sheet's normal Next handling for this page.
		/// </summary>
		private void ClickTheNextButton()
		{
			WizardSheet wizardSheet = (WizardSheet) this.ParentForm;
			wizardSheet.NextButton.PerformClick();
		}

		private void MoveToExchangePage_QueryCancel(object sender, CancelEventArgs e)
		{
			// No is the default button, so pressing Enter keeps the wizard open.
			if((System.Windows.Forms.DialogResult.Yes == MessageBox.Show(resources.WantToQuit, resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2)))
			{
				e.Cancel = false;
			}
			else
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Locks the page while services restart. RunWorkerAsync returns at once, so the caller
		/// goes on with isRestartServices already true.
		/// </summary>
		private void LauchServicesRestart()
		{	
			foreach(Control control in panel.Controls) 
			{			
				control.Enabled = false;
			}

			this.SetWizardButtons(WizardButtons.None);
			this.ParentForm.Cursor = Cursors.WaitCursor;
			
			backgroundWorker = new BackgroundWorker();

			backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
					
			isRestartServices = true;
			backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Runs on a worker thread, so it touches no controls.
		/// </summary>
		private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			ServiceHelper.RestartMEServices(CATEGORY);
		}

		/// <summary>
		/// Raised on the thread that started the worker, so it can update controls. It unlocks the
		/// page, resets the flag and closes the wizard.
		/// </summary>
		private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) 
		{
			foreach(Control control in panel.Controls) 
			{			
				control.Enabled = true;
			}

			this.SetWizardButtons(WizardButtons.Finish);
			this.ParentForm.Cursor = Cursors.Arrow;
	
			isRestartServices = false;
			
			this.GetWizard().Close();
		}

		/// <summary>
		/// Disposes designer components only when called from Dispose, not from a finalizer.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MoveToExchangePage));
            this.label1 = new System.Windows.Forms.Label();
            this.radioButtonUseFollowingUser = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.radioButtonCreateUser = new System.Windows.Forms.RadioButton();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.panel = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel);
            this.panel1.Controls.Add(this.linkLabel1);
            this.panel1.Controls.Add(this.label1);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // radioButtonUseFollowingUser
            // 
            resources.ApplyResources(this.radioButtonUseFollowingUser, "radioButtonUseFollowingUser");
            this.radioButtonUseFollowingUser.Name = "radioButtonUseFollowingUser";
            this.radioButtonUseFollowingUser.TabStop = true;
            this.radioButtonUseFollowingUser.UseVisualStyleBackColor = true;
            this.radioButtonUseFollowingUser.Click += new System.EventHandler(this.radioButtonUseFollowingUser_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // textBoxPassword
            // 
            resources.ApplyResources(this.textBoxPassword, "textBoxPassword");
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.UseSystemPasswordChar = true;
            this.textBoxPassword.TextChanged += new System.EventHandler(this.textBoxPassword_TextChanged);
            // 
            // radioButtonCreateUser
            // 
            resources.ApplyResources(this.radioButtonCreateUser, "radioButtonCreateUser");
            this.radioButtonCreateUser.Name = "radioButtonCreateUser";
            this.radioButtonCreateUser.TabStop = true;
            this.radioButtonCreateUser.UseVisualStyleBackColor = true;
            this.radioButtonCreateUser.Click += new System.EventHandler(this.radioButtonCreateUser_Click);
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // textBoxUser
            // 
            resources.ApplyResources(this.textBoxUser, "textBoxUser");
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.TextChanged += new System.EventHandler(this.textBoxUser_TextChanged);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.radioButtonCreateUser);
            this.panel.Controls.Add(this.radioButtonUseFollowingUser);
            this.panel.Controls.Add(this.label2);
            this.panel.Controls.Add(this.label3);
            this.panel.Controls.Add(this.textBoxPassword);
            this.panel.Controls.Add(this.textBoxUser);
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            // 
            // MoveToExchangePage
            // 
            this.Name = "MoveToExchangePage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.MoveToExchangePage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.MoveToExchangePage_WizardNext);
            this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.MoveToExchangePage_WizardFinish);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.MoveToExchangePage_QueryCancel);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);

        }

		#endregion
	}
}
