/*
 * Runs a two-stage report through the reporting service. It first lists users for a date range,
 * then lists the message details for the user picked in that list, and it can export those details
 * to a file. Each search is sent with a new Guid kept in ViewState, and an AJAX timer polls the
 * service with that Guid until the status is DONE or FAILED. The finished result is cached in
 * Session under a prefix plus the Guid, so grid commands rebind from Session without searching
 * again. The user search must finish before a row can be picked, and the details search must have
 * run before export or any detail-grid command, because both read the cached details by searchId.
 */
using System.Data.OleDb;
namespace MEC.Reporting.UI
{
	using System;
	using System.Data;
	using MEC.Reporting.Base;
	using System.Diagnostics;
	using System.Threading;
	using System.Text;
	using MEC.Configuration.Base;
	using IReporting = MEC.Reporting.Base.IReporting;
	using System.IO;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	public class UserCommunicationReport : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Telerik.Web.UI.RadStyleSheetManager RadStyleSheetManager1;
		protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
		protected Telerik.Web.UI.RadCodeBlock RadCodeBlock2;
		protected System.Web.UI.WebControls.Label expiry_label;
		protected Telerik.Web.UI.RadTabStrip rtb1;
		protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
		protected Telerik.Web.UI.RadPageView RadPageView1;
		protected System.Web.UI.WebControls.Literal PrefixContainer;
		protected System.Web.UI.WebControls.Label lbSpecifySearchDateRange;
		protected System.Web.UI.WebControls.Label LbFilterDesc;
		protected System.Web.UI.WebControls.Label LbStartDate;
		protected System.Web.UI.WebControls.Label LbToDate;
		protected Telerik.Web.UI.RadDatePicker TxtStartDate;
		protected Telerik.Web.UI.RadDatePicker TxtEndDate;
		protected System.Web.UI.WebControls.Button btnUpdateFilter;
		protected System.Web.UI.HtmlControls.HtmlImage ImgReportLoader;
		protected Telerik.Web.UI.RadGrid RgUserCommunication;
		protected System.Web.UI.WebControls.Label LbUsageDesc;
		protected System.Web.UI.WebControls.Literal lbSelectedEmailAddress;
		protected System.Web.UI.HtmlControls.HtmlGenericControl popInsideLoader;
		protected Telerik.Web.UI.RadGrid RgDetails;
		protected System.Web.UI.WebControls.Label LbExportUcrDesc;
		protected System.Web.UI.WebControls.DropDownList DdlExportFileType;
		protected System.Web.UI.WebControls.Button BtnExport;
		protected System.Web.UI.WebControls.Button BtnClosePopUp;
		protected System.Web.UI.WebControls.Label lbError;
		protected System.Web.UI.WebControls.Literal SuffixContainer;
		/// <summary>
		/// Posts back on each interval while enabled; tmrUserSearch_Tick polls the user search and
		/// turns the timer off on DONE or FAILED.
		/// </summary>
		protected System.Web.UI.Timer tmrUserSearch;
		/// <summary>
		/// Enabled by a row selection; tmrDetailsSearch_Tick polls the details search and turns the
		/// timer off on DONE or FAILED.
		/// </summary>
		protected System.Web.UI.Timer tmrDetailsSearch;
		/// <summary>
		/// Reset to "-1" whenever a new user list arrives; its value is passed as the third format
		/// argument of the export "apply more filter" message.
		/// </summary>
		protected System.Web.UI.WebControls.HiddenField HfIndex;
		protected System.Web.UI.WebControls.HiddenField HfFirstSearchDone;
		/// <summary>
		/// Localized text source for headers, messages and filter descriptions; it is initialised
		/// in OnInit before any lookup.
		/// </summary>
		protected MailEssentials.StringsProvider.MEStringsProvider stringsProvider;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected System.Web.UI.WebControls.Literal LtExportJs;
		
		#region Override Events

		/// <summary>
		/// The culture is set before base.OnInit raises Init, so later lifecycle stages and the
		/// stringsProvider lookups in Page_Load run under the selected language.
		/// </summary>
		protected override void OnInit(System.EventArgs e)
		{
			stringsProvider.BeginInit(); 
			stringsProvider.EndInit();

			this.SetLanguage();
			base.OnInit(e);
		}

