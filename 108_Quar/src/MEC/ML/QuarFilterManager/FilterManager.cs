/*
 * Reader of the local quarantine store: GetSnapshot lists the items of a saved search folder,
 * GetSnapshotWithXML the items that match criteria given as FilterDefinitionXML text; both newest
 * first, in pages of the size asked for.
 * The product's store is an ESE database, which does not exist here; it is replaced by one XML
 * file, spamstore.xml in the quarantine folder (Config.GetQuarantinePath), read on every call:
 *   <QuarStore>
 *     <Folder Id="..."> serialized FilterDefinitionXML </Folder>
 *     <Item ID="..." ShortID="7" MsgID="..." Received="2026-12-18T10:00:00" Sender="..." Recipients="a@x; b@x"
 *           Subject="..." Module="4" ThreatReport="..." />
 *   </QuarStore>
 * A folder that is not in the file has no criteria (empty text, which fails as empty XML does:
 * InvalidOperationException). A missing store file is an empty store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using SelraNix.ML.Quar;
using SelraNix.ML.Quar.Base;

namespace MEC.ML.QuarFilterManager
{
    public class FilterManager
    {
        internal static string StorePath
        {
            get { return Path.Combine(Config.GetQuarantinePath(), "spamstore.xml"); }
        }

        public IQuarSnapshot GetSnapshot(string filterId, int pageSize)
        {
            XmlDocument store = LoadStore();
            string xml = string.Empty;
            foreach (XmlElement folder in store.DocumentElement.SelectNodes("Folder"))
            {
                if (folder.GetAttribute("Id") == filterId)
                    xml = folder.InnerXml;
            }
            return Snapshot(store, FilterDefinitionXML.Deserialize(xml), pageSize);
        }

        public IQuarSnapshot GetSnapshotWithXML(string xml, int pageSize)
        {
            return Snapshot(LoadStore(), FilterDefinitionXML.Deserialize(xml), pageSize);
        }

        private static XmlDocument LoadStore()
        {
            XmlDocument store = new XmlDocument();
            if (File.Exists(StorePath))
                store.Load(StorePath);
            else
                store.LoadXml("<QuarStore/>");
            return store;
        }

        private static IQuarSnapshot Snapshot(XmlDocument store, FilterDefinitionXML filter, int pageSize)
        {
            List<QuarItemProps> items = new List<QuarItemProps>();
            foreach (XmlElement e in store.DocumentElement.SelectNodes("Item"))
            {
                QuarItemProps p = new QuarItemProps();
                p.ID = e.GetAttribute("ID");
                p.ShortID = e.HasAttribute("ShortID") ? long.Parse(e.GetAttribute("ShortID"), CultureInfo.InvariantCulture) : 0;
                p.MsgID = e.GetAttribute("MsgID");
                if (e.HasAttribute("Received"))
                    p.Received = XmlConvert.ToDateTime(e.GetAttribute("Received"), XmlDateTimeSerializationMode.Unspecified);
                p.Sender = e.GetAttribute("Sender");
                p.Recipients = e.GetAttribute("Recipients");
                p.Subject = e.GetAttribute("Subject");
                if (e.HasAttribute("Module"))
                    p.Module = int.Parse(e.GetAttribute("Module"), CultureInfo.InvariantCulture);
                p.ThreatReport = e.GetAttribute("ThreatReport");
                p.Users = e.SelectNodes("User").Cast<XmlElement>().Select(u => u.InnerText).ToArray();
                if (filter.Matches(p))
                    items.Add(p);
            }
            return new QuarSnapshot(items.OrderByDescending(i => i.Received ?? DateTime.MinValue).ToArray(), pageSize);
        }
    }
}
