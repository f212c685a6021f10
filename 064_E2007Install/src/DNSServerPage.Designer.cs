namespace E2007Install
{
    partial class DNSServerPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DNSServerPage));
            this.radioButtonDSNUseSame = new System.Windows.Forms.RadioButton();
            this.radioButtonDNSUserAlternate = new System.Windows.Forms.RadioButton();
            this.textBoxDNSServer = new System.Windows.Forms.TextBox();
            this.buttonTestDNSServer = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.buttonTestDNSServer);
            this.panel1.Controls.Add(this.textBoxDNSServer);
            this.panel1.Controls.Add(this.radioButtonDNSUserAlternate);
            this.panel1.Controls.Add(this.radioButtonDSNUseSame);
            // 
            // radioButtonDSNUseSame
            // 
            this.radioButtonDSNUseSame.Checked = true;
            resources.ApplyResources(this.radioButtonDSNUseSame, "radioButtonDSNUseSame");
            this.radioButtonDSNUseSame.Name = "radioButtonDSNUseSame";
            this.radioButtonDSNUseSame.TabStop = true;
            this.radioButtonDSNUseSame.UseVisualStyleBackColor = true;
            this.radioButtonDSNUseSame.CheckedChanged += new System.EventHandler(this.radioButtonDSNUseSame_CheckedChanged);
            // 
            // radioButtonDNSUserAlternate
            // 
            resources.ApplyResources(this.radioButtonDNSUserAlternate, "radioButtonDNSUserAlternate");
            this.radioButtonDNSUserAlternate.Name = "radioButtonDNSUserAlternate";
            this.radioButtonDNSUserAlternate.UseVisualStyleBackColor = true;
            // 
            // textBoxDNSServer
            // 
            resources.ApplyResources(this.textBoxDNSServer, "textBoxDNSServer");
            this.textBoxDNSServer.Name = "textBoxDNSServer";
            // 
            // buttonTestDNSServer
            // 
            resources.ApplyResources(this.buttonTestDNSServer, "buttonTestDNSServer");
            this.buttonTestDNSServer.Name = "buttonTestDNSServer";
            this.buttonTestDNSServer.UseVisualStyleBackColor = true;
            this.buttonTestDNSServer.Click += new System.EventHandler(this.buttonTestDNSServer_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // DNSServerPage
            // 
            this.Name = "DNSServerPage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.DNSServerPage_SetActive);
            this.WizardNext += new Wizard.UI.WizardPageEventHandler(this.DNSServerPage_WizardNext);
            this.QueryCancel += new System.ComponentModel.CancelEventHandler(this.DNSServerPage_QueryCancel);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton radioButtonDSNUseSame;
        private System.Windows.Forms.Button buttonTestDNSServer;
        private System.Windows.Forms.TextBox textBoxDNSServer;
        private System.Windows.Forms.RadioButton radioButtonDNSUserAlternate;
        private System.Windows.Forms.Label label1;
    }
}
