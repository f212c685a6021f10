namespace MEC.Outlook.Forms
{
    partial class SettingsForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));            
            this.panelUnderTabControl = new System.Windows.Forms.Panel();            
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabLogin = new System.Windows.Forms.TabPage();
            this.grpBoxUrl = new System.Windows.Forms.GroupBox();
            this.chkBoxIgnoreSSLErrors = new System.Windows.Forms.CheckBox();
            this.txtDefaultLocation = new System.Windows.Forms.TextBox();
            this.rdBtnDefault = new System.Windows.Forms.RadioButton();
            this.rdBtnCustom = new System.Windows.Forms.RadioButton();
            this.txtCustomLocation = new System.Windows.Forms.TextBox();
            this.grpBoxCredentials = new System.Windows.Forms.GroupBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.txtUserName = new System.Windows.Forms.TextBox();            
            this.lblUserName = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();            
            this.chkBoxSaveCredentials = new System.Windows.Forms.CheckBox();
            this.tabLanguage = new System.Windows.Forms.TabPage();
            this.grpBoxLang = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lblOutlookRestart = new System.Windows.Forms.Label();
            this.cmbBoxLang = new System.Windows.Forms.ComboBox();            
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.bgWorkerOnload = new System.ComponentModel.BackgroundWorker();
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.panelUnderTabControl.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tabLogin.SuspendLayout();
            this.grpBoxUrl.SuspendLayout();
            this.grpBoxCredentials.SuspendLayout();
            this.tabLanguage.SuspendLayout();
            this.grpBoxLang.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelUnderTabControl
            // 
            resources.ApplyResources(this.panelUnderTabControl, "panelUnderTabControl");
            this.panelUnderTabControl.Controls.Add(this.tabControl);            
            this.panelUnderTabControl.Name = "panelUnderTabControl";
            //
            // tabControl
            //
            this.tabControl.Controls.Add(this.tabLogin);
            this.tabControl.Controls.Add(this.tabLanguage);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            //
            // tabLogin
            //
            this.tabLogin.BackColor = System.Drawing.SystemColors.Control;
            this.tabLogin.Controls.Add(this.grpBoxUrl);
            this.tabLogin.Controls.Add(this.grpBoxCredentials);
            resources.ApplyResources(this.tabLogin, "tabLogin");
            this.tabLogin.Name = "tabLogin";
            //
            // grpBoxUrl
            //
            this.grpBoxUrl.Controls.Add(this.chkBoxIgnoreSSLErrors);
            this.grpBoxUrl.Controls.Add(this.txtDefaultLocation);
            this.grpBoxUrl.Controls.Add(this.rdBtnDefault);
            this.grpBoxUrl.Controls.Add(this.rdBtnCustom);
            this.grpBoxUrl.Controls.Add(this.txtCustomLocation);
            resources.ApplyResources(this.grpBoxUrl, "grpBoxUrl");
            this.grpBoxUrl.Name = "grpBoxUrl";
            this.grpBoxUrl.TabStop = false;
            //
            // chkBoxIgnoreSSLErrors
            //
            resources.ApplyResources(this.chkBoxIgnoreSSLErrors, "chkBoxIgnoreSSLErrors");
            this.chkBoxIgnoreSSLErrors.Name = "chkBoxIgnoreSSLErrors";
            this.chkBoxIgnoreSSLErrors.UseVisualStyleBackColor = true;
            //
            // txtDefaultLocation
            //
            resources.ApplyResources(this.txtDefaultLocation, "txtDefaultLocation");
            this.txtDefaultLocation.Name = "txtDefaultLocation";
            // 
            // rdBtnDefault
            // 
            resources.ApplyResources(this.rdBtnDefault, "rdBtnDefault");
            this.rdBtnDefault.Name = "rdBtnDefault";
            this.rdBtnDefault.TabStop = true;
            this.rdBtnDefault.UseVisualStyleBackColor = true;
            this.rdBtnDefault.CheckedChanged += new System.EventHandler(this.RdBtnDefault_CheckedChanged);
            // 
            // rdBtnCustom
            // 
            resources.ApplyResources(this.rdBtnCustom, "rdBtnCustom");
            this.rdBtnCustom.Name = "rdBtnCustom";
            this.rdBtnCustom.TabStop = true;
            this.rdBtnCustom.UseVisualStyleBackColor = true;
            // 
            // txtCustomLocation
            // 
            resources.ApplyResources(this.txtCustomLocation, "txtCustomLocation");
            this.txtCustomLocation.Name = "txtCustomLocation";
            // 
            // grpBoxCredentials
            // 
            this.grpBoxCredentials.Controls.Add(this.txtPassword);
            this.grpBoxCredentials.Controls.Add(this.txtUserName);
            this.grpBoxCredentials.Controls.Add(this.lblUserName);
            this.grpBoxCredentials.Controls.Add(this.lblPassword);            
            this.grpBoxCredentials.Controls.Add(this.chkBoxSaveCredentials);
            resources.ApplyResources(this.grpBoxCredentials, "grpBoxCredentials");
            this.grpBoxCredentials.Name = "grpBoxCredentials";
            this.grpBoxCredentials.TabStop = false;
            // 
            // txtPassword
            // 
            resources.ApplyResources(this.txtPassword, "txtPassword");
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // txtUserName
            // 
            resources.ApplyResources(this.txtUserName, "txtUserName");
            this.txtUserName.Name = "txtUserName";
            // 
            // lblUserName
            // 
            resources.ApplyResources(this.lblUserName, "lblUserName");
            this.lblUserName.Name = "lblUserName";
            // 
            // lblPassword
            // 
            resources.ApplyResources(this.lblPassword, "lblPassword");
            this.lblPassword.Name = "lblPassword";
            // 
            // chkBoxSaveCredentials
            // 
            resources.ApplyResources(this.chkBoxSaveCredentials, "chkBoxSaveCredentials");
            this.chkBoxSaveCredentials.Name = "chkBoxSaveCredentials";
            this.chkBoxSaveCredentials.UseVisualStyleBackColor = true;
            // 
            // tabLanguage
            // 
            this.tabLanguage.Controls.Add(this.grpBoxLang);
            resources.ApplyResources(this.tabLanguage, "tabLanguage");
            this.tabLanguage.Name = "tabLanguage";
            this.tabLanguage.UseVisualStyleBackColor = true;
            //
            // grpBoxLang
            //
            this.grpBoxLang.Controls.Add(this.label2);
            this.grpBoxLang.Controls.Add(this.label1);
            this.grpBoxLang.Controls.Add(this.lblOutlookRestart);
            this.grpBoxLang.Controls.Add(this.cmbBoxLang);
            resources.ApplyResources(this.grpBoxLang, "grpBoxLang");
            this.grpBoxLang.Name = "grpBoxLang";
            this.grpBoxLang.TabStop = false;
            // 
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // lblOutlookRestart
            // 
            resources.ApplyResources(this.lblOutlookRestart, "lblOutlookRestart");
            this.lblOutlookRestart.Name = "lblOutlookRestart";
            // 
            // cmbBoxLang
            // 
            this.cmbBoxLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBoxLang.FormattingEnabled = true;
            resources.ApplyResources(this.cmbBoxLang, "cmbBoxLang");
            this.cmbBoxLang.Name = "cmbBoxLang";
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // bgWorkerOnload
            // 
            this.bgWorkerOnload.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BgWorkerOnLoad_DoWork);
            this.bgWorkerOnload.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BgWorkerOnLoad_RunWorkerCompleted);
            // 
            // bgWorker
            // 
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.BgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.BgWorker_RunWorkerCompleted);
            // 
            // SettingsForm
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.panelUnderTabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.SettingsForm_Load);
            this.panelUnderTabControl.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.tabLogin.ResumeLayout(false);
            this.grpBoxUrl.ResumeLayout(false);
            this.grpBoxUrl.PerformLayout();
            this.grpBoxCredentials.ResumeLayout(false);
            this.grpBoxCredentials.PerformLayout();
            this.tabLanguage.ResumeLayout(false);
            this.grpBoxLang.ResumeLayout(false);
            this.grpBoxLang.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panelUnderTabControl;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabLogin;
        private System.Windows.Forms.GroupBox grpBoxUrl;
        private System.Windows.Forms.RadioButton rdBtnDefault;
        private System.Windows.Forms.RadioButton rdBtnCustom;
        private System.Windows.Forms.TextBox txtCustomLocation;
        private System.Windows.Forms.GroupBox grpBoxCredentials;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.CheckBox chkBoxSaveCredentials;
        private System.Windows.Forms.TabPage tabLanguage;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox grpBoxLang;
        private System.Windows.Forms.ComboBox cmbBoxLang;
        private System.ComponentModel.BackgroundWorker bgWorkerOnload;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private System.Windows.Forms.TextBox txtDefaultLocation;
        private System.Windows.Forms.Label lblOutlookRestart;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkBoxIgnoreSSLErrors;
    }
}
