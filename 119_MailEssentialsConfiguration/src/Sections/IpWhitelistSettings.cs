using System;
using System.Net;
using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    public class IpWhitelistSettings : ConfigurationElement
    {
        public IpWhitelistSettings(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Gets or sets if the Ip whitelist is enabled
        /// </summary>
        public bool Enabled
        {
            get { return Configuration.Features.IsEnabled("ipwhitelist"); }
            set 
            { 
                Configuration.Features.SetEnabled("ipwhitelist", value); 
            }
        }

        /// <summary>
        /// Adds an IP to the whitelist
        /// </summary>
        /// <param name="ipaddress">IP address to add</param>
        /// <param name="subnetMask">Subnet mask for the IP address</param>
        /// <param name="description">Description for the IP address</param>
        public void Add(string ipaddress, string subnetMask, string description)
        {
            if (string.IsNullOrEmpty(subnetMask))
            {
                Add(IPAddress.Parse(ipaddress), null, description);
                return;
            }

            Add(IPAddress.Parse(ipaddress), IPAddress.Parse(subnetMask), description);
        }

        /// <summary>
        /// Adds an IP to the whitelist
        /// </summary>
        /// <param name="ipaddress">IP address to add</param>
        /// <param name="subnetMask">Subnet mask for the IP address</param>
        /// <param name="description">Description for the IP address</param>
        public void Add(IPAddress ipaddress, IPAddress subnetMask, string description)
        {
            if (ipaddress == null)
            {
                throw new Exception("Invalid IP address specified");
            }
            if (subnetMask == null)
            {
                subnetMask = IPAddress.Parse("255.255.255.255");
            }

            var connection = Configuration.GetAntispamConfDb();
            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO [ipwhitelist] ([ip],[mask],[description]) VALUES (@p1, @p2, @p3)";
                Log.Info("SQL: {0}", command.CommandText);
                command.Parameters.Add("@p1", OleDbType.VarChar).Value = ipaddress.ToString();
                command.Parameters.Add("@p2", OleDbType.VarChar).Value = subnetMask.ToString();
                command.Parameters.Add("@p3", OleDbType.VarChar).Value = description ?? string.Empty;

                if (command.ExecuteNonQuery() == 0)
                {
                    throw new Exception("Could not set the status of IP whitelist");
                }
            }
        }
    }

    public class IPAddressEntry
    {
        public IPAddress IpAddress
        {
            get;
            set;
        }

        public IPAddress SubnetMask
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
