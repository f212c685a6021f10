using System.Runtime.Serialization;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// LANDETROEntry structure
    /// </summary>
    [DataContract]
    [KnownType(typeof(User))]
    [KnownType(typeof(Group))]
    public class LANDETROEntry
    {
        /// <summary>
        /// Defines the display name field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string DisplayName { get; set; }
        /// <summary>
        /// Defines the email address  field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string EmailAddress { get; set; }
        /// <summary>
        /// Defines the object GUID field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public string ObjectGuid { get; set; }
        /// <summary>
        /// Defines the description field
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public string Description { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public LANDETROEntry() { }
    }
}
