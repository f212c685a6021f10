/*
 * Shows a borderless splash, then on the first timer tick reads the server settings file, may send
 * one warm-up request, and opens the site in the embedded Browser form or in an external Internet
 * Explorer process. The splash stays the main form while hidden, so every path ends through
 * Application.Exit: on a settings error, when the Browser closes, or when the external process
 * exits.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;
using System.Data;
using System.Net;
using MEC.Cassini.Common;
using LANDETRO.Common.Win.Localization;

namespace MEC.Cassini.Launcher
{
	public class Start : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Timer timer;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.Label lblAction;
		private System.ComponentModel.IContainer components;
		private LocalizationProvider localizationProvider;
		/// <summary>
		/// Set in Main before any Start instance is created, which is why it is static.
		/// </summary>
		private static bool bUseIE = false;

		public Start()
		{
			InitializeComponent();
            localizationProvider.ApplyCulture("MEC", "en-US", LocalizationOrder.Codebehind);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Start));
			this.lblTitle = new System.Windows.Forms.Label();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.lblAction = new System.Windows.Forms.Label();
			this.localizationProvider = new LANDETRO.Common.Win.Localization.LocalizationProvider(this.components);
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			resources.ApplyResources(this.lblTitle, "lblTitle");
			this.lblTitle.ForeColor = System.Drawing.Color.Navy;
			this.lblTitle.Name = "lblTitle";
			// 
			// timer
			// 
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			// 
			// lblAction
			// 
			resources.ApplyResources(this.lblAction, "lblAction");
			this.lblAction.ForeColor = System.Drawing.Color.Maroon;
			this.lblAction.Name = "lblAction";
			// 
			// localizationProvider
			// 
			this.localizationProvider.AddForm(this);
			// 
			// Start
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lblAction);
			this.Controls.Add(this.lblTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "Start";
			this.Load += new System.EventHandler(this.Start_Load);
			this.ResumeLayout(false);

		}
		#endregion

		[STAThread]
		static void Main(string[] args)
		{
			// Only the first argument is checked, ignoring case and surrounding spaces, so "/IE "
			// also selects the external browser.
			if(args.Length >= 1 && args[0].ToLower().Trim() == "/ie")
				bUseIE = true;
            System.Windows.Forms.Application.Run(new Start());
		}

		private void Start_Load(object sender, System.EventArgs e)
		{
			// The work is deferred to the timer so the splash is shown before the blocking
			// settings read and request run on the UI thread.
			timer.Enabled = true;
		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			// Disabled first so startup runs only once.
			timer.Enabled = false;

			// read settings
            lblAction.Text = Resources.ActionLoadConfig;
			// Forces an immediate repaint, because the following steps block the message loop and
			// the label would otherwise not update.
			this.Refresh();

            // read local settings (including execution path)
            string pathSettings = ConfigurationManager.AppSettings["SettingsDir"];
            // SettingsDir is joined directly to the file name, so it must end with a path
            // separator.
            string pathCurrent = (pathSettings != null) ? pathSettings : AppDomain.CurrentDomain.BaseDirectory;

            // read general settings
            string filenameSettings = pathCurrent + "CSettings.xml";
			CassiniSettings cassiniSettings = new CassiniSettings();
			int port;
			string home;
			string url;
			bool bOptimize;
			try
			{
				cassiniSettings.ReadXml(filenameSettings, System.Data.XmlReadMode.IgnoreSchema);

				// get port
				port = cassiniSettings.Cassini[0].port;
				if(port<=0)
				{
					this.Hide();
					LANDETRO.Common.Win.Localization.MessageBox.Show(this, Resources.ErrorSrv, Resources.ErrorTitle, 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					Stop();
					return;
				}
				// get home directory
                home = cassiniSettings.Cassini[0].home;
				url = String.Format("http://127.0.0.1:{0}/{1}", port, home);

				// get optimize flag
				bOptimize = cassiniSettings.Cassini[0].optimize;
			}
			catch(Exception ex)
			{
				this.Hide();
				LANDETRO.Common.Win.Localization.MessageBox.Show(this, Resources.ErrorSettings + " " + ex.ToString(), Resources.ErrorTitle, 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				Stop();
				return;
			}

			// request main page
			if(bOptimize)
			{
                lblAction.Text = Resources.ActionRequest;
				this.Refresh();
				try
				{
					// A failed warm-up only raises a warning, and startup still goes on to open
					// the site.
					PerformInitialRequest(url);
				}
				catch
				{
					this.Hide();
					LANDETRO.Common.Win.Localization.MessageBox.Show(this, Resources.WarnRequest, Resources.WarningTitle, 
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}

			// ready
			lblAction.Text = Resources.ActionReady;
			this.Refresh();
			this.Hide();

			// start browser
			if(!bUseIE)
			{
				// start browser
				new Browser(url).Show();
			}
			else
			{
				// start ie
				StartIE(url);
			}
		}

		private void PerformInitialRequest(string url)
		{
			using (WebClient req = new WebClient())
			{
				// The returned stream is never read; opening it is enough to make the server handle
				// the first request.
				req.OpenRead(url).Close();
			}
		}

		private void StartIE(string url)
		{
			Process proc = new Process();
			// Required for Exited to fire, which ties the launcher's lifetime to the external
			// browser.
			proc.EnableRaisingEvents = true;
			proc.StartInfo.FileName = "iexplore.exe";
			proc.StartInfo.Arguments = url;
			proc.Exited += new EventHandler(process_Exited);
			proc.Start();
		}

		private void process_Exited(object sender, System.EventArgs e)
		{
			Stop();
		}

		private void Stop()
		{
            Application.Exit();
		}
	}
}
