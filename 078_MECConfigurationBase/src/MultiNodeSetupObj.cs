/*
 * Holds the multi-node setup: the master server address, the credentials and ports used to reach
 * it, and the list of managed hosts. MasterServer and VirtualDirectory are computed from MasterURL
 * on each read, and they are excluded from XML serialization. The lookup methods, IsHostNameExist,
 * GetHost and RemoveHost, share one two-pass rule. They first compare names without regard to
 * case, and only when no name matches do they fall back to IsMachinesTheSame. That check resolves
 * both names through DNS and treats two hosts as the same machine if they share any address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Net;

namespace MEC.Configuration.Base
{   
    [Serializable]
    [DataContract]
    public class MultiNodeSetupObj
    {
        [DataMember]
        public MultiNodeStatus Status { get; set; }

        private string masterURL = string.Empty;
        [DataMember]
        public string MasterURL
        {
            get
            {
                return masterURL;
            }
            set
            {
                masterURL = value;
            }
        }

        /// <summary>
        /// Throws UriFormatException when MasterURL is not empty but is not an absolute URI;
        /// otherwise returns the host part in upper case, without the port.
        /// </summary>
        [XmlIgnore]
        public string MasterServer 
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.MasterURL))
                {
                    return string.Empty;
                }
                Uri temp = new Uri(this.MasterURL);
                return temp.Host.ToUpperInvariant();
            }
        }

        /// <summary>
        /// Does not go through Uri, so a malformed URL yields an empty string instead of an
        /// exception. For example, after the scheme is cut, "host:9096/a/b" becomes "/a/b" and then
        /// "ab", so nested segments run together, and a URL with no path returns empty.
        /// </summary>
        [XmlIgnore]
        public string VirtualDirectory 
        {
            get
            {
                string result = MasterURL;
                if (string.IsNullOrWhiteSpace(result))
                {
                    return string.Empty;
                }

                //remove the protocol
                if (result.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                {
                    result = result.Remove(0, 7);
                }
                else if (result.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    result = result.Remove(0, 8);
                }
                else
                {
                    return string.Empty;
                }

                //remove the host
                while (result.StartsWith("/"))
                {
                    result = result.Remove(0, 1);
                }
                if (result.IndexOf('/') != -1)
                {
                    int index = result.IndexOf('/');
                    result = result.Remove(0, index); //leaves the /
                }
                else
                {
                    return string.Empty;
                }

                //remove the remaining / characters
                result = result.Replace("/", string.Empty);
                return result;
            }
        }

        private string username = string.Empty;
        [DataMember]
        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        private string password = string.Empty;
        [DataMember]
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        /// <summary>
        /// Both ports are kept as strings, and the setters do not check that they are numeric.
        /// </summary>
        private string localPort = "9096";
        [DataMember]
        public string LocalPort
        {
            get
            {
                return localPort;
            }
            set
            {
                localPort = value;                
            }
        }

        string remotePort = "9096";
        [DataMember]
        public string RemotePort
        {
            get
            {
                return remotePort;
            }
            set
            {
                remotePort = value;
            }
        }

        /// <summary>
        /// Replacing the list through the setter also swaps what the lookup methods search, since
        /// they read this same field.
        /// </summary>
        List<CentralizationHost> hostnames = new List<CentralizationHost>();
        [DataMember]
        public List<CentralizationHost> HostNames { 
            get 
            {
                return hostnames;
            } 
            set 
            {
                hostnames = value;
            } 
        }

        /// <summary>
        /// A null argument, or a host whose Server is null, throws from ToLowerInvariant. The
        /// second pass runs DNS lookups for every stored host, so a miss can be slow.
        /// </summary>
        public bool IsHostNameExist(string hostName)
        {
            bool result = false;

            result = (from hostname in hostnames
                           where hostname.Server.ToLowerInvariant() == hostName.ToLowerInvariant()
                           select hostname).Count() > 0;
            if (!result)
            {
                result = (from hostname in hostnames
                               where this.IsMachinesTheSame(hostname.Server, hostName)
                               select hostname).Count() > 0;
            }
            
            return result;
        }

        /// <summary>
        /// The query is deferred, so Count and FirstOrDefault each run it again, which can repeat
        /// the DNS pass. Returns null when nothing matches.
        /// </summary>
        public CentralizationHost GetHost(string hostName)
        {
            var data = from hostname in hostnames
                       where hostname.Server.ToLowerInvariant() == hostName.ToLowerInvariant()
                       select hostname;
            if (data.Count() == 0)
            {
                data = from hostname in hostnames
                       where this.IsMachinesTheSame(hostname.Server, hostName)
                       select hostname;
            }
            return data.FirstOrDefault();
        }

        /// <summary>
        /// Removes only the first match; any other entries that match the same machine stay in the
        /// list.
        /// </summary>
        public void RemoveHost(string hostName)
        {
            var data = from hostname in hostnames
                       where hostname.Server.ToLowerInvariant() == hostName.ToLowerInvariant()
                       select hostname;
            if (data.Count() == 0)
            {
                data = from hostname in hostnames
                       where this.IsMachinesTheSame(hostname.Server, hostName)
                       select hostname;
            }
            if (data.Count() > 0)
            {
                HostNames.Remove(data.FirstOrDefault());
            }
        }

        /// <summary>
        /// The case-insensitive comparison runs before the blank checks, so both arguments must be
        /// non-null. Two blank strings that differ are reported as different without any lookup.
        /// </summary>
        private bool IsMachinesTheSame(string hostNameOrAddressA, string hostNameOrAddressB)
        {
            if (hostNameOrAddressA.ToLowerInvariant() == hostNameOrAddressB.ToLowerInvariant())
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(hostNameOrAddressA))
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(hostNameOrAddressB))
            {
                return false;
            }

            // IP literals are returned by GetHostAddresses without a lookup. Addresses are
            // compared by value, and any resolution error falls through to false.
            try
            {
                var hostA = Dns.GetHostAddresses(hostNameOrAddressA);
                var hostB = Dns.GetHostAddresses(hostNameOrAddressB);
                return hostA.Any(hostIP => hostB.Contains(hostIP));
            }
            catch 
            {
            }

            return false;
        }
    } 
} //end namespace
