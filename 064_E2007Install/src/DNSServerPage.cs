/*
 * Wizard page that chooses between the DNS server option already in use and a server address the
 * user types. When Next is pressed, the choice is written to the GlobalData given to the
 * constructor and passed to e2k7.hlp.SetDNSServer; Next is cancelled if the alternate option has
 * an empty box. The test button picks an address the same way, sends one A query for a fixed host
 * name through Resolver.Lookup and reports the result in a message box. In silent mode the page
 * presses Next itself as soon as it becomes active.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Wizard.UI;
using MEC.IpRequest;

namespace E2007Install
{
    public partial class DNSServerPage : InternalWizardPage
    {
        /// <summary>
        /// Trace category passed with every Trace.WriteLine on this page.
        /// </summary>
        const string CATEGORY = "e2k7wizard";
        /// <summary>
        /// Wizard state from the constructor; Next writes DNSServerUseDefault and DNSServerCustom
        /// into it, and SetActive reads IsWizardSilent from it.
        /// </summary>
        private GlobalData LocalWizardGlobalData = null;

        public DNSServerPage(GlobalData WizardGlobalData)
        {
            Trace.WriteLine("MoveToExchangePage::DNSServerPage()", CATEGORY);

            InitializeComponent();

            this.LocalWizardGlobalData = WizardGlobalData;

            wizardBanner1.Subtitle = resources.DNSSubTitle;
            wizardBanner1.Title = resources.DNSTitle;

            // InitializeComponent checks the use-same radio button before its CheckedChanged
            // handler is attached, so the handler never runs for that first state; this call
            // disables the text box to match it.
            this.disable_enable_dns_textbox();
        }

        private void DNSServerPage_WizardNext(object sender, WizardPageEventArgs e)
        {
            try
            {
                // Both branches store the choice in the global data and pass it to SetDNSServer;
                // the default branch passes an empty string because it uses no typed address.
                if (this.radioButtonDSNUseSame.Checked)
                {
                    this.LocalWizardGlobalData.DNSServerUseDefault = true;
                    e2k7.hlp.SetDNSServer(true, "");
                }
                else
                {
                    this.LocalWizardGlobalData.DNSServerUseDefault = false;
                    // Only emptiness is checked here, so any non-empty text is stored and passed
                    // on as typed; the test button is where the text gets parsed as an IP address.
                    if (this.textBoxDNSServer.Text.Length > 0)
                    {
                        this.LocalWizardGlobalData.DNSServerCustom = this.textBoxDNSServer.Text;
                        e2k7.hlp.SetDNSServer(false, textBoxDNSServer.Text);
                    }
                    else
                    {
                        MessageBox.Show(resources.DNSSPECIFYSERVER, resources.WizardHeading,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                        // Cancelling keeps the wizard on this page so the user can fill in the
                        // box.
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: failed to set DNS server option" + ex.Message, CATEGORY);
                MessageBox.Show(ex.Message, resources.WizardHeading,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Any exception from storing or applying the choice is shown to the user and also
                // keeps the wizard on this page.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns the first IPv4 DNS server of the first usable interface, in the order
        /// GetAllNetworkInterfaces lists them. Interfaces that are down, report a speed of zero or
        /// less, or are loopback or tunnel are skipped, and IPv6 servers are passed over. For
        /// example, an up Ethernet adapter listing an IPv6 server and then an IPv4 one yields the
        /// IPv4 one. If nothing qualifies, IPAddress.None is returned as the not-found marker.
        /// </summary>
        public static IPAddress GetDefaultDNSServer()
        {
            // get PC network interface - we are interested in public or LAN

            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in nics)
            {
                // filter out inactive nics
                if (ni.OperationalStatus != OperationalStatus.Up || ni.Speed <= 0)
                    continue;

                // filter out loopback nics
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback
                   || ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;

                // get the nic's dns servers
                IPAddressCollection dnsCollection = ni.GetIPProperties().DnsAddresses;
                if (dnsCollection.Count >= 1)
                {
                    foreach (IPAddress ip in dnsCollection)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return ip;
                        }
                    }
                }
            }

            return IPAddress.None;
        }

        private void buttonTestDNSServer_Click(object sender, EventArgs e)
        {
            try
            {
                IPAddress dnsAddr;

                // The default option takes its address from GetDefaultDNSServer; otherwise
                // IPAddress.Parse throws on text that is not an address, and the catch below turns
                // that into the same failure message.
                if (this.radioButtonDSNUseSame.Checked)
                    dnsAddr = DNSServerPage.GetDefaultDNSServer();
                else
                    dnsAddr = IPAddress.Parse(this.textBoxDNSServer.Text);

                // This catches the not-found result from GetDefaultDNSServer, and no query is sent
                // in that case.
                if (dnsAddr == IPAddress.None)
                {
                    MessageBox.Show(resources.DNSSERVERPAGE_DNSQUERYFAIL, resources.WizardHeading);
                    return;
                }

                Trace.WriteLine("using DNS server: " + dnsAddr.ToString(), CATEGORY);

                Request dnsRequest = new Request();
                dnsRequest.AddQuestion(new Question("www.landetro.com", DnsType.A, DnsClass.IN));

                // A null response counts as failure; any non-null response counts as success,
                // whatever it contains.
                Response dnsResponce = Resolver.Lookup(dnsRequest, dnsAddr);
                if (dnsResponce == null)
                {
                    Trace.WriteLine("error: the DNS test failed!", CATEGORY);

                    MessageBox.Show(resources.DNSSERVERPAGE_DNSQUERYFAIL, resources.WizardHeading);
                }
                else
                {
                    Trace.WriteLine("The DNS test completed successfully", CATEGORY);

                    MessageBox.Show(resources.DNSSERVERPAGE_DNSQUERYSUCCESS, resources.WizardHeading,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("error: exception " + ex.Message, CATEGORY);
                MessageBox.Show(resources.DNSSERVERPAGE_DNSQUERYFAIL, resources.WizardHeading);
            }
        }

        /// <summary>
        /// Only this radio button has a handler. Checking the alternate one unchecks this one,
        /// which raises this same event, so both directions update the text box.
        /// </summary>
        private void radioButtonDSNUseSame_CheckedChanged(object sender, EventArgs e)
        {
            this.disable_enable_dns_textbox();
        }

        void disable_enable_dns_textbox()
        {
            if (this.radioButtonDSNUseSame.Checked)
            {
                this.textBoxDNSServer.Enabled = false;
            }
            else
            {
                this.textBoxDNSServer.Enabled = true;
            }
        }

        /// <summary>
        /// Back and Next are enabled on every activation. In silent mode clicking Next runs
        /// DNSServerPage_WizardNext with the current selection, which is the use-same option unless
        /// it was changed, so the page is passed without user input.
        /// </summary>
        private void DNSServerPage_SetActive(object sender, CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Back | WizardButtons.Next);

            if (LocalWizardGlobalData.IsWizardSilent)
            {
                GetWizard().NextButton.PerformClick();
            }
        }

        private void DNSServerPage_QueryCancel(object sender, CancelEventArgs e)
        {
            // The second button (No) is the default, so pressing Enter keeps the wizard open; only
            // an explicit Yes lets the cancel go ahead.
            if (DialogResult.Yes == MessageBox.Show(resources.WantToQuit, resources.WizardHeading, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2))
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }
        }
    }
}
