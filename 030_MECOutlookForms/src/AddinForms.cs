// The add-in's credentials, about and notification forms (the add-in module, 107, opens them):
// plain WinForms built in code. The credentials form checks the typed log-in against the client
// access service through the core's Manager, as the settings form does.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using MEC.Outlook.Core;

namespace MEC.Outlook.Forms
{
    public class CredentialsForm : Form
    {
        private readonly TextBox txtUser = new TextBox { Left = 100, Top = 10, Width = 220 };
        private readonly TextBox txtPassword = new TextBox { Left = 100, Top = 40, Width = 220, UseSystemPasswordChar = true };
        private readonly CheckBox chkSave = new CheckBox { Left = 100, Top = 70, Width = 220, Text = "Save credentials" };
        private readonly Label lblResult = new Label { Left = 10, Top = 100, Width = 310 };

        public CredentialsForm(CultureInfo ci)
        {
            System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
            Text = Properties.Resources.Addin_Title;
            ClientSize = new Size(330, 160);
            Button ok = new Button { Text = "OK", Left = 160, Top = 125 };
            Button cancel = new Button { Text = "Cancel", Left = 245, Top = 125, DialogResult = DialogResult.Cancel };
            ok.Click += BtnOK_Click;
            Controls.AddRange(new Control[] { new Label { Text = "User name", Left = 10, Top = 13 }, txtUser,
                new Label { Text = "Password", Left = 10, Top = 43 }, txtPassword, chkSave, lblResult, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string WebServiceUrl { get; set; }
        public bool AcceptChanges { get; private set; }
        public bool SuccessAuth { get; private set; }
        public bool SaveCredentials { get { return chkSave.Checked; } }
        public string EncryptedUsername { get; private set; }
        public string EncryptedPassword { get; private set; }
        public string UserDomain { get; private set; }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            // Domain\User or User@domain, as the settings form splits them.
            string[] parts = txtUser.Text.Split('\\', '@');
            string user = txtUser.Text.Contains("\\") ? parts[1] : parts[0];
            UserDomain = txtUser.Text.Contains("\\") ? parts[0] : (parts.Length > 1 ? parts[1] : string.Empty);
            EncryptedUsername = Crypt.EncryptString(Crypt.ToSecureString(user));
            EncryptedPassword = Crypt.EncryptString(Crypt.ToSecureString(txtPassword.Text));
            ClientServiceProps props = new ClientServiceProps { URL = WebServiceUrl, EncUsername = EncryptedUsername, EncPassword = EncryptedPassword, Domain = UserDomain };
            AuthCheck result = new Manager().AuthUserCheckTask(props);
            SuccessAuth = result == AuthCheck.Success;
            if (SuccessAuth)
            {
                AcceptChanges = true;
                Close();
            }
            else
                lblResult.Text = result == AuthCheck.Fail ? Properties.Resources.Credentials_Fail : Properties.Resources.Credentials_Error;
        }
    }

    public class AboutForm : Form
    {
        public AboutForm()
        {
            Text = Properties.Resources.Addin_Title;
            ClientSize = new Size(330, 90);
            Load += delegate
            {
                Controls.Add(new Label { Left = 10, Top = 10, Width = 310, Height = 70, Text = string.Format("{0}\r\nVersion {1} (build {2})\r\n{3}",
                    Properties.Resources.Addin_Title, Manager.GetVersion(), Manager.GetBuild(),
                    Settings == null ? string.Empty : (Settings.UseCustomMElocation ? Settings.CustomMElocation : Settings.DefaultMElocation)) });
            };
        }

        public AddInSettings Settings { get; set; }
    }

    public class NotificationForm : Form
    {
        private readonly NotificationType type;

        public NotificationForm(string title, string text, NotificationType type)
        {
            this.type = type;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 60);
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = text });
        }

        /// <summary>Shows the notification for the given seconds, then closes it; Hide shows nothing.</summary>
        public void ShowNotification(int seconds)
        {
            if (type == NotificationType.Hide)
                return;
            Timer timer = new Timer { Interval = seconds * 1000 };
            timer.Tick += delegate { timer.Stop(); Close(); };
            Show();
            timer.Start();
        }
    }
}