		#endregion

		#region SetLanguage
		/// <summary>
		/// Read the selected language from the application object and
		/// sets the current culture accordingly.
		/// </summary>
		private void SetLanguage()
		{
			if(Application["InsLang"] != null)
			{
				string selectedLanguage = Application["InsLang"].ToString();

				// "en" in any letter case keeps the thread's existing culture; passing false to
				// CultureInfo ignores the machine's user overrides for that culture.
				if(selectedLanguage.ToLower() != "en")
				{
					System.Globalization.CultureInfo objCulture = new System.Globalization.CultureInfo(selectedLanguage,false);
			
					Thread.CurrentThread.CurrentCulture = objCulture;
					Thread.CurrentThread.CurrentUICulture = objCulture;

				}
			}
		}
		#endregion

		#region Page_Load
		protected void Page_Load(object sender, System.EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page,stringsProvider.GetString("/UserCommunicationReport_aspx.UserCommunicationReportTitle"), "~/Img/reportSearch.gif" );
			SuffixContainer.Text = MasterClass.getLowContainerHeader();
            
			// Runs on every request, postbacks included, so the centralization banner is rebuilt
			// each time.
			CentralizationObj cm =MasterClass.GetRemotingHelperInstance().GetCentralizationSettings();
			// The banner appears only when this server is a reporting client and the remote
			// connection is alive; the link opens this report on the central host URL in a new
			// window.
			if(cm.ReportingSettings.Status == CentralizationStatus.Client && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
			{
				string message  = String.Format("<a href='{0}/pages/default.aspx?page=ReportSite/usercommunicationreport.aspx' target='_blank' style='color:black'>{0}</a>", cm.ReportingSettings.HostURL);
				expiry_label.Text = MasterClass.GetInfoBubbleStart()+ String.Format(stringsProvider.GetString("/UserCommunicationReport_aspx.CentralizedReportingMessage"), message)+ MasterClass.GetBubbleEnd() + "<br/>";
				expiry_label.Visible = true;
			}

			
			// Work done on first load only: the previous user list is dropped from Session, the
			// reportingDbChanged flag is cleared, the dates get defaults, and column headers are
			// localized.
			if(!IsPostBack)
			{
				if(Session["tmpUcrUsers"] != null)
				{
					Session.Remove("tmpUcrUsers");
				}
				
				try
				{
					// The flag is cast to bool, so a non-bool value throws; the catch only traces
					// the error and the rest of the first-load setup still runs.
					if(Application["reportingDbChanged"] != null && (bool)Application["reportingDbChanged"])
					{
						Application.Remove("reportingDbChanged");
					}
				}
				catch(Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Error: changing report db UserCommunicationReport.aspx: "+ex, "Reporting");
				}

				// The default window runs from five days before now up to now; StartDate and
				// EndDate use the same fallbacks.
				TxtStartDate.SelectedDate = DateTime.Now.AddDays(-5);
				TxtEndDate.SelectedDate = DateTime.Now;
			
				//bottom tabstrip
				((Telerik.Web.UI.ControlItem)(rtb1.Tabs.FindTabByValue("tbSearchEmail"))).Text = stringsProvider.GetString("/UserCommunicationReport_aspx.Tab");
		
				// Localization starts at column index 1 in both grids, so column 0 keeps the
				// header given in markup.
				RgUserCommunication.Columns[1].HeaderText = stringsProvider.GetString("/UserCommunicationReport_aspx.RgCol0");
				RgUserCommunication.Columns[2].HeaderText = stringsProvider.GetString("/UserCommunicationReport_aspx.RgCol1");

				RgDetails.Columns[1].HeaderText = stringsProvider.GetString("/UserCommunicationReport_aspx.RgDetailsDate");
				RgDetails.Columns[2].HeaderText = stringsProvider.GetString("/UserCommunicationReport_aspx.RgDetailsSender");
				RgDetails.Columns[3].HeaderText = stringsProvider.GetString("/UserCommunicationReport_aspx.RgDetailsReceiver");
				RgDetails.Columns[4].HeaderText = stringsProvider.GetString("/UserCommunicationReport_aspx.RgDetailsSubject");
                RgDetails.Columns[5].HeaderText = stringsProvider.GetString("/UserCommunicationReport_aspx.RgDetailsSize");
   
				// Shown while the detail grid is empty. BtnClosePopUpClick restores this text so
				// the next popup opens with the same wording.
				RgDetails.MasterTableView.NoMasterRecordsText = stringsProvider.GetString("/UserCommunicationReport_aspx.EnumeratingResults");

				TxtStartDate.DatePopupButton.ToolTip = stringsProvider.GetString("RadDateTimePicker.DatePopupButton.ToolTip");
				TxtEndDate.DatePopupButton.ToolTip = stringsProvider.GetString("RadDateTimePicker.DatePopupButton.ToolTip");

			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Used only to format messages. It falls back to five days before now when the picker is
		/// empty or reading it throws, so it never throws itself.
		/// </summary>
		private DateTime StartDate
		{
			get
			{
				DateTime dt;
				try
				{
					if(TxtStartDate.SelectedDate != null)
					{
						dt = (DateTime) TxtStartDate.SelectedDate;
					}
					else
					{
						dt = DateTime.Now.AddDays(-5);
					}
				}
				catch(Exception)
				{
					dt = DateTime.Now.AddDays(-5);
				}

				return dt;
			}
		}

		/// <summary>
		/// Same as StartDate, but the fallback is the current time.
		/// </summary>
		private DateTime EndDate
		{
			get
			{
				DateTime dt;
				try
				{
					if(TxtEndDate.SelectedDate != null)
					{
						dt = (DateTime) TxtEndDate.SelectedDate;
					}
					else
					{
						dt = DateTime.Now;
					}
				}
				catch(Exception)
				{
					dt = DateTime.Now;
				}
				return dt;
			}
		}

		/// <summary>
		/// Selected user address, kept in ViewState so it survives the postbacks between picking a
		/// row and exporting. The getter calls ToString on the stored value, so reading it before a
		/// row was selected throws.
		/// </summary>
		public string User
		{
			get
			{
				return ViewState["user"].ToString();
			}
			set
			{
				ViewState["user"] = value;
			}
		}
		#endregion

		#region Panel events

		#region UserSearch
		/// <summary>
		/// Resets the details popup for the next user. It empties the grid, shows the inner loader
		/// again, deselects the user row, and removes every column filter and the combined filter
		/// expression.
		/// </summary>
		protected void BtnClosePopUpClick(object sender, System.EventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Closing Popup and clearing details","Reporting");
			// A new dsDefault has an empty MECES_Processed table, so binding it clears the old
			// user's rows.
			RgDetails.DataSource = new dsDefault().MECES_Processed;
			RgDetails.DataBind();
			// tmrDetailsSearch_Tick hides this loader once the next details result arrives.
			popInsideLoader.Visible = true;
		
			//Deselect the selected row
			RgUserCommunication.SelectedItems[0].Selected = false;
							
			//clear filters 
			RgDetails.MasterTableView.Columns[0].CurrentFilterFunction = Telerik.Web.UI.GridKnownFunction.NoFilter;
			RgDetails.MasterTableView.Columns[0].CurrentFilterValue = "";
			RgDetails.MasterTableView.Columns[1].CurrentFilterFunction = Telerik.Web.UI.GridKnownFunction.NoFilter;
			RgDetails.MasterTableView.Columns[1].CurrentFilterValue = "";
			RgDetails.MasterTableView.Columns[2].CurrentFilterFunction = Telerik.Web.UI.GridKnownFunction.NoFilter;
			RgDetails.MasterTableView.Columns[2].CurrentFilterValue = "";
			RgDetails.MasterTableView.Columns[3].CurrentFilterFunction = Telerik.Web.UI.GridKnownFunction.NoFilter;
			RgDetails.MasterTableView.Columns[3].CurrentFilterValue = "";
			RgDetails.MasterTableView.Columns[4].CurrentFilterFunction = Telerik.Web.UI.GridKnownFunction.NoFilter;
			RgDetails.MasterTableView.Columns[4].CurrentFilterValue = "";
			RgDetails.MasterTableView.Columns[5].CurrentFilterFunction = Telerik.Web.UI.GridKnownFunction.NoFilter;
			RgDetails.MasterTableView.Columns[5].CurrentFilterValue = "";

			// Clearing each column's function does not clear the grid's combined expression.
			// BtnExportClick reads filters only when this expression is non-empty, so both must be
			// reset.
			RgDetails.MasterTableView.FilterExpression = "";

			RgDetails.MasterTableView.NoMasterRecordsText = stringsProvider.GetString("/UserCommunicationReport_aspx.EnumeratingResults");
		}

		/// <summary>
		/// Starts a new user-list search. It validates the dates, drops cached results of the
		/// previous search, makes a new reportId, submits the job and starts the polling timer.
		/// Exceptions are traced and the timer stays off.
		/// </summary>
		protected void BtnUpdateFilterClick(object sender, System.EventArgs e)
		{
			try
			{
				lbError.Text = "";
				ViewState["SearchError"] = "";
				if(TxtStartDate.SelectedDate == null  || TxtEndDate.SelectedDate == null)
				{
					lbError.Text = stringsProvider.GetString("/ReportList_aspx.FormatException");
					ViewState["SearchError"] = "1";
				}
				// With lifted comparison, a null on either side gives false, so this returns only
				// for a real inverted range. A start after the end sets SearchError to "2" and
				// submits nothing.
				if(TxtStartDate.SelectedDate > TxtEndDate.SelectedDate)
				{
					lbError.Text= stringsProvider.GetString("/UserCommunicationReport_aspx.DateError");
					ViewState["SearchError"] = "2";
					return;
				}
				
				if(Session["tmpUcrUsers"] != null)
				{
					Session.Remove("tmpUcrUsers");
				}

				// The old cache key is built from the reportId about to be replaced, so it must be
				// removed before the new Guid overwrites it.
				if(ViewState["reportId"] != null)
				{
					Session.Remove("UsersReport" + ViewState["reportId"]);
				}

				// This Guid identifies the job at the service and is part of the Session key under
				// which the result is cached.
				Guid rId = Guid.NewGuid();
				ViewState["reportId"] = rId;

				IReporting rm = RemotingHelper.GetReportManagerInstant();

				UsersProperties us = new UsersProperties();
				us.UsersParams = new UsersParams();
				us.UsersParams.StartDate = (DateTime)TxtStartDate.SelectedDate;
				us.UsersParams.EndDate = (DateTime)TxtEndDate.SelectedDate;

				us.UsersStatus = new UsersStatus(rId);

				rm.SubmitUsersRetrieval(us);

				// Polling runs from here until tmrUserSearch_Tick sees DONE or FAILED.
				tmrUserSearch.Enabled = true;
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: BtnUpdateFilterClick - "+ex, "Reporting");
			}
		}

		//check if finished
		protected void tmrUserSearch_Tick(object sender, System.EventArgs e)
		{
			// Any progress other than DONE or FAILED falls to the default case, so the timer stays
			// on and the next tick polls again with the same reportId.
			ImgReportLoader.Style["display"] =  "" ;
			System.Diagnostics.Trace.WriteLine("Checking if user search is done...", "Reporting");

			Guid rId = (Guid)ViewState["reportId"];						
			UsersStatus status = RemotingHelper.GetReportManagerInstant().GetUsersStatus(rId);
							
			switch(status.Progress)
			{
				case PROGRESS.DONE:
					System.Diagnostics.Trace.WriteLine("User search is done!", "Reporting");
					DataSet ds = status.Users;
					// Cached so RgUserCommunication_ItemCommand can rebind pages and sorts without
					// querying the service again.
					Session["UsersReport" + rId] = ds;
					RgUserCommunication.DataSource = ds;
					HfIndex.Value = "-1";
					// The usage hint is shown only when the first table has at least one user row.
					if(ds.Tables[0].Rows.Count > 0)
					{
						LbUsageDesc.Visible = true;
					}
					else
					{
						LbUsageDesc.Visible = false;
					}
					RgUserCommunication.DataBind();

				
					tmrUserSearch.Enabled = false;
					ImgReportLoader.Style["display"] =  "none" ;

					break;
				case PROGRESS.FAILED:
					System.Diagnostics.Trace.WriteLine("User search failed!", "Reporting");
					lbError.Text = stringsProvider.GetString("/UserCommunicationReport_aspx.FailedReport");
					tmrUserSearch.Enabled = false;
					ImgReportLoader.Style["display"] =  "none" ;
					break;
				default:
					break;
			}
			System.Diagnostics.Trace.WriteLine("Checking if user search is done...ok", "Reporting");
		}

		#endregion
		#region User Search select index changed, launches details search
		/// <summary>
		/// Starts the details search for the selected user row. The row's "Emails" data key is a
		/// message count: 9999 starts a search, while 10000 or more only shows a message asking for
		/// narrower dates. The loader is hidden at the end in every case; the timer tick shows it
		/// again while polling.
		/// </summary>
		protected void RgUserCommunicationSelectedIndexChanged(object sender, System.EventArgs e)
		{
			lbError.Text = "";
			ImgReportLoader.Style["display"] =  "" ;
			try
			{
				Telerik.Web.UI.DataKey keys = (Telerik.Web.UI.DataKey)(((Telerik.Web.UI.RadGrid)sender).SelectedValues);
				Int32 count = Convert.ToInt32(keys["Emails"]);
				lbError.Text = string.Empty;

				
				if (count < 10000)
				{
					// The previous details cache is removed before searchId is replaced, because
					// its key depends on that old Guid.
					if(ViewState["searchId"] != null)
					{
						Session.Remove("DetailReport" + ViewState["searchId"]);
					}
					Guid sId =Guid.NewGuid();
					ViewState["searchId"]= sId;

					IReporting rm = RemotingHelper.GetReportManagerInstant();

					SearchProperties sp = new SearchProperties();
					sp.SearchParams = new SearchParams();
					sp.SearchParams.StartDate = (DateTime)TxtStartDate.SelectedDate;
					sp.SearchParams.EndDate = (DateTime)TxtEndDate.SelectedDate;
					// The chained assignment stores the selected row's key both in User
					// (ViewState) and as the search's sender address; export later writes User
					// into the report header.
					sp.SearchParams.FromEmail = User = ((Telerik.Web.UI.RadGrid)sender).SelectedValue.ToString();
					sp.SearchStatus = new SearchStatus(sId);

					rm.SubmitSearch(sp);

					tmrDetailsSearch.Enabled = true;
				}
				else
				{
					// The third format argument is empty here, while BtnExportClick passes
					// HfIndex.Value in the same message.
					lbError.Text= String.Format(stringsProvider.GetString("/UserCommunicationReport_aspx.ApplyMoreFilter"), StartDate.ToShortDateString(), EndDate.ToShortDateString(), string.Empty);
				}
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("error: in RgUserCommunicationSelectedIndexChanged with: "+ex, "Reporting");
			}

			ImgReportLoader.Style["display"] =  "none" ;

		}
		#endregion

		#region  Details search ready to view
		//check if done
		protected void tmrDetailsSearch_Tick(object sender, System.EventArgs e)
		{
			// On DONE the dsDefault is cached under "DetailReport" plus searchId, where export and
			// RgDetails_ItemCommand read it. The grid is bound and the timer and both loaders are
			// stopped; on FAILED only the error is shown. An exception is traced and leaves the
			// timer state unchanged.
			try
			{
				ImgReportLoader.Style["display"] =  ""	;
				System.Diagnostics.Trace.WriteLine("Checking if detail search is done...", "Reporting");

				Guid sId = (Guid)ViewState["searchId"];
				SearchStatus status = RemotingHelper.GetReportManagerInstant().GetSearchStatus(sId);
							
				switch(status.Progress)
				{
					case PROGRESS.DONE:
						System.Diagnostics.Trace.WriteLine("Detail search is done!", "Reporting");
						dsDefault ds = status.Report;
						Session["DetailReport" + sId] = ds;
						RgDetails.DataSource = ds.MECES_Processed;

						RgDetails.DataBind();
					
						tmrDetailsSearch.Enabled = false;
						ImgReportLoader.Style["display"] =  "none" ;
						popInsideLoader.Visible = false;
						
						break;

					case PROGRESS.FAILED:
						System.Diagnostics.Trace.WriteLine("Detail search failed!", "Reporting");
						lbError.Text = stringsProvider.GetString("/UserCommunicationReport_aspx.FailedReport");
							
						tmrDetailsSearch.Enabled = false;
						ImgReportLoader.Style["display"] =  "none" ;
						popInsideLoader.Visible = false;
						
						break;

					default:
						break;
				}
				System.Diagnostics.Trace.WriteLine("Checking if detail search is done...ok", "Reporting");
			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: tmrDetailsSearch_Tick - "+ex, "Reporting");
			}
		}
		#endregion

		#region Export Method
		/// <summary>
		/// Exports the cached details with the grid's current filters and sort. It rebuilds them
		/// into a DataTable.Select filter and sort over the cached rows. It copies the matches into
		/// a new dataset, adds a header row describing the filters, and submits the export. On
		/// success it redirects to the download page.
		/// </summary>
		protected void BtnExportClick(object sender, System.EventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("RgDetails.MasterTableView.PageCount:" + RgDetails.MasterTableView.PageCount, "Reporting");
				// A result spanning more than 625 grid pages is refused before any work is done.
				if (RgDetails.MasterTableView.PageCount > 625)
				{
					lbError.Text = String.Format(stringsProvider.GetString("/UserCommunicationReport_aspx.ApplyMoreFilter"), StartDate.ToShortDateString(),EndDate.ToShortDateString(), HfIndex.Value);
					return;
				}

				// Items holds only the rows of the current grid page, so an empty current page
				// stops the export.
				if(RgDetails.MasterTableView.Items.Count == 0)
				{
					lbError.Text= stringsProvider.GetString("/UserCommunicationReport_aspx.NothingToExport");
					return;
				}

				string extension = DdlExportFileType.SelectedValue;
				// The extension must be non-empty, listed in the dropdown, free of invalid
				// file-name characters and without "..", so only a plain listed extension reaches
				// the file name.
				if(string.IsNullOrEmpty(extension)
					|| DdlExportFileType.Items.FindByValue(extension) == null
					|| extension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
					|| extension.Contains(".."))
				{
					lbError.Text = stringsProvider.GetString("/UserCommunicationReport_aspx.lbExportError");
					System.Diagnostics.Trace.WriteLine("Export file type not recognised", "Reporting");
					return;
				}
					
				#region Removing Old Files
				Random rnd2 = new Random();
				// Random.Next(2000) gives 0 to 1999, so a name looks like "137ucr1802.<ext>".
				string filename = rnd2.Next(2000) + "ucr" + rnd2.Next(2000) + "." + extension;

				// Cleaning runs on a thread-pool task that is not awaited, so the export goes on
				// at once; the new file name is passed in with the folder.
				Task.Factory.StartNew(() => Clean.CleanFolder(Server.MapPath("export\\"), filename));
				#endregion
				string strFile = Path.Combine(Server.MapPath("export\\"), filename);
				// These defaults go into the header row unless a matching active column filter
				// replaces them.
				string DirectionOrSubjectOrEmailMask  = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterAll");
				string SenderFilterDesc = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterNotSpecified");
				string RecipientFilterDesc = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterNotSpecified");
				string SubjectFilterDesc = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterNotSpecified");

				List<UserCommunicationReportFilter> ucrfList = new List<UserCommunicationReportFilter>();
				// Only columns 0 (direction), 2 (sender), 3 (receiver) and 4 (subject) are turned
				// into export filters; filters on columns 1 and 5 are not.
				if(RgDetails.MasterTableView.FilterExpression.Length > 0)
				{
					StringBuilder sb = new StringBuilder();
					if(RgDetails.MasterTableView.Columns[0].CurrentFilterFunction != Telerik.Web.UI.GridKnownFunction.NoFilter)
					{
						UserCommunicationReportFilter ucrf = new UserCommunicationReportFilter();
						ucrf.ColumnName ="direction";
						sb.Append(RgDetails.MasterTableView.Columns[0].CurrentFilterValue);
						ucrf.FilterValue =  DirectionOrSubjectOrEmailMask = sb.ToString();
						sb.Clear();
						// The raw direction values "Received" and "Sent" are swapped for localized
						// labels in the description; other values stay as typed.
						if(DirectionOrSubjectOrEmailMask == "Received")
						{
							DirectionOrSubjectOrEmailMask = stringsProvider.GetString("/UserCommunicationReport_aspx.ReceivedFilter");
						}
						else if(DirectionOrSubjectOrEmailMask == "Sent")
						{
							DirectionOrSubjectOrEmailMask = stringsProvider.GetString("/UserCommunicationReport_aspx.SentFilter");
						}
						// Appending an enum writes its name, so the direction filter's Expression
						// is always "Contains", whatever function the grid used.
						sb.Append(Telerik.Web.UI.GridKnownFunction.Contains);
						string expression = sb.ToString(); 
						ucrf.Expression = expression;
						sb.Clear();
						ucrfList.Add(ucrf);
					}
					if(RgDetails.MasterTableView.Columns[2].CurrentFilterFunction != Telerik.Web.UI.GridKnownFunction.NoFilter)
					{
						UserCommunicationReportFilter ucrf = new UserCommunicationReportFilter();
						ucrf.ColumnName ="SenderEmail";
						sb.Append(RgDetails.MasterTableView.Columns[2].CurrentFilterValue);
						ucrf.FilterValue =  sb.ToString();
						sb.Clear();
						sb.Append(RgDetails.MasterTableView.Columns[2].CurrentFilterFunction);
						ucrf.Expression = sb.ToString();
						sb.Clear();
						SenderFilterDesc =  GetFilterString(ucrf);
						ucrfList.Add(ucrf);
					}
					if(RgDetails.MasterTableView.Columns[3].CurrentFilterFunction != Telerik.Web.UI.GridKnownFunction.NoFilter)
					{
						UserCommunicationReportFilter ucrf = new UserCommunicationReportFilter();
						ucrf.ColumnName ="ReceiverEmail";
						sb.Append(RgDetails.MasterTableView.Columns[3].CurrentFilterValue);
						ucrf.FilterValue =  sb.ToString();
						sb.Clear();
						sb.Append(RgDetails.MasterTableView.Columns[3].CurrentFilterFunction);
						ucrf.Expression = sb.ToString();
						sb.Clear();
						RecipientFilterDesc =  GetFilterString(ucrf);
						ucrfList.Add(ucrf);
					}
					if(RgDetails.MasterTableView.Columns[4].CurrentFilterFunction != Telerik.Web.UI.GridKnownFunction.NoFilter)
					{
						UserCommunicationReportFilter ucrf = new UserCommunicationReportFilter();
						ucrf.ColumnName ="subject";
						sb.Append(RgDetails.MasterTableView.Columns[4].CurrentFilterValue);
						ucrf.FilterValue =  sb.ToString();
						sb.Clear();
						sb.Append(RgDetails.MasterTableView.Columns[4].CurrentFilterFunction);
						ucrf.Expression = sb.ToString();
						sb.Clear();
						SubjectFilterDesc =  GetFilterString(ucrf);
						ucrfList.Add(ucrf);
					}
				}

				// The filters are joined with " and ": one filter gives its expression alone, two
				// give "first and second".
				int i = 0;
				StringBuilder filterExpession = new StringBuilder();
				foreach(UserCommunicationReportFilter ucrf in ucrfList)
				{
					if(i>0)
					{
						filterExpession.Append(" and ");
					}
					
					filterExpession.Append(ucrf.FullFilterExpression);
					i++;
				}

				SearchSorting ss = new SearchSorting();

				System.Diagnostics.Trace.WriteLine("RgDetails.MasterTableView.SortExpressions.Count: "+RgDetails.MasterTableView.SortExpressions.Count, "Reporting");
				// Only the first sort expression is honoured; with no sort the rows are ordered by
				// dateTime descending.
				if(RgDetails.MasterTableView.SortExpressions.Count>0)
				{
					ss.ColumnName =RgDetails.MasterTableView.SortExpressions[0].FieldName;
					ss.Direction = RgDetails.MasterTableView.SortExpressions[0].SortOrderAsString();
				}
				else
				{
					ss.ColumnName = "dateTime";
					ss.Direction = "DESC";
				}
           
				System.Diagnostics.Trace.WriteLine("ss.GetExpression: " + ss.GetExpression, "Reporting");


				IReporting rm = RemotingHelper.GetReportManagerInstant();

				ExportProperties exportProperties = new ExportProperties();
				exportProperties.FileExtension =  extension;
				exportProperties.FilePath =  strFile;
				
				// The details search must have run first; a missing searchId or cache entry throws
				// into the catch below, which shows the export error.
				Guid sId = (Guid)ViewState["searchId"];
				dsDefault dsd = (dsDefault) Session["DetailReport" + sId];

				
				// Both branches copy rows into a fresh dsDefault by ItemArray, because a DataRow
				// can belong to one table only. An empty filter string selects all rows in sort
				// order.
				if(ucrfList.Count > 0)
				{
					dsDefault tmpds = new dsDefault();
					DataRow[] drs = dsd.MECES_Processed.Select(filterExpession.ToString(), ss.GetExpression);
					foreach(DataRow dr in drs)
					{
						tmpds.MECES_Processed.Rows.Add(dr.ItemArray);
					}
					exportProperties.Report = tmpds;
				}
				else
				{
					dsDefault tmpds = new dsDefault();
					DataRow[] drs = dsd.MECES_Processed.Select(string.Empty, ss.GetExpression);
					foreach(DataRow dr in drs)
					{
						tmpds.MECES_Processed.Rows.Add(dr.ItemArray);
					}
					exportProperties.Report = tmpds;
				}

				System.Diagnostics.Trace.WriteLine("Submitting export...", "Reporting");
	            // The single User row carries the user, the filter descriptions and the long-form
	            // date range.
	            exportProperties.Report.User.AddUserRow(User, 
													SenderFilterDesc, 
													RecipientFilterDesc, 
													DirectionOrSubjectOrEmailMask, 
													SubjectFilterDesc, 
													StartDate.ToLongDateString(), 
													EndDate.ToLongDateString(),
                                                    string.Empty);
				if(rm.SubmitExport(exportProperties))
				{
					System.Diagnostics.Trace.WriteLine("Submitting export ok - "+strFile, "Reporting" );
					// Passing false does not end the response at once, so no ThreadAbortException
					// reaches the catch below; only the file name goes in the query string.
					Response.Redirect("GetFile.aspx?filename=" + filename, false);
				}
				else
				{
					lbError.Text = stringsProvider.GetString("/UserCommunicationReport_aspx.lbExportError");
					System.Diagnostics.Trace.WriteLine("Submitting export failed!", "Reporting");
				}
				System.Diagnostics.Trace.WriteLine("Submitting export done", "Reporting");
				

			}
			catch(Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Error: BtnExportClick - "+ex, "Reporting");
				lbError.Text = stringsProvider.GetString("/UserCommunicationReport_aspx.lbExportError");
			}
		}

		/// <summary>
		/// Maps a filter function name to its localized description followed by a space and the
		/// value. Names not listed, such as "GreaterThan", give an empty string. "EndsWith" uses
		/// the FilterEndWith key.
		/// </summary>
		private string GetFilterString(UserCommunicationReportFilter ucrf)
		{
			string strRetVal = string.Empty;
			switch (ucrf.Expression)
			{
				case "NotEqualTo":
					strRetVal = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterNotEqualTo")  + " "+ ucrf.FilterValue;
					break;
				case "EqualTo":
					strRetVal = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterEqualTo")  + " "+ ucrf.FilterValue;
					break;
				case "Contains":
					strRetVal = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterContains")  + " "+ ucrf.FilterValue;
					break;
				case "StartsWith":
					strRetVal = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterStartsWith")  + " "+ ucrf.FilterValue;
					break;
				case "EndsWith":
					strRetVal = stringsProvider.GetString("/UserCommunicationReport_aspx.FilterEndWith")  + " "+ ucrf.FilterValue;
					break;
				default:
					break;
			}
			return strRetVal;
		#endregion
		}

        #region  DataGrid Filtering/sorting

        /// <summary>
        /// Every detail-grid command (paging, sorting, filtering) rebinds from the Session cache of
        /// the current searchId, so the grid works on the stored result without a new search.
        /// </summary>
        protected void RgDetails_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            Guid sId = (Guid)ViewState["searchId"];
            dsDefault ds = (dsDefault)Session["DetailReport" + sId];

            RgDetails.DataSource = ds.MECES_Processed;
            RgDetails.DataBind();
        }

        /// <summary>
        /// Same as for the detail grid, but for the user list cached under "UsersReport" plus the
        /// current reportId.
        /// </summary>
        protected void RgUserCommunication_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            Guid rId = (Guid)ViewState["reportId"];
            DataSet ds = (DataSet)Session["UsersReport" + rId];

            RgUserCommunication.DataSource = ds;
            RgUserCommunication.DataBind();
        }

        #endregion

		#endregion
    }
}
