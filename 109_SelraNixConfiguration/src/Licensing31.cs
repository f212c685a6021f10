/*
 * Shows the current license state on a configuration tab and lets an administrator choose a new
 * key, either typed into a cookie or picked from a list fetched from the Unicorn service. InitPage
 * fills the labels from a LicensingPageObj, and SavePage writes the chosen key back into that
 * object. The login button runs ProcessLoginHandler as a page async task. That task authorizes
 * with the typed username and password, fetches the licenses, checks or upgrades each key and
 * fills the dropdown that SavePage later reads. Defining TRACE keeps the Trace.WriteLine call in
 * LOG compiled in, because Trace methods are conditional on that symbol.
 */
#define TRACE
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using System.Collections.Generic;
using System.Web.UI;
using MEC.Configuration.Base;
using MEC.UnicornLicSvc.Base;
using System.Diagnostics;
using System.Threading.Tasks;
using UnicornAuthorization;
using UnicornAuthorization.Exceptions;
using UnicornAuthorization.Providers;
using Unicorn.AccountsApi.Client.Models;

namespace SelraNix.Configuration
{
	/// <summary>
	/// InitPage and SavePage both cast their object argument to LicensingPageObj, so any other type
	/// throws InvalidCastException.
	/// </summary>
	public class Licensing31 : TabPage
	{
		protected Label PrefixContainer;
		protected Literal LBTitle;
		protected UpdatePanel UpdatePanel1;
		protected Label LBL_LicenseSyncStatus;
		protected Label LBL_LicenseCurrent;
		protected Label LBL_Desc1;
		protected Label LBL_Desc2;
		protected TextBox TXB_LANDETROUsername;
		protected Label LBL_Desc3;
		protected TextBox TXB_LANDETROPassword;
		protected Button BTNLogin;
		protected Label LBL_Desc4;
		protected DropDownList AvailableKeysDropDownList;
		protected Label LBL_LoginStatus;
		protected Literal LbLkInfo;
		protected Label lblEditionTitle;
		protected Label lblEdition;
		protected Label LBL_AntiSpamTitle;
		protected Label LBL_AntiSpamType;
		protected Label LBL_EmailSecurityTitle;
		protected Label LBL_EmailSecurityType;

		protected Literal LtMaintAgre;
		protected Label LBL_MaintenanceAgreement;

		protected Literal LtNoOfLicUser;
		protected Label LBL_LicUsers;

		protected Literal LtCurNoUser;
		protected Label LBL_UserCnt;


		protected System.Web.UI.HtmlControls.HtmlTable evalTable;
		protected Label LBL_EvalWindow;
		protected Label LBL_ExtendEval;
		protected Label LBL_Buy;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkEval;
		protected Image IMG_Eval;
		protected System.Web.UI.HtmlControls.HtmlAnchor lnkBuy;
		protected Image IBTN_BuyNow;
		protected Label SuffixContainer;
		protected System.Web.UI.HtmlControls.HtmlInputHidden showExpiry;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;


		/// <summary>
		/// Passed with CATEGORY to every UnicornLicSvcBase call in this class, so all Unicorn
		/// requests share one timeout value.
		/// </summary>
		private const int UNICORN_API_REQUEST_TIMOUT = 30000;
		/// <summary>
		/// Serves both as the trace category in LOG and as an argument to the UnicornLicSvcBase
		/// calls.
		/// </summary>
		private const string CATEGORY = "UnicornLicSvcUI";
		/// <summary>
		/// The DataTable in FillAvailableLicenseDropDown uses these two names as column names and
		/// also as the dropdown's DataValueField and DataTextField, so the two uses must stay
		/// identical.
		/// </summary>
		private const string LICENSE_VALUE_COL = "LICENSE_VALUE_COL";
		private const string LICENSE_TEXT_COL = "LICENSE_TEXT_COL";

		/// <summary>
		/// Kept in ViewState so it survives postbacks; it is null until InitPage has run once.
		/// </summary>
		public string HostPath
		{
			get
			{
				return (string)ViewState["path"];
			}
			set
			{
				ViewState["path"] = value;
			}
		}
		#region Page Load Event
		
