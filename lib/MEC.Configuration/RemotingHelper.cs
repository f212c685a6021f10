using System;
using System.Configuration;
using System.IO;
using MailEssentials.Logger;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using ML.Remoting;

namespace MEC.Configuration
{
	/// <summary>
	/// The configuration back end behind MEC.Configuration.Base.IRemotingHelper: a remoting
	/// component that the remoting host publishes. Settings that the plug-ins read as rules go
	/// through ConfigurationService under the same rule names and fields; settings of
	/// MailEssentials.Configuration through its sections; files through the product's paths;
	/// statuses that callers push are kept here. The members are grouped by area in the
	/// RemotingHelper.*.cs files.
	/// </summary>
	public partial class RemotingHelper : MarshalByRefObject, IRemotingHelper, IRemotingComponent
	{
		private static readonly ILoggerEx Log = LogManager.GetLogger("RemotingHelper");

		/// <summary>Settings folder the host handed to Init, with a trailing separator.</summary>
		private static string _configDir;

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Init(string ConfigDir)
		{
			_configDir = string.IsNullOrEmpty(ConfigDir) ? AppDomain.CurrentDomain.BaseDirectory : ConfigDir;
			if (!_configDir.EndsWith("/") && !_configDir.EndsWith("\\"))
				_configDir += Path.DirectorySeparatorChar;
			Log.Info("Init: settings in {0}", _configDir);
			return true;
		}

		public void UnInit()
		{
		}

		/// <summary>
		/// Gives a helper working in the caller's own process, initialized on the program's folder,
		/// for callers that create the class directly instead of reaching the published one.
		/// </summary>
		public RemotingHelper CreateInstance()
		{
			if (_configDir == null)
				Init(AppDomain.CurrentDomain.BaseDirectory);
			return this;
		}

		/// <summary>Folder of the settings files.</summary>
		private static string ConfigDir
		{
			get { return _configDir ?? AppDomain.CurrentDomain.BaseDirectory; }
		}

		/// <summary>The rules database; the instance published in this process when there is one.</summary>
		private static ConfigurationService Rules
		{
			get { return ConfigurationService.CreateInstance(); }
		}

		/// <summary>The product folder (app setting ProductPath), else the program's folder.</summary>
		private static string ProductPath
		{
			get { return ConfigurationManager.AppSettings["ProductPath"] ?? AppDomain.CurrentDomain.BaseDirectory; }
		}
	}
}
