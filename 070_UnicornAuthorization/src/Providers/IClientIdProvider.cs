/*
 * Contract for a per-user client id map that can also serialize itself to and from XML.
 */
using System.Xml.Serialization;

namespace UnicornAuthorization.Providers
{
    public interface IClientIdProvider:IXmlSerializable
    {
        string GetClientId(string username);
        void SetClientId(string username, string clientId);
        bool UserHasId(string username);
    }
}
