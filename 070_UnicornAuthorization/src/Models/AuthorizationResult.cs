/*
 * Authorization data with both tokens in plain text, the decrypted counterpart of
 * EncryptedAuthorizationResult.
 */
using System.Xml.Serialization;

namespace UnicornAuthorization.Models
{
    public class AuthorizationResult:BaseAuthorizationResult
    {
        public string AuthorizationToken { get; set; }
        public string RefreshToken { get; set; }
    }
}
