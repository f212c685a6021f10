/*
 * Username, token type and expiry, shared by plain and encrypted results and copied unchanged when
 * converting between them.
 */
using System;
using System.Xml.Serialization;

namespace UnicornAuthorization.Models
{
    public abstract class BaseAuthorizationResult
    {
        public String Username { get; set; }
        public String TokenType { get; set; }
        public DateTime ExpiresUTC { get; set; }
    }
}
