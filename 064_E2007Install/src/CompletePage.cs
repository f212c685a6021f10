/*
 * Final wizard page that reports which transport agents were installed and, on Finish, can open a
 * quick start guide and a configuration address. On first activation it derives InstallSuccess
 * from four agent flags in the shared GlobalData. It then either lists installed components or
 * hides the success text, leaving the error controls. The finish handler acts on the two check
 * boxes, pausing between launches in interactive mode, and reads the address from the 32-bit
 * registry view. Silent runs uncheck both boxes and press Finish automatically.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Wizard.UI;
using MECConfig;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace E2007Install
{
	public class CompletePage : Wizard.UI.ExternalWizardPage
	{
		const string CATEGORY = "e2k7wizard";

		/// <summary>
		/// _ShowQuickStart only sets the initial quick start check box state, which is applied on
		/// first activation rather than here.
		/// </summary>
		public CompletePage(ref GlobalData WizardGlobalData, bool _ShowQuickStart)
		{
			InitializeComponent();

			LocalWizardGlobalData = WizardGlobalData;
			InfoInitialized = false;
			ShowQuickStart = _ShowQuickStart;

			wizardSidebar1.SidebarGraphic = (Image)LocalWizardGlobalData.MyManager.GetObject("SidebarGraphic");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CompletePage));
			this.labelText1 = new System.Windows.Forms.Label();
			this.labelText2 = new System.Windows.Forms.Label();
			this.labelComponentsInstalled = new System.Windows.Forms.Label();
			this.checkBoxLaunchQuickStartGuide = new System.Windows.Forms.CheckBox();
			this.checkBoxLaunchDashboard = new System.Windows.Forms.CheckBox();
			this.pictureBoxErrorInstall = new System.Windows.Forms.PictureBox();
			this.label2InstallError = new System.Windows.Forms.Label();
			this.label1InstallError = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxErrorInstall)).BeginInit();
			this.SuspendLayout();
			// 
			// labelText1
			// 
			resources.ApplyResources(this.labelText1, "labelText1");
			this.labelText1.Name = "labelText1";
			// 
			// labelText2
			// 
			resources.ApplyResources(this.labelText2, "labelText2");
			this.labelText2.Name = "labelText2";
			this.labelText2.Click += new System.EventHandler(this.labelText2_Click);
			// 
			// labelComponentsInstalled
			// 
			resources.ApplyResources(this.labelComponentsInstalled, "labelComponentsInstalled");
			this.labelComponentsInstalled.Name = "labelComponentsInstalled";
			// 
			// checkBoxLaunchQuickStartGuide
			// 
			this.checkBoxLaunchQuickStartGuide.Checked = true;
			this.checkBoxLaunchQuickStartGuide.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.checkBoxLaunchQuickStartGuide, "checkBoxLaunchQuickStartGuide");
			this.checkBoxLaunchQuickStartGuide.Name = "checkBoxLaunchQuickStartGuide";
			this.checkBoxLaunchQuickStartGuide.UseVisualStyleBackColor = true;
			// 
			// checkBoxLaunchDashboard
			// 
			this.checkBoxLaunchDashboard.Checked = true;
			this.checkBoxLaunchDashboard.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.checkBoxLaunchDashboard, "checkBoxLaunchDashboard");
			this.checkBoxLaunchDashboard.Name = "checkBoxLaunchDashboard";
			this.checkBoxLaunchDashboard.UseVisualStyleBackColor = true;
			// 
			// pictureBoxErrorInstall
			// 
			resources.ApplyResources(this.pictureBoxErrorInstall, "pictureBoxErrorInstall");
			this.pictureBoxErrorInstall.Name = "pictureBoxErrorInstall";
			this.pictureBoxErrorInstall.TabStop = false;
			// 
			// label2InstallError
			// 
			resources.ApplyResources(this.label2InstallError, "label2InstallError");
			this.label2InstallError.Name = "label2InstallError";
			// 
			// label1InstallError
			// 
			resources.ApplyResources(this.label1InstallError, "label1InstallError");
			this.label1InstallError.Name = "label1InstallError";
			this.label1InstallError.TabStop = true;
			this.label1InstallError.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.label1InstallError_LinkClicked);
			// 
			// CompletePage
			// 
			this.Controls.Add(this.label1InstallError);
			this.Controls.Add(this.pictureBoxErrorInstall);
			this.Controls.Add(this.label2InstallError);
			this.Controls.Add(this.labelText2);
			this.Controls.Add(this.labelComponentsInstalled);
			this.Controls.Add(this.checkBoxLaunchDashboard);
			this.Controls.Add(this.labelText1);
			this.Controls.Add(this.checkBoxLaunchQuickStartGuide);
			this.Name = "CompletePage";
			resources.ApplyResources(this, "$this");
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.CompletePage_SetActive);
			this.WizardFinish += new System.ComponentModel.CancelEventHandler(this.CompletePage_WizardFinish);
			this.Controls.SetChildIndex(this.checkBoxLaunchQuickStartGuide, 0);
			this.Controls.SetChildIndex(this.labelText1, 0);
			this.Controls.SetChildIndex(this.checkBoxLaunchDashboard, 0);
			this.Controls.SetChildIndex(this.labelComponentsInstalled, 0);
			this.Controls.SetChildIndex(this.labelText2, 0);
			this.Controls.SetChildIndex(this.label2InstallError, 0);
			this.Controls.SetChildIndex(this.pictureBoxErrorInstall, 0);
			this.Controls.SetChildIndex(this.wizardSidebar1, 0);
			this.Controls.SetChildIndex(this.label1InstallError, 0);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxErrorInstall)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelText1;
		private System.Windows.Forms.Label labelText2;
		private GlobalData LocalWizardGlobalData = null;
		private System.Windows.Forms.Label labelComponentsInstalled;
		private bool InstallSuccess = true;
		/// <summary>
		/// Guards SetActive so the summary is built once; activating the page again keeps the check
		/// box choices the user made.
		/// </summary>
		private bool InfoInitialized = false;
		private System.Windows.Forms.CheckBox checkBoxLaunchQuickStartGuide;
		private System.Windows.Forms.CheckBox checkBoxLaunchDashboard;
		private System.Windows.Forms.PictureBox pictureBoxErrorInstall;
		private System.Windows.Forms.Label label2InstallError;
		private System.Windows.Forms.LinkLabel label1InstallError;
		private bool ShowQuickStart = false;

		#region Wizard Handlers

		private void CompletePage_SetActive(object sender, CancelEventArgs e)
		{
			SetWizardButtons(WizardButtons.Finish);

			if (!InfoInitialized)
			{
				InfoInitialized = true;
				InstallSuccess = true;
				// Roles other than edge and hub are judged on no agent flags here, so they count
				// as successful.
				if (LocalWizardGlobalData.IsEdgeServer || LocalWizardGlobalData.IsHubTransportServer)
				{
					// All four flags must be true; for example, three true and the identity flag
					// false gives InstallSuccess false and takes the error branch.
					InstallSuccess = LocalWizardGlobalData.InstallSubmittedAgentSuccess
						&& LocalWizardGlobalData.InstallRoutedAgentSuccess
						&& LocalWizardGlobalData.InstallSmtpAgentSuccess
						&& LocalWizardGlobalData.InstallMSECRoutingAgentIdentitySuccess;
				}

				string components = "";

				// if install success, completion page message for installed components
				if (InstallSuccess)
				{
					pictureBoxErrorInstall.Visible = false;
					label1InstallError.Visible = false;
					label2InstallError.Visible = false;
					labelText1.Text = LocalWizardGlobalData.MyManager.GetString("CompleteTEXT1Success"); 
					labelText2.Text = LocalWizardGlobalData.MyManager.GetString("CompleteTEXT2Success");

					// Records whether any component line was added; if none was, the heading label
					// is hidden.
					bool sth_to_install = false;

					if (LocalWizardGlobalData.IsEdgeServer || LocalWizardGlobalData.IsHubTransportServer)
					{
						// Each successful agent appends its localized name followed by a blank
						// line, in a fixed order.
						if (LocalWizardGlobalData.InstallSubmittedAgentSuccess)
						{
							components += LocalWizardGlobalData.MyManager.GetString("SubmittedAgent");
							sth_to_install = true;
							components +=  "\r\n\r\n" ;
						}
					}

					if (LocalWizardGlobalData.IsEdgeServer || LocalWizardGlobalData.IsHubTransportServer)
					{
						if (LocalWizardGlobalData.InstallRoutedAgentSuccess)
						{
							components += LocalWizardGlobalData.MyManager.GetString("RoutingAgent");
							sth_to_install = true;
							components += "\r\n\r\n";
						}
					}

					if (LocalWizardGlobalData.IsEdgeServer || LocalWizardGlobalData.IsHubTransportServer)
					{
						if (LocalWizardGlobalData.InstallSmtpAgentSuccess)
						{
							components += LocalWizardGlobalData.MyManager.GetString("SmtpAgent");
							sth_to_install = true;
							components += "\r\n\r\n";
						}
					}

					if (LocalWizardGlobalData.IsEdgeServer || LocalWizardGlobalData.IsHubTransportServer)
					{
						if (LocalWizardGlobalData.InstallMSECRoutingAgentIdentitySuccess)
						{
							components += LocalWizardGlobalData.MyManager.GetString("RoutingAgentAV");
							sth_to_install = true;
							components += "\r\n\r\n";
						}
					}

					// For roles other than edge and hub nothing is listed, so labelText2 is hidden
					// and labelComponentsInstalled receives empty text.
					labelText2.Visible = sth_to_install; // Installed components.
				}
				else
				{
					// On failure the success texts are hidden; the error controls stay as they
					// are, since only the success branch hides them.
					labelText1.Visible = false;
					labelText2.Visible = false;
					labelComponentsInstalled.Visible = false;
				}

				labelComponentsInstalled.Text = components; 
				checkBoxLaunchQuickStartGuide.CheckState = ShowQuickStart ? CheckState.Checked : CheckState.Unchecked;
			}

			// Checked on every activation: in silent mode both launches are suppressed before
			// Finish is clicked programmatically.
			if (LocalWizardGlobalData.IsWizardSilent)
			{
				checkBoxLaunchQuickStartGuide.CheckState = CheckState.Unchecked;
				checkBoxLaunchDashboard.CheckState = CheckState.Unchecked;
				this.GetWizard().FinishButton.PerformClick();
			}
		}

		private void CompletePage_WizardFinish(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Each launch has its own try, so a failure to open the guide still lets the dashboard
			// open; errors are only traced.
			try
			{
				// launch quick start guide
				if (checkBoxLaunchQuickStartGuide.CheckState == CheckState.Checked)
				{
					string htmlpath = LocalWizardGlobalData.ProductPath;
					// The guide path is ProductPath plus a fixed relative path, and
					// UseShellExecute lets the shell choose the handler for the HTML file.
					htmlpath += "\\Help\\qsg.html";
					Trace.WriteLine(string.Format("launch: '{0}'", htmlpath), CATEGORY);
					ProcessStartInfo psi = new ProcessStartInfo();
					psi.Verb = "open";
					psi.FileName = htmlpath;
					psi.UseShellExecute = true;
					Process.Start(psi);
				}
			}
			catch (Exception __eX)
			{
				Trace.WriteLine("error: launching quick start guide: " + __eX.Message, CATEGORY);
			}

			// Two-second pause between the two launches in interactive mode.
			if (!LocalWizardGlobalData.IsWizardSilent)
				Thread.Sleep(2000);

			try
			{
				// launch dashboard
				if (checkBoxLaunchDashboard.CheckState == CheckState.Checked)
				{
					// An empty string from get_configuration_link leaves Process.Start without a
					// file name, so it throws and the catch below traces it.
					string configLink = get_configuration_link();
					ProcessStartInfo psi = new ProcessStartInfo();
					psi.Verb = "open";
					psi.FileName = configLink;
					psi.UseShellExecute = true;
					Process.Start(psi);
				}
			}
			catch (Exception __eX)
			{
				Trace.WriteLine("error: launching configuration: " + __eX.Message, CATEGORY);
			}

			if (InstallSuccess)
				Trace.WriteLine("All tasks were completed successfully!", CATEGORY);
			else
				Trace.WriteLine("Configuration completed with errors. Some components may not have been installed successfully.", CATEGORY);
		}

		#endregion Wizard Handlers

		/// <summary>
		/// Reads WebAddress under the base key's EmailSecurity subkey in HKLM through the 32-bit
		/// view, so the same location is read whatever the process bitness. A missing subkey
		/// returns an empty string, and a missing value yields the supplied empty default.
		/// </summary>
		private string get_configuration_link()
		{
			string key = program.GetBaseRegistryKey() + "\\EmailSecurity";

			// ensure use of 32bit registry view from here down
			Trace.WriteLine(string.Format("Reading WebAddress from [{0}]", key), CATEGORY);

			using (RegistryKey lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			using (RegistryKey subKey = lmKey.OpenSubKey(key))
			{
				if (subKey == null)
				{
					Trace.WriteLine("Error: Could not open 32-bit HKLM", CATEGORY);
					return "";
				}

				object strvalue = "";
				strvalue = subKey.GetValue("WebAddress", strvalue);
				if (strvalue == null)
				{
					Trace.WriteLine("Error: WebAddress value not found in registry", CATEGORY);
					return "";
				}

				return (string)strvalue;
			}
		}

		private void labelText2_Click(object sender, EventArgs e)
		{

		}

        /// <summary>
        /// Opens a fixed help page about agent failures with the default shell handler; launch
        /// errors are not caught here.
        /// </summary>
        private void label1InstallError_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Trace.WriteLine("CompletePage::label1InstallError_LinkClicked()", CATEGORY);

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.Verb = "open";
            psi.FileName = "http://go.vendor.example/?pageid=ME_AgentFail";
            psi.UseShellExecute = true;
            Process.Start(psi);
        }
	}
}
