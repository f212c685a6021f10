// The form view the controller opens for the product (GathererView with its layout in GathererView.resx), and the
// part of GathererView that sets its texts in the chosen language.
namespace Gatherer
{
	public class ProductGathererView : GathererView
	{
		public ProductGathererView()
		{
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		}
	}

	public partial class GathererView
	{
		public void UpdateFormLanguageText()
		{
			Text = Resource.ResourceManager["title"];
			lblName.Text = Resource.ResourceManager["firstName"];
			label1.Text = Resource.ResourceManager["lastName"];
			lblEmail.Text = Resource.ResourceManager["email"];
			lblPhone.Text = Resource.ResourceManager["phone"];
			lblCompany.Text = Resource.ResourceManager["company"];
			lblProblem.Text = Resource.ResourceManager["problem"];
			lblCaseNumberText.Text = Resource.ResourceManager["caseNumber"];
			btnSubmit.Text = Resource.ResourceManager["sendInfo"];
			btnCancel.Text = Resource.ResourceManager["cancel"];
		}
	}
}
