using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BackEnd.Tests.Xml2Gui;
using productInfo;
using Xunit;

namespace BackEnd.Tests.ProductInfo
{
	/// <summary>
	/// The troubleshooter's support-information collector. Its steps call Windows tools (cmd,
	/// ipconfig, msinfo32), which this machine lacks: each such step is reported as failed and
	/// the run goes on to the end.
	/// </summary>
	public class ProductInfoTests : IDisposable
	{
		readonly string top = Path.Combine(Path.GetTempPath(), "pinfo" + Guid.NewGuid().ToString("N"));
		readonly string root;

		public ProductInfoTests()
		{
			TestDisplay.Ensure();
			root = Path.Combine(top, "Apps", "MailSecurity");
			Directory.CreateDirectory(Path.Combine(root, "support"));
		}

		public void Dispose() { try { Directory.Delete(top, true); } catch { } }

		MainClass Collector(out ProgressBar pb, out TextBox tb)
		{
			pb = new ProgressBar();
			tb = new TextBox();
			return new MainClass("support", root, ref pb, ref tb);
		}

		[Fact]
		public void CollectionRunsEveryStepAndWritesTheSummary()
		{
			ProgressBar pb; TextBox tb;
			var collector = Collector(out pb, out tb);

			Assert.True(collector.processProductInfoCollection());

			Assert.Equal("MailSecurity", collector.getProductID());
			Assert.Equal(4, pb.Value);
			Assert.Equal(4, pb.Maximum);
			Assert.Equal(4, Regex.Matches(tb.Text, @"\(ready\)").Count);
			string summary = File.ReadAllText(Path.Combine(root, "support", "product information.txt"));
			int at = 0;
			foreach (string part in new[] { "Product\r\nMailSecurity", "Product Root Directory Listing", "IPConfig check",
				"MSINFO", "Files", "MSEC Configuration files", "MSEC Debug log files", "CSEC Debug logs", "CSEC data files" })
			{
				int i = summary.IndexOf(part, at, StringComparison.Ordinal);
				Assert.True(i >= 0, part);
				at = i;
			}
			// The second product's folder is the root lowercased with "mailsecurity" taken out.
			Assert.Contains("CSEC Path " + root.ToLower().Replace("mailsecurity", "") + "\r\n", summary);
		}

		[Fact]
		public void StatusTextMarksFinishedSteps()
		{
			ProgressBar pb; TextBox tb;
			var collector = Collector(out pb, out tb);
			Assert.DoesNotContain("(ready)", tb.Text);

			pb.Value = 2;
			string text = collector.getProductDetailsToRetrieve();

			string[] lines = text.Split('\n');
			Assert.Equal(4, lines.Length);
			Assert.Contains("(ready)", lines[0]);
			Assert.Contains("(ready)", lines[1]);
			Assert.DoesNotContain("(ready)", lines[2]);
			Assert.DoesNotContain("(ready)", lines[3]);
		}

		[Fact]
		public void CommandOutputGoesToTheSupportFolder()
		{
			ProgressBar pb; TextBox tb;
			var collector = Collector(out pb, out tb);

			Assert.True(collector.callCommandLine("echo", "support data", "echo.txt", ""));
			Assert.Equal("support data\n", File.ReadAllText(Path.Combine(root, "support", "echo.txt")));
			Assert.False(collector.callCommandLine("no-such-tool-here", "", "x.txt", ""));
			Assert.Equal(Path.Combine(root, "none") + " failed.\r\n", collector.FileCopy(Path.Combine(root, "none"), Path.Combine(root, "b"), true));
		}
	}
}
