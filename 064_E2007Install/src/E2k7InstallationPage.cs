/*
 * Wizard page that shows the detected Exchange version, its server roles and the agent components,
 * then registers transport agents with Exchange when Next is pressed. Pressing Next starts
 * Install, on a worker thread or inline in silent mode, and cancels the navigation. Install
 * registers the agents, sets their priorities and restarts services. It then sets
 * WorkerThreadFinished and clicks Next again, and that second pass through
 * E2k7Installation_WizardNext lets the wizard move on. Agent results are stored as success flags
 * in the shared GlobalData, and Back is redirected on clean installs.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Resources;
using Microsoft.Win32;
using System.Security.Principal;
using MEC.Configuration.ETRN;
using Wizard.UI;
using MEC.Configuration;
using MEC.Configuration.Static;
using FenvoDex;
using System.Diagnostics;
using Wizard.Controls;
using System.Security.Cryptography;
using System.ComponentModel;
using cfghlp;

namespace E2007Install
{
    /// <summary>
    /// Summary description for E2k7Installation.
    /// </summary>
    public class E2k7InstallationPage : Wizard.UI.InternalWizardPage
    { 
        /// <summary>
        /// Shared wizard state received in the constructor; SetActive reads the version and roles
        /// from it and Install writes the agent success flags back into it.
        /// </summary>
        private GlobalData LocalWizardGlobalData;
        /// <summary>
        /// Set by Install once its work is done. While it is false, each Next press starts Install
        /// and holds the page; once it is true, the next Next press is let through. It is written
        /// on the worker thread and read on the UI thread.
        /// </summary>
        private bool WorkerThreadFinished;
        private const string CATEGORY = "e2k7wizard";
        /// <summary>
        /// Guards the list boxes, so returning to this page via Back does not add the role and
        /// component entries a second time.
        /// </summary>
        private bool InfoInitialized;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox lbxRoles;
        private System.Windows.Forms.ListBox lbxMsecComponents;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;

        // public
        public E2k7InstallationPage(ref GlobalData WizardGlobalData)
        {
            InitializeComponent();
            this.wizardBanner1.Title = WizardGlobalData.MyManager.GetString("InstallationTitle");
            this.wizardBanner1.Subtitle = WizardGlobalData.MyManager.GetString("InstallationSubtitle");

            // Keeps the reference, so this page reads and writes the same GlobalData object the
            // wizard passes in.
            this.LocalWizardGlobalData = WizardGlobalData;

            WorkerThreadFinished = false;
            InfoInitialized = false;
        }

        // interface
        #region interface

        // E2k7Installation_SetActive
        private void E2k7Installation_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // Codes 3 and up are Exchange 2007 and later, as in PageHelper's map; for lower codes
            // the page is skipped.
            if (LocalWizardGlobalData.ModExch >= 3)
            {

                string strVersion = PageHelper.ModExchToString(LocalWizardGlobalData.ModExch);

                // The resource string is a format pattern whose first placeholder receives the
                // version year, e.g. ModExch 4 gives "2010".
                label1.Text = string.Format(LocalWizardGlobalData.MyManager.GetString("EXCHDETECTEDROLES"), strVersion);

                this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

                //show roles & components
                if (!InfoInitialized)
                {
                    InfoInitialized = true;

                    if (LocalWizardGlobalData.IsMailboxServer)
                        this.lbxRoles.Items.Add(LocalWizardGlobalData.MyManager.GetString("Exchange2007MailboxRole"));
                    if (LocalWizardGlobalData.IsHubTransportServer)
                        this.lbxRoles.Items.Add(LocalWizardGlobalData.MyManager.GetString("Exchange2007HubTransportRole"));
                    if (LocalWizardGlobalData.IsEdgeServer)
                        this.lbxRoles.Items.Add(LocalWizardGlobalData.MyManager.GetString("Exchange2007EdgeTransportRole"));
                    if (LocalWizardGlobalData.IsUnifiedMessagingServer)
                        this.lbxRoles.Items.Add(LocalWizardGlobalData.MyManager.GetString("Exchange2007UnifiedMessagingServerRole"));
                    if (LocalWizardGlobalData.IsClientAccessServer)
                        this.lbxRoles.Items.Add(LocalWizardGlobalData.MyManager.GetString("Exchange2007ClientAccessServerRole"));

                    // Agent components are listed only for the two transport roles, the same roles
                    // for which Install registers agents.
                    if (LocalWizardGlobalData.IsHubTransportServer || LocalWizardGlobalData.IsEdgeServer)
                    {
                        this.lbxMsecComponents.Items.Add(LocalWizardGlobalData.MyManager.GetString("SubmittedAgent"));
                        this.lbxMsecComponents.Items.Add(LocalWizardGlobalData.MyManager.GetString("RoutingAgent"));
                        this.lbxMsecComponents.Items.Add(LocalWizardGlobalData.MyManager.GetString("SmtpAgent"));
                    }
                }
            }
            else
            {
                // Clicking Next here still raises E2k7Installation_WizardNext with
                // WorkerThreadFinished false, so Install runs once before the wizard actually
                // moves on.
                ClickTheNextButton();
                return;
            }

            // In silent mode the page advances itself, which starts Install inline.
            if (this.LocalWizardGlobalData.IsWizardSilent)
                this.GetWizard().NextButton.PerformClick();
        }

        // E2k7Installation_WizardNext
        private void E2k7Installation_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
        {
            //disable all buttons for asynch work
            this.SetWizardButtons(WizardButtons.None);

            // installation worker calls ClickTheNextButton on complete and modifies wizard controls
            if (!WorkerThreadFinished)
            {
                // The wait cursor and marquee stay until Install resets them; a marquee is used
                // because Install reports no progress.
                this.ParentForm.Cursor = Cursors.WaitCursor;
                this.label3.Visible = true;
                this.progressBar1.Visible = true;
                this.progressBar1.Style = ProgressBarStyle.Marquee;

                // Silent mode runs Install on the UI thread, so the wizard blocks until the agents
                // are handled; otherwise a worker thread keeps the UI responsive.
                if (!LocalWizardGlobalData.IsWizardSilent)
                {
                    Thread t = new Thread(new ThreadStart(Install));
                    // A background thread does not keep the process alive, so closing the wizard
                    // mid-install ends it.
                    t.IsBackground = true; //determine behavior upon app close
                    t.Start();
                }
                else
                    Install();

                // Keeps the wizard on this page; Install clicks Next again when it is done.
                e.Cancel = true;
            }
        }

        // Install
        private void Install()
        {

            // Agents are registered only on Edge or Hub Transport servers; other roles go straight
            // to re-enabling the buttons and clicking Next.
            if (LocalWizardGlobalData.IsEdgeServer || LocalWizardGlobalData.IsHubTransportServer)
            {
                // Paths are relative to ProductPath and joined by plain concatenation, so
                // ProductPath must end with a backslash.
                string strLandetroAvRoutingAgentPath = @"EmailSecurity\MEC.ExchangeAgents.LandetroAvRoutingAgent.dll";
                string strVelbeTiaPath = @"AntiSpam\SelraNix.ExchangeAgents.velbetia.dll";
                string strFenroTiaPath;
                string strZalmeZaPath = @"AntiSpam\SelraNix.ExchangeAgents.zalmeza.dll";

                // FenroTia has a separate build for codes 5 and up. For example, ModExch 6 loads
                // fenrotia.e2k13.dll, while ModExch 4 loads fenrotia.dll.
                if (LocalWizardGlobalData.ModExch >= 5)
                    strFenroTiaPath = @"AntiSpam\SelraNix.ExchangeAgents.fenrotia.e2k13.dll";
                else
                    strFenroTiaPath = @"AntiSpam\SelraNix.ExchangeAgents.fenrotia.dll"; // Use E2k10 version.

                // ModExch 8 replaces all four paths, including the FenroTia choice above, with
                // e2k25 builds.
                if (LocalWizardGlobalData.ModExch == 8)
                {
                    strLandetroAvRoutingAgentPath = @"EmailSecurity\MEC.ExchangeAgents.LandetroAvRoutingAgent.e2k25.dll";
                    strVelbeTiaPath = @"AntiSpam\SelraNix.ExchangeAgents.velbetia.e2k25.dll";
                    strFenroTiaPath = @"AntiSpam\SelraNix.ExchangeAgents.fenrotia.e2k25.dll";
                    strZalmeZaPath = @"AntiSpam\SelraNix.ExchangeAgents.zalmeza.e2k25.dll";
                }

                // InstallAgent's outcome is not read here; success is checked afterwards by asking
                // whether each agent is both registered and enabled.
                LocalWizardGlobalData.pIE2kxBase.InstallAgent("LandetroAvRoutingAgent", LocalWizardGlobalData.ProductPath + strLandetroAvRoutingAgentPath, "MEC.ExchangeAgents.LandetroAvRoutingAgentFactory");
                LocalWizardGlobalData.pIE2kxBase.InstallAgent("VelbeTia", LocalWizardGlobalData.ProductPath + strVelbeTiaPath, "SelraNix.ExchangeAgents.VelbeTiaFactory");

                // Flag names differ from agent names: LandetroAvRoutingAgent sets
                // InstallMSECRoutingAgentIdentitySuccess, and VelbeTia sets
                // InstallSmtpAgentSuccess.
                LocalWizardGlobalData.InstallMSECRoutingAgentIdentitySuccess = LocalWizardGlobalData.pIE2kxBase.IsAgentRegistered("LandetroAvRoutingAgent") && LocalWizardGlobalData.pIE2kxBase.IsAgentEnabled("LandetroAvRoutingAgent");
                LocalWizardGlobalData.InstallSmtpAgentSuccess = LocalWizardGlobalData.pIE2kxBase.IsAgentRegistered("VelbeTia") && LocalWizardGlobalData.pIE2kxBase.IsAgentEnabled("VelbeTia");

                //Set VelbeTia Priority
                if (LocalWizardGlobalData.InstallSmtpAgentSuccess)
                    LocalWizardGlobalData.pIE2kxBase.SetAgentPriority("VelbeTia", 1);

                //Set VelbeTia + AgentIdentity Priority
                if (LocalWizardGlobalData.InstallMSECRoutingAgentIdentitySuccess)
                    LocalWizardGlobalData.pIE2kxBase.SetAgentPriority("LandetroAvRoutingAgent", 2);

                // FenroTia and ZalmeZa are installed only after VelbeTia and
                // LandetroAvRoutingAgent have been given priorities 1 and 2, where those two
                // succeeded.
                LocalWizardGlobalData.pIE2kxBase.InstallAgent("FenroTia", LocalWizardGlobalData.ProductPath + strFenroTiaPath, "SelraNix.ExchangeAgents.FenroTiaFactory");
                LocalWizardGlobalData.pIE2kxBase.InstallAgent("ZalmeZa", LocalWizardGlobalData.ProductPath + strZalmeZaPath, "SelraNix.ExchangeAgents.ZalmeZaFactory");

                // FenroTia sets InstallSubmittedAgentSuccess, and ZalmeZa sets
                // InstallRoutedAgentSuccess.
                LocalWizardGlobalData.InstallSubmittedAgentSuccess = LocalWizardGlobalData.pIE2kxBase.IsAgentRegistered("FenroTia") && LocalWizardGlobalData.pIE2kxBase.IsAgentEnabled("FenroTia");
                LocalWizardGlobalData.InstallRoutedAgentSuccess = LocalWizardGlobalData.pIE2kxBase.IsAgentRegistered("ZalmeZa") && LocalWizardGlobalData.pIE2kxBase.IsAgentEnabled("ZalmeZa");

                // Priorities move to the journaling agent's value only when FenroTia, ZalmeZa and
                // VelbeTia all succeeded; LandetroAvRoutingAgent stays at 2.
                if (LocalWizardGlobalData.InstallSubmittedAgentSuccess && LocalWizardGlobalData.InstallRoutedAgentSuccess && LocalWizardGlobalData.InstallSmtpAgentSuccess)
                {
                    int priority;
                    // A value of 0 or less counts as not found and is only logged. Otherwise, e.g.
                    // 7, the three agents are each set to 7, in the order ZalmeZa, FenroTia,
                    // VelbeTia.
                    if ((priority = LocalWizardGlobalData.pIE2kxBase.GetAgentPriority("Journaling Agent")) > 0)
                    {
                        LocalWizardGlobalData.pIE2kxBase.SetAgentPriority("ZalmeZa", priority);
                        LocalWizardGlobalData.pIE2kxBase.SetAgentPriority("FenroTia", priority);
                        LocalWizardGlobalData.pIE2kxBase.SetAgentPriority("VelbeTia", priority);
                    }
                    else
                        Trace.WriteLine("warning: 'Journaling Agent' priority not set", CATEGORY);
                }

                /* restart transport process //reapply settings */
                ServiceHelper.RestartMEServices(CATEGORY);
                // Runs after all registration and priority changes, on both the worker and silent
                // paths.
                LocalWizardGlobalData.pIE2kxBase.RestartTransportService();
            }

            // Control.Invoke runs the button and cursor changes on the UI thread and blocks the
            // worker until they are done; when called from the UI thread in silent mode, it runs
            // directly.
            this.Invoke((MethodInvoker)delegate
            {
                //enable wizard button
                this.SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

                //Change the cursor back to normal shape.
                this.ParentForm.Cursor = Cursors.Arrow;
            });

            // Must be set before the click below, or the re-entered E2k7Installation_WizardNext
            // would start Install again.
            WorkerThreadFinished = true;

            // click the next button
            WizardSheet wizardSheet = (WizardSheet)this.ParentForm;
            // Runs the click on the UI thread; the resulting WizardNext sees WorkerThreadFinished
            // true and does not cancel, so the wizard advances.
            wizardSheet.NextButton.Invoke(new MethodInvoker(this.ClickTheNextButton));
        }

        // Utility Functions
        #region utility

        // merge_ipperimeterlists
        private void merge_ipperimeter_lists(System.Collections.ArrayList oldipperimeterlist, System.Collections.ArrayList autoipperimeterlist)
        {
            // Appends to oldipperimeterlist, in place, each entry of autoipperimeterlist not
            // already present, keeping order; e.g. old [a, b] and auto [b, c, c] give [a, b, c].
            foreach (object o in autoipperimeterlist)
            {
                if (!oldipperimeterlist.Contains(o))
                    oldipperimeterlist.Add(o);
            }
        }

        // ClickTheNextButton
        private void ClickTheNextButton()
        {
            // Assumes the page is hosted directly in a WizardSheet; the cast throws otherwise.
            WizardSheet wizardSheet = (WizardSheet)this.ParentForm;
            wizardSheet.NextButton.PerformClick();
        }

        #endregion

        // E2k7Installation_WizardBack
        private void E2k7InstallationPage_WizardBack(object sender, Wizard.UI.WizardPageEventArgs e)
        {
            // Only clean installs override Back; otherwise NewPage is left as the wizard set it.
            if (LocalWizardGlobalData.CleanInstall)
            {
                 // The version test equals ModExch >= 4, so for ModExch 3 the MoveToExchangeFolder
                 // choice is ignored and the actions or SMTP page is used.
                 if (((LocalWizardGlobalData.ModExch == 4) || (LocalWizardGlobalData.ModExch >= 5)) && LocalWizardGlobalData.MoveToExchangeFolder)
                {
                    //overriding wizard navigation
                    e.NewPage = "MoveToExchangePage"; //backtrackking
                }
                else if (!LocalWizardGlobalData.SkipActionsPage)
                    e.NewPage = "DefaultASActionPage";
                else
                    e.NewPage = "SMTPServerPage";
            }
        }

        // E2k7Installation_QueryCancel
        private void E2k7Installation_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // No is the default button, so pressing Enter keeps the wizard open; only Yes lets the
            // cancel proceed.
            if (DialogResult.Yes == MessageBox.Show(resources.WantToQuit, resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2))
                e.Cancel = false;
            else
                e.Cancel = true;
        }

        #endregion interface

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(E2k7InstallationPage));
            this.lbxRoles = new System.Windows.Forms.ListBox();
            this.lbxMsecComponents = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardBanner1
            // 
            resources.ApplyResources(this.wizardBanner1, "wizardBanner1");
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.lbxMsecComponents);
            this.panel1.Controls.Add(this.lbxRoles);
            // 
            // lbxRoles
            // 
            this.lbxRoles.FormattingEnabled = true;
            resources.ApplyResources(this.lbxRoles, "lbxRoles");
            this.lbxRoles.Name = "lbxRoles";
            // 
            // lbxMsecComponents
            // 
            this.lbxMsecComponents.FormattingEnabled = true;
            resources.ApplyResources(this.lbxMsecComponents, "lbxMsecComponents");
            this.lbxMsecComponents.Name = "lbxMsecComponents";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // E2k7InstallationPage
            // 
            resources.ApplyResources(this, "$this");
            this.Name = "E2k7InstallationPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.E2k7Installation_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.E2k7Installation_WizardNext);
            this.WizardBack += new Wizard.UI.WizardPageEventHandler(this.E2k7InstallationPage_WizardBack);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.E2k7Installation_QueryCancel);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
