// Stand-in for Redemption's RDOStore, RDOFolder(2), RDOFolders, RDOItems, RDOMail and RDOContactItem: the store is a
// mailbox folder, folders are its subfolders, .eml files are messages (read with MimeKit), .vcf files contacts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Redemption
{
    public class RDOStore
    {
        private static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        private static readonly Dictionary<rdoDefaultFolders, string> names = new Dictionary<rdoDefaultFolders, string>
        {
            { rdoDefaultFolders.olFolderInbox, "Inbox" }, { rdoDefaultFolders.olFolderJunk, "Junk E-mail" }, { rdoDefaultFolders.olFolderContacts, "Contacts" }
        };

        public RDOStore(string root)
        {
            StoreID = Path.GetFullPath(root);
        }

        public string StoreID { get; private set; }

        public RDOFolder IPMRootFolder { get { return new RDOFolder(StoreID); } }

        public RDOFolder GetDefaultFolder(rdoDefaultFolders folder)
        {
            string path;
            lock (defaults)
            {
                if (!defaults.TryGetValue(StoreID + "|" + folder, out path))
                    path = Path.Combine(StoreID, names[folder]);
            }
            return Directory.Exists(path) ? new RDOFolder(path) : null;
        }

        internal static void SetDefault(string folderPath, int folder)
        {
            lock (defaults)
                defaults[Path.GetDirectoryName(folderPath) + "|" + (rdoDefaultFolders)folder] = folderPath;
        }
    }

    public class RDOFolder
    {
        public RDOFolder(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }

        public string Name { get { return System.IO.Path.GetFileName(Path); } }

        public RDOFolders Folders { get { return new RDOFolders(Path); } }

        public RDOItems Items { get { return new RDOItems(Path); } }
    }

    public class RDOFolder2 : RDOFolder
    {
        public RDOFolder2(string path) : base(path)
        {
        }

        public void SetAsDefaultFolder(int folder)
        {
            RDOStore.SetDefault(Path, folder);
        }
    }

    public class RDOFolders
    {
        private readonly string path;
        private readonly string[] folders;

        public RDOFolders(string path)
        {
            this.path = path;
            folders = Directory.GetDirectories(path).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public int Count { get { return folders.Length; } }

        public RDOFolder this[int index] { get { return new RDOFolder2(folders[index - 1]); } }

        public RDOFolder Add(string name)
        {
            return new RDOFolder2(Directory.CreateDirectory(System.IO.Path.Combine(path, name)).FullName);
        }
    }

    public class RDOItems
    {
        private readonly string[] files;

        public RDOItems(string path)
        {
            files = Directory.GetFiles(path).Where(f => f.EndsWith(".eml") || f.EndsWith(".vcf")).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public int Count { get { return files.Length; } }

        public object this[int index]
        {
            get { return files[index - 1].EndsWith(".vcf") ? (object)new RDOContactItem(files[index - 1]) : new RDOMail(files[index - 1]); }
        }
    }

    public class RDOContactItem
    {
        public RDOContactItem(string file)
        {
            string line = File.ReadAllLines(file).FirstOrDefault(l => l.StartsWith("EMAIL", StringComparison.OrdinalIgnoreCase));
            Email1Address = line == null ? null : line.Substring(line.IndexOf(':') + 1).Trim();
            Email1AddressType = "SMTP";
        }

        public string Email1Address { get; private set; }
        public string Email1AddressType { get; private set; }
    }

    public class RDOAttachment
    {
        public object FileName { get; set; }
        public object FileSize { get; set; }
    }

    public class RDOAttachments : List<RDOAttachment>
    {
        public new RDOAttachment this[int index] { get { return base[index - 1]; } }
    }

    public class RDOMail
    {
        private readonly string file;
        private readonly MimeMessage message;

        public RDOMail(string file)
        {
            this.file = file;
            message = MimeMessage.Load(file);
        }

        public string EntryID { get { return file; } }

        private MailboxAddress Sender { get { return message.From.Mailboxes.FirstOrDefault(); } }

        public string SenderEmailType { get { return "SMTP"; } }
        public string SenderEmailAddress { get { return Sender == null ? null : Sender.Address; } }
        public string SenderName { get { return Sender == null ? null : Sender.Name; } }
        public string ReceivedByName { get { return message.To.Mailboxes.Select(m => m.ToString()).FirstOrDefault(); } }
        public string Subject { get { return message.Subject; } }
        public string HTMLBody { get { return message.HtmlBody ?? message.TextBody; } }
        public long Size { get { return new FileInfo(file).Length; } }

        public RDOAttachments Attachments
        {
            get
            {
                RDOAttachments list = new RDOAttachments();
                foreach (MimePart part in message.Attachments.OfType<MimePart>())
                {
                    using (MemoryStream content = new MemoryStream())
                    {
                        part.Content.DecodeTo(content);
                        list.Add(new RDOAttachment { FileName = part.FileName, FileSize = content.Length });
                    }
                }
                return list;
            }
        }

        public RDOMail Move(RDOFolder folder)
        {
            string target = System.IO.Path.Combine(folder.Path, System.IO.Path.GetFileName(file));
            File.Move(file, target);
            return new RDOMail(target);
        }

        public void SaveAs(string path, rdoSaveAsType type)
        {
            File.Copy(file, path, true);
        }
    }
}
