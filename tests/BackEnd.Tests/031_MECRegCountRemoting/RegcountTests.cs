using System;
using System.IO;
using MEC.Exceptions;
using MEC.RegCountRemoting;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.RegCountRemoting
{
	/// <summary>
	/// Regcount as the licence service creates it: in a process whose app settings name the product folder
	/// (ProductPath, holding registrykey.ini with the product's registry key) and the product type, whose
	/// licence library (the stand-in) refuses every key. Each test runs Regcount in an AppDomain of its own
	/// with such a configuration file.
	/// </summary>
	public class RegcountTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "regcount" + Guid.NewGuid().ToString("N"));
		readonly string useKey = @"SOFTWARE\BackEndTests\Regcount" + Guid.NewGuid().ToString("N");
		AppDomain domain;

		public RegcountTests()
		{
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "registrykey.ini"), "[registrykey]\r\nusekey=" + useKey + "\r\n");
			using (RegistryKey attendant = Registry.LocalMachine.CreateSubKey(useKey + @"\Attendant"))
				attendant.SetValue("ParamAS", 17, RegistryValueKind.DWord);
		}

		RegcountProbe Probe(string productType)
		{
			string config = Path.Combine(dir, productType + ".config");
			File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings>" +
				"<add key=\"ProductPath\" value=\"" + dir + "\" /><add key=\"ProductType\" value=\"" + productType + "\" />" +
				"</appSettings></configuration>");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = config;
			domain = AppDomain.CreateDomain("Regcount " + productType, null, setup);
			return (RegcountProbe)domain.CreateInstanceAndUnwrap(typeof(RegcountProbe).Assembly.FullName, typeof(RegcountProbe).FullName);
		}

		[Fact]
		public void RegcountReportsAnUnlicensedProduct()
		{
			RegcountProbe probe = Probe("AS");

			Assert.Equal("valid=False evaluation=False users=0", probe.Check("ANY-LICENCE-KEY"));
			Assert.Equal(Mode.Expired, probe.SoftwareMode());
		}

		[Fact]
		public void ProductWithoutItsRegistryParameterFailsToCreateRegCount()
		{
			RegcountProbe probe = Probe("NoSuchType");

			Assert.Equal("LicException FailedToCreateRegCount", probe.Check("ANY-LICENCE-KEY"));
		}

		public void Dispose()
		{
			if (domain != null)
				AppDomain.Unload(domain);
			Registry.LocalMachine.DeleteSubKeyTree(useKey, false);
			Directory.Delete(dir, true);
		}
	}

	/// <summary>Runs Regcount inside the test's AppDomain.</summary>
	public class RegcountProbe : MarshalByRefObject
	{
		public string Check(string key)
		{
			try
			{
				using (Regcount rc = new Regcount(key))
					return "valid=" + rc.IsLicKeyValid + " evaluation=" + rc.IsEvaluation + " users=" + rc.LicensedUsers;
			}
			catch (LicException ex)
			{
				return "LicException " + ex.Message;
			}
		}

		public Mode SoftwareMode()
		{
			return Regcount.SoftwareMode;
		}
	}
}
