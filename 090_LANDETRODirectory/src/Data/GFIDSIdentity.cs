using System;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Forms identity of a directory user: sent by clients in the FormsIdentity message header
    /// (name and password), issued back by Authentication once the user is verified, and carrying
    /// the error when the user could not be verified
    /// </summary>
    [DataContract]
    public class GFIDSIdentity : IIdentity
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">the user name</param>
        /// <param name="error">the error, null for a valid identity</param>
        public GFIDSIdentity(string name, GFIDSError error)
        {
            Name = name;
            Error = error;
            CreatedDate = DateTime.Now;
        }

        /// <summary>
        /// The user name
        /// </summary>
        [DataMember(Order = 1)]
        public string Name { get; set; }

        /// <summary>
        /// The password, only sent before the identity is authenticated
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public string Password { get; set; }

        /// <summary>
        /// Set once the directory has verified the user
        /// </summary>
        [DataMember(Order = 3)]
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// The object GUID of the user in the directory (hexadecimal, as DirectoryExtensions.ConvertedGuid gives it)
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public string Guid { get; set; }

        /// <summary>
        /// When the identity was issued
        /// </summary>
        [DataMember(Order = 5)]
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// When the identity stops being valid; MinValue for never
        /// </summary>
        [DataMember(Order = 6)]
        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// The reason the user could not be verified; null for a valid identity
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 7)]
        public GFIDSError Error { get; set; }

        /// <summary>
        /// If the identity has passed its expiry date
        /// </summary>
        public bool IsExpired
        {
            get { return ExpiryDate != DateTime.MinValue && DateTime.Now > ExpiryDate; }
        }

        /// <summary>
        /// The authentication type
        /// </summary>
        public string AuthenticationType
        {
            get { return "Forms"; }
        }
    }

    /// <summary>
    /// Principal of a directory user: the identity and the directory groups (roles) it belongs to
    /// </summary>
    public class GFIDSPrincipal : GenericPrincipal
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identity">the identity</param>
        /// <param name="roles">the names of the user's groups, or null</param>
        public GFIDSPrincipal(GFIDSIdentity identity, string[] roles)
            : base(identity, roles)
        {
        }
    }
}
