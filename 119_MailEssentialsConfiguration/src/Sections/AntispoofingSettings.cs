/*
 * Holds the antispoofing settings. The on switch lives in the shared feature flags, two booleans
 * map to columns of antispoofing_plugin, and authorized senders are appended as rows to
 * antispoofing_ip_list. The two AddAuthorizedIp overloads differ only in how they produce the
 * address text. A range is written through ToAddressWithCIDR, and a single address through
 * IPAddress.ToString.
 */
using System;
using System.Data.OleDb;
using System.Net;
using MailEssentials.Configuration.Model;
using MailEssentials.Utilities.Net;

namespace MailEssentials.Configuration.Sections
{
    [Table("antispoofing_plugin")]
    [DatabaseSource(MailEssentialsDatabase.AntispamConfiguration)]
    public class AntispoofingSettings : ConfigurationElement<AntispoofingSettings>
    {
        /// <summary>
        /// Enabled has no Column attribute. It is read and written as the antispoofing_enabled
        /// feature key through Configuration.Features, not as part of this table.
        /// </summary>
        public bool Enabled
        {
            get { return Configuration.Features.IsEnabled("antispoofing_enabled"); }
            set { Configuration.Features.SetEnabled("antispoofing_enabled", value); }
        }

        [Column("use_perimeter_list")]
        public bool UsePerimeterList
        {
            get { return GetValue(x => x.UsePerimeterList); }
            set { SetValue(x => x.UsePerimeterList, value); }
        }

        [Column("allow_auth_connections")]
        public bool AllowAuthConnections
        {
            get { return GetValue(x => x.AllowAuthConnections); }
            set { SetValue(x => x.AllowAuthConnections, value); }
        }

        public void AddAuthorizedIp(IPRange range, string description = null)
        {
            var conn = Configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                // OLE DB binds "?" markers by position, so the parameters must be added in the
                // order ip, then description. The "?" names given to Add play no part in matching.
                cmd.CommandText = "INSERT INTO [antispoofing_ip_list]([ip], [description]) VALUES (?, ?)";
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = range.ToAddressWithCIDR();
                // A null description is stored as an empty string.
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = description ?? String.Empty;

                // If no row was written, the error is logged and the method returns normally
                // without throwing.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Error("Failed to write authorized IP to db");
                }
            }
        }

        /// <summary>
        /// This overload runs the same insert as the range overload; only the text of the ip column
        /// differs.
        /// </summary>
        public void AddAuthorizedIp(IPAddress ipAddress, string description = null)
        {
            var conn = Configuration.GetAntispamConfDb();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO [antispoofing_ip_list]([ip], [description]) VALUES (?, ?)";
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = ipAddress.ToString();
                cmd.Parameters.Add("?", OleDbType.VarChar).Value = description ?? String.Empty;

                if (cmd.ExecuteNonQuery() == 0)
                {
                    Log.Error("Failed to write authorized IP to db");
                }
            }
        }
    }
}
