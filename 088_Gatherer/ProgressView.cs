// The Gatherer's progress window (IProgressView): the main window of the run.
// It shows the status line (a link to the folder when the logs stay on this machine) and the progress bar; once
// shown it lets the controller go on (version check, legal view). OK ends the program; Cancel, after the question,
// stops the gathering by ending the program.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Gatherer
{
	public class ProgressView : Form, IProgressView
	{
		private readonly LinkLabel lblStatus = new LinkLabel();
		private readonly ProgressBar progressBar = new ProgressBar();
		private readonly Button btnOK = new Button();
		private readonly Button btnCancel = new Button();
		private string folder;

		public IGathererController Controller { get; set; }

		public ProgressView()
		{
			Name = "ProgressView";
			ClientSize = new Size(420, 110);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ControlBox = false;
			StartPosition = FormStartPosition.CenterScreen;

			lblStatus.Name = "lblStatus";
			lblStatus.SetBounds(12, 12, 396, 36);
			lblStatus.LinkArea = new LinkArea(0, 0);
			lblStatus.LinkClicked += delegate { if (folder != null) Process.Start(folder); };
			progressBar.Name = "progressBar";
			progressBar.SetBounds(12, 50, 396, 16);
			progressBar.Step = 1;
			btnOK.Name = "btnOK";
			btnOK.SetBounds(252, 76, 75, 23);
			btnOK.Visible = false;
			btnOK.Click += delegate { Application.Exit(); };
			btnCancel.Name = "btnCancel";
			btnCancel.SetBounds(333, 76, 75, 23);
			btnCancel.Click += btnCancel_Click;
			Controls.AddRange(new Control[] { lblStatus, progressBar, btnOK, btnCancel });
			UpdateFormLanguageText();

			Shown += delegate { Controller.ViewShown(); };
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(this, Resource.ResourceManager["wishToCancel"], Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				Environment.Exit(1);
		}

		public void UpdateProgressBarMaximum(int NewMaximum)
		{
			progressBar.Value = 0;
			progressBar.Maximum = NewMaximum;
		}

		public void UpdateStatus(string status, params object[] args)
		{
			folder = null;
			lblStatus.LinkArea = new LinkArea(0, 0);
			lblStatus.Text = Format(status, args);
		}

		/// <summary>The status with its first argument, a folder, as a link that opens it.</summary>
		public void UpdateStatusURL(string status, params object[] args)
		{
			string text = Format(status, args);
			folder = args != null && args.Length > 0 ? Convert.ToString(args[0]) : null;
			lblStatus.Text = text;
			int at = folder == null ? -1 : text.IndexOf(folder, StringComparison.Ordinal);
			lblStatus.LinkArea = at < 0 ? new LinkArea(0, 0) : new LinkArea(at, folder.Length);
		}

		private static string Format(string status, object[] args)
		{
			return args == null || args.Length == 0 ? status : string.Format(status, args);
		}

		public void UpdateProgressBar()
		{
			if (progressBar.Value < progressBar.Maximum)
				progressBar.PerformStep();
		}

		public void ShowOKButton()
		{
			progressBar.Value = progressBar.Maximum;
			btnCancel.Visible = false;
			btnOK.Visible = true;
		}

		public void UpdateTitle(string NewTitle)
		{
			Text = NewTitle;
		}

		public void UpdateFormLanguageText()
		{
			btnOK.Text = Resource.ResourceManager["OK"];
			btnCancel.Text = Resource.ResourceManager["cancel"];
		}
	}
}
