/*
 * Reader of the local quarantine store: GetSnapshot lists the items of a saved search folder,
 * GetSnapshotWithXML the items that match criteria given as FilterDefinitionXML text; both newest
 * first, in pages of the size asked for.
 * The product's store is an ESE database, which does not exist here: the items are those of the quarantine store
 * server (QuarStore.Items), the search folders are kept in one XML file, spamstore.xml in the quarantine folder
 * (Config.GetQuarantinePath), read on every call:
 *   <QuarStore>
 *     <Folder Id="..."> serialized FilterDefinitionXML </Folder>
 *   </QuarStore>
 * A folder that is not in the file has no criteria (empty text, which fails as empty XML does:
 * InvalidOperationException). A missing file has no folders.
 */
using System;
using System.Collections.Generic;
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
            List<QuarItemProps> items = QuarStore.Items().Where(filter.Matches).ToList();
            return new QuarSnapshot(items.OrderByDescending(i => i.Received ?? DateTime.MinValue).ToArray(), pageSize);
        }
    }
}
