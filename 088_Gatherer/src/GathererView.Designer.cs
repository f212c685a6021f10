namespace Gatherer
{
    partial class GathererView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GathererView));
            this.lblSelectProduct = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.txtProblem = new System.Windows.Forms.TextBox();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.txtLastName = new System.Windows.Forms.TextBox();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.lblPhone = new System.Windows.Forms.Label();
            this.txtPhone = new System.Windows.Forms.TextBox();
            this.txtCompany = new System.Windows.Forms.TextBox();
            this.lblCompany = new System.Windows.Forms.Label();
            this.lblProblem = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lnklblLegal = new System.Windows.Forms.LinkLabel();
            this.txtFirstName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblCaseNumberText = new System.Windows.Forms.Label();
            this.txtCaseFieldOne = new System.Windows.Forms.TextBox();
            this.lblExample = new System.Windows.Forms.Label();
            this.lbProducts = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lblSelectProduct
            // 
            resources.ApplyResources(this.lblSelectProduct, "lblSelectProduct");
            this.lblSelectProduct.Name = "lblSelectProduct";
            // 
            // lblName
            // 
            resources.ApplyResources(this.lblName, "lblName");
            this.lblName.Name = "lblName";
            // 
            // txtProblem
            // 
            resources.ApplyResources(this.txtProblem, "txtProblem");
            this.txtProblem.Name = "txtProblem";
            // 
            // btnSubmit
            // 
            resources.ApplyResources(this.btnSubmit, "btnSubmit");
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // txtLastName
            // 
            resources.ApplyResources(this.txtLastName, "txtLastName");
            this.txtLastName.Name = "txtLastName";
            // 
            // lblEmail
            // 
            resources.ApplyResources(this.lblEmail, "lblEmail");
            this.lblEmail.Name = "lblEmail";
            // 
            // txtEmail
            // 
            resources.ApplyResources(this.txtEmail, "txtEmail");
            this.txtEmail.Name = "txtEmail";
            // 
            // lblPhone
            // 
            resources.ApplyResources(this.lblPhone, "lblPhone");
            this.lblPhone.Name = "lblPhone";
            // 
            // txtPhone
            // 
            resources.ApplyResources(this.txtPhone, "txtPhone");
            this.txtPhone.Name = "txtPhone";
            // 
            // txtCompany
            // 
            resources.ApplyResources(this.txtCompany, "txtCompany");
            this.txtCompany.Name = "txtCompany";
            // 
            // lblCompany
            // 
            resources.ApplyResources(this.lblCompany, "lblCompany");
            this.lblCompany.Name = "lblCompany";
            // 
            // lblProblem
            // 
            resources.ApplyResources(this.lblProblem, "lblProblem");
            this.lblProblem.Name = "lblProblem";
            // 
            // btnCancel
            // 
            this.btnCancel.AllowDrop = true;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lnklblLegal
            // 
            resources.ApplyResources(this.lnklblLegal, "lnklblLegal");
            this.lnklblLegal.Name = "lnklblLegal";
            this.lnklblLegal.TabStop = true;
            // 
            // txtFirstName
            // 
            resources.ApplyResources(this.txtFirstName, "txtFirstName");
            this.txtFirstName.Name = "txtFirstName";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lblCaseNumberText
            // 
            resources.ApplyResources(this.lblCaseNumberText, "lblCaseNumberText");
            this.lblCaseNumberText.Name = "lblCaseNumberText";
            // 
            // txtCaseFieldOne
            // 
            resources.ApplyResources(this.txtCaseFieldOne, "txtCaseFieldOne");
            this.txtCaseFieldOne.Name = "txtCaseFieldOne";
            this.txtCaseFieldOne.TextChanged += new System.EventHandler(this.txtCaseFieldOne_TextChanged);
            // 
            // lblExample
            // 
            resources.ApplyResources(this.lblExample, "lblExample");
            this.lblExample.Name = "lblExample";
            // 
            // lbProducts
            // 
            this.lbProducts.FormattingEnabled = true;
            this.lbProducts.Items.AddRange(new object[] {
            resources.GetString("lbProducts.Items"),
            resources.GetString("lbProducts.Items1"),
            resources.GetString("lbProducts.Items2")});
            resources.ApplyResources(this.lbProducts, "lbProducts");
            this.lbProducts.Name = "lbProducts";
            // 
            // GathererView
            // 
            this.AcceptButton = this.btnSubmit;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.lblExample);
            this.Controls.Add(this.txtCaseFieldOne);
            this.Controls.Add(this.lblCaseNumberText);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtFirstName);
            this.Controls.Add(this.lnklblLegal);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblProblem);
            this.Controls.Add(this.lblCompany);
            this.Controls.Add(this.txtCompany);
            this.Controls.Add(this.txtPhone);
            this.Controls.Add(this.lblPhone);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.txtLastName);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.txtProblem);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lbProducts);
            this.Controls.Add(this.lblSelectProduct);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "GathererView";
            this.Load += new System.EventHandler(this.GathererView_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblSelectProduct;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtProblem;
        private System.Windows.Forms.Button btnSubmit;
        private System.Windows.Forms.TextBox txtLastName;
        private System.Windows.Forms.Label lblEmail;
        private System.Windows.Forms.TextBox txtEmail;
        private System.Windows.Forms.Label lblPhone;
        private System.Windows.Forms.TextBox txtPhone;
        private System.Windows.Forms.TextBox txtCompany;
        private System.Windows.Forms.Label lblCompany;
        private System.Windows.Forms.Label lblProblem;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.LinkLabel lnklblLegal;
        private System.Windows.Forms.TextBox txtFirstName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblCaseNumberText;
        private System.Windows.Forms.TextBox txtCaseFieldOne;
        private System.Windows.Forms.Label lblExample;
        private System.Windows.Forms.ListBox lbProducts;
    }
}
