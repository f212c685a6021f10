/*
 * Root object XML-serialized into the customer store file, holding the client ids and the
 * encrypted authorization result; a new instance starts with an empty client id map.
 */
using UnicornAuthorization.Providers;

namespace UnicornAuthorization.Models
{
    public class CustomerInformationStoreModel
    {
        public ClientIdProvider ClientIdProvider { get; set; }
        public EncryptedAuthorizationResult AuthorizationResult { get; set; }
        
        public CustomerInformationStoreModel()
        {
            ClientIdProvider = new ClientIdProvider();
        }
    }
}
