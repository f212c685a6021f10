/*
 * Renders the realtime monitor page. On each load it wraps the content in tab-container HTML,
 * reads settings through Host.GetParameter, and keeps the auto-refresh choice in the session keys
 * "refreshRate" and "cbstate", which drive a Refresh response header. It then uses .NET Remoting
 * to get the processed and quarantined counters, the failed-message stats and recent log lines,
 * which it renders newest-last-line-first as encoded table rows. A second remote call, to an
 * address taken from appSettings, decides whether to show a licence message. A failed licence
 * check only changes the expiry label; any other failure adds a warning ahead of the closing
 * container markup.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.Text;
using System.Configuration;
using LANDETRO.Common.Web.FEViews;
using LANDETRO.Common.Web.Localization;
using SelraNix.Quarantine;
using MEC.RemoteMonitor;
using MEC.Configuration;

namespace SelraNix.msecMonitor
{
	/// <summary>
	/// Page_Load is attached to Load in InitializeComponent, which OnInit calls, rather than
	/// through AutoEventWireup.
	/// </summary>
	public class monitor : BaseView
	{
		//debug category
		private const string _cat = "QFE_Monitor";

		protected System.Web.UI.WebControls.Button RefreshButton;
		protected System.Web.UI.WebControls.Label numPItems;
		protected System.Web.UI.WebControls.Label numQItems;
		protected System.Web.UI.WebControls.TextBox refreshTextBox;
		protected System.Web.UI.WebControls.Label contentTable;
		protected System.Web.UI.WebControls.Label ContainerPrefix;
		protected System.Web.UI.WebControls.Label ContainerSuffix;
		protected System.Web.UI.WebControls.Label box1Title;
		protected System.Web.UI.WebControls.Label box2Title;
		protected System.Web.UI.WebControls.Label numItems;
		protected System.Web.UI.WebControls.Label numQuarantined;
		protected System.Web.UI.WebControls.Label dateTitle;
		protected System.Web.UI.WebControls.Label detailsTitle;
		protected System.Web.UI.WebControls.Label enableRefresh;
		protected System.Web.UI.WebControls.Label refreshUnit;
		protected System.Web.UI.WebControls.CheckBox refreshCheckBox;
		protected System.Web.UI.WebControls.Label expiry_label;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label numFailed;
		protected System.Web.UI.WebControls.Label numFItems;
		protected System.Web.UI.WebControls.Label failedMsg;
		protected System.Web.UI.WebControls.Label failedMsgL;

		/// <summary>
		/// provides context meta data
		/// </summary>
		public override string ContextMetaData
		{
			get 
			{
				// The stylesheet path comes from the host's "stylesheet" parameter and is resolved
				// against the application root. The tab strip theme link that follows is fixed.
				string strTempContextMetaData = Page.ResolveUrl(Host.GetParameter("stylesheet"));
				return "<LINK href='" + strTempContextMetaData + "' type=\"text/css\" rel=\"stylesheet\"" + 
					"><link rel=\"stylesheet\" type=\"text/css\" href=\"" + Page.ResolveUrl("~/Themes/WindowsXPSingle/Styles/TabStrip.css") + "\">";
			}
		}

		public override string PageTitle
		{
			get
			{
				return "Fabrikam MailSecurity [Realtime Monitor]";
			}
		}


		/// <summary>
		/// Runs on every request, first load and postback alike: it sets up the refresh state
		/// first, then fetches remote data, so the Refresh header is added before any remote call
		/// can fail.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//variable for retreiving failed email information
			int failedCount;
			int failedItemCount;
			string mostFailedName;
	
			//set html
			qSubRoot htmlContent = new qSubRoot();
			ContainerPrefix.Text = htmlContent.getTopContainer(this.Page, StringsProvider1.GetString("tagTitle"),
				StringsProvider1.GetString("pageTitle"),"~/Img/realtime_monitor.gif",
				"~/Img/tabLeftOn.gif", "~/Img/tabMiddleOn.gif","~/Img/tabRightOn.gif","~/Img/tabRightOnBack.gif", 
				"100%", "600");
			ContainerSuffix.Text = htmlContent.getLowContainer();
			
			//Retreive the web configeration details.
			string remURI = Host.GetParameter("RemotingURI");
			string kblength = Host.GetParameter("kblength");
			string refReqrate = Host.GetParameter("defaultInterval");
			string logpath = Host.GetParameter("logPath");
			string logfilename = Host.GetParameter("logfilename");
			
			try
			{
				//If it is not a post back then set the refresh time
				//and check the check box at the user end.
				if(!Page.IsPostBack)
				{
					// On a first load, a rate saved earlier in the session takes precedence over
					// the configured defaultInterval.
					if (Session["refreshRate"] != null)
					{
							refreshTextBox.Text = Session["refreshRate"].ToString();
					}
					else
					{
						//If there is no session variable set the 
						//refresh rate and the session variable
						refreshTextBox.Text = refReqrate;
						Session["refreshRate"] = refReqrate;
					}

					//If the checkbox has already been checked then
					//check it again and set a refresh time else 
					//just leave it as it is
					if(Session["cbstate"] != null)
					{
						// A null "cbstate" means the session has not visited yet, so the else
						// branch turns auto-refresh on by default and records true.
						if(((bool)Session["cbstate"]) == true)
						{
							refreshCheckBox.Checked = true;
							refreshTextBox.Enabled = false;
							// The Refresh header tells the browser to reload after this many
							// seconds. The textbox is disabled while refresh is active, so the
							// rate can only be edited after unchecking.
							Response.AppendHeader("Refresh", refreshTextBox.Text.Trim());
						}
						else
						{
							refreshCheckBox.Checked = false;
							refreshTextBox.Enabled = true;
						}

					}
					else
					{
						Session["cbstate"] = true;
						refreshCheckBox.Checked = true;
						refreshTextBox.Enabled = false;
						Response.AppendHeader("Refresh", refreshTextBox.Text.Trim());
					}
				}
				else
				{
					//If checkbox is checked by the user
					if(refreshCheckBox.Checked)
					{
						refreshTextBox.Enabled = false;
						Session["cbstate"] = true;
						// A rate of "30" sets the header and is saved. "0", "-5" or an empty box
						// uncheck refresh and restore the default. Non-numeric text such as "abc"
						// makes int.Parse throw FormatException, which takes the same fallback
						// below.
						try
						{
							//Check to make sure that some refresh rate 
							//is set in the textbox IF NOT set the refresh 
							//rate to the default IF YES then set the refresh
							//header and the session variable.
							if(refreshTextBox.Text.Trim().Length > 0 && int.Parse(refreshTextBox.Text) > 0)
							{
								Response.AppendHeader("Refresh", refreshTextBox.Text.Trim());
								Session["refreshRate"] = refreshTextBox.Text;
							}
							else
							{
								refreshCheckBox.Checked = false;
								refreshTextBox.Enabled = true;

								//Set default refresh rate.
								refreshTextBox.Text = refReqrate;
								Session["refreshRate"] = refReqrate;
							}
						}
						catch(System.OverflowException)
						{
							refreshCheckBox.Checked = false;
							refreshTextBox.Enabled = true;

							//Set default refresh rate.
							refreshTextBox.Text = refReqrate;
							Session["refreshRate"] = refReqrate;
						}
						catch(System.FormatException)
						{
							refreshCheckBox.Checked = false;
							refreshTextBox.Enabled = true;

							//Set default refresh rate.
							refreshTextBox.Text = refReqrate;
							Session["refreshRate"] = refReqrate;
						}
					}

					//If the user has unchecked the checkbox
					if(!refreshCheckBox.Checked)
					{
						// This check also runs after the branch above, so a rejected rate, which
						// unchecks the box, stores cbstate as false too.
						refreshTextBox.Enabled = true;
						Session["cbstate"] = false;
					}
				}

				System.Diagnostics.Trace.WriteLine( "Connecting to " + remURI, _cat );
				// GetObject only builds a proxy. Nothing goes over the wire until getUICounters,
				// so an unreachable URI lands in the outer catch from there.
				RemotingMonitor monitor = 
					(RemotingMonitor)Activator.GetObject(typeof(RemotingMonitor), remURI );
				
				System.Diagnostics.Trace.WriteLine( "Retrieving number of quarantined items.", _cat );
					
				System.Diagnostics.Trace.WriteLine( "Retrieving number of processed items.", _cat );
				
				//retrieve quarantine data
				string tempNoQuarantined = "";
				string tempNoProcessed = "";
				// The counters come back as strings and are shown unchanged.
				monitor.getUICounters(logpath, out tempNoQuarantined, out tempNoProcessed);
				numPItems.Text = tempNoProcessed;
				numQItems.Text = tempNoQuarantined;

				//retreive failed email Data
				monitor.GetFailedStats(out failedCount, out failedItemCount, out mostFailedName);
				numFItems.Text = failedItemCount.ToString();
				failedMsgL.Text = "<a href='http://support.example/showarticle.asp?id=KBID003263' target='_blank'>" + StringsProvider1.GetString("failedMsgLink") + "</a>";

				//send the length of the expected logfile
				StringBuilder htmlData = new StringBuilder();

				int kbLimit;

				try
				{
					// Non-numeric kblength falls back to a limit of 0, which is passed to the
					// remote call as is.
					kbLimit = int.Parse(kblength);
				}
				catch(System.FormatException)
				{
					kbLimit = 0;
				}

				System.Diagnostics.Trace.WriteLine("Retrieving log...", _cat);
				System.Diagnostics.Trace.WriteLine("filename : " + logfilename, _cat);
				System.Diagnostics.Trace.WriteLine("kb size : " + kbLimit, _cat);
				// A backslash is appended because the configured logPath is expected without a
				// trailing separator.
				string[] logData = monitor.getLoggedEvents(logpath + "\\", logfilename, kbLimit);
				int kk =0;
				int loggedEventsCount =0;
				// Walks the array from its end, so the last returned line becomes the first row.
				// Null, empty and lines that trim to exactly "Error" are skipped. For example,
				// ["a", "", " Error ", "b"] renders rows b then a, with a count of 2.
				for(kk = logData.Length-1;kk > -1;kk--)
				{
					if(logData[kk] != null && logData[kk].Length > 0 && !logData[kk].Trim().Equals("Error"))
					{
						//encode
						htmlData.AppendFormat("<tr><td class=\"monitortable_cell_item\">{0}</td></tr>",Server.HtmlEncode(logData[kk]));
						loggedEventsCount++;
					}
				}
				// The placeholder row appears whenever no line survives the filter, including when
				// the array is empty.
				if(loggedEventsCount < 1)
				{
					htmlData.Append("<tr><td class=\"monitortable_cell_item\">No logged data is available to display. Probably no email was scanned till now.</td></tr>");
				}
				contentTable.Text = htmlData.ToString();

				try
				{
					// The licence check has its own try, so a failure here leaves the counters and
					// log table that are already filled in place.
					System.Diagnostics.Trace.WriteLine("Initialising License Key management. ", _cat);
					//Get the remoting utility address
					string remotingAdd = ConfigurationSettings.AppSettings["RemotingUtil"];
					System.Diagnostics.Trace.WriteLine("Web Config supplied remote address is :: "+remotingAdd, _cat);
					//Create the remoting connection
					RemotingHelper remObj;
					Type RemotingClass = typeof(RemotingHelper);
					remObj = (RemotingHelper) Activator.GetObject(RemotingClass, remotingAdd);
			
					//Create temp variables to hold the key setting values.  
					bool expiredTemp = true;
					// Codes 0 to 2 select a localized message. Any other code leaves
					// expDateMessage empty, so an expired result would show only the line breaks.
					int messageCodeTemp = -1;
						            
					//Start the call
					System.Diagnostics.Trace.WriteLine("Calling remote method.", _cat);
					remObj.checkProductExpiry(ref messageCodeTemp, ref expiredTemp);
					System.Diagnostics.Trace.WriteLine("expired value is :: "+expiredTemp.ToString(), _cat);
					System.Diagnostics.Trace.WriteLine("messageCode value is :: "+messageCodeTemp.ToString(), _cat);
					string expDateMessage = "";
					if (messageCodeTemp == 0)
					{
						expDateMessage = StringsProvider1.GetString("LicenseMessage.m0");
					}
					else if(messageCodeTemp == 1)
					{
						expDateMessage =  StringsProvider1.GetString("LicenseMessage.m1");
					}
					else if(messageCodeTemp == 2)
					{
						expDateMessage = StringsProvider1.GetString("LicenseMessage.m2");
					}

					// The label is only ever made visible here or in the catch below. When not
					// expired, it keeps its declared state.
					if (expiredTemp == true)
					{
						expiry_label.Text = expDateMessage + "<br/><br/>";
						expiry_label.Visible = true;
					}			


				}
				catch(Exception cme)
				{
					System.Diagnostics.Trace.WriteLine("Error calling remote method :: "+cme.Message, _cat);
					// Any exception from the licence call is shown using the m1 message followed
					// by the exception text.
					expiry_label.Text = StringsProvider1.GetString("LicenseMessage.m1") + "<br/><br/>" + cme.Message;
					expiry_label.Visible = true;
				}
				
				
				
				System.Diagnostics.Trace.WriteLine( "Monior process ok.", _cat);
			}
			catch(Exception ebq)
			{
				System.Diagnostics.Trace.WriteLine("Monior error : "+ebq.ToString(), _cat);
				// The warning is put in front of the existing closing markup, so it renders inside
				// the container. Labels filled before the failure keep their values.
				ContainerSuffix.Text = 
					"<br><br><span class = \"warning\">"+
					"Remote link error, could not retrive log data."+
					"</span><br>"+ContainerSuffix.Text;
			}
		}
		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Load handler is attached before the
		/// page raises Load.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		/// <summary>
		/// The CheckedChanged and Click handlers are attached here. The work for both still happens
		/// in Page_Load, which reads the checkbox and textbox on postback.
		/// </summary>
		private void InitializeComponent()
		{
			refreshCheckBox.CheckedChanged += new System.EventHandler(this.refreshCheckBox_CheckedChanged);
			RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		private void RefreshButton_Click(object sender, System.EventArgs e)
		{
		}
		private void refreshCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
		}
	}
}
