using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Gatherer
{
    public partial class LegalView : Form, ILegalView, IEnhancedView
    {
        public IGathererController Controller { get; set; }

        public LegalView()
        {
            InitializeComponent();

            this.StartPosition = FormStartPosition.CenterScreen;

            //Selection of this dropdown will trigger the selected index changed event automatically.
            cbLanguageSelect.Items.AddRange(new string[] { "English", "Espanol", "Français", "Italiano", "Nederlands", "Deutsch" });
            cbLanguageSelect.DropDownStyle = ComboBoxStyle.DropDownList;
            lblLanguage.Text = Resource.ResourceManager["language"];
            txtLegalEULA.TabStop = false;

            cbLanguageSelect.ContextMenu = new ContextMenu();
            txtLegalEULA.ContextMenu = new ContextMenu();
        }

        private void btnLegalAgree_Click(object sender, EventArgs e)
        {
            Controller.AcceptLegalAgreement();
        }

        private void btnLegalDisagree_Click(object sender, EventArgs e)
        {
            Environment.Exit(1);
        }

        public void UpdateFormLanguageText()
        {
            txtLegalEULA.Text = Resource.ResourceManager["legalAgreement1"] + Environment.NewLine + Environment.NewLine + Resource.ResourceManager["legalAgreement2"];
            lblLanguage.Text = Resource.ResourceManager["language"];
            btnLegalAgree.Text = Resource.ResourceManager["agree"];
            btnLegalDisagree.Text = Resource.ResourceManager["disagree"];
            lblWelcomeBig.Text = Resource.ResourceManager["welcome"];
            lblWelcomeSubtitle.Text = Resource.ResourceManager["welcomeNext"];
            lblWelcomeSubtitle.MaximumSize = new System.Drawing.Size(375, 0);
            lblWelcomeSubtitle.AutoSize = true;
        }

        private void cbLanguageSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            string culture = "en-US";
            string culturetexten = "English";
            switch (cbLanguageSelect.SelectedItem.ToString()) {
                case "English":
                    culture = "en-US";
                    break;
                case "Français":
                    culture = "FR-FR";
                    culturetexten = "French";
                    break;
                case "Espanol":
                    culture = "ES-ES";
                    culturetexten = "Spanish";
                    break;
                case "Italiano":
                    culture = "IT-IT";
                    culturetexten = "Italian";
                    break;
                case "Nederlands":
                    culture = "NL-NL";
                    culturetexten = "Dutch";
                    break;
                case "Deutsch":
                    culture = "DE-DE";
                    culturetexten = "German";
                    break;
                default:
                    break;
            }
            Controller.ChangeLocalizationLanguage(culture, culturetexten);
        }

        private void LegalView_Shown(object sender, EventArgs e)
        {
            int langindex = 0;
            string culture = Controller.GetStartingCultureCode();
            if (culture == null) culture = CultureInfo.CurrentCulture.Name;

            switch (culture.ToUpper())
            {
                case "ES-ES":
                    langindex = 1;
                    break;
                case "FR-FR":
                    langindex = 2;
                    break;
                case "IT-IT":
                    langindex = 3;
                    break;
                case "NL-NL":
                    langindex = 4;
                    break;
                case "DE-DE":
                    langindex = 5;
                    break;
                case "EN-US":
                default:
                    langindex = 0;
                    break;
            }

            cbLanguageSelect.SelectedIndex = langindex;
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
