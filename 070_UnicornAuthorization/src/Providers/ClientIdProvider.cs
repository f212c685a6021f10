/*
 * Maps usernames, compared case-insensitively, to client ids, and derives an id for a user who has
 * none from the username and a MAC address. A derived id is not stored; only SetClientId adds
 * entries. Through IXmlSerializable the map is written into, and read back from, the customer
 * store's XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Providers
{
    public class ClientIdProvider : IClientIdProvider
    {
        protected Dictionary<string, string> UserClientIds { get; private set; }

        public ClientIdProvider()
        {
            UserClientIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null username makes the dictionary lookup throw ArgumentNullException before any id is
        /// derived.
        /// </summary>
        public string GetClientId(string username)
        {
            if (UserHasId(username))
            {
                return UserClientIds[username];
            }

            // http://stackoverflow.com/questions/850465/c-sharp-mac-address-2009
            string mac = String.Empty;
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            if (nics.Any())
            {
                mac = nics.First().GetPhysicalAddress().ToString();
            }

            // MD5 produces exactly the 16 bytes Guid's constructor requires. With no network
            // interfaces, mac stays empty and only the username is hashed; if a different
            // interface comes first, the id changes.
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(username + mac));
            string clientId = new Guid(hash).ToString();

            return clientId;
        }

        public void SetClientId(string username, string clientId)
        {
            UserClientIds[username] = clientId;
        }

        public bool UserHasId(string username)
        {
            return UserClientIds.ContainsKey(username);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        private XmlSerializer GetSerializer()
        {
            return new XmlSerializer(typeof (UserClientIdModel[]), new XmlRootAttribute("UserClientIds"));
        }

        /// <summary>
        /// Consumes the wrapper element that the containing serializer assigns to this object,
        /// reads the inner array, then closes the wrapper; the result replaces the whole map.
        /// Usernames that differ only in case, or a null username, make ToDictionary throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement();

            XmlSerializer serializer = GetSerializer();
            UserClientIdModel[] idModels = serializer.Deserialize(reader) as UserClientIdModel[];
            if (idModels != null)
            {
                UserClientIds = idModels.ToDictionary(m => m.Username, m => m.ClientId, StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                UserClientIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the inner array, because the containing serializer has already opened the
        /// wrapper element that ReadXml later consumes.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer = GetSerializer();
            serializer.Serialize(writer, UserClientIds.Select(p => new UserClientIdModel
            {
                Username = p.Key,
                ClientId = p.Value
            })
                .ToArray());
        }
    }
}
