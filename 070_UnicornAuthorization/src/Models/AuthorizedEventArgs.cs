/*
 * Request outcome extended with the client id and the resulting authorization.
 */
namespace UnicornAuthorization.Models
{
    public class AuthorizedEventArgs:RequestEventArgs
    {
        public string ClientId { get; set; }

        public AuthorizationResult AuthorizationResult { get; set; }
    }
}
