using System;
using System.Runtime.Serialization;

namespace LANDETRO.Directory.Base.Data
{
    /// <summary>
    /// Password reset structure class
    /// </summary>
    [DataContract]
    public class ResetPassword
    {
        /// <summary>
        /// Defines the Username to be reset
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
        public String Username { get; set; }

        /// <summary>
        /// Defines the token to be used for resetting the username's password
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 2)]
        public String Token { get; set; }

        /// <summary>
        /// Defines the username's display name
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 3)]
        public String DisplayName { get; set; }

        /// <summary>
        /// Defines the username's primary email
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 4)]
        public String PrimaryEmail { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ResetPassword()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary> 
        /// <param name="username">the Username</param>
        /// <param name="token">the token</param>
        /// <param name="displayName">the display name</param>
        /// <param name="primaryEmail">the primary email</param>
        public ResetPassword(String username, String token, String displayName, String primaryEmail)
        {
            this.Username = username;
            this.Token = token;
            this.DisplayName = displayName;
            this.PrimaryEmail = primaryEmail;
        }
    }
}
