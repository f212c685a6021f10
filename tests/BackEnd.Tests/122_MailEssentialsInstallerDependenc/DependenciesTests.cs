using System;
using System.Diagnostics;
using System.IO;
using BackEnd.Tests.AttendantService;
using Microsoft.Win32;
using Xunit;

namespace BackEnd.Tests.InstallerDependencies
{
	/// <summary>
	/// Runs the prerequisite checker (bin/MailEssentials.Installer.Dependencies.exe) as the setup does,
	/// on a dependency file of its own: a registry prerequisite answers from the machine's registry,
	/// a service one from the machine's services.
	/// </summary>
	public class DependenciesTests : IDisposable
	{
		const string Key = @"SOFTWARE\BackEndTests\Dependencies";
		readonly string file = Path.GetTempFileName();

		public void Dispose()
		{
			File.Delete(file);
			Registry.LocalMachine.DeleteSubKeyTree(Key, false);
		}

		static int Run(string args, out string output)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AttendantServiceTests.Root, "bin", "MailEssentials.Installer.Dependencies.exe") + "\" " + args)
				{ UseShellExecute = false, RedirectStandardOutput = true };
			using (var p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return p.ExitCode;
			}
		}

		[Fact]
		public void DetectionReportsEachPrerequisiteAndBadArgumentsGiveTheirExitCodes()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
				key.SetValue("Version", "4.8.1");
			File.WriteAllText(file, @"<productdependencies xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'>
  <dependency id='Runtime'><detection xsi:type='Registry' View='Registry64' Mode='CheckValue'><Conditions />
    <Values><RegistryValueCheck xsi:type='RegistryVersionGreaterThanOrEqualValueCheck' Name='Version' Value='4.8' /></Values>
    <Path>LocalMachine::" + Key + @"</Path></detection></dependency>
  <dependency id='NewerRuntime'><detection xsi:type='Registry' View='Registry64' Mode='CheckValue'><Conditions />
    <Values><RegistryValueCheck xsi:type='RegistryVersionGreaterThanOrEqualValueCheck' Name='Version' Value='5.0' /></Values>
    <Path>LocalMachine::" + Key + @"</Path></detection></dependency>
  <dependency id='BothValues'><detection xsi:type='Registry' View='Registry64' Mode='CheckValue'><Conditions />
    <Values><RegistryValueCheck xsi:type='RegistryVersionGreaterThanOrEqualValueCheck' Name='Version' Value='4.8' />
      <RegistryValueCheck xsi:type='RegistryVersionGreaterThanOrEqualValueCheck' Name='Release' Value='1.0' /></Values>
    <Path>LocalMachine::" + Key + @"</Path></detection></dependency>
  <dependency id='NoService'><detection xsi:type='Service' Name='NoSuchServiceHere'><Conditions /></detection></dependency>
  <dependency id='ExchangeOnly'><detection xsi:type='ExchangeFeature' Feature='Transport'>
    <Conditions><Condition xsi:type='ExchangeInstalled' Operand='And' /></Conditions></detection></dependency>
  <dependency id='OrExchange'><detection xsi:type='Service' Name='NoSuchServiceHere'>
    <Conditions><Condition xsi:type='ExchangeInstalled' Operand='Or' /></Conditions></detection></dependency>
</productdependencies>");

			string output;
			Assert.Equal(0, Run("/file \"" + file + "\"", out output));   // a finished detection run succeeds
			Assert.Contains("Evaluating requirement [Runtime] ... present", output);
			Assert.Contains("Evaluating requirement [NewerRuntime] ... notpresent [Installable: False]", output);
			Assert.Contains("Evaluating requirement [BothValues] ... notpresent", output);
			Assert.Contains("Evaluating requirement [NoService] ... notpresent", output);
			Assert.Contains("Evaluating requirement [ExchangeOnly] ... skipped", output);
			Assert.Contains("Evaluating requirement [OrExchange] ... skipped", output);

			// nothing missing can be installed: the install run succeeds
			Assert.Equal(0, Run("/file \"" + file + "\" /install", out output));
			// an id the file does not hold fails; /file without a file is a bad argument
			Assert.Equal(254, Run("/file \"" + file + "\" /install NoSuch", out output));
			Assert.Equal(255, Run("/file", out output));
		}
	}
}
