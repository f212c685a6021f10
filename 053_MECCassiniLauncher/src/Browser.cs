/*
 * Hosts a maximized form filled by an embedded WebBrowser that navigates to the URL given to the
 * constructor once the form loads, and ends the whole application when the form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace MEC.Cassini.Launcher
{
	public class Browser : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.WebBrowser webBrowser;
		private string url;

		public Browser(string url)
		{
			InitializeComponent();
			this.url = url;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			webBrowser = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			//
			// webBrowser
			//
			webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			webBrowser.Location = new System.Drawing.Point(0, 0);
			webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			webBrowser.Name = "internetExplorer";
			webBrowser.Size = new System.Drawing.Size(292, 273);
			webBrowser.TabIndex = 0;
			// 
			// Browser
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(292, 273);
			this.Controls.Add(webBrowser);
			this.Name = "Browser";
			this.Text = "Browser";
			WindowState = System.Windows.Forms.FormWindowState.Maximized;
			Load += new System.EventHandler(this.Browser_Load);
			Closed += new System.EventHandler(this.Browser_Closed);
			this.ResumeLayout(false);
		}
		#endregion

		private void Browser_Load(object sender, System.EventArgs e)
		{
            this.Text = Resources.ProductName;
			webBrowser.Navigate(url);
		}

		private void Browser_Closed(object sender, System.EventArgs e)
		{
            // Exiting the application, not just closing this form, is what ends the process,
            // because the hidden splash form is still the main form of the message loop.
            Application.Exit();
		}
	}
}
