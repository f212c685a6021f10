/*
 * Contract for converting an authorization result to and from its encrypted form.
 */
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Helpers
{
    public interface IAuthorizationResultProtector
    {
        EncryptedAuthorizationResult Protect(AuthorizationResult authorizationResult);
        AuthorizationResult Unprotect(EncryptedAuthorizationResult encryptedAuthorizationResult);
    }
}
