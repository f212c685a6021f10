/*
 * Sets up the wizard's opening page. The constructor runs the designer setup, then fills the
 * sidebar image and two labels from the shared GlobalData's resource manager, and the middle label
 * from its product-specific message. Each time the page becomes active, it asks the wizard for
 * only the Next button.
 */
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace Troubleshooter
{
    public class WelcomePage : Wizard.UI.ExternalWizardPage
    {        
        private System.ComponentModel.Container components = null;
        private Label WelcomeMessageOne;
        private Label WelcomeMessageTwo;
        private Label WelcomeMessageThree;
        private GlobalData LocalWizardGlobalData;

        public WelcomePage(ref GlobalData WizardGlobalData)
        {
            // This must run first because it creates the labels that the following lines write to.
            this.InitializeComponent();
            this.LocalWizardGlobalData = WizardGlobalData;
            // The cast throws InvalidCastException if the "Sidebar Graphic" resource holds
            // something other than an Image.
            this.wizardSidebar1.SidebarGraphic = (Image) LocalWizardGlobalData.MyManager.GetObject("Sidebar Graphic");
            this.WelcomeMessageOne.Text = LocalWizardGlobalData.MyManager.GetString("Welcome Message");
            this.WelcomeMessageTwo.Text = LocalWizardGlobalData.ProductSpecificWelcomeMessage;
            this.WelcomeMessageThree.Text = LocalWizardGlobalData.MyManager.GetString("Click Next To Continue");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
       
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Troubleshooter.WelcomePage));
            this.WelcomeMessageOne = new System.Windows.Forms.Label();
            this.WelcomeMessageTwo = new System.Windows.Forms.Label();
            this.WelcomeMessageThree = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // wizardSidebar1
            // 
            resources.ApplyResources(this.wizardSidebar1, "wizardSidebar1");
            // 
            // WelcomeMessageOne
            // 
            resources.ApplyResources(this.WelcomeMessageOne, "WelcomeMessageOne");
            this.WelcomeMessageOne.Name = "WelcomeMessageOne";
            // 
            // WelcomeMessageTwo
            // 
            resources.ApplyResources(this.WelcomeMessageTwo, "WelcomeMessageTwo");
            this.WelcomeMessageTwo.Name = "WelcomeMessageTwo";
            // 
            // WelcomeMessageThree
            // 
            resources.ApplyResources(this.WelcomeMessageThree, "WelcomeMessageThree");
            this.WelcomeMessageThree.Name = "WelcomeMessageThree";
            // 
            // WelcomePage
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.WelcomeMessageThree);
            this.Controls.Add(this.WelcomeMessageTwo);
            this.Controls.Add(this.WelcomeMessageOne);
            this.Name = "WelcomePage";
            this.SetActive += new System.ComponentModel.CancelEventHandler(this.WelcomePage_SetActive);
            this.Controls.SetChildIndex(this.WelcomeMessageOne, 0);
            this.Controls.SetChildIndex(this.WelcomeMessageTwo, 0);
            this.Controls.SetChildIndex(this.WelcomeMessageThree, 0);
            this.Controls.SetChildIndex(this.wizardSidebar1, 0);
            this.ResumeLayout(false);

        }

        private void WelcomePage_SetActive(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Next is the only button requested for this page.
            this.SetWizardButtons(Wizard.UI.WizardButtons.Next);		
        }

        }
    }
