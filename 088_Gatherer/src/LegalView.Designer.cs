namespace Gatherer
{
    partial class LegalView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LegalView));
            this.txtLegalEULA = new System.Windows.Forms.TextBox();
            this.btnLegalAgree = new System.Windows.Forms.Button();
            this.btnLegalDisagree = new System.Windows.Forms.Button();
            this.cbLanguageSelect = new System.Windows.Forms.ComboBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblWelcomeBig = new System.Windows.Forms.Label();
            this.lblWelcomeSubtitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // txtLegalEULA
            // 
            this.txtLegalEULA.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.txtLegalEULA, "txtLegalEULA");
            this.txtLegalEULA.Name = "txtLegalEULA";
            this.txtLegalEULA.ReadOnly = true;
            // 
            // btnLegalAgree
            // 
            resources.ApplyResources(this.btnLegalAgree, "btnLegalAgree");
            this.btnLegalAgree.Name = "btnLegalAgree";
            this.btnLegalAgree.UseVisualStyleBackColor = true;
            this.btnLegalAgree.Click += new System.EventHandler(this.btnLegalAgree_Click);
            // 
            // btnLegalDisagree
            // 
            resources.ApplyResources(this.btnLegalDisagree, "btnLegalDisagree");
            this.btnLegalDisagree.Name = "btnLegalDisagree";
            this.btnLegalDisagree.UseVisualStyleBackColor = true;
            this.btnLegalDisagree.Click += new System.EventHandler(this.btnLegalDisagree_Click);
            // 
            // cbLanguageSelect
            // 
            this.cbLanguageSelect.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLanguageSelect.FormattingEnabled = true;
            resources.ApplyResources(this.cbLanguageSelect, "cbLanguageSelect");
            this.cbLanguageSelect.Name = "cbLanguageSelect";
            this.cbLanguageSelect.SelectedIndexChanged += new System.EventHandler(this.cbLanguageSelect_SelectedIndexChanged);
            // 
            // lblLanguage
            // 
            resources.ApplyResources(this.lblLanguage, "lblLanguage");
            this.lblLanguage.Name = "lblLanguage";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.BackColor = System.Drawing.Color.FromArgb(0, 121, 193);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // lblWelcomeBig
            // 
            resources.ApplyResources(this.lblWelcomeBig, "lblWelcomeBig");
            this.lblWelcomeBig.Name = "lblWelcomeBig";
            // 
            // lblWelcomeSubtitle
            // 
            resources.ApplyResources(this.lblWelcomeSubtitle, "lblWelcomeSubtitle");
            this.lblWelcomeSubtitle.Name = "lblWelcomeSubtitle";
            // 
            // LegalView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ControlBox = false;
            this.Controls.Add(this.lblWelcomeSubtitle);
            this.Controls.Add(this.lblWelcomeBig);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblLanguage);
            this.Controls.Add(this.cbLanguageSelect);
            this.Controls.Add(this.btnLegalDisagree);
            this.Controls.Add(this.btnLegalAgree);
            this.Controls.Add(this.txtLegalEULA);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "LegalView";
            this.Shown += new System.EventHandler(this.LegalView_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtLegalEULA;
        private System.Windows.Forms.Button btnLegalAgree;
        private System.Windows.Forms.Button btnLegalDisagree;
        private System.Windows.Forms.ComboBox cbLanguageSelect;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblWelcomeBig;
        private System.Windows.Forms.Label lblWelcomeSubtitle;
    }
}
