using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Product folders (the suite folder holds EmailSecurity\ and Antispam\, each with its Data\),
	/// templates, install type and the anti-spam group switch.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>This helper seen through its remoting interface.</summary>
		private IRemotingHelper Self
		{
			get { return this; }
		}

		/// <summary>The suite folder (app setting SuitePath), else the product folder.</summary>
		private static string SuitePath
		{
			get { return ConfigurationManager.AppSettings["SuitePath"] ?? ProductPath; }
		}

		public string EmailSecurityFolder
		{
			get { return Path.Combine(SuitePath, "EmailSecurity"); }
		}

		public string EmailSecurityDataFolder
		{
			get { return Path.Combine(EmailSecurityFolder, "Data"); }
		}

		public string MEProductFolder
		{
			get { return Path.Combine(SuitePath, "Antispam"); }
		}

		public string GetAntispamDataPath()
		{
			return Path.Combine(MEProductFolder, "Data");
		}

		/// <summary>Ids of the notification templates: the folders under the templates folder.</summary>
		public List<string> GetTemplates()
		{
			List<string> templates = new List<string>();
			try
			{
				if (Directory.Exists(TemplateObj.TemplatesFolder))
				{
					foreach (string dir in Directory.GetDirectories(TemplateObj.TemplatesFolder))
						templates.Add(Path.GetFileName(dir));
					templates.Sort(StringComparer.OrdinalIgnoreCase);
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetTemplates: {0}", ex);
			}
			return templates;
		}

		public InstallType GetInstallTypeEnum()
		{
			string installType = Self.GetInstallType() ?? string.Empty;
			if (installType.Equals("ADO", StringComparison.OrdinalIgnoreCase)
				|| installType.Equals("GFIADCACHE", StringComparison.OrdinalIgnoreCase))
				return InstallType.AD;
			return InstallType.SMTP;
		}

		/// <summary>Whether the anti-spam scanning group is on (the scanning groups settings).</summary>
		public bool IsAntiSpamEnabled()
		{
			ScanningGroupsManagerObj groups = new ScanningGroupsManagerObj();
			Self.GetScanningGroupsInfo(ref groups);
			return groups.IsAntiSpamEnabled;
		}
	}
}
