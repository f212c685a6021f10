/*
 * Supplies fixed key strings by name, with one static read-only property per area, such as list
 * server data, LDAP lookups, updates or the graph client secret. Each getter returns the same
 * literal on every call, and the class holds no state.
 */
namespace MEC.Configuration.Base
{
    /// <summary>
    /// All members are static, so callers read MEEncryptKeys.Master and the others without creating
    /// an instance. Changing one of the returned literals changes the key for every caller that
    /// uses that property.
    /// </summary>
    public class MEEncryptKeys
    {
        public static string ListServerDatabase
        {
            get { return "LIST_SERVER_DATABASE_KEY_PLACEHOLDER";		}
        }
        public static string ListDLEDatabase
        {
            get { return "LIST_DLE_DATABASE_KEY_PLACEHOLDER";		}
        }
        public static string ListServerPermissions
        {
            get { return "LIST_SERVER_PERMISSIONS_KEY_PLACEHOLDER";		}
        }
        public static string PublicFolders
        {
            get { return "PUBLIC_FOLDERS_KEY_PLACEHOLDER";		}
        }
        public static string LDAPLookups
        {
            get { return "LDAP_LOOKUPS_KEY_PLACEHOLDER";		}
        }
        public static string Updates
        {
            get { return "UPDATES_KEY_PLACEHOLDER";			}
        }
        public static string POP2Exchange
        {
            get { return "POP2EXCHANGE_KEY_PLACEHOLDER";				}
        }
        public static string Master
        {
            get { return "MASTER_KEY_PLACEHOLDER";			}
        }
        public static string SyncAgent
        {
            get { return "SYNC_AGENT_KEY_PLACEHOLDER";					}
        }
        public static string RemoteAD
        {
            get { return "REMOTE_AD_KEY_PLACEHOLDER";	}
        }

        public static string Ms365GraphClientSecret
        {
            get { return "MS365_GRAPH_CLIENT_SECRET_KEY_PLACEHOLDER"; }
        }

        public static string Ms365GraphSyncStateSecret
        {
            get { return "MS365_GRAPH_SYNC_STATE_SECRET_KEY_PLACEHOLDER"; }
        }
    }
}
