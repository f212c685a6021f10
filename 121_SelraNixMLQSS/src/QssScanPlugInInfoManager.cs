/*
 * Builds a table of scan plug-in descriptions on first use, reads them from a remote rule
 * database, and keys them by plug-in id; every later read returns the same cached table. The
 * constructor only stores the context and creates the remoting activator, so the rule database is
 * not contacted until ScanPlugInInfoTable is first read.
 */
using System.Collections;

using MEC;
using MEC.ConfigurationServices;
using MEC.Configuration.Base;
using LANDETRO.Common.ModuleContext;

namespace SelraNix.ML.QSS
{
	public class QssScanPlugInInfoManager : IQssScanPlugInInfoManager
	{
		/// <summary>
		/// The lock is static, so lazy initialization is serialized across all instances, not just
		/// within one.
		/// </summary>
		private static object        m_ClassLock = typeof(QssScanPlugInInfoManager);

		private IMcx                 m_mcx;
		private Hashtable            m_ScanPlugInInfoTable;

		private MEC.RemotingActivator _remotingActivator;

		public Hashtable ScanPlugInInfoTable
		{
			get
			{
				lock(m_ClassLock)
				{
					// The field is assigned only after every row is added; if the remote read or a
					// cast throws, the field stays null, the exception reaches the caller, and the
					// next read tries again.
					if(m_ScanPlugInInfoTable == null)
					{	
						m_mcx.logDebugInfo("QssScanPlugInInfoManager::getScanPlugInInfoTable::Initializing ScanPlugInInfoTable...");
						Hashtable table = new Hashtable();
				
						IRuleDb     rulesetDb;
						IRule       ruleset;
						IRuleValueList            valuelist;
						
						int         listcount;
						int         i;	
						
						int         plugInId;
						string      plugInDisplayName;
						int         plugInThreatPriority;
						int         plugInParentId;					
						bool        plugInUseParentId;					
						bool        plugInUseParentDisplayName;					

						rulesetDb    = (IRuleDb) _remotingActivator.GetObject(typeof(IRuleDb));
						ruleset      = rulesetDb.Read("Rule://scanplugins/plugins");
						valuelist    = ruleset.GetValueEx("SCANPLUGIN");
						listcount    = valuelist.Count;

						// Each index i is one SCANPLUGIN row; its six named values are unboxed
						// with casts that throw if a value has a different type.
						for(i = 0; i < listcount; ++i)
						{
							plugInId               = (int)    valuelist.GetValue("PLUGIN_ID",           i);
							plugInDisplayName      = (string) valuelist.GetValue("PLUGIN_DISPLAYNAME",  i);
							plugInThreatPriority   = (int)    valuelist.GetValue("PLUGIN_THREATPRIORITY", i);
							plugInParentId          = (int)  valuelist.GetValue("PLUGIN_PARENT_ID", i);					
							plugInUseParentId          = (bool)  valuelist.GetValue("PLUGIN_USE_PARENT_ID", i);					
							plugInUseParentDisplayName = (bool)  valuelist.GetValue("PLUGIN_USE_PARENT_DN", i);					

							m_mcx.logDebugInfo("QssScanPlugInInfoManager::getScanPlugInInfoTable::ScanPlugIn/"+plugInId+"/"+plugInDisplayName+"/"+plugInThreatPriority);

							table.Add(plugInId, new ScanPlugInInfoEntry(plugInId,
								plugInDisplayName,
								plugInThreatPriority,
                                plugInParentId, plugInUseParentId, plugInUseParentDisplayName ));
						}
						
						// A fixed entry with id 17 is added after the configured rows;
						// Hashtable.Add throws on a duplicate key, so the rule list must not
						// itself hold id 17.
						table.Add(17, new ScanPlugInInfoEntry(17, "AVG AntiVirus", 1000, 13, false, true));
						m_ScanPlugInInfoTable = table;

						m_mcx.logDebugInfo("QssScanPlugInInfoManager::getScanPlugInInfoTable::Initializing ScanPlugInInfoTable...ok");
					}
				}

				return m_ScanPlugInInfoTable;
			}
		}

		public QssScanPlugInInfoManager(IMcx mcx)
		{
			m_mcx = mcx;
            _remotingActivator = new RemotingActivator();
			
			m_mcx.logDebugInfo("QssScanPlugInInfoManager::QssScanPlugInInfoManager...");
			m_ScanPlugInInfoTable = null;
			m_mcx.logDebugInfo("QssScanPlugInInfoManager::QssScanPlugInInfoManager...ok");
		}
	}
}
