/*
 * Reads and writes one row of proxy values held in one of two stores. The base class caches the
 * six values and holds all logic, while each subclass supplies the connection, table, row filter,
 * column names and the column type used for flags. Every getter and setter first calls
 * EnsureLoaded, which runs a single SELECT the first time only. Every setter then calls Save,
 * which issues one UPDATE rewriting all six columns. No INSERT is ever made, so a missing row
 * stays missing and saves only log a warning.
 */
using System;
using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Proxy server used to download updates. The values are read once from the configuration database;
    /// every change is written back at once, <see cref="ForceSave"/> writes all of them.
    /// </summary>
    public abstract class ProxySettingsBase : ConfigurationElement
    {
        /// <summary>
        /// Set after the first SELECT whether or not a row was found; until then the value fields
        /// hold their defaults, which is why every accessor calls EnsureLoaded first.
        /// </summary>
        bool _loaded;
        bool _enabled;
        string _address;
        int _port;
        bool _useAuthentication;
        string _username;
        string _password;

        protected ProxySettingsBase(IConfiguration configuration)
            : base(configuration)
        {
        }

        public bool Enabled
        {
            get { EnsureLoaded(); return _enabled; }
            // Loading before assigning keeps Save from writing defaults over the other five stored
            // values. For example, setting Port to 8080 on a fresh object loads the row first, so
            // the stored address survives the UPDATE.
            set { EnsureLoaded(); _enabled = value; Save(); }
        }

        /// <summary>Host name or IP address of the proxy</summary>
        public string Address
        {
            get { EnsureLoaded(); return _address; }
            set { EnsureLoaded(); _address = value; Save(); }
        }

        public int Port
        {
            get { EnsureLoaded(); return _port; }
            set { EnsureLoaded(); _port = value; Save(); }
        }

        public bool UseAuthentication
        {
            get { EnsureLoaded(); return _useAuthentication; }
            set { EnsureLoaded(); _useAuthentication = value; Save(); }
        }

        public string Username
        {
            get { EnsureLoaded(); return _username; }
            set { EnsureLoaded(); _username = value; Save(); }
        }

        public string Password
        {
            get { EnsureLoaded(); return _password; }
            set { EnsureLoaded(); _password = value; Save(); }
        }

        /// <summary>
        /// Writes all proxy values to the configuration database, changed or not.
        /// </summary>
        public void ForceSave()
        {
            EnsureLoaded();
            Save();
        }

        /// <summary>
        /// Loads once per instance; later calls return at once, so changes made in the database
        /// afterwards are not seen by this object.
        /// </summary>
        void EnsureLoaded()
        {
            if (_loaded)
            {
                return;
            }
            using (OleDbCommand command = Connection.CreateCommand())
            {
                // Table, column and filter text come from the subclass properties through
                // string.Format; the column order here fixes the reader indexes 0 to 5 used below.
                command.CommandText = string.Format("SELECT [{0}], [{1}], [{2}], [{3}], [{4}], [{5}] FROM [{6}] WHERE {7}",
                    EnabledColumn, AddressColumn, PortColumn, UseAuthenticationColumn, UsernameColumn, PasswordColumn, TableName, RowCondition);
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    // Only the first matching row is read.
                    if (reader != null && reader.Read())
                    {
                        _enabled = ToBool(reader[0]);
                        // NULL or non-string values become empty strings, so the string properties
                        // are not null straight after loading.
                        _address = reader[1] as string ?? string.Empty;
                        // A NULL port becomes 0; any other value goes through Convert.ToInt32,
                        // which throws on text that is not a number.
                        _port = reader[2] == DBNull.Value ? 0 : Convert.ToInt32(reader[2]);
                        _useAuthentication = ToBool(reader[3]);
                        _username = reader[4] as string ?? string.Empty;
                        _password = reader[5] as string ?? string.Empty;
                    }
                    else
                    {
                        Log.Warn("No proxy settings found in [{0}]", TableName);
                        // With no row, the strings become empty, while Enabled, Port and
                        // UseAuthentication keep false and 0.
                        _address = _username = _password = string.Empty;
                    }
                }
            }
            // Marked loaded even when no row was found, so the SELECT is not repeated.
            _loaded = true;
        }

        /// <summary>
        /// Writes all six values whichever one changed, so the row always mirrors the whole cache.
        /// </summary>
        void Save()
        {
            using (OleDbCommand command = Connection.CreateCommand())
            {
                command.CommandText = string.Format("UPDATE [{6}] SET [{0}]=?, [{1}]=?, [{2}]=?, [{3}]=?, [{4}]=?, [{5}]=? WHERE {7}",
                    EnabledColumn, AddressColumn, PortColumn, UseAuthenticationColumn, UsernameColumn, PasswordColumn, TableName, RowCondition);
                // OleDb binds ? placeholders by position, not by the name given, so these six Adds
                // must follow the column order of the SET list.
                command.Parameters.Add("?", BoolType).Value = FromBool(_enabled);
                // A null set through a property is stored as empty text.
                command.Parameters.Add("?", OleDbType.VarChar).Value = _address ?? string.Empty;
                command.Parameters.Add("?", OleDbType.Integer).Value = _port;
                command.Parameters.Add("?", BoolType).Value = FromBool(_useAuthentication);
                command.Parameters.Add("?", OleDbType.VarChar).Value = _username ?? string.Empty;
                command.Parameters.Add("?", OleDbType.VarChar).Value = _password ?? string.Empty;

                Log.Info("Saving proxy settings into [{0}]", TableName);
                // Zero affected rows means no row matches RowCondition; this is only logged, and
                // the new values stay in the cache.
                if (command.ExecuteNonQuery() == 0)
                {
                    Log.Warn("Could not save proxy settings into [{0}]", TableName);
                }
            }
        }

        /// <summary>
        /// NULL reads as false and any nonzero number as true, so both 1/0 integer and Boolean
        /// columns work, since Convert.ToInt32 turns true into 1.
        /// </summary>
        static bool ToBool(object value)
        {
            return value != DBNull.Value && Convert.ToInt32(value) != 0;
        }

        /// <summary>
        /// Shapes the value to BoolType: a bool for Boolean columns, otherwise 1 or 0. For example,
        /// ProxySettings writes true as 1, while MailSecurityProxySettings writes it as true.
        /// </summary>
        object FromBool(bool value)
        {
            return BoolType == OleDbType.Boolean ? (object)value : (value ? 1 : 0);
        }

        /// <summary>
        /// Subclass hooks; each returns a constant or a connection from Configuration, and together
        /// they pick the one row that is read and updated.
        /// </summary>
        protected abstract OleDbConnection Connection { get; }
        protected abstract string TableName { get; }
        protected abstract string RowCondition { get; }
        protected abstract OleDbType BoolType { get; }
        protected abstract string EnabledColumn { get; }
        protected abstract string AddressColumn { get; }
        protected abstract string PortColumn { get; }
        protected abstract string UseAuthenticationColumn { get; }
        protected abstract string UsernameColumn { get; }
        protected abstract string PasswordColumn { get; }
    }

    /// <summary>
    /// Proxy used by the antispam updates (Spamrazer, antispam definition files); antispam configuration database,
    /// flags stored as 1/0.
    /// </summary>
    public class ProxySettings : ProxySettingsBase
    {
        public ProxySettings(IConfiguration configuration)
            : base(configuration)
        {
        }

        protected override OleDbConnection Connection { get { return Configuration.GetAntispamConfDb(); } }
        protected override string TableName { get { return "proxy_settings"; } }
        /// <summary>
        /// The single row with id 1 is both read and updated.
        /// </summary>
        protected override string RowCondition { get { return "[id]=1"; } }
        /// <summary>
        /// Flags live in integer columns, so FromBool writes 1 or 0.
        /// </summary>
        protected override OleDbType BoolType { get { return OleDbType.Integer; } }
        protected override string EnabledColumn { get { return "enabled"; } }
        protected override string AddressColumn { get { return "address"; } }
        protected override string PortColumn { get { return "port"; } }
        protected override string UseAuthenticationColumn { get { return "use_credentials"; } }
        protected override string UsernameColumn { get { return "username"; } }
        protected override string PasswordColumn { get { return "password"; } }
    }

    /// <summary>
    /// Proxy used by the malware definition updates: the global auto update rule of the malware configuration
    /// database (user name and password are stored encrypted by the malware engine).
    /// </summary>
    public class MailSecurityProxySettings : ProxySettingsBase
    {
        public MailSecurityProxySettings(IConfiguration configuration)
            : base(configuration)
        {
        }

        protected override OleDbConnection Connection { get { return Configuration.GetMalwareConfDb(); } }
        protected override string TableName { get { return "tb_autoupdate"; } }
        /// <summary>
        /// The row is picked by a text key, quoted inside the filter.
        /// </summary>
        protected override string RowCondition { get { return "[id]='<global>'"; } }
        /// <summary>
        /// Flags live in Boolean columns, so FromBool passes a bool.
        /// </summary>
        protected override OleDbType BoolType { get { return OleDbType.Boolean; } }
        protected override string EnabledColumn { get { return "proxyenabled"; } }
        protected override string AddressColumn { get { return "proxyserver"; } }
        protected override string PortColumn { get { return "proxyport"; } }
        protected override string UseAuthenticationColumn { get { return "proxyauthenabled"; } }
        protected override string UsernameColumn { get { return "proxyuser"; } }
        protected override string PasswordColumn { get { return "proxypw"; } }
    }
}
