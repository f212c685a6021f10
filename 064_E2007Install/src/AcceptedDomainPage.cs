// The accepted-domain page and the IP address dialog of the SMTP server page, which the wizard
// opens; written from their callers and the strings of the wizard's resources.
using System;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using Wizard.UI;

namespace E2007Install
{
	/// <summary>The domains Exchange accepts mail for (from Exchange, edited here); stored on Next.</summary>
	public class AcceptedDomainPage : InternalWizardPage
	{
		const string CATEGORY = "e2k7wizard";

		private GlobalData LocalWizardGlobalData;
		private ListBox listBoxDomains = new ListBox();
		private TextBox textBoxDomain = new TextBox();
		private Button buttonAdd = new Button();
		private Button buttonRemove = new Button();

		public AcceptedDomainPage(ref GlobalData WizardGlobalData)
		{
			LocalWizardGlobalData = WizardGlobalData;
			Name = "AcceptedDomainPage";
			wizardBanner1.Title = resources.AccepteddomainsTitle;
			wizardBanner1.Subtitle = resources.AccepteddomainsSubtitle;
			textBoxDomain.SetBounds(24, 16, 300, 20);
			buttonAdd.SetBounds(336, 14, 75, 23);
			listBoxDomains.SetBounds(24, 48, 300, 160);
			buttonRemove.SetBounds(336, 48, 75, 23);
			buttonAdd.Text = "Add";
			buttonRemove.Text = "Remove";
			buttonAdd.Click += buttonAdd_Click;
			buttonRemove.Click += delegate
			{
				if (listBoxDomains.SelectedItem == null)
					return;
				LocalWizardGlobalData.AcceptedDomains.Remove((string)listBoxDomains.SelectedItem);
				listBoxDomains.Items.Remove(listBoxDomains.SelectedItem);
			};
			panel1.Controls.AddRange(new Control[] { textBoxDomain, buttonAdd, listBoxDomains, buttonRemove });
			SetActive += AcceptedDomainPage_SetActive;
			WizardNext += AcceptedDomainPage_WizardNext;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			string domain = textBoxDomain.Text.Trim();
			if (Uri.CheckHostName(domain) != UriHostNameType.Dns)
			{
				MessageBox.Show(resources.InvalidDomain, resources.WizardHeading);
				return;
			}
			if (LocalWizardGlobalData.AcceptedDomains.ContainsKey(domain))
			{
				MessageBox.Show(resources.ADDDOMAINALREADYINLIST, resources.WizardHeading);
				return;
			}
			LocalWizardGlobalData.AcceptedDomains.Add(domain, "");
			listBoxDomains.Items.Add(domain);
			textBoxDomain.Clear();
		}

		private void AcceptedDomainPage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SetWizardButtons(WizardButtons.Back | WizardButtons.Next);
			listBoxDomains.Items.Clear();
			foreach (string s in LocalWizardGlobalData.AcceptedDomains.Keys)
				listBoxDomains.Items.Add(s);
			if (LocalWizardGlobalData.IsWizardSilent)
				GetWizard().NextButton.PerformClick();
		}

		private void AcceptedDomainPage_WizardNext(object sender, WizardPageEventArgs e)
		{
			if (LocalWizardGlobalData.AcceptedDomains.Count == 0)
			{
				MessageBox.Show(resources.InvalidDomain, resources.WizardHeading);
				e.Cancel = true;
				return;
			}
			Trace.WriteLine("AcceptedDomainPage: storing " + LocalWizardGlobalData.AcceptedDomains.Count + " domain(s)", CATEGORY);
			try
			{
				e2k7.hlp.SetAcceptedDomain(LocalWizardGlobalData.AcceptedDomains);
				e2k7.hlp_avapi.SetAcceptedDomain(LocalWizardGlobalData.AcceptedDomains);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, resources.WizardHeading, MessageBoxButtons.OK, MessageBoxIcon.Error);
				e.Cancel = true;
			}
		}
	}

	/// <summary>Asks for one perimeter server's IP address.</summary>
	public class AddIPAddress : Form
	{
		private GlobalData LocalWizardGlobalData;
		private TextBox textBoxIP = new TextBox();
		private Button buttonOk = new Button();
		private Button buttonCancel = new Button();

		public AddIPAddress(GlobalData WizardGlobalData)
		{
			LocalWizardGlobalData = WizardGlobalData;
			Text = resources.enterAnIp;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new System.Drawing.Size(260, 80);
			textBoxIP.SetBounds(12, 12, 236, 20);
			buttonOk.SetBounds(92, 44, 75, 23);
			buttonCancel.SetBounds(173, 44, 75, 23);
			buttonOk.Text = "OK";
			buttonCancel.Text = "Cancel";
			buttonOk.DialogResult = DialogResult.OK;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonOk.Click += buttonOk_Click;
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
			Controls.AddRange(new Control[] { textBoxIP, buttonOk, buttonCancel });
		}

		public string IPAddress
		{
			get { return textBoxIP.Text.Trim(); }
			set { textBoxIP.Text = value; }
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			System.Net.IPAddress ip;
			if (!System.Net.IPAddress.TryParse(IPAddress, out ip))
			{
				MessageBox.Show(resources.enterAnIp, resources.WizardHeading);
				DialogResult = DialogResult.None;
			}
			else if (LocalWizardGlobalData.PerimeterIPList.ContainsKey(IPAddress))
			{
				MessageBox.Show(resources.ADDIPALREADYINLIST, resources.WizardHeading);
				DialogResult = DialogResult.None;
			}
		}
	}
}
