/*
 * Shows and edits a global whitelist of email addresses and domains as a configuration tab.
 * Entries are paged from a database that is opened under the remoting helper's product folder and
 * shown in a grid. InitPage loads the first page and the enabled flag, SavePage writes the flag
 * back, and the add, remove, search, import and paging handlers reload rows through Bind. The rows
 * on screen are kept in session under "tmpWhiteList" so that checked grid rows can be mapped back
 * to entries. The header check-all state is kept in view state under "whitelist_TopCheckBox".
 * Imports run through the remoting helper, and a timer polls their status until they end.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Configuration;
	using System.Data;
	using System.Drawing;
	using System.IO;
	using System.Web; //HttpContext
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;

	using SelraNix.Configuration;

	using MailEssentials.ControlLists;
	using MailEssentials.ControlLists.GWL;
	using MailEssentials.StringsProvider;

	using MEC.Configuration.Base;
	using MEC.Configuration.Base.ControlLists;

	using Telerik.Web.UI;
	
	/// <summary>
	/// The host calls InitPage and SavePage with an object that both methods cast to WhitelistObj.
	/// </summary>
	public class WhitelistGeneral : TabPage
	{
		#region Fields and constants

		/// <summary>
		/// Obtained lazily in Page_Load and Bind and cached on this instance; a new control
		/// instance is built for each request, so the cache lasts one request.
		/// </summary>
		private IRemotingHelper _remotingHelper;

		protected Label PrefixContainer;
		protected CheckBox chkWhitelistEnabled;
		protected Label lblWhitelistEntryHeader;
		protected Label lblEmailDomainTitle;
		protected TextBox txtDomain;
		protected Label lblEmailTypeTitle;
		protected DropDownList dllEmailType;
		protected Label lblDescTitle;
		protected TextBox txtDescription;
		protected Button btnAddDomain;
		protected Label lblAddError;
		protected Label LbWhiteListGeneralAdd;
		protected Label lblWhitelistHeader;
		protected Label lblSearch;
		protected TextBox txtSearch;
		protected Button btnSearch;
		protected Label LbWhiteListGeneralRemove;
		protected RadGrid grdRules;
		protected HtmlInputButton btnShowStats;
		protected Button btnRemove;
		protected Button btnExport;
		protected Label lbDescEmailUpload;
		protected FileUpload FuWhitelist;
		protected Label LbWhiteListGeneralImport;
		protected Button btnImport;
		protected Label LbImportNote;
		protected Label lbLegend;
		protected Label lblEmail;
		protected Label lblMIME;
		protected Label lblSMTP;
		protected Label lblSender;
		protected Label lblRecipient;
		protected Label SuffixContainer;
		protected MEStringsProvider StringsProvider1;
		/// <summary>
		/// Enabled only while an import is busy; each tick turns it off and re-enables it only if
		/// the import is still busy, so polling stops by itself.
		/// </summary>
		protected System.Web.UI.Timer TmrUploadStatus;
		/// <summary>
		/// Carries one-off script written by AddToScriptTag; it is emptied once an import is no
		/// longer busy, so the disabling script is not emitted again.
		/// </summary>
		protected Literal LtForJs;

		#endregion

		#region Event Handlers

		/// <summary>
		/// Runs on every request, postbacks included. It sets the headers, the localized dropdown
		/// texts, the client script and the ajax wiring, and checks import status on first load
		/// only. Any exception is logged and swallowed, so a failure partway leaves the later setup
		/// undone.
		/// </summary>
		private void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// Set the header images
				this.PrefixContainer.Text = MasterClass.getTopContainerHeader(
					this.Page,
					this.StringsProvider1.GetString("/WhitelistGeneral_ascx._ctl0:Header"),
					"~/Img/Whitelist.gif");

				this.SuffixContainer.Text = MasterClass.getLowContainerHeader();

				// set the local variables

				this.dllEmailType.Items.FindByValue("Check recipient").Text =
					this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllCheckRecipient");

				// These lookups match fixed English item values from the markup and replace only
				// the visible text. If an item is missing, FindByValue returns null and the
				// dereference jumps to the catch, which skips the rest of Page_Load.
				this.dllEmailType.Items.FindByValue("Check sender").Text =
					this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllCheckSender");

				this.dllEmailType.Items.FindByValue("Check MIME recipient only").Text =
					this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllMimeRecipient");

				this.dllEmailType.Items.FindByValue("Check MIME sender only").Text =
					this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllMimeSender");

				this.dllEmailType.Items.FindByValue("Check SMTP recipient only").Text =
					this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllSmtpRecipient");

				this.dllEmailType.Items.FindByValue("Check SMTP sender only").Text =
					this.StringsProvider1.GetString("/BlocklistGeneral_ascx._ctl0:dllSmtpSender");

				// setGeneralEnabled reads the enabled checkbox and, unless it is itself disabled,
				// passes its state to DisableControl, which toggles every entry, search, grid and
				// import control plus the two tables by id. validateDomain requires at least two
				// characters, starting and ending alphanumeric, with word characters, dots or
				// hyphens between: "a.com" passes, while "-a.com" and "a" fail.
				string s = "<script type=\"text/javascript\">" + @"
function setGeneralEnabled()
{
	var iswhitelistchk = document.getElementById(""" + this.chkWhitelistEnabled.ClientID + @"""); 
   if (!iswhitelistchk.disabled)DisableControl(iswhitelistchk.checked);
}
function DisableControl(iswhitelistchk)
{
	var txtDomain = document.getElementById(""" + this.txtDomain.ClientID + @"""); 
	var dllEmailType = document.getElementById(""" + this.dllEmailType.ClientID + @"""); 
	var txtDescription = document.getElementById(""" + this.txtDescription.ClientID + @"""); 
	var btnAddDomain = document.getElementById(""" + this.btnAddDomain.ClientID + @"""); 
	var txtSearch = document.getElementById(""" + this.txtSearch.ClientID + @"""); 
	var btnSearch = document.getElementById(""" + this.btnSearch.ClientID + @"""); 
	var btnRemove = document.getElementById(""" + this.btnRemove.ClientID + @"""); 
	var btnShowStats = document.getElementById(""" + this.btnShowStats.ClientID + @"""); 
	var grdRules = document.getElementById(""" + this.grdRules.ClientID + @"""); 
	var btnImport = document.getElementById(""" + this.btnImport.ClientID + @"""); 
	var fuUlpload = document.getElementById(""" + this.FuWhitelist.ClientID + @"""); 
	var btnExport = document.getElementById(""" + this.btnExport.ClientID + @"""); 
	var whitelistentrytbl = document.getElementById(""tblWhitelistEntry""); 
	var whitelisttbl = document.getElementById(""tblWhitelist""); 
   EnableDisableControl(btnExport, iswhitelistchk); 
   EnableDisableControl(fuUlpload, iswhitelistchk); 
   EnableDisableControl(btnImport, iswhitelistchk); 
   EnableDisableChildren(grdRules, iswhitelistchk); 
   EnableDisableControl(btnShowStats, iswhitelistchk); 
   EnableDisableControl(btnRemove, iswhitelistchk); 
   EnableDisableControl(btnSearch, iswhitelistchk); 
   EnableDisableControl(txtSearch, iswhitelistchk); 
   EnableDisableControl(btnAddDomain, iswhitelistchk); 
   EnableDisableControl(txtDescription, iswhitelistchk); 
   EnableDisableControl(dllEmailType, iswhitelistchk); 
   EnableDisableControl(txtDomain, iswhitelistchk); 
   EnableDisableControl(whitelistentrytbl, iswhitelistchk); 
   EnableDisableControl(whitelisttbl, iswhitelistchk); 
}
function validateDomain() 
{ 
	var domaintxt = document.getElementById(""" + this.txtDomain.ClientID + @"""); 
	var domainregex = /^[A-Za-z0-9][\w\.-]*[0-9A-Za-z]$/; 
	if (domainregex.test(domaintxt.value)==true)
	{
		return true;
	}
	else
	{
		alert('" + this.StringsProvider1.GetString("domainInvalid") + @"');
		return false;
	}
}" +
@"function CheckUpload(elem) {
    var validExtensions = new Array();
    validExtensions[0] = 'xml';
    validExtensions[1] = 'txt';
    var isValid = checkFileExtensionFromArray(elem, validExtensions);
    if (isValid) {
        if (elem.id == '" + this.FuWhitelist.ClientID + @"') {
            var importbtn = document.getElementById('" + this.btnImport.ClientID + @"');
        }
    }
    return isValid;
}
</script>";

				// Registered under this type and the key "script"; a second registration with the
				// same type and key in one page is ignored.
				this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "script", s);

				// Searched for by exact ID from the page root because the manager sits outside
				// this control; if it is absent, the null result throws when its ID is read, and
				// the catch ends setup.
				RadAjaxManager radAjaxManager = (RadAjaxManager)FindControlManually(this.Page, "radAjaxManager");
				// The header checkbox lives inside the grid's header item, so a recursive search
				// is needed.
				CheckBox chkHeader = (CheckBox)this.FindControlManually(grdRules, "chkHeader");

				// Each updated control is built with an empty second argument, so no loading panel
				// is named for these refreshes.
				AjaxUpdatedControl updateControl = new AjaxUpdatedControl(this.grdRules.ID, "");
				AjaxUpdatedControl addDomainNameError = new AjaxUpdatedControl(this.lblAddError.ID, "");
				AjaxUpdatedControl txtForDomain = new AjaxUpdatedControl(this.txtDomain.ID, "");
				AjaxUpdatedControl txtForDescription = new AjaxUpdatedControl(this.txtDescription.ID, "");
				AjaxUpdatedControl statusAdd = new AjaxUpdatedControl(this.LbWhiteListGeneralAdd.ID, "");
				AjaxUpdatedControl statusRemove = new AjaxUpdatedControl(this.LbWhiteListGeneralRemove.ID, "");
				AjaxUpdatedControl statusImport = new AjaxUpdatedControl(this.LbWhiteListGeneralImport.ID, "");
				AjaxUpdatedControl jsLabelUpdate = new AjaxUpdatedControl(this.LtForJs.ID, "");

				// Each AjaxSetting names a control that starts an ajax request, and its
				// UpdatedControls lists what that request refreshes. The header checkbox, the grid
				// and the manager refresh the grid. The add button also refreshes the error label,
				// both text boxes and its status label.
				AjaxSetting cutomAjaxSettingcheckBox = new AjaxSetting(chkHeader.ID);
				AjaxSetting cutomAjaxSetting = new AjaxSetting(this.grdRules.ID);
				AjaxSetting customAjaxSettingManager = new AjaxSetting(radAjaxManager.ID);

				AjaxSetting customAjaxSettingbtnAddDomain = new AjaxSetting(this.btnAddDomain.ID);
				AjaxSetting customAjaxSettingbtnRemove = new AjaxSetting(this.btnRemove.ID);
				AjaxSetting customAjaxSettingbtnSearch = new AjaxSetting(this.btnSearch.ID);
				AjaxSetting customAjaxSettingtmrStatus = new AjaxSetting(this.TmrUploadStatus.ID);

				cutomAjaxSettingcheckBox.UpdatedControls.Add(updateControl);
				cutomAjaxSetting.UpdatedControls.Add(updateControl);
				customAjaxSettingManager.UpdatedControls.Add(updateControl);
				customAjaxSettingbtnAddDomain.UpdatedControls.Add(updateControl);
				customAjaxSettingbtnAddDomain.UpdatedControls.Add(addDomainNameError);
				customAjaxSettingbtnAddDomain.UpdatedControls.Add(txtForDomain);
				customAjaxSettingbtnAddDomain.UpdatedControls.Add(txtForDescription);
				customAjaxSettingbtnAddDomain.UpdatedControls.Add(statusAdd);
				// Remove refreshes the grid and its status label, search refreshes only the grid,
				// and the timer refreshes the import label and the script literal so polling can
				// update the message and re-enable controls.
				customAjaxSettingbtnRemove.UpdatedControls.Add(updateControl);
				customAjaxSettingbtnRemove.UpdatedControls.Add(statusRemove);
				customAjaxSettingbtnSearch.UpdatedControls.Add(updateControl);
				customAjaxSettingtmrStatus.UpdatedControls.Add(statusImport);
				customAjaxSettingtmrStatus.UpdatedControls.Add(jsLabelUpdate);

				// Settings are not kept between requests, so they are added again on every load,
				// postbacks included.
				radAjaxManager.AjaxSettings.Add(cutomAjaxSettingcheckBox);
				radAjaxManager.AjaxSettings.Add(cutomAjaxSetting);
				radAjaxManager.AjaxSettings.Add(customAjaxSettingManager);
				radAjaxManager.AjaxSettings.Add(customAjaxSettingbtnAddDomain);
				radAjaxManager.AjaxSettings.Add(customAjaxSettingbtnRemove);
				radAjaxManager.AjaxSettings.Add(customAjaxSettingbtnSearch);
				radAjaxManager.AjaxSettings.Add(customAjaxSettingtmrStatus);

				// Label text persists in view state, so these are cleared on each request to show
				// only the current action's message.
				this.LbWhiteListGeneralImport.ForeColor = Color.Red;
				this.lblAddError.Text = "";
				this.LbWhiteListGeneralImport.Text = "";
				this.LbWhiteListGeneralRemove.Text = "";

				// Import status is checked here only on first load; on postbacks the timer tick
				// reports progress instead.
				if (!this.IsPostBack)
				{
					if (this._remotingHelper == null)
					{
						this._remotingHelper = MasterClass.GetRemotingHelperInstance();
					}

					ImportStatusObj statusObj = this._remotingHelper.GetImportStatus(ItemInProgress.WhiteList);
					// Off by default; only the Busy case turns it back on.
					this.TmrUploadStatus.Enabled = false;
					switch (statusObj.CurrentStatus)
					{
						// Server controls are disabled and DisableControl(false) is queued in the
						// literal, which also disables client-only elements such as the file input
						// and the two tables.
						case ImportStatus.Busy:
							this.grdRules.Enabled = false;
							this.btnAddDomain.Enabled = false;
							this.btnExport.Enabled = false;
							this.btnImport.Enabled = false;
							this.btnSearch.Enabled = false;
							this.txtDomain.Enabled = false;
							this.btnRemove.Enabled = false;
							this.TmrUploadStatus.Enabled = true;

							this.AddToScriptTag("DisableControl(false);");
							MasterClass.LogDebug("tmp.NumberOflines: " + statusObj.NumberOflines);
							MasterClass.LogDebug("tmp.ProcessedItems: " + statusObj.ProcessedItems);
							this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("importBackground");

							break;
						case ImportStatus.Error:
							this.LbWhiteListGeneralImport.Text = string.Format(
								this.StringsProvider1.GetString("ImportFailed"),
								statusObj.ProcessedItems);
							this.LtForJs.Text = string.Empty;

							break;
						case ImportStatus.Done:
							this.LbWhiteListGeneralImport.Text = this.LbWhiteListGeneralImport.Text = string.Format(
								this.StringsProvider1.GetString("importedXItems"),
								statusObj.ProcessedItems);
							this.LtForJs.Text = string.Empty;

							break;

						// The "import" query value is put there by the timer's redirect. It is
						// HTML-encoded because it comes from the request and is written into a
						// label.
						case ImportStatus.NoImport:
							if (this.Request.QueryString["import"] != null)
							{
								this.LbWhiteListGeneralImport.Text = string.Format(
									this.StringsProvider1.GetString("LastImportComplete"),
									HttpUtility.HtmlEncode(this.Request.QueryString["import"]));
							}
							this.LtForJs.Text = string.Empty;

							break;
					}
				}
			}
			catch (Exception ex)
			{
				MasterClass.LogError("WhitelistGeneral Page Load" + ex);
			}
		}

		/// <summary>
		/// Initializes the page with properties from the main configuration.
		/// </summary>
		public override void InitPage(string tabid, object obj, bool postback)
		{
			// SQL Server Compact refuses to run under ASP.NET unless this app-domain flag is set.
			// The flag is per app domain, so once set here it also covers later Bind calls in the
			// same domain.
			AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

			try
			{
				// A non-WhitelistObj argument throws here; the catch logs it and leaves the
				// checkbox and grid unset.
				WhitelistObj widgetObject = (WhitelistObj)obj;
				this.chkWhitelistEnabled.Checked = widgetObject.IsGeneralWhitelistEnabled;

				CGWL_DBHandler whiteListCeDb = new CDBFactory(SetupType.WebApp).GetGlobalWhitelistDB();
				string dbPath = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, "Data\\");
				this.TmrUploadStatus.Enabled = false;
				whiteListCeDb.Init(dbPath);
				int totalRows = 0;
				// The page argument is one-based and the filter is empty. totalRows receives the
				// total match count, not the page size: with PageSize 10 and totalRows 35,
				// VirtualItemCount makes the pager show 4 pages while only 10 rows are loaded.
				List<WhitelistBlocklistDomainObj> list = WrapGlobalWhitelist(whiteListCeDb.GetGlobalWhitelist(string.Empty, 1, this.grdRules.PageSize, out totalRows));

				this.grdRules.VirtualItemCount = totalRows;
				this.grdRules.DataSource = list;
				// Stored in session before binding so that BtnRemoveClick can match checked rows
				// to these objects.
				this.SetCurrentPage(list);

				this.grdRules.DataBind();
			}
			catch (Exception ex)
			{
				MasterClass.LogError("WhitelistGeneral InitPage " + ex);
			}
		}

        /// <summary>
        /// Saves the tab settings to the specified object.
        /// </summary>
        public override object SavePage(object obj)
        {
            // Copies only the enabled flag into the object and returns that same object.
            WhitelistObj widgetObject = (WhitelistObj)obj;
            widgetObject.IsGeneralWhitelistEnabled = this.chkWhitelistEnabled.Checked;

			// Clearing the check-all state means the next bind starts with no rows pre-checked.
			if (this.ViewState["whitelist_TopCheckBox"] != null)
			{
				this.ViewState.Remove("whitelist_TopCheckBox");
			}

            return obj;
        }

		/// <summary>
		/// Runs once per grid item. Data rows get the check-all state and a type image, and header
		/// items get their checkbox state and localized column texts.
		/// </summary>
		protected void GrdRulesItemDataBound(object sender, GridItemEventArgs e)
		{
			try
			{
				if (e.Item.GetType() != typeof(Telerik.Web.UI.GridHeaderItem))
				{
					// The as-cast lets footer, pager and other non-data, non-header items fall
					// through untouched.
					GridDataItem item = e.Item as GridDataItem;
					if (item != null)
					{
						CheckBox cbIsEnabled = (CheckBox)this.FindControl(item, "chkIsEnabled");

						// Only a stored true is pushed onto the row checkbox; a stored false
						// leaves the checkbox as it was bound.
						if (this.ViewState["whitelist_TopCheckBox"] != null && (bool)this.ViewState["whitelist_TopCheckBox"])
						{
							cbIsEnabled.Checked = (bool)this.ViewState["whitelist_TopCheckBox"];
						}

						// Load image into email type column
						item["EmailType"].Controls.Add(ListGeneralHelper.GetImage(item["EmailType"].Text, e.Item.RowIndex));
					}
				}
				else
				{
					// Keeps the header checkbox in step with the rows whenever a check-all state
					// is stored.
					if (this.ViewState["whitelist_TopCheckBox"] != null)
					{
						//The header checkbox must be refreshed so that its state is the same as the other checkboxes
						CheckBox headerCheckBox = (CheckBox)this.FindControl(e.Item, "chkHeader");
						headerCheckBox.Checked = (bool)this.ViewState["whitelist_TopCheckBox"];
					}

					//The Email or Description Headers are reset (after sorting the list a suffix is present in the header text)
					GridHeaderItem header = (GridHeaderItem)e.Item;
					header["Email"].Text = this.StringsProvider1.GetString(
						"/BlocklistGeneral_ascx._ctl0:BlocklistGridEmailHeader");

					header["Description"].Text = this.StringsProvider1.GetString(
						"/BlocklistGeneral_ascx._ctl0:BlocklistGridDescriptionHeader");
				}

				// With no stored state, the header checkbox is forced off, so a fresh bind never
				// shows it checked.
				if (this.ViewState["whitelist_TopCheckBox"] == null && e.Item.GetType() == typeof(GridHeaderItem))
				{
					CheckBox headerCheckBox = (CheckBox)this.FindControl(e.Item, "chkHeader");
					headerCheckBox.Checked = false;

					//The Email or Description Headers are reset (after sorting the list a suffix is present in the header text)
					GridHeaderItem header = (GridHeaderItem)e.Item;
					header["Email"].Text = this.StringsProvider1.GetString(
						"/BlocklistGeneral_ascx._ctl0:BlocklistGridEmailHeader");
				}
			}
			catch (Exception ex)
			{
				MasterClass.LogError("whitelist grdRules_ItemDataBound: " + ex);
			}
		}

		/// <summary>
		/// Checked rows are matched back to the session page by the Email cell text and the
		/// EmailType cell text, compared with EmailType.ToString(). If the session copy is gone,
		/// GetCurrentPage returns an empty list, nothing matches, and "noItemsSelected" is shown
		/// even with rows checked.
		/// </summary>
		protected void BtnRemoveClick(object sender, EventArgs e)
		{
			try
			{
				var removeDomains = new List<WhitelistBlocklistDomainObj>();
				var list = this.GetCurrentPage();

				foreach (GridDataItem item in this.grdRules.Items)
				{
					CheckBox cbSelected = (CheckBox)this.FindControl(item, "chkIsEnabled");
					if (cbSelected != null)
					{
						if (cbSelected.Checked)
						{
							MasterClass.LogDebug("Removing: " + item["Email"].Text);

							string domain = item["Email"].Text;
							string emailType = item["EmailType"].Text;
							// FindIndex returns the first match, so entries sharing both email and
							// type are resolved to one object.
							int idx = list.FindIndex(wbD => wbD.Email == domain && wbD.EmailType.ToString() == emailType);

							if(idx >= 0)
								removeDomains.Add(list[idx]);
						}
					}
				}

				if (removeDomains.Count > 0)
				{
                    EmailListUtility emailListUtility = new EmailListUtility();
					emailListUtility.RemoveEmailOrDomainFromList(removeDomains, true);
					this.LbWhiteListGeneralRemove.Text = this.StringsProvider1.GetString("allItemsRemovedFromDB");
				}
				else
				{
					this.LbWhiteListGeneralRemove.Text = this.StringsProvider1.GetString("noItemsSelected");
				}
			}
			catch (Exception ex)
			{
				MasterClass.LogDebug("Error: btnRemove_Click: " + ex);
				this.LbWhiteListGeneralRemove.Text = this.StringsProvider1.GetString("unknownError");
			}

            // Runs after success or failure and returns the grid to the first page.
            this.Bind(0);
		}

		/// <summary>
		/// Bind reads the search box itself, so searching only needs to rebind from page 0.
		/// </summary>
		protected void BtnSearchClick(object sender, EventArgs e)
		{
			try
			{
                this.Bind(0);
			}
			catch (Exception ex)
			{
				MasterClass.LogError("WhitelistGeneral BtnSearchClick: " + ex);
			}
		}

		/// <summary>
		/// Start btn_upload_import_OnClick
		/// fired HTML event when the file has been transported completely.
		/// It reads the uploaded file and passes it on for import to the database
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Arguments related to the event.</param>
		protected void BtnImportClick(object sender, EventArgs e)
		{
			// Clean up the import result string
			if (MasterClass.GetRemotingHelperInstance().GetImportStatus(ItemInProgress.WhiteList).CurrentStatus == ImportStatus.Busy)
			{
				// Returns before the upload is read and without rebinding, so the grid is left as
				// it was.
				this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("importAlreadyInProgress");
				return;
			}

			try
			{
				if (this.FuWhitelist.HasFile)
				{
					// The lowercased file name must end in "txt" or "xml", so "list.TXT" and
					// "data.xml" are both accepted.
					if (this.FuWhitelist.FileName.ToLowerInvariant().EndsWith("txt") || this.FuWhitelist.FileName.ToLowerInvariant().EndsWith("xml"))
					{
						// Rewinds the posted stream in case it has been read before, so the copy
						// starts at the first byte.
						this.FuWhitelist.PostedFile.InputStream.Position = 0;

						using (var fsInput = new MemoryStream())
						{
							// Copies in 16 KB chunks into memory, so the whole file can be passed
							// as one byte array.
							byte[] bytes = new byte[16 * 1024];
							int bytesRead;

							while ((bytesRead = this.FuWhitelist.PostedFile.InputStream.Read(bytes, 0, bytes.Length)) > 0)
							{
								fsInput.Write(bytes, 0, bytesRead);
							}

							fsInput.Position = 0;

							// A name cannot end in both suffixes, so after the size check exactly
							// one of the two tests sets the extension.
							string fileExtension = string.Empty;
							if (this.FuWhitelist.FileName.ToLowerInvariant().EndsWith("txt"))
							{
								fileExtension = "txt";
							}

							if (this.FuWhitelist.FileName.ToLowerInvariant().EndsWith("xml"))
							{
								fileExtension = "xml";
							}

							// The helper takes the bytes and the extension, and the import's
							// progress is then read through GetImportStatus.
							MasterClass.GetRemotingHelperInstance().ImportWhiteList(fsInput.ToArray(), fileExtension);
						}

						// Starts polling so that TmrUploadStatus_Tick reports progress and the
						// final count.
						this.TmrUploadStatus.Enabled = true;
					}
					else
					{
						this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("fileTypeNotSupported");
					}
				}
				else
				{
					this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("/AttachmentCheckingAdd1_ascx.NoFile");
				}
			}
			catch (Exception ex)
			{
				MasterClass.LogDebug("Error: whitelistGeneral BtnImportClick " + ex);
				this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("unknownError");
			}

            this.Bind(0);
		}

		/// <summary>
		/// Replaces the literal's text rather than appending to it, so only the last call's script
		/// reaches the page.
		/// </summary>
		private void AddToScriptTag(string text)
		{
			this.LtForJs.Text = "<script type=\"text/javascript\">" + text + "</script>";
		}

		/// <summary>
		/// Store a valid domain name to the database
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Arguments related to the event.</param>
		protected void BtnAddDomainClick(object sender, EventArgs e)
		{
			try
			{
				this.lblAddError.Text = "";
				this.LbWhiteListGeneralAdd.Text = "";

				// Whitelist entry fields
				this.txtDomain.Text = this.txtDomain.Text.Trim();

				string whitelistValue = this.txtDomain.Text;

				// Null is treated as empty before trimming, so an empty description passes
				// validation.
				string theDescription = (this.txtDescription.Text ?? string.Empty).Trim();

                EmailType emailType = EmailListUtility.ParseEmailType(this.dllEmailType.SelectedValue);

				// The description is checked before the address. On failure, the inputs are kept
				// and the current page is rebound.
				if (!IsValidWhitelistDescription(theDescription))
				{
					this.lblAddError.Text = "Description contains invalid characters.";
					this.Bind(this.grdRules.CurrentPageIndex);
					return;
				}

				try
				{
                    EmailListUtility listUtility = new EmailListUtility();

					whitelistValue = whitelistValue.Trim();

					// Check 'wildcard email address' (*@*.*) sanity
					if (whitelistValue.StartsWith("*@*"))
					{
						if (!whitelistValue.StartsWith("*@*.") || whitelistValue.Length <= 4)
						{
							string msg = string.Format("Invalid White List entry {0} .", whitelistValue);
							throw new EmailOrDomainInvalidException(msg);
                        }
					}

					listUtility.AddEmailOrDomainToList(whitelistValue, theDescription, emailType, true);
				}
				catch (EmailOrDomainInvalidException eodie)
				{
					MasterClass.LogError(eodie.Message);
					this.lblAddError.Text = this.StringsProvider1.GetString("domainInvalid");
                    this.Bind(this.grdRules.CurrentPageIndex);

					return;
				}
				catch (EmailNotLocalDomainException enlde)
				{
					MasterClass.LogError(enlde.Message);
					this.lblAddError.Text = this.StringsProvider1.GetString("/Pwlbl_EmailNotLocalDomain");
					this.Bind(this.grdRules.CurrentPageIndex);

					return;
				}
				catch (Exception ex)
				{
					MasterClass.LogError(ex.Message);
					this.lblAddError.Text = this.StringsProvider1.GetString("unknownError");
					this.Bind(this.grdRules.CurrentPageIndex);

					return;
				}

				// Runs only after a successful add. It clears the inputs and selects the
				// dropdown's second item.
				this.LbWhiteListGeneralAdd.Text = this.StringsProvider1.GetString("savedToDatabase");
				this.txtDescription.Text = "";
				this.txtDomain.Text = "";
				this.dllEmailType.SelectedIndex = 1;

				this.Bind(this.grdRules.CurrentPageIndex);
			}
			catch (Exception ex)
			{
				// Only logs; no message is set and the grid is not rebound.
				MasterClass.LogError("BtnAddDomainClick : " + ex);
			}
		}

		/// <summary>
		/// Check that there are no tags in the description that could cause script or markup to be
		/// injected, since end users are able to input their own description.
		/// </summary>
		private static bool IsValidWhitelistDescription(string description)
		{
			// Only '<' and '>' are rejected: "a<b" fails, and an empty string passes.
			return description.IndexOf('<') < 0 && description.IndexOf('>') < 0;
		}

		#endregion

		#region Events

		/// <summary>
		/// Opens WhitelistExport.aspx in a fixed 800 by 600 window. The script is registered
		/// through ScriptManager, so it also runs after an ajax partial postback, and the final
		/// true wraps it in script tags.
		/// </summary>
		protected void btnShowStats_Click(object sender, EventArgs e)
		{
			string url = "WhitelistExport.aspx";
			string script = "window.open('" + url + "', '_blank', 'scrollbars=no,menubar=no,height=600,width=800,resizable=no,toolbar=no,location=no,status=no' );";
			ScriptManager.RegisterStartupScript(this, typeof(string), "OPEN_WINDOW", script, true);
		}

		/// <summary>
		/// Header texts are set by column position, so reordering the grid's columns in markup
		/// changes which headers receive these strings.
		/// </summary>
		protected void grdRules_DataBound(object sender, EventArgs e)
		{
			grdRules.MasterTableView.Columns[2].HeaderText = this.StringsProvider1.GetString(
					"/BlocklistGeneral_ascx._ctl0:BlocklistGridEmailHeader");

			grdRules.MasterTableView.Columns[3].HeaderText = this.StringsProvider1.GetString(
				"/BlocklistGeneral_ascx._ctl0:BlocklistGridDescriptionHeader");
		}

		#endregion

		#region Methods

		/// <summary>
		/// Takes a zero-based grid page index and asks the database for page + 1, since the query
		/// is one-based. It applies the search text and any stored check-all state, stores the rows
		/// in session, and rebinds.
		/// </summary>
		private void Bind(int page)
		{
			this.grdRules.CurrentPageIndex = page;
			if (this._remotingHelper == null)
			{
				this._remotingHelper = MasterClass.GetRemotingHelperInstance();
			}

			int totalRows = 0;
			CGWL_DBHandler whiteListCeDb = new CDBFactory(SetupType.WebApp).GetGlobalWhitelistDB();
			// The product folder is read from a fresh helper call even when _remotingHelper is
			// cached.
			string dbPath = Path.Combine(MasterClass.GetRemotingHelperInstance().MEProductFolder, "Data\\");

			whiteListCeDb.Init(dbPath);
			List<WhitelistBlocklistDomainObj> list = WrapGlobalWhitelist(whiteListCeDb.GetGlobalWhitelist(this.txtSearch.Text, page + 1, this.grdRules.PageSize, out totalRows));

			// Applies the stored check-all value to every loaded row, so the page being bound
			// keeps the header's state.
			if (this.ViewState["whitelist_TopCheckBox"] != null)
			{
				for (int x = 0; x < list.Count; x++)
				{
					list[x].IsSelected = (bool)this.ViewState["whitelist_TopCheckBox"];
				}
			}

			this.SetCurrentPage(list);
			this.grdRules.VirtualItemCount = totalRows;
			this.grdRules.DataSource = list;
			this.grdRules.DataBind();
		}

		/// <summary>
		/// Handles the header checkbox. It stores the new state, marks every row in the session
		/// page, and rebinds from that list without querying the database.
		/// </summary>
		protected void ToggleSelectedState(object sender, EventArgs e)
		{
			CheckBox headerCheckBox = (sender as CheckBox);
			this.ViewState["whitelist_TopCheckBox"] = headerCheckBox.Checked;

			List<WhitelistBlocklistDomainObj> list = this.GetCurrentPage();
			for (int i = 0; i < list.Count; i++)
			{
				list[i].IsSelected = headerCheckBox.Checked;
			}

			this.SetCurrentPage(list);
			this.grdRules.DataSource = list;
			this.grdRules.DataBind();
		}
		
		/// <summary>
		/// First tries the container's own naming-scope lookup, then searches children depth-first,
		/// returning the first match or null. This reaches controls nested in grid cells that one
		/// FindControl call would miss.
		/// </summary>
		private Control FindControl(Control control, string controlName) 
		{
			Control retCtrl = control.FindControl(controlName);
			if (retCtrl == null)
			{
				foreach (Control i in control.Controls)
				{
					retCtrl = FindControl(i, controlName);
					if (retCtrl != null)
					{
						break;
					}
				}
			}

			return retCtrl;
		}

		/// <summary>
		/// Compares raw IDs, ignoring naming containers. Direct children are scanned first and then
		/// each child's subtree in order, so a shallower match under an earlier child wins; null
		/// comes back if nothing matches.
		/// </summary>
		private Control FindControlManually(Control parentControl, string controlID)
		{
			Control retCtrl = null;

			foreach (Control child in parentControl.Controls)
			{
				if (child.ID == controlID)
				{
					retCtrl = child;
					break;
				}
			}

			if (retCtrl == null)
			{
				foreach (Control child in parentControl.Controls)
				{
					retCtrl = FindControlManually(child, controlID);
					if (retCtrl != null)
					{
						break;
					}
				}
			}

			return retCtrl;
		}

        /// <summary>
        /// Converts database rows into grid objects in the same order, with IsSelected false and
        /// the numeric Type cast to EmailType.
        /// </summary>
        private List<WhitelistBlocklistDomainObj> WrapGlobalWhitelist(List<GlobalWhitelist> globalWhitelist)
        {
            List<WhitelistBlocklistDomainObj> list = new List<WhitelistBlocklistDomainObj>();
            foreach (GlobalWhitelist wl in globalWhitelist)
            {
                WhitelistBlocklistDomainObj newWl = new WhitelistBlocklistDomainObj();
                newWl.Description = wl.Description;
                newWl.Email = wl.Email;
                newWl.Id = wl.Id;
                newWl.IsSelected = false;
                newWl.EmailType = (EmailType)wl.Type;

                list.Add(newWl);
            }

            return list;
        }

		/// <summary>
		/// NewPageIndex is zero-based, which matches what Bind expects.
		/// </summary>
		protected void GrdRulesPageIndexChanged(Object sender, Telerik.Web.UI.GridPageChangedEventArgs e)
		{
            this.Bind(e.NewPageIndex);
		}

        /// <summary>
        /// Store current page list in Session
        /// </summary>
        /// <param name="list"></param>
        private void SetCurrentPage(List<WhitelistBlocklistDomainObj> list)
        {
            // Holds only the last bound page, and it is shared by every page of the same user
            // session that uses this key.
            Session["tmpWhiteList"] = list;
        }

        /// <summary>
        /// Stored current page list from Session
        /// </summary>
        /// <returns></returns>
        private List<WhitelistBlocklistDomainObj> GetCurrentPage()
        {
            // Returns an empty list when nothing is stored, for example after the session expires.
            if (Session["tmpWhiteList"] != null)
            {
                return (List<WhitelistBlocklistDomainObj>)Session["tmpWhiteList"];
            }
            else
            {
                return new List<WhitelistBlocklistDomainObj>();
            }
        }

		#endregion

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			// After base init, the strings provider is taken through its ISupportInitialize
			// begin/end pair.
			base.OnInit(e);
			((ISupportInitialize)this.StringsProvider1).BeginInit();
			((ISupportInitialize)this.StringsProvider1).EndInit();
		}
		#endregion

		/// <summary>
		/// Polls the helper for the import state, updates the label, and re-arms the timer only
		/// while the import is busy.
		/// </summary>
		protected void TmrUploadStatus_Tick(object sender, EventArgs e)
		{
			ImportStatusObj statusObj;
			try
			{
				statusObj = MasterClass.GetRemotingHelperInstance().GetImportStatus(ItemInProgress.WhiteList);
			}
			catch (Exception ex)
			{
				MasterClass.LogError(" getting import status: " + ex);
				// If the status call fails, a new status object is used so that the switch still
				// runs.
				statusObj = new ImportStatusObj();
			}
			
			this.TmrUploadStatus.Enabled = false;
			switch (statusObj.CurrentStatus)
			{
				case ImportStatus.Busy:
					this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("importBackground");
					this.TmrUploadStatus.Enabled = true;
					break;
				case ImportStatus.Error:
					this.LbWhiteListGeneralImport.Text = string.Format(
						this.StringsProvider1.GetString("ImportFailed"),
						statusObj.ProcessedItems);
					break;
				case ImportStatus.Done:
					// Without an "import" parameter, it is appended: "/Config.aspx?tab=3" becomes
					// "/Config.aspx?tab=3&import=120". Otherwise the whole query is replaced, so
					// "/Config.aspx?tab=3&import=5" becomes "/Config.aspx?import=120". The
					// redirected request is a first load, so Page_Load reports the result.
					if (this.Request.QueryString["import"] == null)
					{
						this.Response.Redirect(this.Request.RawUrl + (this.Request.RawUrl.Contains("?") ? "&" : "?") + "import=" + statusObj.ProcessedItems);
					}
					else
					{
						this.Response.Redirect(
							this.Request.RawUrl.Remove(this.Request.RawUrl.IndexOf("?")) + "?import=" + statusObj.ProcessedItems);
					}
					break;
				case ImportStatus.FileNotSupported:
					this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("fileTypeNotSupported");
					break;
				case ImportStatus.FileNotFound:
					this.LbWhiteListGeneralImport.Text = this.StringsProvider1.GetString("ImportFileNotFound");
					break;
				// Other states leave the label unchanged and the timer off.
				default:
					break;
			}
		}
    }
}
