using System.Runtime.Serialization;
using System.Collections.Generic;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Represents an Active Directory User object
    /// </summary>
    [DataContract]
    public class User : LANDETROEntry
    {
        /// <summary>
        /// Defines the username
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 5)]
        public string Username { get; set; }
        /// <summary>
        /// Defines the user password
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 6)]
        public string Password { get; set; }
        /// <summary>
        /// Defines the proxy addresses field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 7)]
        public List<string> ProxyAddresses { get; set; }
        /// <summary>
        /// Defines the department of the user
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 8)]
        public string Department { get; set; }
        /// <summary>
        /// Defines the office field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 9)]
        public string Office { get; set; }
        /// <summary>
        /// Defines the title of the user
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 10)]
        public string Title { get; set; }
        /// <summary>
        /// Defines the user's phone number
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 11)]
        public string Phone { get; set; }
        /// <summary>
        /// Defines address field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 12)]
        public string Address { get; set; }
        /// <summary>
        /// Defines the fax field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 13)]
        public string Fax { get; set; }
        /// <summary>
        /// Defines IsExpired field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 14)]
        public bool IsExpired { get; set; }
        /// <summary>
        /// Defines IsLocked field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 15)]
        public bool IsLocked { get; set; }
        /// <summary>
        /// Defines the password never expires field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 16)]
        public bool PasswordNeverExpires { get; set; }
        /// <summary>
        /// Defines if the password must be changed by the user
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 17)]
        public bool PasswordMustBeChanged { get; set; }
        /// <summary>
        /// Defines the first name field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 18)]
        public string FirstName { get; set; }
        /// <summary>
        /// Defines the lastname field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 19)]
        public string LastName { get; set; }
        /// <summary>
        /// Defines the company field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 20)]
        public string Company { get; set; }
        /// <summary>
        /// Defines the mobile field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 21)]
        public string Mobile { get; set; }

        /// <summary>
        /// Default constructor for serialization
        /// </summary>
        public User() { }
    }
}
