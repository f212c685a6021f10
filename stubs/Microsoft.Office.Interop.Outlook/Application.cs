// Stand-in for Outlook's Application, NameSpace, Explorer, Selection, Inspector, Folder and MailItem: the mailbox
// is a folder on disk (the store), its subfolders are Outlook folders and its .eml files messages (read with
// MimeKit). The session's MAPIOBJECT is the mailbox folder's path, which the Redemption stand-in takes as its
// store; EntryID is a message file's path, StoreID the mailbox folder's path. The explorer shows the Inbox; the
// host selects messages in it (AddToSelection / ClearSelection), which raises SelectionChange as Outlook does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public interface _Application
    {
        string Version { get; }
        NameSpace Session { get; }
        LanguageSettings LanguageSettings { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
    }

    public class Application : _Application
    {
        private readonly Explorer explorer;

        public Application(string mailbox, string version)
        {
            Version = version;
            Session = new NameSpace { MAPIOBJECT = Path.GetFullPath(mailbox) };
            explorer = new Explorer(new Folder(Path.Combine(Session.MAPIOBJECT as string, "Inbox"), Session.MAPIOBJECT as string));
        }

        public string Version { get; private set; }
        public NameSpace Session { get; private set; }
        public LanguageSettings LanguageSettings { get { return new LanguageSettings(); } }
        public Explorer ActiveExplorer() { return explorer; }
        public Inspector ActiveInspector() { return null; }
    }

    public class NameSpace
    {
        public object MAPIOBJECT { get; set; }
    }

    public class Folder
    {
        internal Folder(string path, string store)
        {
            FolderPath = path;
            StoreID = store;
        }

        public string FolderPath { get; private set; }
        public string StoreID { get; private set; }

        /// <summary>The folder's messages, by file name (an Outlook host's way to find an item here).</summary>
        public MailItem GetItem(string fileName)
        {
            return new MailItem(Path.Combine(FolderPath, fileName), this);
        }
    }

    public class MailItem
    {
        private readonly MimeMessage message;

        internal MailItem(string file, Folder parent)
        {
            EntryID = file;
            Parent = parent;
            message = MimeMessage.Load(file);
        }

        public string EntryID { get; private set; }
        public object Parent { get; private set; }
        public bool Sent { get { return true; } }
        public string SenderEmailType { get { return "SMTP"; } }
        public string SenderEmailAddress { get { return message.From.Mailboxes.Select(m => m.Address).FirstOrDefault(); } }
    }

    public class Selection
    {
        private readonly List<object> items;

        internal Selection(List<object> items)
        {
            this.items = items;
        }

        public int Count { get { return items.Count; } }

        public object this[object index] { get { return items[Convert.ToInt32(index) - 1]; } }
    }

    public class Explorer
    {
        private readonly List<object> selected = new List<object>();

        internal Explorer(Folder folder)
        {
            CurrentFolder = folder;
        }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public Folder CurrentFolder { get; private set; }

        public Selection Selection { get { return new Selection(new List<object>(selected)); } }

        public void AddToSelection(object item)
        {
            selected.Add(item);
            if (SelectionChange != null) SelectionChange();
        }

        public void ClearSelection()
        {
            selected.Clear();
            if (SelectionChange != null) SelectionChange();
        }
    }

    public class Inspector
    {
        public object CurrentItem { get; set; }
    }
}
