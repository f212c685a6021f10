/*
 * Source-ID plug-ins: the store hands the parts of its jobs that depend on where an item came from (its
 * threat report, extra properties and parts, its data, approve and resubmit) to the plug-in that handles
 * the item's source id. The plug-ins are listed in QssSrcIDPlugs.xml beside the store's assembly:
 *   <QssSrcIDPlugins><Plugin><Path>x.dll</Path><Class>Ns.Type</Class><Enabled>true</Enabled></Plugin></QssSrcIDPlugins>
 * Path is relative to that folder; the class's static factory method (named by the store) creates the
 * plug-in. An item whose source id no plug-in handles goes to the default plug-in.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml;
using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS.SrcIDPlugins
{
	public interface ISrcIDExtBase
	{
		QSSRESULT addItemParts(IQssCoreCtx qssCoreCtx, string itemId, string singlePartId, Hashtable itemProps, Stream itemData, ref ArrayList itemParts);
		QSSRESULT getThreatReportDS(Hashtable itemProps, out DataSet threatReportDS);
		QSSRESULT addThreat(DataRow threatRow, ref Hashtable itemThreatRecord);
		QSSRESULT resubmitItem(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, Hashtable addparams);
		QSSRESULT getItemData(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, out Stream itemData);
		QSSRESULT addItemProps(IQssCoreCtx qssCoreCtx, string itemId, Hashtable itemProps, Stream itemData, ref Hashtable itemPropsRecord);
		QSSRESULT getItemProps(Hashtable itemPropsRecord, ref Hashtable itemProps);
		QSSRESULT getItemPartProps(Hashtable itemPartPropsRecord, ref Hashtable itemPartProps);
		QSSRESULT getItemThreatProps(Hashtable threatPropsRecord, ref Hashtable threatProps);
		QSSRESULT approveItem(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, Hashtable addparams);
		/// <summary>The item source ids this plug-in handles.</summary>
		Int32[] SourceIDHandled { get; }
		QSSRESULT discardItemPart(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, int partIndex);
		QSSRESULT getItemPartData(IQuarManageItemBase manageItem, IQssCoreCtx qssCoreCtx, string itemId, int partIndex, out Stream itemPartData);
	}

	public interface IQssSrcIDExt : ISrcIDExtBase
	{
		QSSRESULT init();
		QSSRESULT uninit();
	}

	public class QssSrcIDPluginsManager
	{
		private readonly IMcx m_mcx;
		private readonly string m_xmlName;
		private readonly string m_factoryName;
		private readonly IQssSrcIDExt m_default;
		private readonly string m_pluginsDir;
		private readonly Hashtable m_bySourceId = new Hashtable();
		private readonly ArrayList m_plugins = new ArrayList();

		/// <param name="pluginsDir">Folder of the list and the plug-ins; null: the store's own folder.</param>
		public QssSrcIDPluginsManager(IMcx mcx, string xmlName, string factoryName, IQssSrcIDExt defaultPlugin, string pluginsDir)
		{
			m_mcx = mcx;
			m_xmlName = xmlName;
			m_factoryName = factoryName;
			m_default = defaultPlugin;
			m_pluginsDir = pluginsDir ?? Path.GetDirectoryName(typeof(QssSrcIDPluginsManager).Assembly.Location);
		}

		public void loadPlugins()
		{
			string listPath = Path.Combine(m_pluginsDir, m_xmlName);
			if (!File.Exists(listPath))
			{
				m_mcx.logDebugWarning("QssSrcIDPluginsManager::loadPlugins::no list " + listPath);
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.Load(listPath);
			foreach (XmlElement e in doc.DocumentElement.SelectNodes("Plugin"))
			{
				XmlNode enabled = e.SelectSingleNode("Enabled");
				if (enabled != null && !Convert.ToBoolean(enabled.InnerText.Trim()))
					continue;
				try
				{
					Assembly asm = Assembly.LoadFrom(Path.Combine(m_pluginsDir, e.SelectSingleNode("Path").InnerText.Trim()));
					Type type = asm.GetType(e.SelectSingleNode("Class").InnerText.Trim(), true);
					IQssSrcIDExt plugin = (IQssSrcIDExt)type.GetMethod(m_factoryName).Invoke(null, null);
					plugin.init();
					m_plugins.Add(plugin);
					foreach (int sourceId in plugin.SourceIDHandled ?? new int[0])
						m_bySourceId[sourceId] = plugin;
					m_mcx.logDebugInfo("QssSrcIDPluginsManager::loadPlugins::" + type.FullName);
				}
				catch (Exception ex)
				{
					m_mcx.logDebugError("QssSrcIDPluginsManager::loadPlugins::" + ex);
				}
			}
		}

		public void uninitPlugins()
		{
			foreach (IQssSrcIDExt plugin in m_plugins)
				plugin.uninit();
			m_plugins.Clear();
			m_bySourceId.Clear();
		}

		public object getPlugin(int sourceId)
		{
			return m_bySourceId[sourceId] ?? m_default;
		}
	}
}