		/// <summary>
		/// Rebuilds the header and footer container markup on every request, postbacks included.
		/// </summary>
		protected void Page_Load (object sender, System.EventArgs e)
		{
			this.PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, this.StringsProvider1.GetString("/Licensing_ascx.Title"), "~/Img/licensing.gif");
			this.SuffixContainer.Text = MasterClass.getLowContainerHeader();
		}
		#endregion
		#region Display
		/// <summary>
		/// The order matters: an invalid anti-spam status returns early, evaluation settings come
		/// next, then each engine's status, then the maintenance, user-count and edition labels.
		/// </summary>
		public override void InitPage (string tabid, object obj, bool  postback)
		{
			LicensingPageObj article = (LicensingPageObj) obj;
			// Lowercased, so later comparisons against this path do not depend on the case of the
			// request URL.
			HostPath = Request.FilePath.ToLower();
                        
			if(MEC.UnicornLicSvc.Base.UnicornLicSvcBase.isAutoSyncUnicorn())
			{
				LBL_LicenseSyncStatus.Text = StringsProvider1.GetString("/Licensing_ascx.UnicornLicencseSyncOn");
			}
			else
			{
				LBL_LicenseSyncStatus.Text = StringsProvider1.GetString("/Licensing_ascx.UnicornLicencseSyncOff");
			}
			
			LBL_LicenseCurrent.Text = article.LicenseKey;
			AvailableKeysDropDownList.Width = Unit.Percentage(100);

			// Only the anti-spam status is checked for Invalid. Returning here leaves the
			// evaluation table, the edition label and the links at their markup defaults.
			if (article.AntiSpamStatus == EngineLicenseStatus.Invalid)
			{
				LBL_AntiSpamType.Text = LBL_EmailSecurityType.Text = StringsProvider1.GetString("/Licensing_ascx.InvKey");
				LBL_MaintenanceAgreement.Text = "N/A";
				LBL_UserCnt.Text = "N/A";
				LBL_LicUsers.Text = "N/A";
				return;
			}

			// For a not-for-retail evaluation, the buy text is swapped and the buy image hidden as
			// well. The evaluation table appears only when nagware is requested.
			if (article.IsWholeProductEvaluation)
			{
				LBL_ExtendEval.Visible = false;
				IMG_Eval.Visible = false;
				LBL_Buy.Text = StringsProvider1.GetString("/licensing_ascx.Buy");

				if (article.IsNotForRetail)
				{
					LBL_ExtendEval.Visible = false;
					LBL_Buy.Text = StringsProvider1.GetString("/licensing_ascx.BuyNfr");
					IMG_Eval.Visible = false;
					IBTN_BuyNow.Visible = false;
				}

				if (article.IsShowNagware)
				{
					this.evalTable.Visible = true;
				}
				lnkBuy.HRef = article.BuyAddress;
				lnkEval.HRef = article.EvaluationAddress;
				LBL_MaintenanceAgreement.Text = "N/A";
			}

			// Any status other than the four handled here leaves the label text unchanged.
			if (article.AntiSpamStatus == EngineLicenseStatus.Evaluation)
			{
				// The localized format string receives the day count as {0} and the long date as
				// {1}, for example 30 and the evaluation end date.
				LBL_AntiSpamType.Text = string.Format(StringsProvider1.GetString("/Licensing_ascx.DayEvalutation"), article.AntiSpamEvaluationDays, article.AntiSpamEvalDate.ToLongDateString());
			}
			else if (article.AntiSpamStatus == EngineLicenseStatus.EvaluationExpired)
			{
				LBL_AntiSpamType.Text = StringsProvider1.GetString("/Licensing_ascx.EvalExpir");
			}
			else if (article.AntiSpamStatus == EngineLicenseStatus.Licensed)
			{
				LBL_AntiSpamType.Text = StringsProvider1.GetString("/Licensing_ascx.Licensed");
			}
			else if (article.AntiSpamStatus  == EngineLicenseStatus.NotLicensed)
			{
				LBL_AntiSpamType.Text = StringsProvider1.GetString("/Licensing_ascx.NotLicensed");
			}

			// Same mapping as the anti-spam label, driven by the email security status and its own
			// days and date.
			if (article.EmailSecurityStatus == EngineLicenseStatus.Evaluation)
			{
				LBL_EmailSecurityType.Text = string.Format(StringsProvider1.GetString("/Licensing_ascx.DayEvalutation"), article.EmailSecurityEvaluationDays, article.EmailSecurityEvalDate.ToLongDateString());
			}
			else if (article.EmailSecurityStatus == EngineLicenseStatus.EvaluationExpired)
			{
				LBL_EmailSecurityType.Text = StringsProvider1.GetString("/Licensing_ascx.EvalExpir");
			}
			else if (article.EmailSecurityStatus == EngineLicenseStatus.Licensed)
			{
				LBL_EmailSecurityType.Text = StringsProvider1.GetString("/Licensing_ascx.Licensed");
			}
			else if (article.EmailSecurityStatus == EngineLicenseStatus.NotLicensed)
			{
				LBL_EmailSecurityType.Text = StringsProvider1.GetString("/Licensing_ascx.NotLicensed");
			}

			// The chain always assigns the label, checked in order: an expired whole-product
			// evaluation, an active subscription with its expiry date, a pardoned subscription
			// with the date it expired, and otherwise the plain expired text.
			if (article.IsWholeProductEvaluation && (article.EmailSecurityStatus == EngineLicenseStatus.EvaluationExpired))
			{
				LBL_MaintenanceAgreement.Text = StringsProvider1.GetString("/Licensing_ascx.Expired");
			}
			else if (article.IsSubscribed)
			{
				LBL_MaintenanceAgreement.Text = StringsProvider1.GetString("/Licensing_ascx.Enabled") + StringsProvider1.GetString("/Licensing_ascx.Expires") + " " + article.SubscriptionExpiry.ToLongDateString();
			}
			else if (article.IsSubscriptionPardoned)
			{
				LBL_MaintenanceAgreement.Text = StringsProvider1.GetString("/Licensing_ascx.Expired") + StringsProvider1.GetString("/Licensing_ascx.ExpiredOn") + " " + article.SubscriptionExpiry.ToLongDateString();
			}
			else
			{
				LBL_MaintenanceAgreement.Text = StringsProvider1.GetString("/Licensing_ascx.Expired");
			}

			LBL_UserCnt.Text = article.NumberOfCurrentUsers.ToString();
			// A licensed user count of zero is shown as unlimited, not as 0.
			if (article.NumberOfLicensedUsers == 0)
			{
				LBL_LicUsers.Text = StringsProvider1.GetString("/Licensing_ascx.Unlimited");
			}
			else
			{
				LBL_LicUsers.Text = article.NumberOfLicensedUsers.ToString();
			}
			// Markup is appended to the label text, so with 120 current users the result reads
			// "120. " followed by the red exceeded message. The grace-period text is added only
			// once the grace period has expired.
			if (article.IsNumberOfUsersExceeded)
			{
				if (article.IsGracePeriodExpired)
				{
					LBL_UserCnt.Text = LBL_UserCnt.Text + ". <font color='red'>" + StringsProvider1.GetString("/Licensing_ascx.NoOfLcUsersExceeded") + StringsProvider1.GetString("/Licensing_ascx.GracePeriodExp") + "</font>";
				}
				else
				{
					LBL_UserCnt.Text = LBL_UserCnt.Text + ". <font color='red'>" + StringsProvider1.GetString("/Licensing_ascx.NoOfLcUsersExceeded") + "</font>";
				}
			}

			// The edition comes from the remoting helper rather than from the article. An edition
			// outside the three cases leaves lblEdition unchanged.
			LicenseType edition = MasterClass.GetRemotingHelperInstance().GetLicensePageInfo().LicenseType;
			switch (edition)
			{
				case LicenseType.AntiSpam:
					lblEdition.Text = StringsProvider1.GetString("/Licensing_ascx.AntiSpamEdition");
					break;
				case LicenseType.EmailSecurity:
					lblEdition.Text = StringsProvider1.GetString("/Licensing_ascx.EmailSecurityEdition");
					break;
				case LicenseType.ProductSuite:
					lblEdition.Text = StringsProvider1.GetString("/Licensing_ascx.UnifiedProtectionEdition");
					break;
			}
		}

