using System;
using System.Collections.Generic;
using System.DirectoryServices;

namespace MailEssentials.Utilities.Smtp
{
	/// <summary>A virtual SMTP server of the web server's SMTP service (its metabase instance).</summary>
	public class SmtpServer
	{
		public string InstanceId { get; set; }
		public string Name { get; set; }

		public override string ToString()
		{
			return string.IsNullOrEmpty(Name) ? InstanceId : Name;
		}
	}

	/// <summary>A domain of a virtual SMTP server.</summary>
	public class SmtpServerDomain
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// Lists the virtual SMTP servers of the machine's IIS SMTP service and their domains, through the
	/// IIS metabase (ADSI path IIS://localhost/SMTPSVC). A machine without that service has none.
	/// </summary>
	public class SmtpServerManager
	{
		private const string SmtpServicePath = "IIS://localhost/SMTPSVC";

		public bool TryGetSmtpServers(out IEnumerable<SmtpServer> servers)
		{
			var list = new List<SmtpServer>();
			servers = list;
			try
			{
				using (var service = new DirectoryEntry(SmtpServicePath))
				{
					foreach (DirectoryEntry child in service.Children)
						using (child)
							if (child.SchemaClassName == "IIsSmtpServer")
								list.Add(new SmtpServer { InstanceId = child.Name, Name = Convert.ToString(child.Properties["ServerComment"].Value) });
				}
			}
			catch (Exception)
			{
				return false;
			}
			return list.Count > 0;
		}

		public bool TryGetSmtpServerDomains(SmtpServer server, out IEnumerable<SmtpServerDomain> domains)
		{
			var list = new List<SmtpServerDomain>();
			domains = list;
			if (server == null)
				return false;
			try
			{
				using (var domainRoot = new DirectoryEntry(SmtpServicePath + "/" + server.InstanceId + "/Domain"))
				{
					foreach (DirectoryEntry child in domainRoot.Children)
						using (child)
							if (child.SchemaClassName == "IIsSmtpDomain")
								list.Add(new SmtpServerDomain { Name = child.Name });
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}
	}
}
