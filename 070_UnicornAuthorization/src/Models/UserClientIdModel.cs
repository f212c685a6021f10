/*
 * One username and client id pair, the XML item form of ClientIdProvider's map.
 */
using System.Xml.Serialization;

namespace UnicornAuthorization.Models
{
    public class UserClientIdModel
    {
        public string Username { get; set; }
        public string ClientId { get; set; }
    }
}
