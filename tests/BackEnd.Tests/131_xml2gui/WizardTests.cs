using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BackEnd.Tests.Xml2Gui
{
	/// <summary>
	/// The troubleshooter's question wizard (a Panel built from XML): pages, required fields,
	/// navigation and the answers file.
	/// </summary>
	public class WizardTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "xml2gui" + Guid.NewGuid().ToString("N"));

		const string Pages =
			"<wizard>" +
			"<page><title>Problem</title>" +
			"<textfield><n>summary</n><l>Summary</l><x>10</x><y>10</y><lw>100</lw><lh>20</lh><bw>200</bw><bh>20</bh><req>1</req><ml>0</ml></textfield>" +
			"<label><t>Describe it</t><x>10</x><y>40</y><w>100</w><h>20</h><u>0</u></label>" +
			"</page>" +
			"<page><title>Details</title>" +
			"<textfield><n>steps</n><l>Steps</l><x>10</x><y>10</y><lw>100</lw><lh>20</lh><bw>200</bw><bh>60</bh><req>0</req><ml>1</ml></textfield>" +
			"<checkbox><n>urgent</n><t>Urgent</t><x>10</x><y>90</y><w>100</w><h>20</h><c>1</c></checkbox>" +
			"<radiobuttons><n>area</n><u>x</u><l>Area</l><x>10</x><y>120</y><lw>100</lw><lh>20</lh><bw>120</bw><bh>20</bh><u2>0</u2>" +
			"<o>Antispam</o><o>Antivirus</o><o>Other</o></radiobuttons>" +
			"</page>" +
			"</wizard>";

		public WizardTests()
		{
			TestDisplay.Ensure();
			Directory.CreateDirectory(Path.Combine(root, "support"));
		}

		public void Dispose() { try { Directory.Delete(root, true); } catch { } }

		xml2gui.Form1 Load(string xml, out int hr)
		{
			string file = Path.Combine(root, "ui.xml");
			File.WriteAllText(file, xml);
			return new xml2gui.Form1(600, 400, file, "answers.txt", "support", out hr, root);
		}

		[Fact]
		public void WizardBlocksEmptyRequiredFieldAndWritesAnswers()
		{
			int hr;
			var wizard = Load(Pages, out hr);
			bool ready = false, failed = false;
			wizard.ProcessReady += (s, e) => ready = true;
			wizard.ProcessFailed += (s, e) => failed = true;

			Assert.Equal(0, hr);
			Assert.Equal(2, wizard.myTab.TabCount);
			Assert.False(wizard.checkPaneContents());

			wizard.myTab.TabPages[0].Controls.Find("summary", false).OfType<TextBox>().Single().Text = "Mail stuck";
			Assert.True(wizard.checkPaneContents());
			wizard.nextButton.PerformClick();
			Assert.Equal(1, wizard.selectedIndex);

			var page2 = wizard.myTab.TabPages[1];
			page2.Controls.Find("steps", false).OfType<TextBox>().Single().Text = "restart";
			page2.Controls.OfType<Panel>().Single().Controls.OfType<RadioButton>().Single(r => r.Text == "Antivirus").Checked = true;
			wizard.nextButton.PerformClick();

			Assert.True(ready);
			Assert.False(failed);
			string answers = File.ReadAllText(Path.Combine(root, "support", "answers.txt"));
			Assert.Equal("Problem\r\n\r\nsummary\r\nMail stuck\r\n\r\n" +
				"Details\r\n\r\nsteps\r\nrestart\r\n\r\nurgent\r\ntrue\r\n\r\narea\r\nAntivirus\r\n\r\n", answers);
		}

		[Fact]
		public void OnePageWizardIsSubmittedByNext()
		{
			int hr;
			var wizard = Load(Pages.Substring(0, Pages.IndexOf("</page>") + 7) + "</wizard>", out hr);
			bool ready = false;
			wizard.ProcessReady += (s, e) => ready = true;
			wizard.myTab.TabPages[0].Controls.Find("summary", false).OfType<TextBox>().Single().Text = "Mail stuck";
			wizard.nextButton.PerformClick();

			Assert.True(ready);
			Assert.StartsWith("Problem\r\n\r\nsummary\r\nMail stuck\r\n", File.ReadAllText(Path.Combine(root, "support", "answers.txt")));
		}

		[Fact]
		public void BrokenPageOrMissingFileFailsTheLoad()
		{
			int hr;
			string shortField = Pages.Replace("<ml>1</ml>", "");
			var wizard = Load(shortField, out hr);
			Assert.Equal(-1, hr);
			Assert.Equal(1, wizard.myTab.TabCount);

			bool failed = false;
			var none = new xml2gui.Form1(600, 400, Path.Combine(root, "none.xml"), "a.txt", "support", out hr, root);
			Assert.Equal(-1, hr);
			none.ProcessFailed += (s, e) => failed = true;
			Assert.Equal(-1, none.initFromXML());
			Assert.True(failed);
		}

		[Fact]
		public void BackOnFirstPageHandsControlToTheHost()
		{
			int hr;
			var wizard = Load(Pages, out hr);
			bool back = false, cancelled = false;
			wizard.ProcessBack += (s, e) => back = true;
			wizard.ProcessCancelled += (s, e) => cancelled = true;

			wizard.prevButton.PerformClick();
			wizard.cancelButton.PerformClick();

			Assert.True(back);
			Assert.True(cancelled);
			Assert.Equal(0, wizard.selectedIndex);
		}
	}
}