		#endregion


		#region Save Page
		/// <summary>
		/// Chooses the key in priority order: the LicKey cookie when auto-sync is off, then the
		/// selected dropdown value, then the key InitPage showed in LBL_LicenseCurrent. The cast
		/// article is returned with only LicenseKey changed.
		/// </summary>
		public override object SavePage (object obj)
		{
			LicensingPageObj article = (LicensingPageObj) obj;

			
			HttpCookie cis = HttpContext.Current.Request.Cookies["LicKey"];
			// The cookie is ignored whenever auto-sync is on, even if it holds a value. Once read,
			// it is given an expiry of now.
			if (!MEC.UnicornLicSvc.Base.UnicornLicSvcBase.isAutoSyncUnicorn() && !string.IsNullOrEmpty(cis?.Value))
			{
				LOG("Manual key entered: " + cis.Value);
				article.LicenseKey = cis.Value;
				cis.Expires = DateTime.Now;
			}
			else if (!string.IsNullOrEmpty(AvailableKeysDropDownList?.SelectedItem?.Value))
			{
				LOG("Unicorn key entered: " + AvailableKeysDropDownList.SelectedItem.Value);
				article.LicenseKey = AvailableKeysDropDownList.SelectedItem.Value;
				AvailableKeysDropDownList.DataSource = null;
				AvailableKeysDropDownList.DataBind();
				AvailableKeysDropDownList.Enabled = false;
			}
			else
			{
				// LBL_LicenseCurrent.Text was set by InitPage, so the key stays the same when no
				// other source supplies one.
				LOG("No Key found, using existing: " + LBL_LicenseCurrent.Text);
				article.LicenseKey = LBL_LicenseCurrent.Text;
			}
			return article;
		}			
		#endregion

