using System;
using System.IO;
using MEC.ConfigurationServices;
using Xunit;

namespace BackEnd.Tests.MECConfigurationServices
{
	public class IniFileTests : IDisposable
	{
		readonly string path = Path.Combine(Path.GetTempPath(), "inifile-" + Guid.NewGuid().ToString("N") + ".ini");

		public void Dispose()
		{
			File.Delete(path);
		}

		[Fact]
		public void SetVal_WritesValuesThatGetValReadsBack()
		{
			IniFile ini = new IniFile(path);
			ini.SetVal("ProductPath", @"C:\Program Files\Product");
			ini.SetVal("Port", 8013);
			ini.Section = "Other";
			ini.SetVal("Port", 25);

			IniFile reader = new IniFile(path);
			Assert.Equal(@"C:\Program Files\Product", reader.GetStrVal("productpath", ""));
			Assert.Equal(8013, reader.GetIntVal("PORT", 0));
			Assert.Equal("none", reader.GetStrVal("Missing", "none"));
			reader.Section = "Other";
			Assert.Equal(25, reader.GetIntVal("Port", 0));
			Assert.Equal(-1, reader.GetIntVal("ProductPath", -1));
		}

		[Fact]
		public void ExistingFile_IsReadLikeTheWindowsProfileFunctionsAndUpdatedInPlace()
		{
			File.WriteAllLines(path, new[] {
				"; written by hand",
				"[settings]",
				"  Name = \"Mail Server\"  ",
				";Level=9",
				"Level = 3 levels",
				"Text = abc",
				"",
				"[Next]",
				"Name=other",
			});
			IniFile ini = new IniFile(path);

			Assert.Equal("Mail Server", ini.GetStrVal("NAME", ""));
			Assert.Equal(3, ini.GetIntVal("Level", 7));
			Assert.Equal(0, ini.GetIntVal("Text", 7));

			ini.SetVal("Level", 4);
			ini.SetVal("Added", "yes");

			Assert.Equal(new[] {
				"; written by hand",
				"[settings]",
				"  Name = \"Mail Server\"  ",
				";Level=9",
				"Level=4",
				"Text = abc",
				"Added=yes",
				"",
				"[Next]",
				"Name=other",
			}, File.ReadAllLines(path));
		}
	}
}
