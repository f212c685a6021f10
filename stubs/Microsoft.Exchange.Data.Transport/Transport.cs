// Stand-in for Exchange's transport agent API (Microsoft.Exchange.Data.Transport): the mail item
// that the transport service hands its agents (envelope sender and recipients, the MIME message,
// per-item properties), agent factories and agents, and the server object. A mail item holds the
// message file's bytes; its Message is parsed by MimeKit when first asked for, and like Exchange's
// reader it takes any text as a message (text that opens with no header is a body under no headers). The write stream replaces the
// message when it is closed. The host (examples/ExchangeAgentHost) creates the factory from the
// agent assembly, creates the agent, and raises its events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport.Email;

namespace Microsoft.Exchange.Data.Transport
{
	public enum DeliveryMethod
	{
		Unknown = 0,
		Smtp = 1,
		Mailbox = 2,
		File = 3,
		DeliveryAgent = 4,
		Shadow = 5,
	}

	public struct RoutingAddress
	{
		readonly string address;

		public RoutingAddress(string address)
		{
			this.address = address ?? string.Empty;
		}

		public string LocalPart
		{
			get { int at = (address ?? "").LastIndexOf('@'); return at < 0 ? address : address.Substring(0, at); }
		}

		public string DomainPart
		{
			get { int at = (address ?? "").LastIndexOf('@'); return at < 0 ? null : address.Substring(at + 1); }
		}

		public bool IsValid
		{
			get { return !string.IsNullOrEmpty(DomainPart) && !string.IsNullOrEmpty(LocalPart); }
		}

		public static RoutingAddress Parse(string address)
		{
			return new RoutingAddress(address);
		}

		public override string ToString()
		{
			return address ?? string.Empty;
		}

		public override bool Equals(object obj)
		{
			return obj is RoutingAddress && string.Equals(ToString(), obj.ToString(), StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return ToString().ToLowerInvariant().GetHashCode();
		}

		public static bool operator ==(RoutingAddress a, RoutingAddress b) { return a.Equals(b); }
		public static bool operator !=(RoutingAddress a, RoutingAddress b) { return !a.Equals(b); }
	}

	public class EnvelopeRecipient
	{
		internal EnvelopeRecipient(RoutingAddress address)
		{
			Address = address;
			OutboundDeliveryMethod = DeliveryMethod.Smtp;
			Properties = new Dictionary<string, object>();
		}

		public RoutingAddress Address { get; set; }
		/// <summary>How the recipient is delivered: set by the host (Mailbox for a local mailbox).</summary>
		public DeliveryMethod OutboundDeliveryMethod { get; set; }
		public IDictionary<string, object> Properties { get; private set; }
	}

	public class EnvelopeRecipientCollection : IEnumerable<EnvelopeRecipient>
	{
		readonly List<EnvelopeRecipient> list = new List<EnvelopeRecipient>();

		public int Count
		{
			get { return list.Count; }
		}

		public EnvelopeRecipient this[int index]
		{
			get { return list[index]; }
		}

		public EnvelopeRecipient Add(RoutingAddress address)
		{
			EnvelopeRecipient r = new EnvelopeRecipient(address);
			list.Add(r);
			return r;
		}

		public bool Remove(EnvelopeRecipient recipient)
		{
			return list.Remove(recipient);
		}

		public void Clear()
		{
			list.Clear();
		}

		public bool Contains(RoutingAddress address)
		{
			return list.Exists(r => r.Address == address);
		}

