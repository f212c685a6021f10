// The product's WinForms wizard library (Wizard.UI), which the installer and troubleshooter wizards use; written from
// its callers (the troubleshooter 042): a sheet that shows its pages one at a time with Back/Next/Finish/Cancel,
// pages that raise SetActive, WizardNext, WizardBack, WizardFinish and QueryCancel, and enable the buttons they want.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.UI
{
	[Flags]
	public enum WizardButtons
	{
		None = 0,
		Back = 1,
		Next = 2,
		Finish = 4,
		Cancel = 8
	}

	/// <summary>Arguments of a page move; Cancel keeps the current page, NewPage (a page's Name) picks another than the next.</summary>
	public class WizardPageEventArgs : CancelEventArgs
	{
		public string NewPage { get; set; }
	}

	public delegate void WizardPageEventHandler(object sender, WizardPageEventArgs e);

	/// <summary>The wizard window: the pages in the order added, the button row below them.</summary>
	public class WizardSheet : Form
	{
		private readonly ArrayList pages = new ArrayList();
		private readonly Panel pagePanel = new Panel();
		private int current = -1;

		public Button BackButton = new Button();
		public WizardButton NextButton = new WizardButton();
		public Button FinishButton = new Button();
		public new Button CancelButton = new Button();

		/// <summary>The language (two letters) and the product's registry key the sheet was opened for.</summary>
		public string Language { get; private set; }
		public string ProductRegKey { get; private set; }

		public WizardSheet() : this(null, null)
		{
		}

		public WizardSheet(string language, string productRegKey)
		{
			Language = language;
			ProductRegKey = productRegKey;

			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(496, 360);

			pagePanel.SetBounds(0, 0, 496, 320);
			BackButton.Text = "< Back";
			NextButton.Text = "Next >";
			FinishButton.Text = "Finish";
			CancelButton.Text = "Cancel";
			BackButton.SetBounds(168, 328, 75, 23);
			NextButton.SetBounds(243, 328, 75, 23);
			FinishButton.SetBounds(243, 328, 75, 23);
			CancelButton.SetBounds(408, 328, 75, 23);
			FinishButton.Visible = false;

			BackButton.Click += delegate { Go(false); };
			NextButton.Click += delegate { Go(true); };
			FinishButton.Click += delegate { Finish(); };
			CancelButton.Click += delegate { Close(); };

			Controls.Add(pagePanel);
			Controls.Add(BackButton);
			Controls.Add(NextButton);
			Controls.Add(FinishButton);
			Controls.Add(CancelButton);
		}

		public IList Pages
		{
			get { return pages; }
		}

		public WizardPage CurrentPage
		{
			get { return current < 0 ? null : (WizardPage)pages[current]; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			foreach (WizardPage page in pages)
			{
				page.Visible = false;
				page.Dock = DockStyle.Fill;
				pagePanel.Controls.Add(page);
			}
			Activate(0, 1);
		}

		/// <summary>Shows the page at index, or the next one in the direction step when that page refuses (SetActive cancelled).</summary>
		private void Activate(int index, int step)
		{
			for (; index >= 0 && index < pages.Count; index += step)
			{
				WizardPage page = (WizardPage)pages[index];
				if (current >= 0)
					CurrentPage.Visible = false;
				current = index;
				page.Visible = true;
				if (page.RaiseSetActive())
					return;
			}
		}

		private void Go(bool forward)
		{
			WizardPage page = CurrentPage;
			if (page == null)
				return;
			WizardPageEventArgs e = new WizardPageEventArgs();
			if (forward)
				page.RaiseWizardNext(e);
			else
				page.RaiseWizardBack(e);
			if (e.Cancel)
				return;

			int step = forward ? 1 : -1;
			int index = current + step;
			if (e.NewPage != null)
			{
				for (int i = 0; i < pages.Count; i++)
					if (((WizardPage)pages[i]).Name == e.NewPage)
						index = i;
			}
			Activate(index, step);
		}

		private void Finish()
		{
			CancelEventArgs e = new CancelEventArgs();
			if (CurrentPage != null)
				CurrentPage.RaiseWizardFinish(e);
			if (e.Cancel)
				return;
			DialogResult = DialogResult.OK;
			finished = true;
			// Closed once the handlers that led here have returned: a silent run clicks Finish from inside the pages' SetActive.
			BeginInvoke(new MethodInvoker(Close));
		}

		private bool finished;

		/// <summary>Closing the sheet other than by Finish asks the current page (QueryCancel).</summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (!finished && CurrentPage != null)
				CurrentPage.RaiseQueryCancel(e);
			base.OnClosing(e);
		}

		public void SetWizardButtons(WizardButtons buttons)
		{
			BackButton.Enabled = (buttons & WizardButtons.Back) != 0;
			bool finish = (buttons & WizardButtons.Finish) != 0;
			bool next = (buttons & WizardButtons.Next) != 0;
			FinishButton.Visible = finish && !next;
			NextButton.Visible = !FinishButton.Visible;
			NextButton.Enabled = next;
			CancelButton.Enabled = (buttons & WizardButtons.Cancel) != 0 || !finish;
		}
	}

	/// <summary>A button of the sheet; a page's PerformClick moves the wizard even while the button is off (a page that
	/// turns Next off and clicks it starts its own wait step that way).</summary>
	public class WizardButton : Button
	{
		public new void PerformClick()
		{
			OnClick(EventArgs.Empty);
		}
	}

	/// <summary>A page of the sheet.</summary>
	public class WizardPage : UserControl
	{
		public event CancelEventHandler SetActive;
		public event WizardPageEventHandler WizardNext;
		public event WizardPageEventHandler WizardBack;
		public event CancelEventHandler WizardFinish;
		public event CancelEventHandler QueryCancel;

		public WizardPage()
		{
			Size = new Size(496, 320);
		}

		protected WizardSheet GetWizard()
		{
			return (WizardSheet)ParentForm;
		}

		protected void SetWizardButtons(WizardButtons buttons)
		{
			GetWizard().SetWizardButtons(buttons);
		}

		internal bool RaiseSetActive()
		{
			CancelEventArgs e = new CancelEventArgs();
			if (SetActive != null)
				SetActive(this, e);
			return !e.Cancel;
		}

		internal void RaiseWizardNext(WizardPageEventArgs e) { if (WizardNext != null) WizardNext(this, e); }
		internal void RaiseWizardBack(WizardPageEventArgs e) { if (WizardBack != null) WizardBack(this, e); }
		internal void RaiseWizardFinish(CancelEventArgs e) { if (WizardFinish != null) WizardFinish(this, e); }
		internal void RaiseQueryCancel(CancelEventArgs e) { if (QueryCancel != null) QueryCancel(this, e); }
	}

	/// <summary>A page inside the wizard: a banner at the top; AnswersString is what the page adds to the wizard's report.</summary>
	public class InternalWizardPage : WizardPage
	{
		protected WizardBanner wizardBanner1 = new WizardBanner();
		/// <summary>The page's own controls, below the banner.</summary>
		protected Panel panel1 = new Panel();

		public InternalWizardPage()
		{
			wizardBanner1.Dock = DockStyle.Top;
			panel1.Dock = DockStyle.Fill;
			Controls.Add(panel1);
			Controls.Add(wizardBanner1);
		}

		public virtual string AnswersString
		{
			get { return string.Empty; }
		}
	}

	/// <summary>A first or last page: a graphic down the left side.</summary>
	public class ExternalWizardPage : WizardPage
	{
		protected WizardSidebar wizardSidebar1 = new WizardSidebar();

		public ExternalWizardPage()
		{
			wizardSidebar1.Dock = DockStyle.Left;
			Controls.Add(wizardSidebar1);
		}
	}

	/// <summary>Title, subtitle and logo across the top of an internal page.</summary>
	public class WizardBanner : UserControl
	{
		private readonly Label title = new Label();
		private readonly Label subtitle = new Label();
		private readonly PictureBox logo = new PictureBox();

		public WizardBanner()
		{
			Height = 64;
			BackColor = SystemColors.Window;
			title.Font = new Font(Font, FontStyle.Bold);
			title.SetBounds(16, 8, 400, 18);
			subtitle.SetBounds(32, 28, 384, 32);
			logo.SetBounds(432, 8, 48, 48);
			Controls.Add(title);
			Controls.Add(subtitle);
			Controls.Add(logo);
		}

		public string Title { get { return title.Text; } set { title.Text = value; } }
		public string Subtitle { get { return subtitle.Text; } set { subtitle.Text = value; } }
		public Image LogoGraphic { get { return logo.Image; } set { logo.Image = value; } }
	}

	/// <summary>The graphic down the left side of an external page.</summary>
	public class WizardSidebar : UserControl
	{
		private readonly PictureBox graphic = new PictureBox();

		public WizardSidebar()
		{
			Width = 164;
			BackColor = SystemColors.ControlDark;
			graphic.Dock = DockStyle.Fill;
			Controls.Add(graphic);
		}

		public Image SidebarGraphic { get { return graphic.Image; } set { graphic.Image = value; } }
	}
}
