/*
 * Gathers Exchange host details for the wizard while the page shows a wait state. For ModExch 3
 * and up, SetActive clicks Next itself. WizardNext sees WorkerThreadFinished false, shows a
 * marquee progress bar, runs GatherInformation (on a background thread, or inline when silent) and
 * cancels that click so the page stays. GatherInformation fills the shared GlobalData and pushes
 * role flags into both e2k7 helpers. It then restores the buttons on the UI thread, sets
 * WorkerThreadFinished and clicks Next again, which WizardNext now lets through. Lower ModExch
 * values read accepted domains directly and advance at once.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Collections.Specialized;
using Wizard.UI;
using LANDETROLicense;
using MECConfig;

namespace E2007Install
{
	public class CollectinfoPage : Wizard.UI.InternalWizardPage
	{
		const string CATEGORY = "e2k7wizard";

		/// <summary>
		/// Shared wizard state received by reference; this page reads role flags and ModExch from
		/// it and writes host, folder, domain and agent-result fields back into it.
		/// </summary>
		GlobalData LocalWizardGlobalData = null;
		/// <summary>
		/// Stays false while gathering is pending, and WizardNext cancels Next clicks on the
		/// wait-page path until GatherInformation sets it true, so it gates leaving the page.
		/// </summary>
		bool WorkerThreadFinished = false;

		public CollectinfoPage(ref GlobalData WizardGlobalData)
		{
			InitializeComponent();
			this.wizardBanner1.Title = WizardGlobalData.MyManager.GetString("CollectinfoTitle");
			this.wizardBanner1.Subtitle = WizardGlobalData.MyManager.GetString("CollectinfoSubtitle");
			LocalWizardGlobalData = WizardGlobalData;
		}

		/// <summary>
		/// In interactive mode this runs off the UI thread, so control access goes through Invoke.
		/// An exception during collection is only traced, and the button restore and final Next
		/// click still run, so the wizard does not stay on the wait page.
		/// </summary>
		void GatherInformation()
		{
			try
			{
				LocalWizardGlobalData.HostDNSName = e2k7.hlp.GetHostDNSName();
				Trace.WriteLine("HostDNSName: " + LocalWizardGlobalData.HostDNSName, CATEGORY);

				// Agent results start false on each pass; CompletePage treats any flag still false
				// as a failed install for edge and hub roles.
				LocalWizardGlobalData.InstallSubmittedAgentSuccess = false;
				LocalWizardGlobalData.InstallRoutedAgentSuccess = false;
				LocalWizardGlobalData.InstallSmtpAgentSuccess = false;

				// The same role flags and ModExch go to both helper classes, so both hold the same
				// view of the server.
				e2k7.hlp.SetIsMailboxServer(LocalWizardGlobalData.IsMailboxServer);
				e2k7.hlp.SetIsEdgeServer(LocalWizardGlobalData.IsEdgeServer);
				e2k7.hlp.SetIsHubTransportServer(LocalWizardGlobalData.IsHubTransportServer);
				e2k7.hlp.SetIsUnifiedMessagingServer(LocalWizardGlobalData.IsUnifiedMessagingServer);
				e2k7.hlp.SetIsClientAccessServer(LocalWizardGlobalData.IsClientAccessServer);
				e2k7.hlp.SetExchangeServer(LocalWizardGlobalData.ModExch);

				e2k7.hlp_avapi.SetIsMailboxServer(LocalWizardGlobalData.IsMailboxServer);
				e2k7.hlp_avapi.SetIsEdgeServer(LocalWizardGlobalData.IsEdgeServer);
				e2k7.hlp_avapi.SetIsHubTransportServer(LocalWizardGlobalData.IsHubTransportServer);
				e2k7.hlp_avapi.SetIsUnifiedMessagingServer(LocalWizardGlobalData.IsUnifiedMessagingServer);
				e2k7.hlp_avapi.SetIsClientAccessServer(LocalWizardGlobalData.IsClientAccessServer);
				e2k7.hlp_avapi.SetExchangeServer(LocalWizardGlobalData.ModExch);

				// Get pickup/replay folders.
				if (LocalWizardGlobalData.IsEdgeServer || LocalWizardGlobalData.IsHubTransportServer)
				{
					// Folders are looked up only for edge or hub roles; a null result is traced
					// and the helper setters are not called for it.
					LocalWizardGlobalData.SMTPPickupFolder = LocalWizardGlobalData.pIE2kxBase.GetPickupFolder(LocalWizardGlobalData.HostDNSName);
					if (LocalWizardGlobalData.SMTPPickupFolder != null)
					{
						Trace.WriteLine("SMTP Pickup Folder: " + LocalWizardGlobalData.SMTPPickupFolder, CATEGORY);
						e2k7.hlp.SetSMTPPickupFolder(LocalWizardGlobalData.SMTPPickupFolder);
						e2k7.hlp_avapi.SetSMTPPickupFolder(LocalWizardGlobalData.SMTPPickupFolder);
					}
					else
					{
						Trace.WriteLine("SMTP Pickup Folder not set", CATEGORY);
					}


					LocalWizardGlobalData.SMTPReplayFolder = LocalWizardGlobalData.pIE2kxBase.GetReplayFolder(LocalWizardGlobalData.HostDNSName);
					if (LocalWizardGlobalData.SMTPReplayFolder != null)
					{
						Trace.WriteLine("SMTP Replay Folder: " + LocalWizardGlobalData.SMTPReplayFolder, CATEGORY);
						e2k7.hlp.SetSMTPReplayFolder(LocalWizardGlobalData.SMTPReplayFolder);
						e2k7.hlp_avapi.SetSMTPReplayFolder(LocalWizardGlobalData.SMTPReplayFolder);
					}
					else
					{
						Trace.WriteLine("SMTP Replay Folder not set", CATEGORY);
					}
				}

				// Accepted domains arrive as keys. StringDictionary lower-cases keys, so the
				// localhost check matches any casing, and removing it keeps it out of both
				// PerimeterIPList and AcceptedDomains.
				StringDictionary domains = new StringDictionary();
				LocalWizardGlobalData.pIE2kxBase.GetAcceptedDomain(domains);
				if (domains.ContainsKey("localhost"))
					domains.Remove("localhost");
				LocalWizardGlobalData.PerimeterIPList = ResolveDomains(domains);

				foreach (string domain in domains.Keys)
				{
					// Merges into the existing AcceptedDomains rather than replacing it; domains
					// already present are skipped and every added value is empty.
					if (!LocalWizardGlobalData.AcceptedDomains.ContainsKey(domain))
						LocalWizardGlobalData.AcceptedDomains.Add(domain, "");
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: GatherInformation: " + ex.Message, CATEGORY);
			}

			// Invoke blocks until the UI thread has restored Back and Next and the cursor, so that
			// happens before the flag flips below.
			this.Invoke(new MethodInvoker(delegate
			{
				this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
				this.ParentForm.Cursor = Cursors.Arrow;
			}));

			// is now complete, we can click the Next button again
			WorkerThreadFinished = true;
			// The flag must be set before this click: WizardNext checks it, finds it true, no
			// longer cancels, and the wizard moves on.
			WizardSheet sheet = (WizardSheet)this.ParentForm;
			sheet.NextButton.Invoke(new MethodInvoker(ClickTheNextButton));
		}

		void CollectinfoPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Values 3, 4 and anything from 5 up take the wait-page path; for example, ModExch 2
			// takes the else branch.
			if (LocalWizardGlobalData.ModExch == 3 || LocalWizardGlobalData.ModExch == 4 || LocalWizardGlobalData.ModExch >= 5)
			{
				// disable the wizard buttons while gathering info
				this.SetWizardButtons(WizardButtons.Back);

				// Resetting means the following click is consumed as the start of gathering, even
				// when the page is entered again.
				this.WorkerThreadFinished = false;
				// send a click event to the next button, the wait page is "loaded"
				ClickTheNextButton();

				this.SetWizardButtons(WizardButtons.None);

				// wait page function: starts a thread to load all the data and issues
				// another request to drive wizard to this panel;
				// also, disables both buttons (for all exch versions) outside of this page
				// All of this changes are done to allow an user to start quickly the wizard
				// and avoid WMI calls while the panel is opening.
			}
			else
			{
				// Without a wait page, accepted domains come straight from the helper and Next is
				// clicked at once, so GatherInformation never runs.
				LocalWizardGlobalData.AcceptedDomains = e2k7.hlp.GetAcceptedDomain();
				ClickTheNextButton();

				// no need of a wait page, copy code from 2003
			}

			if (LocalWizardGlobalData.IsWizardSilent)
				ClickTheNextButton();

			Trace.WriteLine("CollectinfoPage_SetActive <<", CATEGORY);
		}

		void ClickTheNextButton()
		{
			WizardSheet sheet = (WizardSheet)this.ParentForm;
			sheet.NextButton.PerformClick();
		}

		/// <summary>
		/// Handles every Next click on this page, including those the code issues itself. On the
		/// wait-page path it starts gathering and cancels the click only while WorkerThreadFinished
		/// is false; otherwise the click passes through.
		/// </summary>
		void CollectinfoPage_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
		{
			if (LocalWizardGlobalData.ModExch == 3 || LocalWizardGlobalData.ModExch == 4 || LocalWizardGlobalData.ModExch >= 5)
			{
				// this is triggered by the previous method
				if (!WorkerThreadFinished)
				{
					// we are in a wait page, consume the click
					this.ParentForm.Cursor = Cursors.WaitCursor;

					label1.Visible = true;
					progressBar1.Visible = true;
					progressBar1.Style = ProgressBarStyle.Marquee;

					if (!LocalWizardGlobalData.IsWizardSilent)
					{
						Thread thread = new Thread(new ThreadStart(GatherInformation));
						// A background thread does not keep the process alive if the wizard closes
						// while gathering is still running.
						thread.IsBackground = true;
						thread.Start();
					}
					else
					{
						// Silent mode gathers synchronously on the UI thread, so
						// WorkerThreadFinished is already true when this call returns.
						GatherInformation();
					}

					// Cancelling keeps the wizard on this page until GatherInformation issues its
					// own Next click.
					e.Cancel = true;
				}
			}
		}

		void CollectinfoPage_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// No is the default button, so pressing Enter keeps the wizard open; only Yes lets the
			// cancellation proceed.
			if (System.Windows.Forms.DialogResult.Yes == MessageBox.Show(E2007Install.resources.WantToQuit, E2007Install.resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2))
				e.Cancel = false;
			else
				e.Cancel = true;
		}

		/// <summary>
		/// Unions the names PageHelper.ResolvePerimeter returns for each domain. For example, if
		/// two domains both yield the same name, it is added once with an empty value. An empty
		/// input gives an empty result.
		/// </summary>
		StringDictionary ResolveDomains(StringDictionary domains)
		{
			StringDictionary ipList = new StringDictionary();
			foreach (string domain in domains.Keys)
			{
				StringDictionary items = PageHelper.ResolvePerimeter(domain, CATEGORY, LocalWizardGlobalData);
				foreach (string name in items.Keys)
				{
					if (!ipList.ContainsKey(name))
						ipList.Add(name, "");
				}
			}

			return ipList;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer generated Code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CollectinfoPage));
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.progressBar1);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// progressBar1
			// 
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.Name = "progressBar1";
			// 
			// CollectinfoPage
			// 
			this.Name = "CollectinfoPage";
			this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.CollectinfoPage_QueryCancel);
			this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.CollectinfoPage_WizardNext);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.CollectinfoPage_SetActive);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;

		#endregion
	}
}
