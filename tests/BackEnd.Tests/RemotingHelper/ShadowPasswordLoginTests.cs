using System;
using System.IO;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.RemotingHelper
{
	/// <summary>
	/// The login check of the machine's accounts on Unix (IsAuthenticate without a domain, as the
	/// login page calls it): the password against the shadow password file that the program's
	/// setting ShadowFile names. The running program's appSettings cannot be changed at run time, so
	/// the helper runs in an application domain of its own whose config file names a shadow file
	/// made here; folder and domain are removed afterwards.
	/// </summary>
	public class ShadowPasswordLoginTests : IDisposable
	{
		// openssl passwd -6 -salt abcdefgh secret
		internal const string SecretHash = "$6$abcdefgh$ltjgWl6579NluT/Vi1nwEvcil.G5Nbc4NiXZaNGStk8PSwGfQv72N2CKPPrVACtLtip/cZ/1GM/O6IND4WQhG.";

		private readonly string _folder;
		private readonly AppDomain _domain;
		private readonly IRemotingHelper _helper;

		public ShadowPasswordLoginTests()
		{
			_folder = Path.Combine(Path.GetTempPath(), "shadow-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_folder);
			string shadow = Path.Combine(_folder, "shadow");
			File.WriteAllLines(shadow, new[]
			{
				"root:" + SecretHash + ":20000:0:99999:7:::",
				"daemon:!" + SecretHash + ":20000:0:99999:7:::"
			});
			string config = Path.Combine(_folder, "program.config");
			File.WriteAllText(config,
				"<?xml version=\"1.0\"?><configuration><appSettings><add key=\"ShadowFile\" value=\"" + shadow + "\" /></appSettings></configuration>");
			_domain = AppDomain.CreateDomain("shadow-login", null, new AppDomainSetup
			{
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
				ConfigurationFile = config
			});
			_helper = (IRemotingHelper)_domain.CreateInstanceAndUnwrap("MEC.Configuration", "MEC.Configuration.RemotingHelper");
		}

		public void Dispose()
		{
			AppDomain.Unload(_domain);
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void RightPasswordLogsIn()
		{
			Assert.True(_helper.IsAuthenticate("root", "secret", false));
		}

		[Fact]
		public void MachineNameBeforeTheUserIsLeftOut()
		{
			Assert.True(_helper.IsAuthenticate(Environment.MachineName + "\\root", "secret", false));
		}

		[Fact]
		public void WrongPasswordIsRefused()
		{
			Assert.False(_helper.IsAuthenticate("root", "Secret", false));
		}

		[Fact]
		public void LockedAccountIsRefusedWithItsPassword()
		{
			Assert.False(_helper.IsAuthenticate("daemon", "secret", false));
		}
	}
}
