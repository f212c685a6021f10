/*
 * Manages disclaimer rows in the antispam configuration database. DisclaimerSettings loads every
 * disclaimer id into a cache when it is constructed and creates new rows with the next id and
 * priority. Each Disclaimer reads or writes one column of its own row on each property access, so
 * property values are never cached; only the Disclaimer objects are. Boolean columns are stored as
 * integers 1 or 0 and converted in GetValue and SetValue. DisclaimerExclusionList inserts
 * exclusion entries that point to their parent disclaimer by id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    public class DisclaimerSettings : ConfigurationElement
    {
        /// <summary>
        /// Highest id seen so far. Create hands out the next id from it, so on an empty table it
        /// starts at 0 and the first new disclaimer gets id 1.
        /// </summary>
        private int _maxId;
        /// <summary>
        /// Keyed by disclaimer id. Overwriting by key keeps one object per id.
        /// </summary>
        private readonly Dictionary<int, Disclaimer> _disclaimerCache = new Dictionary<int, Disclaimer>();

        public DisclaimerSettings(IConfiguration configuration) : base(configuration)
        {
            // Filling the cache here lets Count and the indexer work as soon as the object exists.
            PopulateCache();
        }

        public int Count
        {
            get { return _disclaimerCache.Count; }
        }
        private void PopulateCache()
        {
            _disclaimerCache.Clear();
            OleDbConnection connection = Configuration.GetAntispamConfDb();

            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT [id] FROM [disclaimers]";

                using (OleDbDataReader data = cmd.ExecuteReader())
                while (data.Read())
                {
                    // GetInt32 needs an integer id column; any other column type throws.
                    int id = data.GetInt32(0);
                    _disclaimerCache[id] = new Disclaimer(id, Configuration);

                    // Keeps a running maximum. For example, ids read in the order 3, 7, 5 leave
                    // _maxId at 7.
                    _maxId = Math.Max(_maxId, id);
                }
            }
        }

        /// <summary>
        /// Returns the cached object. An id that is not in the cache throws KeyNotFoundException
        /// from the dictionary.
        /// </summary>
        public Disclaimer this[int id]
        {
            get { return _disclaimerCache[id]; }
        }

        /// <summary>
        /// Reads the current highest priority, inserts a row with the next id and the next
        /// priority, then caches and returns a Disclaimer for it.
        /// </summary>
        public Disclaimer Create(string displayName)
        {
            OleDbConnection connection = Configuration.GetAntispamConfDb();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("select max([priority]) from [disclaimers]");
                object result = cmd.ExecuteScalar();

                int priority = 0;
                // An empty table makes MAX return DBNull, so the priority stays 0.
                if (result != null && result != DBNull.Value)
                    priority = Convert.ToInt32(result);

                // The parameters are positional and must be added in the order id, display name,
                // priority. Both encodings start at 1 and both disclaimer texts start empty.
                cmd.CommandText = "INSERT INTO [disclaimers]([id], [displayname], [encoding_html], [encoding_text], [priority], [text_disclaimer], [html_disclaimer]) VALUES (?, ?, 1, 1, ?, '', '')";

                // The pre-increment advances _maxId before the insert runs. For example, _maxId 7
                // gives id 8, and _maxId stays 8 even if the insert then throws.
                int id = ++_maxId;
                cmd.Parameters.Add("?", OleDbType.Integer).Value = id;
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = displayName;
                // The new disclaimer goes last. A highest priority of 4 gives 5, and an empty
                // table gives 1.
                cmd.Parameters.Add("?", OleDbType.Integer).Value = ++priority;

                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw ConfigurationException.Create(String.Format("Could not add a new disclaimer [{0}]", displayName));
                }
                // Adding it to the cache makes the new row visible to the indexer and to Count.
                _disclaimerCache[id] = new Disclaimer(id, Configuration);

                return _disclaimerCache[id];
            }
        }

        /// <summary>
        /// Returns the highest priority in the table, or 0 when the table has no rows.
        /// </summary>
        protected virtual int GetMaximumPriority()
        {
            OleDbConnection connection = Configuration.GetAntispamConfDb();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("select max([priority]) from [disclaimers]");
                object result = cmd.ExecuteScalar();
                return (result == null || result == DBNull.Value) ? 0 : Convert.ToInt32(result);
            }
        }
    }

    /// <summary>
    /// Holds only the row id. Every property except Id and ExclusionList makes a database round
    /// trip through GetValue or SetValue.
    /// </summary>
    public class Disclaimer : ConfigurationElement
    {
        private const string TableName = "disclaimers";
        
        public Disclaimer(int id, IConfiguration configuration) : base(configuration)
        {
            Id = id;
            // Created once per Disclaimer, so each call returns the same list object.
            ExclusionList = new DisclaimerExclusionList(this);
        }

        public int Id { get; private set; }

        public DisclaimerType Type
        {
            get
            {
                // The int is cast straight to the enum. A stored number with no matching member is
                // passed through unchanged.
                return (DisclaimerType) GetValue<int>("object_type");
            }
            set
            {
                SetValue("object_type", (int)value);
            }
        }

        public string DisclaimerTarget
        {
            get { return GetValue<string>("object_id"); }
            set { SetValue("object_id", value); }
        }

        public string Text
        {
            get { return GetValue<string>("text_disclaimer"); }
            set { SetValue("text_disclaimer", value); }
        }

        public string Html
        {
            get { return GetValue<string>("html_disclaimer"); }
            set { SetValue("html_disclaimer", value); }
        }

        public DisclaimerPosition Position
        {
            get { return (DisclaimerPosition)GetValue<int>("disclaimer_pos"); }
            set { SetValue("disclaimer_pos", (int)value); }
        }

        public string DisplayName
        {
            get { return GetValue<string>("displayname"); }
            set { SetValue("displayname", value); }
        }

        public bool Enabled
        {
            get { return GetValue<bool>("enabled"); }
            set { SetValue("enabled", value); }
        }

        public TextEncodingMode TextEncoding
        {
            get { return (TextEncodingMode) GetValue<int>("encoding_text"); }
            set { SetValue("encoding_text", (int) value); }
        }

        public HtmlEncodingMode HtmlEncoding
        {
            get { return (HtmlEncodingMode) GetValue<int>("encoding_html"); }
            set { SetValue("encoding_html", (int) value); }
        }

        public int Priority
        {
            get { return GetValue<int>("priority"); }
            set { SetValue("priority", value); }
        }

        public DisclaimerExclusionList ExclusionList { get; private set; }

        /// <summary>
        /// The column name is placed into the SQL text and only the id is sent as a parameter. The
        /// method returns the first column of the matching row.
        /// </summary>
        protected internal T GetValue<T>(string name)
        {
            OleDbConnection connection = Configuration.GetAntispamConfDb();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("SELECT [{0}] FROM [{1}] WHERE [id]=@p1", name, TableName);
                cmd.Parameters.Add("@p1", OleDbType.Integer).Value = Id;

                using (OleDbDataReader reader = cmd.ExecuteReader())
                {
                    if (reader != null)
                    {
                        if (reader.Read())
                        {
                            Type type = reader.GetFieldType(reader.GetOrdinal(name));
                            // Boolean columns hold an int. 1 becomes true and any other number
                            // becomes false, while a NULL makes the int cast throw.
                            if (typeof(T) == typeof(bool))
                            {
                                var value = (int)reader[name];
                                var boolValue = value == 1;

                                return (T)Convert.ChangeType(boolValue, typeof(T));
                            }
                            else
                            {
                                // A NULL returns default(T), which is null for string and 0 for
                                // int. A non-null value must already be of type T, or the cast
                                // throws.
                                return reader.IsDBNull(0) ? default(T) : (T)reader[name];
                            }
                        }
                    }
                }
                // Reached when no row has this id.
                throw ConfigurationException.Create(String.Format("Could not get value for '{0}'", name));
            }
        }

        /// <summary>
        /// Writes one column of this disclaimer's row. Supported value types are bool, int and
        /// string.
        /// </summary>
        protected internal void SetValue<T>(string name, T value)
        {
            OleDbConnection connection = Configuration.GetAntispamConfDb();
            Log.Info("Setting [{0}]='{1}' (ruleid: {2})", name, value, Id);
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("UPDATE [{1}] SET [{0}]=@p1 WHERE [id]=@p2", name, TableName);

                if (value is bool)
                {
                    // Stores true as 1 and false as 0, so GetValue reads the value back the same
                    // way.
                    var boolValue = (bool) Convert.ChangeType(value, typeof (bool));
                    cmd.Parameters.Add("@p1", OleDbType.Integer).Value = boolValue ? 1 : 0;
                }
                else if (value is int)
                {
                    cmd.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else if (value is string)
                {
                    cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
                }
                else
                {
                    // Any other type, including long and enums, is rejected before the update
                    // runs. Enum properties therefore cast to int first.
                    throw new Exception("Unsupported value type");
                }

                cmd.Parameters.Add("@p2", OleDbType.Integer ).Value = Id;

                // No row updated means no disclaimer with this id exists.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw ConfigurationException.Create(String.Format("Could not set value for '{0}'", name));
                }
            }
        }

    }

    public class DisclaimerExclusionList
    {
        private readonly Disclaimer _parent;
        private static readonly ILogger Log = LogManager.GetLogger("DisclaimerExclusion");
        
        public DisclaimerExclusionList(Disclaimer parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Stores the given text as it is, with no check of its form, under the parent disclaimer's
        /// id.
        /// </summary>
        public void AddRaw(string userOrAddress)
        {
            Log.Info("Adding raw user [{0}] to disclaimer [{1}]", userOrAddress, _parent.Id);

            using (OleDbCommand cmd = _parent.Configuration.GetAntispamConfDb().CreateCommand())
            {
                cmd.CommandText = "INSERT INTO [disclaimers_exclusions] ([disclaimerid], [object]) VALUES (?, ?)";

                cmd.Parameters.Add("?", OleDbType.Integer).Value = _parent.Id;
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = userOrAddress;

                // Anything other than exactly one inserted row is treated as a failure.
                if (cmd.ExecuteNonQuery() != 1)
                {
                    throw ConfigurationException.Create("Failed to add user to disclaimer exclusion list");
                }
            }
        }
   }
}
