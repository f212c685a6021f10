// The product-specific part of the troubleshooter wizard (namespace ProductSpecific), which program.cs calls:
// the product's registry key and texts, and the question page that asks for the
// company and the support case number, which name the support archive (SystemInformation.ZipFolder).
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Troubleshooter;
using Wizard.UI;

namespace ProductSpecific
{
	public class QuestionsManager
	{
		public ArrayList QuestionPages = new ArrayList();

		public QuestionsManager(ref GlobalData WizardGlobalData)
		{
			QuestionPages.Add(new CustomerPage(WizardGlobalData));
		}

		public static void GetProductKey(ref GlobalData WizardGlobalData)
		{
			WizardGlobalData.ProductRegKey = @"SOFTWARE\LANDETRO\MailEssentials";
			WizardGlobalData.ProductSpecificWelcomeMessage = WizardGlobalData.MyManager.GetString("Product Welcome Message");
			WizardGlobalData.ProductSpecificUploadNotes = WizardGlobalData.MyManager.GetString("Product Upload Notes");
		}
	}

	/// <summary>Asks for the company and the case number; keeps them as the variables Company and CaseNumber.</summary>
	public class CustomerPage : InternalWizardPage
	{
		private readonly GlobalData data;
		private readonly TextBox txtCompany = new TextBox { Name = "txtCompany" };
		private readonly TextBox txtCaseNumber = new TextBox { Name = "txtCaseNumber" };

		public CustomerPage(GlobalData WizardGlobalData)
		{
			data = WizardGlobalData;
			Name = "CustomerPage";
			wizardBanner1.Title = data.MyManager.GetString("Customer Title");
			wizardBanner1.Subtitle = data.MyManager.GetString("Customer Subtitle");
			AddField(data.MyManager.GetString("Company"), txtCompany, 24);
			AddField(data.MyManager.GetString("Case Number"), txtCaseNumber, 72);
			SetActive += delegate { SetWizardButtons(WizardButtons.Back | WizardButtons.Next | WizardButtons.Cancel); };
			WizardNext += CustomerPage_WizardNext;
		}

		private void AddField(string label, TextBox box, int top)
		{
			panel1.Controls.Add(new Label { Text = label, Location = new Point(24, top), Size = new Size(448, 16) });
			box.Location = new Point(24, top + 18);
			box.Size = new Size(448, 20);
			panel1.Controls.Add(box);
		}

		private void CustomerPage_WizardNext(object sender, WizardPageEventArgs e)
		{
			if (txtCompany.Text.Trim().Length == 0 || txtCaseNumber.Text.Trim().Length == 0)
			{
				LANDETRO.Common.Win.Localization.MessageBox.Show(this, data.MyManager.GetString("Customer Details Missing"), data.MyManager.GetString("Wizard Heading"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				e.Cancel = true;
				return;
			}
			data.SetVariable("Company", txtCompany.Text.Trim());
			data.SetVariable("CaseNumber", txtCaseNumber.Text.Trim());
		}

		public override string AnswersString
		{
			get
			{
				return string.Format("{0} : {1}\r\n{2} : {3}\r\n", data.MyManager.GetString("Company"), txtCompany.Text.Trim(),
					data.MyManager.GetString("Case Number"), txtCaseNumber.Text.Trim());
			}
		}
	}
}
