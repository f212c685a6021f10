/*
 * Bundles an authorization token, a product key and a client id into one request object.
 */
namespace UnicornAuthorization.Models
{
    public class UpdateAvailableKeysRequest
    {
        public string AuthorizationToken { get; set; }
        public string ProductKey { get; set; }
        public string ClientId { get; set; }
    }
}
