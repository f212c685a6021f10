// What the collector gathers for a product (tsConfig.xml beside the library) and where: the task lists, the target
// folder, the product's install path and registry keys, and the upload servers.
using System;
using System.Collections.Generic;

namespace TroubleShooter.Core
{
	[Serializable]
	public class ProductModel
	{
		public List<Models.Action> Actions { get; set; }
		public List<Models.EventLog> EventLogs { get; set; }
		public List<ExternalProcess> ExternalProcesses { get; set; }
		public List<FileCopy> FileCopyProcesses { get; set; }
		public List<CustomTask> CustomTasks { get; set; }

		/// <summary>The folder the tasks write into; empty: the support location.</summary>
		public string TargetFolder { get; set; }
		public string InstallPath { get; set; }
		/// <summary>The registry key and value that hold InstallPath, when the configuration leaves it empty.</summary>
		public string RegistryInstallPath { get; set; }
		public string RegistryInstallPathKey { get; set; }
		public string RegistryRoot { get; set; }
		public string LANDETROCommonPath { get; set; }
		public string RegistryInstallLanguage { get; set; }
		public string RegistryInstallLanguageKey { get; set; }

		public FTP FTP { get; set; }
		public HTTP HTTP { get; set; }
	}

	[Serializable]
	public class FTP
	{
		public string Server { get; set; }
		public int Port { get; set; }
		public string Scheme { get; set; }
		public string Path { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
		public string Connection { get; set; }
	}

	[Serializable]
	public class HTTP
	{
		public string Server { get; set; }
		public int Port { get; set; }
		public string Scheme { get; set; }
		public string Path { get; set; }
		/// <summary>The plain page fetched before an upload (ExtendedWebClient.RequestSafeFix).</summary>
		public string AltPath { get; set; }
		public string User { get; set; }
		public string Password { get; set; }
	}
}
