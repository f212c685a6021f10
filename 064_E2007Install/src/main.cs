/*
 * Restarts a fixed set of Windows services and provides two wizard pages that share a GlobalData
 * object handed in by whoever creates them. ServiceHelper stops each named service in list order,
 * waiting for each one to finish, then starts them in reverse order. Every step is logged to Trace
 * under the caller's category, and errors are caught per service so one failure does not halt the
 * rest. SMTPServerPage keeps a list box in step with GlobalData.PerimeterIPList and, on Next,
 * passes that dictionary and a 0/1 flag to e2k7.hlp. WelcomePage fills its labels from
 * GlobalData's resource manager, and both pages press Next themselves when IsWizardSilent is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.Security;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;


namespace E2007Install
{
    public class ServiceHelper
    {
        /// <summary>
        /// Seconds to wait for each service to reach the target state; TimeSpan.FromSeconds turns
        /// 180 into three minutes per service, so a full stop or start pass can block for several
        /// times that.
        /// </summary>
        private const int ServiceStateChangeTimeout = 180;
        
        
        
        /// <summary>
        /// Stops every service in the list, then starts them again. category is used only as the
        /// Trace category for the log lines. Per-service failures are already caught inside
        /// StopServices and StartServices, so this outer catch covers the rest of the method, such
        /// as building the list.
        /// </summary>
        public static void RestartMEServices(string category)
        {
            try
            {
                List< string> serviceList = new List<string>();
                serviceList.Add("gfimesavupdate");
                serviceList.Add("gfipop2exch");
                serviceList.Add("listserv");
                serviceList.Add("gfiasmsecatt");
                serviceList.Add("gfimesqashost");
                serviceList.Add("gfimesbackend");
                serviceList.Add("gfiscans");
                serviceList.Add("gfiscanm");
                serviceList.Add("gfimesattendant");
                
                Trace.WriteLine("Stopping services ...", category);
                StopServices(serviceList, category);
                Trace.WriteLine("Stopping services ... done", category);

                Trace.WriteLine("Starting services ...", category);
                // Reverses the list in place so start order is the opposite of stop order: the
                // last name added, which was stopped last, is started first, and the first name
                // added is started last.
                serviceList.Reverse();
                StartServices(serviceList, category);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error: Generic exception when restarting services: {0}", ex), category);
            }
        }

        
        /// <summary>
        /// Stops the services one at a time, blocking on each until it reports Stopped or the
        /// timeout passes. A name with no installed service, or a service that refuses to stop,
        /// raises an exception that is logged, and the loop moves on to the next name.
        /// </summary>
        private static void StopServices(IList<string> serviceList, string category)
        {
            foreach (string name in serviceList)
            {
                try
                {
                    // Disposing the controller at the end of each iteration releases its handle
                    // before the next name is opened.
                    using (ServiceController sc = new ServiceController(name))
                    {
                        // [B] marks the status before any action and [A] the status after the
                        // wait, so the two log lines for a service can be paired.
                        Trace.WriteLine(string.Format("Service [B][{0}][{1}]", name, sc.Status), category);

                        if (sc.Status != ServiceControllerStatus.Stopped)
                        {
                            Trace.WriteLine(string.Format("Service stopping [{0}]", name), category);
                            sc.Stop();
                        }

                        // The wait also runs when the service was already stopped, in which case
                        // it returns at once. A service still not Stopped after the timeout ends
                        // up in the TimeoutException handler below.
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(ServiceStateChangeTimeout));
                        Trace.WriteLine(string.Format("Service [A][{0}][{1}]", name, sc.Status), category);
                    }
                }
                catch (System.ServiceProcess.TimeoutException ex)
                {
                    Trace.WriteLine(string.Format("error: timeout while wating for [{0}] to stop - {1}", name, ex), category);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Error: exception when stopping service [{0}]{1}", name, ex), category);
                }
            }
        }
        
        /// <summary>
        /// Counterpart of StopServices: calls Start on each service whose status is not Running and
        /// waits up to the timeout for Running. Services already running are only logged. Failures
        /// are logged per name and the loop continues.
        /// </summary>
        private static void StartServices(IList<string> serviceList, string category)
        {
            foreach (string name in serviceList)
            {
                try
                {
                    using (ServiceController sc = new ServiceController(name))
                    {
                        if (sc.Status != ServiceControllerStatus.Running)
                        {
                            Trace.WriteLine(string.Format("Service [B][{0}][{1}]", name, sc.Status), category);
                            Trace.WriteLine(string.Format("Service starting [{0}]", name), category);
                            sc.Start();
                            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(ServiceStateChangeTimeout));
                            
                            Trace.WriteLine(string.Format("Service [A][{0}][{1}]", name, sc.Status), category);
                        }
                        else
                        {
                            Trace.WriteLine(string.Format("Service already up [{0}][{1}]", name, sc.Status), category);
                        }
                    }
                }
                catch (System.ServiceProcess.TimeoutException ex)
                {
                    Trace.WriteLine(string.Format("error: timeout while wating for [{0}] to start - {1}", name, ex), category);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Error: exception when starting service [{0}]{1}", name, ex), category);
                }
            }
        }
    }

    #region SMTPServerPage

    /// <summary>
    /// Reskinned interior page for the SMTP IP address configuration
    /// </summary>
    public class SMTPServerPage : Wizard.UI.InternalWizardPage
    {
        /// <summary>
        /// Trace category shared by every log line this page writes.
        /// </summary>
        const string CATEGORY = "e2k7wizard";

        /// <summary>
        /// localcopy of the data
        /// </summary>
        private GlobalData LocalWizardGlobalData;
        /// <summary>
        /// required by designer(not used)
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton radioButtonNotPerimeterServer;
        private System.Windows.Forms.RadioButton radioButtonPerimeterServer;
        private System.Windows.Forms.ListBox listBoxIPAddressList;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button buttonAdd;


        /// <summary>
        /// InitializeComponent must run before the enable helpers, because they read the controls
        /// it creates. The designer checks radioButtonPerimeterServer, so the list and both buttons
        /// start disabled. Additions and removals made through this page go to the PerimeterIPList
        /// of the GlobalData passed in here, and that is the data the Next handler sends on.
        /// </summary>
        public SMTPServerPage( GlobalData WizardGlobalData)
        {
            System.Diagnostics.Trace.WriteLine("MoveToExchangePage::SMTPServerPage()", CATEGORY);



            this.InitializeComponent();
            this.wizardBanner1.Subtitle = resources.SMTPServersSubtitle;
            this.wizardBanner1.Title= resources.SMTPServersTitle;
            this.LocalWizardGlobalData = WizardGlobalData;
            this.enable_disable_perimeter_ctrls();
            this.enable_disable_remove();
        }

        #region Event Handlers
        /// <summary>
        /// user clicked on the radio button to enable/disable perimeter server
        /// </summary>
        /// 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioButtonPerimeterServer_CheckedChanged(object sender, System.EventArgs e)
        {
            // Both radio buttons sit in panel1, so choosing either one unchecks the other and
            // raises this handler. Wiring only this button is therefore enough to catch both
            // transitions.
            this.enable_disable_perimeter_ctrls();
        }

        /// <summary>
        /// enables/disables the controls for IP addresses list box
        /// </summary>
        private void enable_disable_perimeter_ctrls()
        {
            // Perimeter mode turns list editing off entirely. Otherwise the list, Add and Remove
            // are all enabled, even with no selection; in that case buttonRemove_Click simply
            // returns.
            if (this.radioButtonPerimeterServer.Checked == true)
            {
                this.listBoxIPAddressList.Enabled = false;
                this.buttonAdd.Enabled = false;
                this.buttonRemove.Enabled = false;
            }
            else
            {
                this.listBoxIPAddressList.Enabled = true;
                this.buttonAdd.Enabled = true;
                this.buttonRemove.Enabled = true;
            
                
            }
        }

        /// <summary>
        /// Opens AddIPAddress as a modal dialog, and its IPAddress is read only when it returns OK.
        /// An address already present as a key is ignored without a message. Otherwise the list box
        /// item and the dictionary key are added together so the two stay in step. The value is an
        /// empty string because this page uses only the keys.
        /// </summary>
        private void buttonAdd_Click(object sender, System.EventArgs e)
        {
            //launch IP address UI
            AddIPAddress p = new AddIPAddress(this.LocalWizardGlobalData);
            if (p.ShowDialog() == DialogResult.OK)
            {
                //check if the ip has been added
                if (this.LocalWizardGlobalData.PerimeterIPList.ContainsKey(p.IPAddress) == false)
                {
                    this.listBoxIPAddressList.Items.Add(p.IPAddress);
                    this.LocalWizardGlobalData.PerimeterIPList.Add(p.IPAddress, "");
                }

            } //dialog ok
        }


        /// <summary>
        /// remove from the list box the selected ip address
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonRemove_Click(object sender, System.EventArgs e)
        {
            // SelectedIndex is -1 when no item is selected.
            if (this.listBoxIPAddressList.SelectedIndex == -1)
            {
                //nothing selected in the list box
                return;
            }

            // The item text doubles as the dictionary key. This works because buttonAdd_Click and
            // SetActive put the same strings into both the list box and the dictionary.
            string s = this.listBoxIPAddressList.Items[this.listBoxIPAddressList.SelectedIndex].ToString();

            //see if the ip is there
            if (this.LocalWizardGlobalData.PerimeterIPList.ContainsKey(s) == true)
            {
                this.LocalWizardGlobalData.PerimeterIPList.Remove(s);
                // Items.Remove removes the first item equal to s. There is only one such item,
                // because buttonAdd_Click refuses duplicate keys.
                this.listBoxIPAddressList.Items.Remove(s);
            }
        }

        private void listBoxIPAddressList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            enable_disable_remove();
        }

        /// <summary>
        /// Remove is enabled only when the non-perimeter option is checked and at least one item is
        /// selected. This runs from the constructor and on every selection change.
        /// </summary>
        private void enable_disable_remove()
        {
            if ((this.radioButtonNotPerimeterServer.Checked == true) &&
                (this.listBoxIPAddressList.SelectedIndices.Count > 0))
            {
                this.buttonRemove.Enabled = true;   
            }
            else
            {
                this.buttonRemove.Enabled = false;
            }
        }

        /// <summary>
        /// takes to the KB page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkLabel1_LinkClicked(System.Object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine("SMTPServerPage::linkLabel1_LinkClicked()", CATEGORY);
            // UseShellExecute together with the open verb hands the target to the shell, which
            // chooses the default handler instead of launching an executable directly.
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();

            psi.Verb = "open";
            psi.FileName = "http://www.vendor.example/link/entry.aspx?page=skynet&id=KBID003180";
            psi.UseShellExecute = true;

            System.Diagnostics.Process.Start(psi);   
        }

        /// <summary>
        /// Rebuilds the list box from the dictionary keys each time the page is shown, so it
        /// reflects any earlier changes to PerimeterIPList; items appear in the dictionary's key
        /// order. In silent mode the page then presses Next in code, which runs
        /// SMTPServerPage_WizardNext on the current data.
        /// </summary>
        private void SMTPServerPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.listBoxIPAddressList.Items.Clear();

                foreach (string s in this.LocalWizardGlobalData.PerimeterIPList.Keys )
                {
                    this.listBoxIPAddressList.Items.Add(s);
                }

            if (this.LocalWizardGlobalData.IsWizardSilent)
            {//avanti

                base.GetWizard().NextButton.PerformClick();
            }
        }

        /// <summary>
        /// Sends the IP dictionary to e2k7.hlp first, whatever the radio choice, so it is sent even
        /// in perimeter mode or when empty. It then sends 1 for the non-perimeter option with at
        /// least one address and 0 for perimeter mode. The non-perimeter option with zero addresses
        /// shows a warning and cancels. Any exception is logged, shown to the user, and also
        /// cancels.
        /// </summary>
        private void SMTPServerPage_WizardNext(object sender, Wizard.UI.WizardPageEventArgs e)
        {
            try
            {
                e2k7.hlp.SetPerimeterIPs(this.LocalWizardGlobalData.PerimeterIPList);
            	

                if (this.radioButtonNotPerimeterServer.Checked == true)
                {
                    if (this.LocalWizardGlobalData.PerimeterIPList.Keys.Count > 0)
                    {
                        e2k7.hlp.SetEDTNotperimetersmtp(1);
                    }
                    else
                    {
                        //there are no IP addresses in the list box; block the wizard
                        MessageBox.Show(resources.SMTPSPECIFYSERVER, resources.WizardHeading,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        // Setting Cancel keeps the wizard on this page until an address is added
                        // or the perimeter option is chosen.
                        e.Cancel = true;
                    }
                }
                else
                {
                    e2k7.hlp.SetEDTNotperimetersmtp(0);
                }

            }
            catch (System.Exception ex)
            {
                //write to the log a error message
                Trace.WriteLine("error: SMTPServerPage: " + ex.Message, CATEGORY);
                MessageBox.Show(ex.Message, resources.WizardHeading,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
          
        }

        #endregion Event Handlers


        /// <summary>
        /// Asks before the wizard closes. Button2 makes No the default, so pressing Enter does not
        /// quit. Cancel = false lets the close go ahead, and true keeps the wizard open.
        /// </summary>
        private void SMTPServerPage_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult.Yes == MessageBox.Show(resources.WantToQuit,
                resources.WizardHeading,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button2))
                e.Cancel = false;
            else
                e.Cancel = true;
        }


        /// <summary>
        /// InitializeComponent never assigns components, so the null check is what keeps this from
        /// throwing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }


        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SMTPServerPage));
            this.label1 = new System.Windows.Forms.Label();
            this.radioButtonPerimeterServer = new System.Windows.Forms.RadioButton();
            this.radioButtonNotPerimeterServer = new System.Windows.Forms.RadioButton();
            this.listBoxIPAddressList = new System.Windows.Forms.ListBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonRemove);
            this.panel1.Controls.Add(this.buttonAdd);
            this.panel1.Controls.Add(this.listBoxIPAddressList);
            this.panel1.Controls.Add(this.radioButtonNotPerimeterServer);
            this.panel1.Controls.Add(this.radioButtonPerimeterServer);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // radioButtonPerimeterServer
            // 
            this.radioButtonPerimeterServer.Checked = true;
            resources.ApplyResources(this.radioButtonPerimeterServer, "radioButtonPerimeterServer");
            this.radioButtonPerimeterServer.Name = "radioButtonPerimeterServer";
            this.radioButtonPerimeterServer.TabStop = true;
            this.radioButtonPerimeterServer.UseVisualStyleBackColor = true;
            this.radioButtonPerimeterServer.CheckedChanged += new System.EventHandler(this.radioButtonPerimeterServer_CheckedChanged);
            // 
            // radioButtonNotPerimeterServer
            // 
            resources.ApplyResources(this.radioButtonNotPerimeterServer, "radioButtonNotPerimeterServer");
            this.radioButtonNotPerimeterServer.Name = "radioButtonNotPerimeterServer";
            this.radioButtonNotPerimeterServer.UseVisualStyleBackColor = true;
            // 
            // listBoxIPAddressList
            // 
            this.listBoxIPAddressList.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxIPAddressList, "listBoxIPAddressList");
            this.listBoxIPAddressList.Name = "listBoxIPAddressList";
            this.listBoxIPAddressList.SelectedIndexChanged += new System.EventHandler(this.listBoxIPAddressList_SelectedIndexChanged);
            // 
            // buttonAdd
            // 
            resources.ApplyResources(this.buttonAdd, "buttonAdd");
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            resources.ApplyResources(this.buttonRemove, "buttonRemove");
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // SMTPServerPage
            // 
            this.Name = "SMTPServerPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.SMTPServerPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.SMTPServerPage_WizardNext);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.SMTPServerPage_QueryCancel);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion


    }// class SMTPServerPage

    #endregion SMTPServerPage



    #region Class WelcomePage
    /// <summary>
    /// Opening wizard page whose sidebar image and three labels come from the resource manager in
    /// GlobalData at construction time, on top of the designer resources.
    /// </summary>
    public class WelcomePage : Wizard.UI.ExternalWizardPage
    {
        const string CATEGORY = "e2k7wizard";

        private System.ComponentModel.IContainer components;

        System.Windows.Forms.Label WelcomeMessageOne;
        System.Windows.Forms.Label WelcomeMessageTwo;
        System.Windows.Forms.Label WelcomeMessageThree;

        // class to store important data for the installer -- created by the main form
        private GlobalData LocalWizardGlobalData; 


        /// <summary>
        /// InitializeComponent runs first because the labels and wizardSidebar1 must exist before
        /// their content is set. The WelcomeMessage2 resource is a format string whose {0} receives
        /// the text that PageHelper.ModExchToString returns for the ModExch value.
        /// </summary>
        public WelcomePage(ref GlobalData WizardGlobalData)
        {
            this.InitializeComponent();
            this.LocalWizardGlobalData = WizardGlobalData;  //local copy of data

            // GetObject returns object, so the cast throws InvalidCastException if the resource is
            // not an Image; a null result passes through the cast.
            this.wizardSidebar1.SidebarGraphic = (Image)LocalWizardGlobalData.MyManager.GetObject("SidebarGraphic");
            this.WelcomeMessageOne.Text = LocalWizardGlobalData.MyManager.GetString("WelcomeMessage");
            string ExchangeRole = PageHelper.ModExchToString(LocalWizardGlobalData.ModExch);
            this.WelcomeMessageTwo.Text = String.Format(LocalWizardGlobalData.MyManager.GetString("WelcomeMessage2"),
                                                        ExchangeRole);
            this.WelcomeMessageThree.Text = LocalWizardGlobalData.MyManager.GetString("ClickNextToContinue");

        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
                if (components != null)
                    components.Dispose();

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomePage));
            this.WelcomeMessageOne = new System.Windows.Forms.Label();
            this.WelcomeMessageTwo = new System.Windows.Forms.Label();
            this.WelcomeMessageThree = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // WelcomeMessageOne
            // 
            resources.ApplyResources(this.WelcomeMessageOne, "WelcomeMessageOne");
            this.WelcomeMessageOne.Name = "WelcomeMessageOne";
            // 
            // WelcomeMessageTwo
            // 
            resources.ApplyResources(this.WelcomeMessageTwo, "WelcomeMessageTwo");
            this.WelcomeMessageTwo.Name = "WelcomeMessageTwo";
            // 
            // WelcomeMessageThree
            // 
            resources.ApplyResources(this.WelcomeMessageThree, "WelcomeMessageThree");
            this.WelcomeMessageThree.Name = "WelcomeMessageThree";
            // 
            // WelcomePage
            // 
            this.Controls.Add(this.WelcomeMessageThree);
            this.Controls.Add(this.WelcomeMessageTwo);
            this.Controls.Add(this.WelcomeMessageOne);
            this.Name = "WelcomePage";
            resources.ApplyResources(this, "$this");
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomePage_SetActive);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.WelcomePage_QueryCancel);
            this.Controls.SetChildIndex(this.WelcomeMessageOne, 0);
            this.Controls.SetChildIndex(this.WelcomeMessageTwo, 0);
            this.Controls.SetChildIndex(this.WelcomeMessageThree, 0);
            this.Controls.SetChildIndex(this.wizardSidebar1, 0);
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// Enables only the Next button on this page. In silent mode, Next is clicked at once so an
        /// unattended run moves straight past the welcome text.
        /// </summary>
        private void WelcomePage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            base.SetWizardButtons(Wizard.UI.WizardButtons.Next);

            if (this.LocalWizardGlobalData.IsWizardSilent == true)
            {//go next
                base.GetWizard().NextButton.PerformClick();
            }
        }

        /// <summary>
        /// Same confirmation as on SMTPServerPage: No is the default, and only an explicit Yes lets
        /// the wizard close.
        /// </summary>
        private void WelcomePage_QueryCancel(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult.Yes == MessageBox.Show(resources.WantToQuit,
                                                    resources.WizardHeading,
                                                    MessageBoxButtons.YesNo,
                                                    MessageBoxIcon.Exclamation,
                                                    MessageBoxDefaultButton.Button2))
                e.Cancel = false;
            else
                e.Cancel = true;
        }




    }

    #endregion Class WelcomePage


}
