/*
 * Builds a tabbed wizard inside a panel from an XML file and saves the user's answers to a text
 * file. The constructor lays out the tab control and the Back, Next and Cancel buttons, then
 * initFromXML turns each page element into a tab filled with controls. The field selectedIndex
 * tracks the current page beside myTab.SelectedIndex, so the navigation handlers can tell whether
 * a move goes forward. A forward move is allowed only when checkPaneContents passes. Next on the
 * last page calls submit, which writes every page's values and raises events that tell the host
 * what happened.
 */
namespace xml2gui
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;

	public class Form1 : Panel
	{
		private System.ComponentModel.Container components = null;

		public string supportFolder;

		public string productRootPath;

		/// <summary>
		/// Index of the page the wizard treats as current. It is updated before myTab.SelectedIndex
		/// is set in code, so myTab_selectedIndexChanged sees no forward move and skips validation.
		/// </summary>
		public int selectedIndex = 0;

		/// <summary>
		/// Count of page elements read by initFromXML, used to detect the last page.
		/// </summary>
		public int numPages = 0;

		public Button nextButton;

		public Button prevButton;

		public Button cancelButton;

		public TabControl myTab;

		/// <summary>
		/// Path given to XmlTextReader when loading the page description.
		/// </summary>
		public string uiconfig;

		/// <summary>
		/// File name of the results file, written under productRootPath and supportFolder by
		/// submit.
		/// </summary>
		public string uimoduleresults;

		/// <summary>
		/// Raised at the end of submit, after the write attempt.
		/// </summary>
		public event EventHandler ProcessReady;

		/// <summary>
		/// Raised when the XML cannot be loaded or the results file cannot be written.
		/// </summary>
		public event EventHandler ProcessFailed;

		public event EventHandler ProcessCancelled;

		/// <summary>
		/// Raised when Back is pressed on the first page, so the host can leave the wizard.
		/// </summary>
		public event EventHandler ProcessBack;

		protected virtual void OnProcessReady(EventArgs e)
		{
			if (this.ProcessReady != null)
			{
				this.ProcessReady(this, e);
			}
		}

		protected virtual void OnProcessFailed(EventArgs e)
		{
			if (this.ProcessFailed != null)
			{
				this.ProcessFailed(this, e);
			}
		}

		protected virtual void OnProcessCancelled(EventArgs e)
		{
			if (this.ProcessCancelled != null)
			{
				this.ProcessCancelled(this, e);
			}
		}

		protected virtual void OnProcessBack(EventArgs e)
		{
			if (this.ProcessBack != null)
			{
				this.ProcessBack(this, e);
			}
		}

		/// <summary>
		/// The layout must be built before initFromXML, which adds tabs to myTab and may disable
		/// the buttons. On return, hr holds initFromXML's result: 0 on success, -1 on failure.
		/// </summary>
		public Form1(int w, int h, string uiconfig, string uimoduleresults, string supportFolder, out int hr, string productRootPath)
		{
			this.productRootPath = productRootPath;
			this.supportFolder = supportFolder;
			this.uiconfig = uiconfig;
			this.uimoduleresults = uimoduleresults;
			this.InitializeComponent(w, h);
			hr = 0;
			hr = this.initFromXML();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns 0 on success and -1 on any error. A bad element inside a page returns -1 without
		/// raising ProcessFailed, and that page is not added, though earlier pages stay in myTab.
		/// Only failures outside those element blocks, such as a load error, raise ProcessFailed.
		/// </summary>
		public int initFromXML()
		{
			int result;
			try
			{
				// External resolution is turned off and no validation is done. Entities declared
				// in the document itself are still expanded.
				XmlValidatingReader reader = new XmlValidatingReader(new XmlTextReader(this.uiconfig) { XmlResolver = null })
				{
					ValidationType = ValidationType.None,
					EntityHandling = EntityHandling.ExpandEntities
				};
				XmlDocument xmlDocument = new XmlDocument();
				try
				{
					xmlDocument.Load(reader);
				}
				finally
				{
					reader.Close();
				}
				this.numPages = 0;
				XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//page");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					this.numPages++;
					// The first child of a page gives its tab title. All element fields are read
					// by child position, not by element name.
					string text = xmlNode.ChildNodes[0].InnerText.ToString();
					TabPage tabPage = new TabPage(text);
					tabPage.AutoScroll = true;
					XmlNodeList textFieldNodes = xmlNode.SelectNodes("textfield");
					foreach (XmlNode textFieldNode in textFieldNodes)
					{
						try
						{
							string fieldName = textFieldNode.ChildNodes[0].InnerText.ToString();
							string labelText = textFieldNode.ChildNodes[1].InnerText.ToString();
							// Children 2 to 9 must parse as integers. Any parse failure or missing
							// child lands in the catch and aborts the whole load.
							int fieldX = int.Parse(textFieldNode.ChildNodes[2].InnerText.ToString());
							int fieldY = int.Parse(textFieldNode.ChildNodes[3].InnerText.ToString());
							int labelWidth = int.Parse(textFieldNode.ChildNodes[4].InnerText.ToString());
							int labelHeight = int.Parse(textFieldNode.ChildNodes[5].InnerText.ToString());
							int boxWidth = int.Parse(textFieldNode.ChildNodes[6].InnerText.ToString());
							int boxHeight = int.Parse(textFieldNode.ChildNodes[7].InnerText.ToString());
							int requiredValue = int.Parse(textFieldNode.ChildNodes[8].InnerText.ToString());
							int multilineValue = int.Parse(textFieldNode.ChildNodes[9].InnerText.ToString());
							TextBox textBox = new TextBox();
							Label label = new Label();
							Label requiredMark = new Label();
							label.Text = labelText;
							label.Width = labelWidth;
							label.Height = labelHeight;
							label.Location = new Point(fieldX, fieldY);
							textBox.Name = fieldName;
							textBox.Text = "";
							textBox.Width = boxWidth;
							textBox.Height = boxHeight;
							bool singleLine = multilineValue == 0;
							if (singleLine)
							{
								// A single-line box sits to the right of its label with a 2px gap.
								// For example, fieldX 10 and labelWidth 100 put the box at x 112
								// on the same row.
								textBox.Location = new Point(fieldX + labelWidth + 2, fieldY);
								textBox.ScrollBars = ScrollBars.None;
							}
							else
							{
								// A multiline box goes under its label instead, at fieldY plus the
								// label height plus 2.
								textBox.Location = new Point(fieldX, fieldY + label.Size.Height + 2);
								textBox.Multiline = true;
								textBox.ScrollBars = ScrollBars.Vertical;
							}
							bool isRequired = requiredValue == 1;
							if (isRequired)
							{
								requiredMark.Visible = false;
								requiredMark.ForeColor = Color.Red;
								requiredMark.Text = "*";
								requiredMark.Width = 10;
								requiredMark.Height = 10;
								// The red asterisk sits 2px past the right edge of the box, level
								// with its top.
								requiredMark.Location = new Point(textBox.Location.X + textBox.Size.Width + 2, textBox.Location.Y);
								// checkPaneContents checks this exact Tag string. Optional boxes
								// get an empty string, so every TextBox built here has a non-null
								// Tag.
								textBox.Tag = "required item";
								requiredMark.Visible = true;
								tabPage.Controls.Add(requiredMark);
							}
							else
							{
								textBox.Tag = "";
							}
							tabPage.Controls.Add(label);
							tabPage.Controls.Add(textBox);
						}
						catch (Exception)
						{
							result = -1;
							return result;
						}
					}
					XmlNodeList labelNodes = xmlNode.SelectNodes("label");
					foreach (XmlNode labelNode in labelNodes)
					{
						try
						{
							string pageLabelText = labelNode.ChildNodes[0].InnerText.ToString();
							int labelX = int.Parse(labelNode.ChildNodes[1].InnerText.ToString());
							int labelY = int.Parse(labelNode.ChildNodes[2].InnerText.ToString());
							int width = int.Parse(labelNode.ChildNodes[3].InnerText.ToString());
							int height = int.Parse(labelNode.ChildNodes[4].InnerText.ToString());
							labelNode.ChildNodes[5].InnerText.ToString();
							Label pageLabel = new Label();
							pageLabel.Text = pageLabelText;
							// The label's text doubles as its control name, so labels with the
							// same text share a name.
							pageLabel.Name = pageLabelText;
							pageLabel.Width = width;
							pageLabel.Height = height;
							pageLabel.Visible = true;
							pageLabel.Location = new Point(labelX, labelY);
							tabPage.Controls.Add(pageLabel);
						}
						catch (Exception)
						{
							result = -1;
							return result;
						}
					}
					XmlNodeList checkBoxNodes = xmlNode.SelectNodes("checkbox");
					foreach (XmlNode checkBoxNode in checkBoxNodes)
					{
						try
						{
							string checkBoxName = checkBoxNode.ChildNodes[0].InnerText.ToString();
							string checkBoxText = checkBoxNode.ChildNodes[1].InnerText.ToString();
							int checkBoxX = int.Parse(checkBoxNode.ChildNodes[2].InnerText.ToString());
							int checkBoxY = int.Parse(checkBoxNode.ChildNodes[3].InnerText.ToString());
							int checkBoxWidth = int.Parse(checkBoxNode.ChildNodes[4].InnerText.ToString());
							int checkBoxHeight = int.Parse(checkBoxNode.ChildNodes[5].InnerText.ToString());
							int checkedValue = int.Parse(checkBoxNode.ChildNodes[6].InnerText.ToString());
							CheckBox checkBox = new CheckBox();
							checkBox.Name = checkBoxName;
							checkBox.Text = checkBoxText;
							checkBox.Width = checkBoxWidth;
							checkBox.Height = checkBoxHeight;
							checkBox.Location = new Point(checkBoxX, checkBoxY);
							bool isChecked = checkedValue == 1;
							if (isChecked)
							{
								checkBox.Checked = true;
							}
							else
							{
								checkBox.Checked = false;
							}
							tabPage.Controls.Add(checkBox);
						}
						catch (Exception)
						{
							result = -1;
							return result;
						}
					}
					XmlNodeList radioGroupNodes = xmlNode.SelectNodes("radiobuttons");
					foreach (XmlNode radioGroupNode in radioGroupNodes)
					{
						try
						{
							string groupName = radioGroupNode.ChildNodes[0].InnerText.ToString();
							radioGroupNode.ChildNodes[1].InnerText.ToString();
							string groupLabelText = radioGroupNode.ChildNodes[2].InnerText.ToString();
							int groupX = int.Parse(radioGroupNode.ChildNodes[3].InnerText.ToString());
							int groupY = int.Parse(radioGroupNode.ChildNodes[4].InnerText.ToString());
							int groupLabelWidth = int.Parse(radioGroupNode.ChildNodes[5].InnerText.ToString());
							int groupLabelHeight = int.Parse(radioGroupNode.ChildNodes[6].InnerText.ToString());
							int buttonWidth = int.Parse(radioGroupNode.ChildNodes[7].InnerText.ToString());
							int buttonHeight = int.Parse(radioGroupNode.ChildNodes[8].InnerText.ToString());
							int.Parse(radioGroupNode.ChildNodes[9].InnerText.ToString());
							Label groupLabel = new Label();
							groupLabel.Text = groupLabelText;
							groupLabel.Location = new Point(groupX, groupY);
							groupLabel.Size = new Size(groupLabelWidth, groupLabelHeight);
							groupLabel.Visible = true;
							// The Panel's Tag carries the group name. submit uses it as the
							// heading for the selected option.
							Panel panel = new Panel();
							panel.Tag = groupName;
							// Children from index 10 on are the options, so the panel height is
							// buttonHeight times their count. For example, 13 children give 3
							// buttons and a height of 3 times buttonHeight.
							panel.Size = new Size(buttonWidth, buttonHeight * (radioGroupNode.ChildNodes.Count - 10));
							panel.Location = new Point(groupX, groupY + groupLabelHeight + 2);
							panel.BackColor = Color.White;
							// Button i goes at y (i minus 10) times buttonHeight inside the panel.
							// The first option sits at 0 and each next one stacks directly below.
							// Sharing one panel makes the buttons mutually exclusive.
							for (int i = 8 + 2; i < radioGroupNode.ChildNodes.Count; i++)
							{
								RadioButton radioButton = new RadioButton();
								radioButton.Text = radioGroupNode.ChildNodes[i].InnerText.ToString();
								radioButton.Location = new Point(0, (i - (8 + 2)) * buttonHeight);
								radioButton.Size = new Size(buttonWidth, buttonHeight);
								radioButton.Visible = true;
								panel.Controls.Add(radioButton);
							}
							tabPage.Controls.Add(panel);
							tabPage.Controls.Add(groupLabel);
						}
						catch (Exception)
						{
							result = -1;
							return result;
						}
					}
					this.myTab.TabPages.Add(tabPage);
				}
				// With only one page, the Back button is disabled. Next stays enabled so the page can be submitted.
				bool singlePage = this.numPages == 1;
				if (singlePage)
				{
					this.nextButton.Enabled = true;
					this.prevButton.Enabled = false;
				}
			}
			catch (Exception)
			{
				this.OnProcessFailed(EventArgs.Empty);
				result = -1;
				return result;
			}
			result = 0;
			return result;
		}

		/// <summary>
		/// Places the three buttons along the bottom edge, each 80 by 24, measured from the right.
		/// For example, a width of 600 puts Back at x 362, Next at 442 and Cancel at 520. The tab
		/// control fills the rest, leaving 30px at the bottom. Next and Back have TabStop off, and
		/// their clicks feed the wizard's navigation.
		/// </summary>
		private void InitializeComponent(int w, int h)
		{
			base.Name = "Form2";
			this.Text = "Form2";
			base.Size = new Size(w, h);
			base.Height = h;
			base.Width = w;
			this.nextButton = new Button();
			this.nextButton.TabStop = false;
			this.nextButton.Text = "&Next >";
			this.nextButton.Width = 80;
			this.nextButton.Height = 24;
			this.nextButton.Size = new Size(80, 24);
			this.nextButton.Location = new Point(base.Width - 158, base.Height - 24);
			this.nextButton.TextAlign = ContentAlignment.TopCenter;
			this.nextButton.Click += this.nextButton_Click;
			this.prevButton = new Button();
			this.prevButton.TabStop = false;
			this.prevButton.Text = "< &Back";
			this.prevButton.Width = 80;
			this.prevButton.Height = 24;
			this.prevButton.Size = new Size(80, 24);
			this.prevButton.Location = new Point(base.Width - 238, base.Height - 24);
			this.prevButton.TextAlign = ContentAlignment.TopCenter;
			this.prevButton.Click += this.prevButton_Click;
			this.cancelButton = new Button();
			this.cancelButton.TabStop = false;
			this.cancelButton.Text = "&Cancel";
			this.cancelButton.Width = 80;
			this.cancelButton.Height = 24;
			this.cancelButton.Size = new Size(80, 24);
			this.cancelButton.Location = new Point(base.Width - 80, base.Height - 24);
			this.cancelButton.TextAlign = ContentAlignment.TopCenter;
			this.cancelButton.Click += this.cancelButton_Click;
			this.myTab = new TabControl();
			this.myTab.Location = new Point(1, 1);
			this.myTab.Size = new Size(base.Width - 2, base.Height - 30);
			this.myTab.SelectedIndexChanged += this.myTab_selectedIndexChanged;
			base.Controls.Add(this.nextButton);
			base.Controls.Add(this.prevButton);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.myTab);
		}

		private void prevButton_Click(object sender, EventArgs e)
		{
			// Back never validates. From the first page it hands control to the host through
			// ProcessBack instead.
			bool canGoBack = this.selectedIndex > 0;
			if (canGoBack)
			{
				this.selectedIndex--;
				this.nextButton.Text = "&Next >";
				this.myTab.SelectedIndex = this.selectedIndex;
			}
			else
			{
				bool onFirstPage = this.selectedIndex == 0;
				if (onFirstPage)
				{
					this.OnProcessBack(EventArgs.Empty);
				}
			}
		}

		private void nextButton_Click(object sender, EventArgs e)
		{
			// Validation runs before the position check, so an invalid page shows the warning
			// whether Next would advance or submit.
			bool contentsValid = this.checkPaneContents();
			bool hasNextPage = this.selectedIndex < this.numPages - 1;
			if (hasNextPage)
			{
				if (contentsValid)
				{
					// selectedIndex is incremented before the tab is switched. The change handler
					// then sees equal indexes and does not validate a second time.
					this.selectedIndex++;
					bool onLastPage = this.selectedIndex == this.numPages - 1;
					if (onLastPage)
					{
						this.nextButton.Text = "&Next >";
					}
					this.myTab.SelectedIndex = this.selectedIndex;
				}
			}
			else
			{
				bool onLastPage = this.selectedIndex == this.numPages - 1;
				if (onLastPage)
				{
					if (contentsValid)
					{
						// Submitting happens only from the last page, and only once it passes
						// validation.
						this.submit();
					}
				}
			}
			if (!contentsValid)
			{
				MessageBox.Show("Please fill in all marked (*) items.", "Troubleshooter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Looks only at the current page and only at controls whose exact type is TextBox. It
		/// returns false at the first required box with empty text, and true for a page with no
		/// required boxes.
		/// </summary>
		public bool checkPaneContents()
		{
			TabPage tabPage = this.myTab.TabPages[this.selectedIndex];
			IEnumerator enumerator = tabPage.Controls.GetEnumerator();
			while (enumerator.MoveNext())
			{
				Type type = enumerator.Current.GetType();
				if (type.ToString() == "System.Windows.Forms.TextBox")
				{
					TextBox textBox = (TextBox)enumerator.Current;
					if (textBox.Tag.Equals("required item") && textBox.Text.Length == 0)
					{
						return false;
					}
				}
			}
			return true;
		}

		private void myTab_selectedIndexChanged(object sender, EventArgs e)
		{
			// A forward move here usually comes from the user clicking a tab directly. The page
			// being left and every page skipped over are checked.
			bool movingForward = this.selectedIndex < this.myTab.SelectedIndex;
			if (movingForward)
			{
				int targetIndex = this.myTab.SelectedIndex;
				bool contentsValid = this.checkPaneContents();
				while (contentsValid && this.selectedIndex < targetIndex - 1)
				{
					this.selectedIndex++;
					contentsValid = this.checkPaneContents();
				}
				if (contentsValid)
				{
					this.selectedIndex = this.myTab.SelectedIndex;
					bool onLastPage = this.selectedIndex == this.numPages - 1;
					if (onLastPage)
					{
						this.nextButton.Text = "&Next >";
					}
					else
					{
						this.nextButton.Text = "&Next >";
					}
				}
				else
				{
					// Resetting the tab runs this handler again with matching indexes. That pass
					// takes the else branch and leaves selectedIndex unchanged.
					this.myTab.SelectedIndex = this.selectedIndex;
					MessageBox.Show("Please fill in all marked (*) items.", "Troubleshooter", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
			else
			{
				this.selectedIndex = this.myTab.SelectedIndex;
				bool onLastPage = this.selectedIndex == this.numPages - 1;
				if (onLastPage)
				{
					this.nextButton.Text = "&Next >";
				}
				else
				{
					this.nextButton.Text = "&Next >";
				}
			}
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.OnProcessCancelled(EventArgs.Empty);
		}

		/// <summary>
		/// Selects each tab in turn, so every switch also runs myTab_selectedIndexChanged. For each
		/// page it writes the tab title and a blank line. Each text box adds its name, its text and
		/// a blank line. Each check box adds its name, true or false, and a blank line. Each radio
		/// panel adds its group name and the checked option's text. Labels are skipped.
		/// </summary>
		public void submit()
		{
			int i = 0;
			string text = "";
			for (i = 0; i < this.myTab.TabCount; i++)
			{
				this.myTab.SelectedIndex = i;
				TabPage selectedTab = this.myTab.SelectedTab;
				text += string.Format("{0}\r\n", selectedTab.Text);
				text += string.Format("\r\n", new object[0]);
				IEnumerator enumerator = selectedTab.Controls.GetEnumerator();
				while (enumerator.MoveNext())
				{
					Type type = ((Control)enumerator.Current).GetType();
					string typeName = type.ToString();
					// Types are matched by exact name, so subclasses of these controls would be
					// skipped.
					if (!(typeName == "System.Windows.Forms.TextBox"))
					{
						if (!(typeName == "System.Windows.Forms.CheckBox"))
						{
							if (!(typeName == "System.Windows.Forms.Panel"))
							{
								continue;
							}
							Panel panel = (Panel)enumerator.Current;
							text += string.Format("{0}\r\n", panel.Tag.ToString());
							IEnumerator radioEnumerator = panel.Controls.GetEnumerator();
							while (radioEnumerator.MoveNext())
							{
								RadioButton radioButton = (RadioButton)radioEnumerator.Current;
								bool @checked = radioButton.Checked;
								if (@checked)
								{
									text += string.Format("{0}\r\n", radioButton.Text);
								}
							}
							text += string.Format("\r\n", new object[0]);
						}
						else
						{
							CheckBox checkBox = (CheckBox)enumerator.Current;
							text += string.Format("{0}\r\n", checkBox.Name);
							bool boxChecked = checkBox.Checked;
							if (boxChecked)
							{
								text += string.Format("true\r\n", new object[0]);
							}
							else
							{
								text += string.Format("false\r\n", new object[0]);
							}
							text += string.Format("\r\n", new object[0]);
						}
					}
					else
					{
						TextBox textBox = (TextBox)enumerator.Current;
						text += string.Format("{0}\r\n", textBox.Name);
						text += string.Format("{0}\r\n", textBox.Text);
						text += string.Format("\r\n", new object[0]);
					}
				}
			}
			try
			{
				// The three parts are joined with "//" separators. File.CreateText overwrites any
				// existing file.
				StreamWriter streamWriter = File.CreateText(this.productRootPath + "//" + this.supportFolder + "//" + this.uimoduleresults);
				try
				{
					streamWriter.Write(text);
				}
				finally
				{
					if (streamWriter != null)
					{
						streamWriter.Dispose();
					}
				}
			}
			catch (Exception)
			{
				// A failed create or write raises ProcessFailed.
				this.OnProcessFailed(EventArgs.Empty);
			}
			this.OnProcessReady(EventArgs.Empty);
		}
	}
}
