namespace E2007Install
{
    partial class DefaultASActionPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultASActionPage));
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxDefaultAction = new System.Windows.Forms.ComboBox();
            this.labelQuarantine2 = new System.Windows.Forms.Label();
            this.checkBoxQuarantineReport = new System.Windows.Forms.CheckBox();
            this.labelSaveDisk = new System.Windows.Forms.Label();
            this.textBoxSaveDiskFolder = new System.Windows.Forms.TextBox();
            this.buttonSaveDiskSelectFolder = new System.Windows.Forms.Button();
            this.labelForwardEmail = new System.Windows.Forms.Label();
            this.textBoxForwardEmail = new System.Windows.Forms.TextBox();
            this.labelMoveJunk = new System.Windows.Forms.Label();
            this.pictureBoxMoveJunk = new System.Windows.Forms.PictureBox();
            this.labelQuarantine1 = new System.Windows.Forms.Label();
            this.labelMalware = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMoveJunk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.labelMalware);
            this.panel1.Controls.Add(this.labelQuarantine1);
            this.panel1.Controls.Add(this.pictureBoxMoveJunk);
            this.panel1.Controls.Add(this.labelMoveJunk);
            this.panel1.Controls.Add(this.textBoxForwardEmail);
            this.panel1.Controls.Add(this.labelForwardEmail);
            this.panel1.Controls.Add(this.buttonSaveDiskSelectFolder);
            this.panel1.Controls.Add(this.textBoxSaveDiskFolder);
            this.panel1.Controls.Add(this.labelSaveDisk);
            this.panel1.Controls.Add(this.checkBoxQuarantineReport);
            this.panel1.Controls.Add(this.labelQuarantine2);
            this.panel1.Controls.Add(this.comboBoxDefaultAction);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // comboBoxDefaultAction
            // 
            this.comboBoxDefaultAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDefaultAction.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxDefaultAction, "comboBoxDefaultAction");
            this.comboBoxDefaultAction.Name = "comboBoxDefaultAction";
            this.comboBoxDefaultAction.SelectedIndexChanged += new System.EventHandler(this.comboBoxDefaultAction_SelectedIndexChanged);
            // 
            // labelQuarantine2
            // 
            resources.ApplyResources(this.labelQuarantine2, "labelQuarantine2");
            this.labelQuarantine2.Name = "labelQuarantine2";
            // 
            // checkBoxQuarantineReport
            // 
            resources.ApplyResources(this.checkBoxQuarantineReport, "checkBoxQuarantineReport");
            this.checkBoxQuarantineReport.Name = "checkBoxQuarantineReport";
            this.checkBoxQuarantineReport.UseVisualStyleBackColor = true;
            // 
            // labelSaveDisk
            // 
            resources.ApplyResources(this.labelSaveDisk, "labelSaveDisk");
            this.labelSaveDisk.Name = "labelSaveDisk";
            // 
            // textBoxSaveDiskFolder
            // 
            resources.ApplyResources(this.textBoxSaveDiskFolder, "textBoxSaveDiskFolder");
            this.textBoxSaveDiskFolder.Name = "textBoxSaveDiskFolder";
            // 
            // buttonSaveDiskSelectFolder
            // 
            resources.ApplyResources(this.buttonSaveDiskSelectFolder, "buttonSaveDiskSelectFolder");
            this.buttonSaveDiskSelectFolder.Name = "buttonSaveDiskSelectFolder";
            this.buttonSaveDiskSelectFolder.UseVisualStyleBackColor = true;
            this.buttonSaveDiskSelectFolder.Click += new System.EventHandler(this.buttonSaveDiskSelectFolder_Click);
            // 
            // labelForwardEmail
            // 
            resources.ApplyResources(this.labelForwardEmail, "labelForwardEmail");
            this.labelForwardEmail.Name = "labelForwardEmail";
            // 
            // textBoxForwardEmail
            // 
            resources.ApplyResources(this.textBoxForwardEmail, "textBoxForwardEmail");
            this.textBoxForwardEmail.Name = "textBoxForwardEmail";
            // 
            // labelMoveJunk
            // 
            resources.ApplyResources(this.labelMoveJunk, "labelMoveJunk");
            this.labelMoveJunk.Name = "labelMoveJunk";
            // 
            // pictureBoxMoveJunk
            // 
            resources.ApplyResources(this.pictureBoxMoveJunk, "pictureBoxMoveJunk");
            this.pictureBoxMoveJunk.Name = "pictureBoxMoveJunk";
            this.pictureBoxMoveJunk.TabStop = false;
            // 
            // labelQuarantine1
            // 
            resources.ApplyResources(this.labelQuarantine1, "labelQuarantine1");
            this.labelQuarantine1.Name = "labelQuarantine1";
            // 
            // labelMalware
            // 
            resources.ApplyResources(this.labelMalware, "labelMalware");
            this.labelMalware.Name = "labelMalware";
            this.labelMalware.UseMnemonic = false;
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // DefaultASActionPage
            // 
            this.Name = "DefaultASActionPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.DefaultASActionPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.DefaultASActionPage_WizardNext);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.DefaultASActionPage_QueryCancel);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxMoveJunk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxDefaultAction;
        private System.Windows.Forms.Label labelQuarantine2;
        private System.Windows.Forms.CheckBox checkBoxQuarantineReport;
        private System.Windows.Forms.TextBox textBoxSaveDiskFolder;
        private System.Windows.Forms.Label labelSaveDisk;
        private System.Windows.Forms.Button buttonSaveDiskSelectFolder;
        private System.Windows.Forms.Label labelForwardEmail;
        private System.Windows.Forms.TextBox textBoxForwardEmail;
        private System.Windows.Forms.PictureBox pictureBoxMoveJunk;
        private System.Windows.Forms.Label labelMoveJunk;
        private System.Windows.Forms.Label labelQuarantine1;
        private System.Windows.Forms.Label labelMalware;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
