/*
 * The local quarantine store as the remoting host publishes it (IQuar, URI "Quar").
 * The product's store is an ESE database, which does not exist here; it is replaced by the store
 * file that FilterManager reads (spamstore.xml in the quarantine folder) plus one <ID>.eml file per
 * message beside it. Each item keeps the users (recipients) that still hold a copy; deleting the
 * last user's copy, or deleting without a user, removes the item and its message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MEC.ML.QuarFilterManager;
using SelraNix.ML.Quar.Base;

namespace SelraNix.ML.Quar
{
    public class QuarStore : MarshalByRefObject, IQuar, global::ML.Remoting.IRemotingComponent
    {
        private static readonly object storeLock = new object();

        public bool Init(string configDir)
        {
            Directory.CreateDirectory(Config.GetQuarantinePath());
            return true;
        }

        public void UnInit()
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static string DataFile(string id)
        {
            return Path.Combine(Config.GetQuarantinePath(), id + ".eml");
        }

        private static XmlDocument Load()
        {
            XmlDocument store = new XmlDocument();
            if (File.Exists(FilterManager.StorePath))
                store.Load(FilterManager.StorePath);
            else
                store.LoadXml("<QuarStore/>");
            return store;
        }

        private static XmlElement Find(XmlDocument store, string id)
        {
            return store.DocumentElement.SelectNodes("Item").Cast<XmlElement>().FirstOrDefault(e => e.GetAttribute("ID") == id);
        }

        public void AddQuarItem(string[] recipients, QuarItemProps props, string rawFile)
        {
            lock (storeLock)
            {
                Directory.CreateDirectory(Config.GetQuarantinePath());
                XmlDocument store = Load();
                string id = string.IsNullOrEmpty(props.itemid) ? Guid.NewGuid().ToString() : props.itemid;
                long shortId = store.DocumentElement.SelectNodes("Item").Cast<XmlElement>()
                    .Select(e => e.HasAttribute("ShortID") ? long.Parse(e.GetAttribute("ShortID"), CultureInfo.InvariantCulture) : 0)
                    .DefaultIfEmpty(0).Max() + 1;
                File.Copy(rawFile, DataFile(id), true);

                XmlElement item = store.CreateElement("Item");
                item.SetAttribute("ID", id);
                item.SetAttribute("ShortID", shortId.ToString(CultureInfo.InvariantCulture));
                item.SetAttribute("MsgID", props.MsgID ?? string.Empty);
                if (props.Received.HasValue)
                    item.SetAttribute("Received", XmlConvert.ToString(props.Received.Value, XmlDateTimeSerializationMode.Unspecified));
                item.SetAttribute("Sender", props.Sender ?? string.Empty);
                item.SetAttribute("Recipients", props.Recipients ?? string.Empty);
                item.SetAttribute("Subject", props.Subject ?? string.Empty);
                if (props.Module.HasValue)
                    item.SetAttribute("Module", props.Module.Value.ToString(CultureInfo.InvariantCulture));
                item.SetAttribute("ThreatReport", props.ThreatReport ?? string.Empty);
                foreach (string r in recipients)
                {
                    XmlElement user = store.CreateElement("User");
                    user.InnerText = r.ToLowerInvariant();
                    item.AppendChild(user);
                }
                store.DocumentElement.AppendChild(item);
                store.Save(FilterManager.StorePath);
            }
        }

        public void GetItemData(string id, ref Stream data)
        {
            data = new MemoryStream(File.ReadAllBytes(DataFile(id)));
        }

        public string[] GetQuarItemUsers(string id)
        {
            lock (storeLock)
            {
                XmlElement item = Find(Load(), id);
                return item == null ? null : item.SelectNodes("User").Cast<XmlElement>().Select(u => u.InnerText).ToArray();
            }
        }

        public bool DeleteQuarItem(string id, string user)
        {
            lock (storeLock)
            {
                XmlDocument store = Load();
                XmlElement item = Find(store, id);
                if (item == null)
                    return false;
                if (user != null)
                {
                    XmlElement copy = item.SelectNodes("User").Cast<XmlElement>().FirstOrDefault(u => u.InnerText == user.ToLowerInvariant());
                    if (copy == null)
                        return false;
                    item.RemoveChild(copy);
                }
                if (user == null || item.SelectNodes("User").Count == 0)
                {
                    store.DocumentElement.RemoveChild(item);
                    File.Delete(DataFile(id));
                }
                store.Save(FilterManager.StorePath);
                return true;
            }
        }

        public IQuarSnapshot GetQuarSnapshot(int pageSize)
        {
            return new FilterManager().GetSnapshotWithXML(FilterDefinitionXML.Serialize(new FilterDefinitionXML()), pageSize);
        }

        public string GetUserId(string email)
        {
            string user = email.ToLowerInvariant();
            return GetAllUsers().ContainsKey(user) ? user : null;
        }

        /// <summary>The store keeps each user's copies under the user's address (lower case), which is also the id.</summary>
        public IDictionary<string, string> GetAllUsers()
        {
            lock (storeLock)
            {
                return Load().DocumentElement.SelectNodes("Item/User").Cast<XmlElement>().Select(u => u.InnerText)
                    .Distinct().ToDictionary(u => u, u => u);
            }
        }

        public void ExecCommand(string command, object param1, object param2, out object result)
        {
            result = null;
            if (command == "quarinfo")
                result = new QuarInfo(GetQuarSnapshot(1).TotalItems);
        }

        [Serializable]
        private class QuarInfo : IQuarInfo
        {
            private readonly int items;

            public QuarInfo(int items)
            {
                this.items = items;
            }

            public int GetNumberItems()
            {
                return items;
            }
        }
    }
}
