/*
 * Settings every agent reads at start: from the agent's <module>.dll.config appSettings ProductPath
 * (else SuitePath), SuitePath (else the module's folder) and TempPath; the failed-mail and source
 * archive folders under the product folder; SourceArchives from <SuitePath>\data\product.config;
 * and the remoting client registrations of <ProductPath>\data\rclientsettings.xml (LoadComponents),
 * through which the agents reach the configuration service. IsCSIntitialized tells whether the
 * process has those registrations (another agent may have made them); until then the load is
 * retried when asked again, so that scanning starts once the settings are there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml.XPath;
using MEC.Configuration.Base;

namespace MEC.ExchangeAgents.Base
{
	public abstract class SettingsBase
	{
		readonly string m_category;
		readonly object m_lock = new object();
		protected bool m_bIsEdgeServer;
		protected bool m_bIsHubTransportServer;
		protected System.Configuration.Configuration m_configuration;
		string m_strProductPath = "", m_strSuitePath = "", m_strTempPath = "";
		string m_strRemotingSettingsFile;
		bool m_bCSIntitialized;
		bool m_sourcearchives;
		// the receive connectors whose mail is not scanned (IPEndPoint); no setting fills it here
		readonly ArrayList m_connectorWhitelist = new ArrayList();

		protected SettingsBase(string category)
		{
			m_category = category;
		}

		public void Init()
		{
			ReadConfigFile();
		}

		/// <summary>Reads the module's configuration; agents override it to read their own keys too.</summary>
		protected virtual void ReadConfigFile()
		{
			string modulePath = GetType().Assembly.Location;
			m_configuration = ConfigurationManager.OpenExeConfiguration(modulePath);
			ReadConfig(modulePath, m_category);
		}

		/// <summary>Registers the remoting client types listed in the file.</summary>
		protected virtual void LoadComponents(string file)
		{
			MEC.RemotingConfigurationHelper.LoadRemotingClientMetadata(file);
		}

		protected void ReadConfig(string modulePath, string category)
		{
			if (m_configuration == null)
				m_configuration = ConfigurationManager.OpenExeConfiguration(modulePath);
			KeyValueConfigurationCollection app = m_configuration.AppSettings.Settings;
			m_strSuitePath = (app["SuitePath"] != null ? app["SuitePath"].Value : Path.GetDirectoryName(modulePath)).TrimEnd('\\', '/');
			m_strProductPath = (app["ProductPath"] != null ? app["ProductPath"].Value : m_strSuitePath).TrimEnd('\\', '/');
			m_strTempPath = Path.Combine(app["TempPath"] != null ? app["TempPath"].Value : Path.GetTempPath(), category);
			Trace.WriteLine("Product path: " + m_strProductPath + ", suite path: " + m_strSuitePath, category);

			try
			{
				XPathNavigator nav = new XPathDocument(Path.Combine(m_strSuitePath, "data", "product.config")).CreateNavigator();
				XPathNavigator add = nav.SelectSingleNode("/appSettings/add[@key='SourceArchives']");
				m_sourcearchives = add != null && add.GetAttribute("value", "") != "0";
			}
			catch (Exception e)
			{
				Trace.WriteLine("SourceArchives not set: " + e.Message, category);
				m_sourcearchives = false;
			}

			m_strRemotingSettingsFile = Path.Combine(Path.Combine(m_strProductPath, "data"), "rclientsettings.xml");
			LoadRemoting();
		}

		bool LoadRemoting()
		{
			lock (m_lock)
			{
				if (!m_bCSIntitialized && m_strRemotingSettingsFile != null)
				{
					try
					{
						LoadComponents(m_strRemotingSettingsFile);
					}
					catch (Exception e)
					{
						Trace.WriteLine("warning: remoting client settings not loaded (" + m_strRemotingSettingsFile + "): " + e.Message, m_category);
					}
					// in place, whether this agent or another one in the process registered them
					m_bCSIntitialized = System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length > 0;
				}
				return m_bCSIntitialized;
			}
		}

		public bool IsCSIntitialized
		{
			get { return LoadRemoting(); }
		}

		public bool IsEdgeServer
		{
			get { return m_bIsEdgeServer; }
		}

		public bool IsHubTransportServer
		{
			get { return m_bIsHubTransportServer; }
		}

		public string ProductPath
		{
			get { return m_strProductPath; }
		}

		public string SuitePath
		{
			get { return m_strSuitePath; }
		}

		public string TempPath
		{
			get { return m_strTempPath; }
		}

		public string FailedMailPath
		{
			get { return Path.Combine(m_strProductPath, "FailedMails"); }
		}

		public string SourceArchivesPath
		{
			get { return Path.Combine(m_strProductPath, "SourceArchives"); }
		}

		public bool SourceArchives
		{
			get { return m_sourcearchives; }
		}

		public ICollection ConnectorWhitelist
		{
			get { return m_connectorWhitelist; }
		}

		/// <summary>The product's local domains, from the configuration service; none when it cannot be reached.</summary>
		public IEnumerable<string> GetLocalDomains()
		{
			List<string> domains = new List<string>();
			try
			{
				IRemotingHelper helper;
				if (new MEC.RemotingActivator().TryGetObject<IRemotingHelper>(out helper) && helper != null)
					foreach (MELocalDomain d in helper.GetDomainDKIMSettings())
						domains.Add(d.Entry);
			}
			catch (Exception e)
			{
				Trace.WriteLine("warning: local domains not read: " + e.Message, m_category);
			}
			return domains;
		}
	}
}
