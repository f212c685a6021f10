// Stand-in for Redemption's RedemptionLoader and RDOSession: a session over a mailbox folder on disk. Outlook's
// MAPIOBJECT (here the mailbox folder's path, as the Outlook stand-in hands it) is the session's store; message and
// store IDs are the paths of the .eml file and of the mailbox folder; the junk options are the lines of
// blocked.txt and trusted.txt in the mailbox folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Redemption
{
    public static class RedemptionLoader
    {
        public static string DllLocation32Bit { get; set; }
        public static string DllLocation64Bit { get; set; }

        public static RDOSession new_RDOSession()
        {
            return new RDOSession();
        }
    }

    public enum rdoDefaultFolders { olFolderInbox = 6, olFolderContacts = 10, olFolderJunk = 23 }
    public enum rdoAccountType { atPOP3 = 0, atExchange = 4 }
    public enum rdoSaveAsType { olRFC822 = 1024 }

    public class RDOSession
    {
        public object MAPIOBJECT { get; set; }

        private RDOStore store;

        private RDOStore Store
        {
            get
            {
                if (store == null)
                {
                    string root = MAPIOBJECT as string;
                    if (root == null || !Directory.Exists(root))
                        throw new COMException("MAPI_E_NOT_INITIALIZED");
                    store = new RDOStore(root);
                }
                return store;
            }
        }

        public bool LoggedOn { get { return MAPIOBJECT is string && Directory.Exists((string)MAPIOBJECT); } }

        public void Logon()
        {
            // No default MAPI profile here: the mailbox is only known through Outlook's MAPIOBJECT.
            throw new COMException("MAPI_E_LOGON_FAILED");
        }

        public string ProfileName { get { return Path.GetFileName(Store.StoreID.TrimEnd(Path.DirectorySeparatorChar)); } }

        public IRDOAddressEntry CurrentUser { get { return new IRDOAddressEntry { NTAccountName = Environment.UserName }; } }

        public RDOAccounts Accounts { get { return new RDOAccounts(); } }

        public RDOJunkEmailOptions JunkEmailOptions
        {
            get
            {
                return new RDOJunkEmailOptions
                {
                    BlockedSenders = new Strings(Path.Combine(Store.StoreID, "blocked.txt")),
                    TrustedSenders = new Strings(Path.Combine(Store.StoreID, "trusted.txt"))
                };
            }
        }

        public RDOMail GetMessageFromID(string entryID, string storeID)
        {
            if (!File.Exists(entryID))
                throw new COMException("MAPI_E_NOT_FOUND");
            return new RDOMail(entryID);
        }

        public RDOStore GetStoreFromID(string storeID)
        {
            if (!string.Equals(Path.GetFullPath(storeID), Path.GetFullPath(Store.StoreID)))
                throw new COMException("MAPI_E_NOT_FOUND");
            return Store;
        }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders folder)
        {
            return Store.GetDefaultFolder(folder);
        }
    }

    public class IRDOAddressEntry
    {
        public string NTAccountSid { get; set; }
        public string NTAccountName { get; set; }
        public string SMTPAddress { get; set; }
    }

    public class RDOAccount
    {
        public rdoAccountType AccountType { get; set; }
    }

    public class RDOPOP3Account : RDOAccount
    {
        public string SMTPAddress { get; set; }
    }

    public class RDOAccounts : List<RDOAccount>
    {
    }

    public class RDOJunkEmailOptions
    {
        public Strings BlockedSenders { get; set; }
        public Strings TrustedSenders { get; set; }
    }

    /// <summary>A 1-based list of strings, read from a file of lines.</summary>
    public class Strings
    {
        private readonly string[] items;

        public Strings(string file)
        {
            items = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        public int Count { get { return items.Length; } }

        public string this[int index] { get { return items[index - 1]; } }
    }
}
