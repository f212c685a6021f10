using System;
using System.IO;
using MEC.Configuration.Base;
using ML.Remoting;
using Xunit;

namespace BackEnd.Tests.RemotingHelper
{
	/// <summary>
	/// A configuration back end initialized, as the remoting host does, on a settings folder of its
	/// own, reached through IRemotingHelper; the folder is removed afterwards.
	/// </summary>
	public abstract class HelperOnOwnFolder : IDisposable
	{
		protected readonly string _configDir;
		protected readonly IRemotingHelper _helper;

		protected HelperOnOwnFolder()
		{
			_configDir = Path.Combine(Path.GetTempPath(), "rh-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_configDir);
			MEC.Configuration.RemotingHelper helper = new MEC.Configuration.RemotingHelper();
			Assert.True(((IRemotingComponent)helper).Init(_configDir));
			_helper = helper;
		}

		public virtual void Dispose()
		{
			Directory.Delete(_configDir, true);
		}
	}
}
