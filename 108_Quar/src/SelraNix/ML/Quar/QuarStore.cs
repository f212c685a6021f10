/*
 * The local quarantine store as the remoting host publishes it (IQuar, URI "Quar"). The product's store is an ESE
 * database, which does not exist here; the store is the quarantine store server's (121, reached through the client
 * row of IQuarantineStore), the one store the quarantine actions (026, 094) fill and the quarantine pages read. An
 * item's users are its recipients (lower case addresses, which are also their ids), its module the scan plug-in of
 * its top threat, its reason that plug-in's name. The store server keeps one copy of an item for all its recipients,
 * so deleting a user's copy discards the item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MEC;
using SelraNix.ML.Quar.Base;
using SelraNix.ML.QSS;

namespace SelraNix.ML.Quar
{
    public class QuarStore : MarshalByRefObject, IQuar, global::ML.Remoting.IRemotingComponent
    {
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

        private static IQuarantineStore Store()
        {
            return (IQuarantineStore)new RemotingActivator().GetObject(typeof(IQuarantineStore));
        }

        /// <summary>Every item of the store server, with its users.</summary>
        private static List<QuarItemProps> Items()
        {
            ArrayList page;
            Store().getQuarFilterManager().getQuarSnapShotFromFilter(new QuarFilterDef(""), null, 0).getPage(1, out page);
            return page.Cast<Hashtable>().Select(i => new QuarItemProps
            {
                ID = (string)i[ItemSchema.PROPNAME_ItemId],
                ShortID = Convert.ToInt64(i[ItemSchema.PROPNAME_ItemIdShort]),
                Received = i[ItemSchema.PROPNAME_ItemDeliveryTime] as DateTime?,
                Sender = i[ItemSchema.PROPNAME_ItemSenderEmailAddress] as string,
                Recipients = i[ItemSchema.PROPNAME_ItemAddrTo] as string,
                Subject = i[ItemSchema.PROPNAME_ItemSubject] as string,
                Module = i[ItemSchema.PROPNAME_ItemTopThreatPlugInId] as int?,
                ThreatReport = i[ItemSchema.PROPNAME_ItemTopThreatPlugInDisplayName] as string,
                Server = i[ItemSchema.PROPNAME_ItemServerName] as string,
                Users = Regex.Matches(Convert.ToString(i[ItemSchema.PROPNAME_ItemAddrTo]), @"[^\[\];:,\s]+@[^\[\];:,\s]+").Cast<Match>()
                    .Select(m => m.Value.ToLowerInvariant()).ToArray()
            }).ToList();
        }

        /// <summary>Stores the message in the store server as a mail item (the routing agent's source) for the recipients.</summary>
        public void AddQuarItem(string[] recipients, QuarItemProps props, string rawFile)
        {
            Hashtable item = new Hashtable();
            item[ItemSchema.PROPID_ItemId] = props.itemid;
            item[ItemSchema.PROPID_ItemMultiPartType] = (uint)ItemSchema.ItemMultiPartType.Uni;
            item[ItemSchema.PROPID_ItemSourceId] = 151u;
            item[ItemSchema.PROPID_ItemSubject] = props.Subject;
            item[ItemSchema.PROPID_ItemSenderEmailAddress] = props.Sender;
            item[ItemSchema.PROPID_ItemAddrTo] = string.Join(";", recipients);
            item[ItemSchema.PROPID_ItemDeliveryTime] = props.Received ?? DateTime.Now;
            item[ItemSchema.PROPID_ItemRawDataFile] = rawFile;
            string id;
            if (Store().getQuarInput().addQuarItem(item, rawFile, out id) != QSSRESULT.QSS_OK)
                throw new IOException("The quarantine store server did not store the item.");
        }

        public void GetItemData(string id, ref Stream data)
        {
            Store().getQuarManageItem().getItemData(id, out data);
        }

        public string[] GetQuarItemUsers(string id)
        {
            QuarItemProps item = Items().FirstOrDefault(i => string.Equals(i.ID.Trim('{', '}'), id.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
            return item == null ? null : item.Users;
        }

        public bool DeleteQuarItem(string id, string user)
        {
            return Store().getQuarManageItem().discardItem(id) == QSSRESULT.QSS_OK;
        }

        public IQuarSnapshot GetQuarSnapshot(int pageSize)
        {
            return new QuarSnapshot(Items().OrderByDescending(i => i.Received ?? DateTime.MinValue).ToArray(), pageSize);
        }

        public string GetUserId(string email)
        {
            string user = email.ToLowerInvariant();
            return GetAllUsers().ContainsKey(user) ? user : null;
        }

        /// <summary>Each user's id is the user's address (lower case).</summary>
        public IDictionary<string, string> GetAllUsers()
        {
            return Items().SelectMany(i => i.Users).Distinct().ToDictionary(u => u, u => u);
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
