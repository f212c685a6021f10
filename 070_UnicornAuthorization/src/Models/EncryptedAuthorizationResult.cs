/*
 * Stored form of AuthorizationResult: the same plain fields, but with each token held as
 * EncryptedData.
 */
using System.Xml.Serialization;

namespace UnicornAuthorization.Models
{
    public class EncryptedAuthorizationResult : BaseAuthorizationResult
    {
        public EncryptedData AuthorizationToken { get; set; }
        public EncryptedData RefreshToken { get; set; }
    }
}
