// Stand-in for Exchange's MIME document model (Microsoft.Exchange.Data.Mime): a MIME part with its
// header list and raw content, over MimeKit's entities. Header.Create makes a header that belongs
// to no list until AppendChild (or ReplaceChild) puts it into one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Exchange.Data.Mime
{
	public class Header
	{
		internal MimeKit.Header Inner;
		string name, value;

		internal Header(MimeKit.Header inner)
		{
			Inner = inner;
		}

		Header(string name)
		{
			this.name = name;
		}

		public static Header Create(string name)
		{
			return new Header(name);
		}

		public string Name
		{
			get { return Inner != null ? Inner.Field : name; }
		}

		public string Value
		{
			get { return Inner != null ? Inner.Value : value; }
			set
			{
				if (Inner != null)
					Inner.Value = value;
				else
					this.value = value;
			}
		}

		internal MimeKit.Header Attach()
		{
			if (Inner == null)
				Inner = new MimeKit.Header(name, value ?? string.Empty);
			return Inner;
		}
	}

	public class HeaderList : IEnumerable<Header>
	{
		readonly MimeKit.HeaderList inner;

		internal HeaderList(MimeKit.HeaderList inner)
		{
			this.inner = inner;
		}

		public Header FindFirst(string name)
		{
			foreach (MimeKit.Header h in inner)
				if (string.Equals(h.Field, name, StringComparison.OrdinalIgnoreCase))
					return new Header(h);
			return null;
		}

		public void AppendChild(Header header)
		{
			inner.Add(header.Attach());
		}

		public void RemoveChild(Header header)
		{
			if (header.Inner != null)
				inner.Remove(header.Inner);
		}

		public void ReplaceChild(Header newChild, Header oldChild)
		{
			int i = inner.IndexOf(oldChild.Inner);
			if (i < 0)
				throw new ArgumentException("The header is not in this list", "oldChild");
			inner[i] = newChild.Attach();
		}

		public IEnumerator<Header> GetEnumerator()
		{
			// a copy, so that callers may change the list while they walk it
			List<Header> all = new List<Header>();
			foreach (MimeKit.Header h in inner)
				all.Add(new Header(h));
			return all.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class MimePart
	{
		internal readonly MimeKit.MimeEntity Entity;
		readonly MimeKit.HeaderList headers;
		readonly Action changed;

		internal MimePart(MimeKit.MimeEntity entity, MimeKit.HeaderList headers, Action changed)
		{
			Entity = entity;
			this.headers = headers;
			this.changed = changed;
		}

		public HeaderList Headers
		{
			get { return new HeaderList(headers); }
		}

		/// <summary>The part's content as it stands in the message (still transfer-encoded).</summary>
		public Stream GetRawContentReadStream()
		{
			MemoryStream ms = new MemoryStream();
			MimeKit.MimePart leaf = Entity as MimeKit.MimePart;
			if (leaf != null && leaf.Content != null)
				leaf.Content.Stream.Position = 0;
			if (leaf != null && leaf.Content != null)
				leaf.Content.Stream.CopyTo(ms);
			else if (Entity is MimeKit.MessagePart)
				((MimeKit.MessagePart)Entity).Message.WriteTo(ms);
			ms.Position = 0;
			return ms;
		}

		/// <summary>Replaces the part's raw content with what is written, when the stream is closed.</summary>
		public Stream GetRawContentWriteStream()
		{
			return new CommitStream(bytes =>
			{
				MimeKit.MimePart leaf = Entity as MimeKit.MimePart;
				if (leaf != null)
					leaf.Content = new MimeKit.MimeContent(new MemoryStream(bytes), leaf.ContentTransferEncoding);
				else if (Entity is MimeKit.MessagePart)
					((MimeKit.MessagePart)Entity).Message = MimeKit.MimeMessage.Load(new MemoryStream(bytes));
				if (changed != null)
					changed();
			});
		}
	}

	/// <summary>A memory stream that hands its bytes on when it is closed.</summary>
	internal class CommitStream : MemoryStream
	{
		readonly Action<byte[]> commit;
		bool done;

		internal CommitStream(Action<byte[]> commit)
		{
			this.commit = commit;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !done)
			{
				done = true;
				commit(ToArray());
			}
			base.Dispose(disposing);
		}
	}
}
