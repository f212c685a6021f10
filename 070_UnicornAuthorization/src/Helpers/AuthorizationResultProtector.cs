/*
 * Converts between AuthorizationResult and EncryptedAuthorizationResult, the form kept in the
 * customer store. Username, token type and expiry are copied unchanged, while each token passes
 * through an IDataProtector, so only the two tokens are encrypted. Protect and Unprotect are
 * inverses, and Unprotect needs a protector able to decrypt what Protect produced.
 */
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Helpers
{
    public class AuthorizationResultProtector : IAuthorizationResultProtector
    {
        private readonly IDataProtector dataProtector;

        public AuthorizationResultProtector(IDataProtector dataProtector)
        {
            this.dataProtector = dataProtector;
        }

        /// <summary>
        /// The parameterless form uses DataProtector, which ties the encrypted tokens to the local
        /// machine's DPAPI key.
        /// </summary>
        public AuthorizationResultProtector() : this(new DataProtector())
        { }

        public EncryptedAuthorizationResult Protect(AuthorizationResult authorizationResult)
        {
            // Null maps to null in both directions; with DataProtector a null token also stays
            // null, since its string Protect returns null for null.
            if (authorizationResult == null) { return null; }

            return new EncryptedAuthorizationResult
                {
                    Username = authorizationResult.Username,
                    TokenType = authorizationResult.TokenType,
                    ExpiresUTC = authorizationResult.ExpiresUTC,

                    AuthorizationToken = dataProtector.Protect(authorizationResult.AuthorizationToken),
                    RefreshToken = dataProtector.Protect(authorizationResult.RefreshToken)
                };
        }

        public AuthorizationResult Unprotect(EncryptedAuthorizationResult encryptedAuthorizationResult)
        {
            if (encryptedAuthorizationResult == null) { return null; }

            // A new object is built on every call, so changing the returned result does not alter
            // the encrypted source.
            return new AuthorizationResult
            {
                Username = encryptedAuthorizationResult.Username,
                TokenType = encryptedAuthorizationResult.TokenType,
                ExpiresUTC = encryptedAuthorizationResult.ExpiresUTC,

                AuthorizationToken = dataProtector.UnprotectString(encryptedAuthorizationResult.AuthorizationToken),
                RefreshToken = dataProtector.UnprotectString(encryptedAuthorizationResult.RefreshToken)
            };
        }
    }
}
