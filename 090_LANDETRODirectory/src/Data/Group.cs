using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Represents an Active Directory Group object
    /// </summary>
    [DataContract]
    public class Group : LANDETROEntry
    {
        /// <summary>
        /// Defines the field that holds the name
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
        /// <summary>
        /// Defines the field that holds the proxy addresses
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<string> ProxyAddresses { get; set; }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        public Group() { }
    }
}
