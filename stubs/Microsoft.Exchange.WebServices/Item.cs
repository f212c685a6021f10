// Stand-in for the EWS managed API's items, attachments and property sets: an item is a .eml file
// of the store folder (see Store.cs), read and rewritten with MimeKit. The MAPI properties callers
// ask for by tag come from the headers (message id, sender, recipients, delivery time).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data
{
	public class PropertyDefinitionBase { }

	public class PropertyDefinition : PropertyDefinitionBase
	{
		internal PropertyDefinition(string name) { Name = name; }
		public string Name { get; private set; }
	}

	public class ExtendedPropertyDefinition : PropertyDefinitionBase
	{
		public ExtendedPropertyDefinition(int tag, MapiPropertyType type) { Tag = tag; MapiType = type; }
		public int Tag { get; private set; }
		public MapiPropertyType MapiType { get; private set; }
	}

	public static class FolderSchema
	{
		public static readonly PropertyDefinition Id = new PropertyDefinition("FolderId");
	}

	public static class ItemSchema
	{
		public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
		public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments");
		public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent");
	}

	public class PropertySet : List<PropertyDefinitionBase>
	{
		public static readonly PropertySet FirstClassProperties = new PropertySet();

		public PropertySet(params PropertyDefinitionBase[] properties) : base(properties) { }
	}

	public class MimeContent
	{
		internal MimeContent(byte[] content) { Content = content; }
		public byte[] Content { get; private set; }
	}

	public class Item
	{
		readonly ExchangeService service;
		readonly ItemId id;
		readonly MimeMessage message;

		Item(ExchangeService service, ItemId id, MimeMessage message, bool hasAttachments)
		{
			this.service = service;
			this.id = id;
			this.message = message;
			HasAttachments = hasAttachments;
			Attachments = new AttachmentCollection(this);
			if (message != null)
			{
				int n = 0;
				foreach (MimeEntity e in message.Attachments)
					Attachments.Parts.Add(e is MessagePart ? (Attachment)new ItemAttachment(e, n++) : new FileAttachment(e, n++));
			}
		}

		internal MimeMessage Message { get { return message; } }
		public ItemId Id { get { return id; } }
		public string Subject { get { return message == null ? null : message.Subject; } }
		public bool HasAttachments { get; private set; }
		public AttachmentCollection Attachments { get; private set; }

		public MimeContent MimeContent
		{
			get
			{
				using (MemoryStream ms = new MemoryStream())
				{
					message.WriteTo(ms);
					return new MimeContent(ms.ToArray());
				}
			}
		}

		/// <summary>The first-class view a sync hands out: only whether the headers announce attachments.</summary>
		internal static Item Headers(ExchangeService service, ItemId id)
		{
			bool multipart = false;
			foreach (string line in File.ReadLines(service.PathOf(id.UniqueId)))
			{
				if (line.Length == 0)
					break;
				if (line.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase) && line.IndexOf("multipart/mixed", StringComparison.OrdinalIgnoreCase) >= 0)
					multipart = true;
			}
			return new Item(service, id, null, multipart);
		}

		public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
		{
			string file = service.PathOf(id.UniqueId);
			if (!File.Exists(file))
				throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The item does not exist: " + id.UniqueId);
			MimeMessage m;
			try
			{
				using (FileStream s = File.OpenRead(file))
					m = new MimeParser(s, MimeFormat.Entity).ParseMessage();
			}
			catch (Exception e) when (e is FormatException || e is IOException || e is UnauthorizedAccessException)
			{
				throw new ServiceResponseException(ServiceError.ErrorCorruptData, "The item cannot be read: " + e.Message);
			}
			return new Item(service, id, m, m.Attachments.Any());
		}

		public bool TryGetProperty<T>(PropertyDefinitionBase definition, out T value)
		{
			value = default(T);
			ExtendedPropertyDefinition ext = definition as ExtendedPropertyDefinition;
			if (ext == null || message == null)
				return false;
			object v = null;
			switch (ext.Tag)
			{
				case 0x1035: v = message.MessageId == null ? null : "<" + message.MessageId + ">"; break;
				case 0x0C1F: v = message.From.Mailboxes.Select(a => a.Address).FirstOrDefault(); break;
				case 0x0C1E: case 0x0075: v = "SMTP"; break;
				case 0x0076: v = message.To.Mailboxes.Select(a => a.Address).FirstOrDefault(); break;
				case 0x0E06: v = message.Date.UtcDateTime; break;
			}
			if (v == null)
				return false;
			value = (T)v;
			return true;
		}

		/// <summary>A hard delete removes the file; otherwise the item moves to the mailbox's "Deleted Items".</summary>
		public void Delete(DeleteMode deleteMode)
		{
			string file = service.PathOf(id.UniqueId);
			if (deleteMode != DeleteMode.HardDelete)
			{
				string mailbox = id.UniqueId.Split('/')[0];
				string bin = Path.Combine(service.PathOf(mailbox), "Deleted Items");
				Directory.CreateDirectory(bin);
				File.Move(file, Path.Combine(bin, Path.GetFileName(file)));
				return;
			}
			File.Delete(file);
		}

		/// <summary>Writes the message with its attachments as they now stand back to its file.</summary>
		public void Update(ConflictResolutionMode mode)
		{
			foreach (Attachment a in Attachments.Removed)
				Detach(message.Body, a.Part);
			Attachments.Removed.Clear();
			Multipart mixed = message.Body as Multipart;
			foreach (Attachment a in Attachments.Added)
			{
				if (mixed == null || mixed.ContentType.MediaSubtype != "mixed")
				{
					mixed = new Multipart("mixed") { message.Body };
					message.Body = mixed;
				}
				mixed.Add(a.Part);
			}
			Attachments.Added.Clear();
			string file = service.PathOf(id.UniqueId);
			message.WriteTo(file + ".tmp");
			File.Delete(file);
			File.Move(file + ".tmp", file);
		}

		static bool Detach(MimeEntity entity, MimeEntity part)
		{
			Multipart multi = entity as Multipart;
			if (multi == null)
				return false;
			if (multi.Remove(part))
				return true;
			return multi.Any(child => Detach(child, part));
		}
	}

	public class AttachmentCollection : IEnumerable<Attachment>
	{
		readonly Item owner;
		internal readonly List<Attachment> Parts = new List<Attachment>();
		internal readonly List<Attachment> Removed = new List<Attachment>();
		internal readonly List<Attachment> Added = new List<Attachment>();

		internal AttachmentCollection(Item owner) { this.owner = owner; }

		public int Count { get { return Parts.Count; } }
		public Attachment this[int index] { get { return Parts[index]; } }

		public void RemoveAt(int index)
		{
			Removed.Add(Parts[index]);
			Parts.RemoveAt(index);
		}

		public FileAttachment AddFileAttachment(string name, string fileName)
		{
			MimePart part = new MimePart("application", "octet-stream")
			{
				Content = new MimeKit.MimeContent(new MemoryStream(File.ReadAllBytes(fileName))),
				ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
				ContentTransferEncoding = ContentEncoding.Base64,
				FileName = name,
			};
			FileAttachment a = new FileAttachment(part, Parts.Count);
			Parts.Add(a);
			Added.Add(a);
			return a;
		}

		public IEnumerator<Attachment> GetEnumerator() { return Parts.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public abstract class Attachment
	{
		internal Attachment(MimeEntity part, int index)
		{
			Part = part;
			Id = "att" + index + "-" + Guid.NewGuid().ToString("N");
		}

		internal MimeEntity Part { get; private set; }
		public string Id { get; private set; }
		public string Name { get { return Part is MimePart ? ((MimePart)Part).FileName : (Part.ContentDisposition != null ? Part.ContentDisposition.FileName : null); } }
		public string ContentType { get { return Part.ContentType.MimeType; } }
	}

	public class FileAttachment : Attachment
	{
		internal FileAttachment(MimeEntity part, int index) : base(part, index) { }

		/// <summary>The attachment's decoded content.</summary>
		public void Load(Stream stream)
		{
			((MimePart)Part).Content.DecodeTo(stream);
			stream.Position = 0;
		}
	}

	public class ItemAttachment : Attachment
	{
		internal ItemAttachment(MimeEntity part, int index) : base(part, index) { }

		public AttachedItem Item { get; private set; }

		public void Load(params PropertyDefinitionBase[] additionalProperties)
		{
			Item = new AttachedItem(((MessagePart)Part).Message);
		}
	}

	/// <summary>The message inside an item attachment.</summary>
	public class AttachedItem
	{
		readonly MimeMessage message;

		internal AttachedItem(MimeMessage message) { this.message = message; }

		public MimeContent MimeContent
		{
			get
			{
				using (MemoryStream ms = new MemoryStream())
				{
					message.WriteTo(ms);
					return new MimeContent(ms.ToArray());
				}
			}
		}
	}
}
