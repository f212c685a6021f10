using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceProcess;
namespace Gatherer
{
    public partial class GathererView : Form, IGathererView, IEnhancedView
    {
        public IGathererController Controller { get; set; }

        public GathererView()
        {
            InitializeComponent();

            lbProducts.Items.Clear();
        }

        public bool IsNewCase
        {
            get
            {
                return (this.txtCaseFieldOne.Text == String.Empty);
            }
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            this.Controller.Submit(new CustomerInfo(this.txtFirstName.Text, this.txtLastName.Text, this.txtEmail.Text, this.txtPhone.Text, this.txtCompany.Text, this.txtProblem.Text, this.txtCaseFieldOne.Text, "United States", Controller.CaseLanguage));
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        public void EnableProblem(bool isEnabled)
        {
            txtProblem.Enabled = isEnabled;
        }

        public void ShowMessageBox(string message)
        {
            MessageBox.Show(message);
        }

        public void FocusEmail()
        {
            this.txtEmail.SelectAll();
            this.txtEmail.Focus();
        }

        public void FocusLastName()
        {
            this.txtLastName.SelectAll();
            this.txtLastName.Focus();
        }

        private void GathererView_Load(object sender, EventArgs e)
        {
            try
            {
                if (!DesignMode && Controller != null)
                {
                    lbProducts.Items.Clear();
                    lbProducts.Items.AddRange(Controller.GetInstalledProducts().ToArray());

                    if (lbProducts.Items.Count > 0)
                    {
                        lbProducts.SelectedIndex = 0;
                    }
                    else
                    {
                        MessageBox.Show(Resource.ResourceManager["noProductsDetected"], "No Products.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        Application.Exit();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        public bool LocalOnlyRequest()
        {
            return false;
        }

        public bool ExistingCaseRequest()
        {
            return false;
        }

        private void txtCaseFieldOne_TextChanged(object sender, EventArgs e)
        {
            if (txtCaseFieldOne.TextLength == 10)
            {
                txtCaseFieldOne.Text += "-";
                txtCaseFieldOne.SelectionStart = txtCaseFieldOne.Text.Length;
            }
            if (txtCaseFieldOne.TextLength == 18)
            {
                txtCaseFieldOne.Text = txtCaseFieldOne.Text.Substring(0, 17);
                MessageBox.Show(Resource.ResourceManager["caseNumberFormat"]);
            }
        }

        void IEnhancedView.Hide()
        {
            this.Hide();
        }

        void IEnhancedView.Show()
        {
            this.Show();
        }
    }
}