		/// <summary>
		/// Returns exactly the result of CreateOrReAuthorizeUnicornLicense and adds a log entry
		/// only on failure. Exceptions from the base call pass through to ProcessLoginHandler.
		/// </summary>
		private async Task<bool> CreateNewAuthorizeUnicornLicense(string username, string userpasswd, CustomerInformationProvider customerInformationProvider, AuthorizationClient authorizationClient)
		{
			bool authorized = await UnicornLicSvcBase.CreateOrReAuthorizeUnicornLicense(username, userpasswd, customerInformationProvider, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
			if (!authorized)
			{
				LOG("CreateNewAuthorizeUnicornLicense failed request.");
				return false;
			}
			return true;
		}

		#region Web Form Designer generated code
		/// <summary>

		/// Required method for Designer support - do not modify

		/// the contents of this method with the code editor.

		/// </summary>

		protected override void OnInit (System.EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.

			InitializeComponent();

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

		/// <summary>
		/// Registering the task and then calling ExecuteRegisteredAsyncTasks runs the login inside
		/// this click handler, so the dropdown and status label are set before the page renders.
		/// </summary>
		protected void BTNLogin_Click(object sender, EventArgs e)
		{
			var asyncTask = new PageAsyncTask(() => ProcessLoginHandler(sender, e));
			Page.RegisterAsyncTask(asyncTask);
			Page.ExecuteRegisteredAsyncTasks();
		}

		/// <summary>
		/// Every outcome ends in a login status message and no exception leaves this method.
		/// customerInformationProvider and authorizationClient are created once and shared by all
		/// later Unicorn calls in the same run.
		/// </summary>
		private async Task ProcessLoginHandler(object sender, EventArgs e)
		{
			CustomerInformationProvider customerInformationProvider = null;
			AuthorizationClient authorizationClient = null;

			try
			{
				// Clear any previous login status
				SetValidLANDETROCredentialsState();
				// A null textbox value stays null after the null-conditional Trim, which sends the
				// request into the empty-credentials branch.
				var username = TXB_LANDETROUsername.Text?.Trim();
				var userPasswd = TXB_LANDETROPassword.Text?.Trim();

				if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(userPasswd))
				{
					// Initialize the Unicorn API objects
					UnicornLicSvcBase.InitializeUnicornAPI(out customerInformationProvider, out authorizationClient, username);
					LOG("Initialized Unicorn API");

					// Create new authorized license
					var authorized = await CreateNewAuthorizeUnicornLicense(username, userPasswd, customerInformationProvider, authorizationClient);

					if (authorized)
					{
						LOG("Running authorize unicorn license task and getting available licenses");
						
						// Get available licenses and populate the dropdown
						var licenses = await UnicornLicSvcBase.GetAvailableLicenses(customerInformationProvider, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
						if (licenses != null)
						{
							LOG("License list retrieved." + licenses.Count + " license(s) found. Parsing...");
							List<string> licensesData = new List<string>();
							// Each key gets one tag, added to licensesData at the same index as
							// its license. A key that passes local validation gets an empty tag. A
							// key that fails but is verified and upgraded gets " - LU". A key that
							// cannot be used gets " - LNU". FillAvailableLicenseDropDown depends
							// on this one-to-one index match.
							foreach (License license in licenses)
							{
								bool addItem = true;
								bool addUpgradedKey = false;

								// First check whether the key is valid as it is
								var productKey = license.ProductKey;
								LOG("Validating " + productKey + "...");
								if (!MasterClass.GetRemotingHelperInstance().ValidateKey(productKey))
								{
									// Otherwise check whether the key can be upgraded, and upgrade it
									bool verified = await UnicornLicSvcBase.VerifyLicenseUpgrade(productKey, customerInformationProvider, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
									if (verified)
									{
										// An empty or null response means the upgrade gave no key,
										// so the license is tagged as not usable instead of being
										// dropped.
										var upgradedKeyResponse = await UnicornLicSvcBase.UpgradeFreeLicense(productKey, customerInformationProvider, authorizationClient, UNICORN_API_REQUEST_TIMOUT, CATEGORY);
										if (!string.IsNullOrEmpty(upgradedKeyResponse))
										{
											productKey = upgradedKeyResponse;
											addUpgradedKey = true;
										}
										else
										{
											addItem = false;
										}
									}
									else
									{
										addItem = false;
									}
								}
								
								// Writes the upgraded key back into the license object, so the
								// dropdown offers the new key as its value.
								license.ProductKey = productKey;

								// Tag keys that were upgraded or could not be used
								licensesData.Add(addItem ? (addUpgradedKey ? " - LU" : "") : " - LNU");
							}

							// Add and fill in the populated list for the user
							FillAvailableLicenseDropDown(licenses, licensesData);

							LOG("Successfully retrieved and parsed licenses");
							SetValidLANDETROCredentialsState();
						}
						else
						{
							// Authorization succeeded but no list of keys was returned
							LOG("Unicorn returned a null list of licenses.");
							SetInvalidLANDETROCredentialsState(StringsProvider1.GetString("/Licensing_ascx.error_FetchLicenseKey"));
						}
					}
					else
					{
						LOG("Username or password is incorrect");
						SetInvalidLANDETROCredentialsState(StringsProvider1.GetString("/Licensing_ascx.error_Generic"));
					}

				}
				else
				{
					LOG("Username or password is empty");
					SetInvalidLANDETROCredentialsState(StringsProvider1.GetString("/Licensing_ascx.error_Credentials"));
				}
			}
			catch (UnicornAuthorizationException ex)
			{
				LOG("A failure occurred while authenticating to LANDETRO Accounts: " + ex);
				SetInvalidLANDETROCredentialsState(StringsProvider1.GetString("/Licensing_ascx.error_Credentials"));
			}
			catch (UnicornRegistrationException ex)
			{
				LOG("An exception occurred while registering the product: " + ex);
				SetInvalidLANDETROCredentialsState(StringsProvider1.GetString("/Licensing_ascx.error_InvalidClientId"));
			}
			catch (UnicornLicSvcException ex)
			{
				LOG("A Unicorn exception occurred: " + ex);
				SetInvalidLANDETROCredentialsState(StringsProvider1.GetString("/Licensing_ascx.error_Generic"));
			}
			catch (Exception ex)
			{
				LOG("An exception occurred while authenticating the user and retrieving the licenses: " + ex);
				SetInvalidLANDETROCredentialsState(StringsProvider1.GetString("/Licensing_ascx.error_Generic"));
			}
		}

		private void SetValidLANDETROCredentialsState()
		{
			LBL_LoginStatus.Text = "";
		}

		private void SetInvalidLANDETROCredentialsState(string message)
		{
			LBL_LoginStatus.Text = message;
		}

		/// <summary>
		/// Enables the dropdown and builds one row per license, reading licensesData[i] for the
		/// tag, so both lists must have the same length. Example display text: "[KEY] [end date] -
		/// [Seats1 value] - LU".
		/// </summary>
		private void FillAvailableLicenseDropDown(List<License> licenses, List<string> licensesData)
		{
		    AvailableKeysDropDownList.Enabled = true;
			var data = new DataTable();
			data.Columns.Add(new DataColumn(LICENSE_TEXT_COL, typeof(string)));
			data.Columns.Add(new DataColumn(LICENSE_VALUE_COL, typeof(string)));
			var licenseCount = licenses.Count;
			for (int i = 0; i < licenseCount; i++)
			{
				var license = licenses[i];
				var productKey = license.ProductKey;
				var textValue = $"[{license.ProductKey}] [{license.LicenseEndDateString}] - [{license.Seats1}]{licensesData[i]}";
				var row = data.NewRow();
				// row[0] and row[1] follow the order in which the columns were added: text first,
				// then value.
				row[0] = textValue;
				row[1] = productKey;
				data.Rows.Add(row);
			}
			var dv = new DataView (data);
			AvailableKeysDropDownList.DataSource = dv;
			AvailableKeysDropDownList.DataTextField = LICENSE_TEXT_COL;
			AvailableKeysDropDownList.DataValueField = LICENSE_VALUE_COL;
			AvailableKeysDropDownList.DataBind();
		}

		/// <summary>
		/// Writes under CATEGORY so these messages can be filtered by category in trace output.
		/// </summary>
		private static void LOG(string msg)
		{
			System.Diagnostics.Trace.WriteLine(msg, CATEGORY);
		}
	}
}
