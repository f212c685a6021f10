/*
 * Reads and writes one row of au_profiles, chosen by its id. Every property access queries the
 * antispam configuration database directly, and nothing is cached. The column name is formatted
 * into the SQL text, while the id and the value are passed as parameters. Reads throw when no row
 * matches the id. Writes throw when no row is updated, or when the value is not a string, bool or
 * int.
 */
using System;
using System.Data.OleDb;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    public class AutoUpdateProfile
    {
        public string Id { get; private set; }

        private readonly IConfiguration _configuration;
        private readonly ILogger _log;

        /// <summary>
        /// The logger is fetched once here and reused for every read and write logged by this
        /// profile.
        /// </summary>
        public AutoUpdateProfile(string id, IConfiguration configuration)
        {
            _configuration = configuration;
            _log = _configuration.GetLogger();
            Id = id;
        }

        public string Filename
        {
            get { return GetValue<string>("fieldname"); }
            set { SetValue("fieldname", value); }
        }

        public string RemotePath
        {
            get { return GetValue<string>("remotepath"); }
            set { SetValue("remotepath", value); }
        }

        public string LocalPath
        {
            get { return GetValue<string>("localpath"); }
            set { SetValue("localpath", value); }
        }

        /// <summary>
        /// The reader value is cast straight to T, so the column's type must match T exactly. A
        /// DBNull in the column makes the cast throw InvalidCastException.
        /// </summary>
        T GetValue<T>(string fieldname)
        {
            // In the message, {1} receives the id and {0} the field name.
            _log.Info("Loading value for {1}:'{0}'", fieldname, Id);
            var conn = _configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = String.Format("SELECT [{0}] FROM [au_profiles] WHERE [id]=@p1", fieldname);
                cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = Id;

                using (var reader = cmd.ExecuteReader())
                {
                    if (reader != null && reader.Read())
                    {
                        return (T) reader[fieldname];
                    }
                    throw new Exception("Could not get value for field '" + fieldname + "'");
                }
            }
        }

        void SetValue<T>(string fieldname, T value)
        {
            _log.Info("Setting value for {2}:'{0}' ('{1}')", fieldname, value, Id);
            var conn = _configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = String.Format("UPDATE [au_profiles] SET [{0}]=@p1 WHERE [id]=@p2", fieldname);

                // Only string, bool and int values are accepted, and any other type throws before
                // the command runs. Example: SetValue("localpath", "c:\\x") binds @p1 as VarChar,
                // and SetValue(name, true) binds it as Integer 1.
                if (value is string)
                {
                    cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = value;
                }
                else if (value is bool)
                {
                    var val = (bool) Convert.ChangeType(value, typeof (bool));
                    cmd.Parameters.Add("@p1", OleDbType.Integer).Value = val ? 1 : 0;
                }
                else if (value is Int32)
                {
                    cmd.Parameters.Add("@p1", OleDbType.Integer).Value = value;
                }
                else
                {
                    throw new Exception("Unknown value format");
                }

                // The id is added after the value because OLE DB binds by position, matching the
                // order of @p1 and @p2 in the UPDATE text.
                cmd.Parameters.Add("@p2", OleDbType.VarChar).Value = Id;
                _log.Info("SQL: {0}", cmd.CommandText);

                // Zero affected rows means no row has this id, and that case is reported as an
                // exception.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    throw new Exception("Could not update value for field '" + fieldname + "'");
                }
            }
        }
    }
}