		public IEnumerator<EnvelopeRecipient> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class MailItem
	{
		byte[] mime;
		EmailMessage message;

		/// <summary>What the transport service does on receipt: the message's bytes and its envelope.</summary>
		public MailItem(byte[] mime, RoutingAddress from, IEnumerable<RoutingAddress> recipients, DeliveryMethod inbound)
		{
			this.mime = mime;
			FromAddress = from;
			Recipients = new EnvelopeRecipientCollection();
			foreach (RoutingAddress r in recipients)
				Recipients.Add(r);
			InboundDeliveryMethod = inbound;
			DateTimeReceived = DateTime.UtcNow;
			Properties = new Dictionary<string, object>();
		}

		public RoutingAddress FromAddress { get; set; }
		public EnvelopeRecipientCollection Recipients { get; private set; }
		public DeliveryMethod InboundDeliveryMethod { get; private set; }
		/// <summary>UTC, as Exchange gives it.</summary>
		public DateTime DateTimeReceived { get; private set; }
		public IDictionary<string, object> Properties { get; private set; }

		/// <summary>The MIME message (parsed on first use; text that is not MIME is the body of a message with no headers).</summary>
		public EmailMessage Message
		{
			get
			{
				if (message == null)
					message = new EmailMessage(Parse(mime));
				return message;
			}
		}

		public long MimeStreamLength
		{
			get { return Bytes().Length; }
		}

		public Stream GetMimeReadStream()
		{
			return new MemoryStream(Bytes(), false);
		}

		public Stream GetMimeWriteStream()
		{
			return new CommitStream(bytes =>
			{
				mime = bytes;
				message = null;
			});
		}

		/// <summary>The message as it stands now (after the agents' changes).</summary>
		byte[] Bytes()
		{
			if (message == null)
				return mime;
			using (MemoryStream ms = new MemoryStream())
			{
				MimeKit.FormatOptions crlf = MimeKit.FormatOptions.Default.Clone();
				crlf.NewLineFormat = MimeKit.NewLineFormat.Dos;
				message.Mime.WriteTo(crlf, ms);
				return ms.ToArray();
			}
		}

		internal static MimeKit.MimeMessage Parse(byte[] bytes)
		{
			try
			{
				return MimeKit.MimeMessage.Load(new MemoryStream(bytes));
			}
			catch (FormatException)
			{
				// no header block: an empty one before the text
				byte[] body = new byte[bytes.Length + 2];
				body[0] = (byte)'\r';
				body[1] = (byte)'\n';
				bytes.CopyTo(body, 2);
				return MimeKit.MimeMessage.Load(new MemoryStream(body));
			}
		}
	}

	/// <summary>Lets an agent finish an event later (here the event is complete when Complete is called).</summary>
	public class AgentAsyncContext
	{
		public void Complete()
		{
		}
	}

	public abstract class Agent
	{
		public AgentAsyncContext GetAgentAsyncContext()
		{
			return new AgentAsyncContext();
		}
	}

	/// <summary>The transport server the agents run in.</summary>
	public class SmtpServer
	{
		public SmtpServer(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public abstract class AgentFactory
	{
		public virtual void Close()
		{
		}
	}
}

namespace Microsoft.Exchange.Data.Transport.Email
{
	public class Attachment
	{
		readonly MimeKit.MimeEntity entity;

		internal Attachment(MimeKit.MimeEntity entity)
		{
			this.entity = entity;
			MimePart = new MimePart(entity, entity.Headers, null);
		}

		public string ContentType
		{
			get { return entity.ContentType.MimeType; }
		}

		public string FileName
		{
			get { MimeKit.MimePart p = entity as MimeKit.MimePart; return p != null ? p.FileName : entity.ContentDisposition != null ? entity.ContentDisposition.FileName : null; }
		}

		public MimePart MimePart { get; private set; }

		/// <summary>The attached message of a message/rfc822 attachment, else null.</summary>
		public EmailMessage EmbeddedMessage
		{
			get { MimeKit.MessagePart m = entity as MimeKit.MessagePart; return m != null && m.Message != null ? new EmailMessage(m.Message) : null; }
		}
	}

	public class AttachmentCollection : IEnumerable<Attachment>
	{
		readonly List<Attachment> list = new List<Attachment>();

		internal AttachmentCollection(MimeKit.MimeMessage message)
		{
			foreach (MimeKit.MimeEntity e in message.Attachments)
				list.Add(new Attachment(e));
		}

		public int Count
		{
			get { return list.Count; }
		}

		public Attachment this[int index]
		{
			get { return list[index]; }
		}

		public IEnumerator<Attachment> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class EmailMessage
	{
		internal readonly MimeKit.MimeMessage Mime;

		internal EmailMessage(MimeKit.MimeMessage mime)
		{
			Mime = mime;
		}

		/// <summary>The Message-ID header's value as written (with its angle brackets).</summary>
		public string MessageId
		{
			get { return Mime.Headers[MimeKit.HeaderId.MessageId] ?? string.Empty; }
		}

		public string Subject
		{
			get { return Mime.Subject; }
			set { Mime.Subject = value; }
		}

		/// <summary>The top-level part; its headers are the message's headers.</summary>
		public MimePart RootPart
		{
			get { return new MimePart(Mime.Body, Mime.Headers, null); }
		}

		public AttachmentCollection Attachments
		{
			get { return new AttachmentCollection(Mime); }
		}

		/// <summary>The application/ms-tnef part of a message sent from a MAPI client, else null.</summary>
		public MimePart TnefPart
		{
			get
			{
				foreach (MimeKit.MimeEntity e in Mime.BodyParts)
					if (e.ContentType.IsMimeType("application", "ms-tnef"))
						return new MimePart(e, e.Headers, null);
				return null;
			}
		}

		/// <summary>IPM.Note for plain Internet mail.</summary>
		public string MapiMessageClass
		{
			get { return "IPM.Note"; }
		}
	}
}
