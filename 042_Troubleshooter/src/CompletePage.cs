/*
 * Final wizard page showing where the collected support data went and the product's upload
 * instructions. The constructor fills the fixed texts from the resource manager and the shared
 * GlobalData. Each time the page becomes active, the SetActive handler leaves only the Finish
 * button and copies the "ZipPath" variable into the read-only folder box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Wizard.UI;

namespace Troubleshooter
{
	public class CompletePage : ExternalWizardPage
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label lblSupportFolder;
		private System.Windows.Forms.TextBox txtSupportFolder;
		private System.Windows.Forms.Label lblCompressFolder;
		private System.Windows.Forms.TextBox txtUploadInstructions;

		/// <summary>
		/// Kept so the SetActive handler can read "ZipPath" later.
		/// </summary>
		GlobalData LocalWizardGlobalData;

		public CompletePage(ref GlobalData WizardGlobalData)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			// Set Variables
			LocalWizardGlobalData = WizardGlobalData;		
			wizardSidebar1.SidebarGraphic = (Image) LocalWizardGlobalData.MyManager.GetObject("Sidebar Graphic");

			// Set the custom upload instructions for this product
			txtUploadInstructions.Text = LocalWizardGlobalData.ProductSpecificUploadNotes.Replace(@"\r\n", Environment.NewLine);

			lblSupportFolder.Text = LocalWizardGlobalData.MyManager.GetString("Support Data Copied Note");
			lblCompressFolder.Text = LocalWizardGlobalData.MyManager.GetString("Compress Note");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.lblSupportFolder = new System.Windows.Forms.Label();
			this.txtSupportFolder = new System.Windows.Forms.TextBox();
			this.lblCompressFolder = new System.Windows.Forms.Label();
			this.txtUploadInstructions = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// wizardSidebar1
			// 
			this.wizardSidebar1.Name = "wizardSidebar1";
			// 
			// lblSupportFolder
			// 
			this.lblSupportFolder.Location = new System.Drawing.Point(184, 8);
			this.lblSupportFolder.Name = "lblSupportFolder";
			this.lblSupportFolder.Size = new System.Drawing.Size(288, 48);
			this.lblSupportFolder.TabIndex = 1;
			this.lblSupportFolder.Text = "support data copied successfully.";
			// 
			// txtSupportFolder
			// 
			this.txtSupportFolder.Location = new System.Drawing.Point(184, 56);
			this.txtSupportFolder.Name = "txtSupportFolder";
			this.txtSupportFolder.ReadOnly = true;
			this.txtSupportFolder.Size = new System.Drawing.Size(288, 20);
			this.txtSupportFolder.TabIndex = 2;
			this.txtSupportFolder.Text = "support folder path";
			// 
			// lblCompressFolder
			// 
			this.lblCompressFolder.Location = new System.Drawing.Point(184, 88);
			this.lblCompressFolder.Name = "lblCompressFolder";
			this.lblCompressFolder.Size = new System.Drawing.Size(288, 40);
			this.lblCompressFolder.TabIndex = 3;
			this.lblCompressFolder.Text = "compress into zip file note";
			// 
			// txtUploadInstructions
			// 
			this.txtUploadInstructions.Location = new System.Drawing.Point(184, 136);
			this.txtUploadInstructions.Multiline = true;
			this.txtUploadInstructions.Name = "txtUploadInstructions";
			this.txtUploadInstructions.ReadOnly = true;
			this.txtUploadInstructions.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtUploadInstructions.Size = new System.Drawing.Size(288, 168);
			this.txtUploadInstructions.TabIndex = 4;
			this.txtUploadInstructions.Text = "Upload instructions";
			// 
			// CompletePage
			// 
			this.Controls.Add(this.txtUploadInstructions);
			this.Controls.Add(this.lblCompressFolder);
			this.Controls.Add(this.txtSupportFolder);
			this.Controls.Add(this.lblSupportFolder);
			this.Name = "CompletePage";
			this.Size = new System.Drawing.Size(496, 320);
			this.SetActive += new System.ComponentModel.CancelEventHandler(this.CompletePage_SetActive);
			this.Controls.SetChildIndex(this.lblSupportFolder, 0);
			this.Controls.SetChildIndex(this.txtSupportFolder, 0);
			this.Controls.SetChildIndex(this.lblCompressFolder, 0);
			this.Controls.SetChildIndex(this.txtUploadInstructions, 0);
			this.Controls.SetChildIndex(this.wizardSidebar1, 0);
			this.ResumeLayout(false);
		}

		#endregion

		private void CompletePage_SetActive(object sender, CancelEventArgs e)
		{
			// Finish button only
			SetWizardButtons(WizardButtons.Finish);

			// Read on each activation rather than in the constructor, so the box shows the value
			// stored when the page is reached.
			txtSupportFolder.Text = LocalWizardGlobalData.GetVariable("ZipPath").ToString();
		}
	}
}
