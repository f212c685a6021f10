// Stand-in for the entity/message objects of the native MIME library (mimecom.dll). What it really
// does: keeps the entity tree in memory and uses MimeKit to read (Load) and write (Save) it as MIME,
// encoding headers and bodies (Content-Transfer-Encoding) as MimeKit does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using MimeKit;
using MimeKit.Utils;

namespace LANDETRO.MimeCOM
{
	public class MimeEntityObject : IMimeEntity, IMimeMessage
	{
		readonly List<HeaderField> headers = new List<HeaderField>();
		readonly List<MimeEntityObject> children = new List<MimeEntityObject>();
		MemoryStream data = new MemoryStream();

		public bool MimeFormatted { get; set; }

		#region IMimeEntity
		public IMimeEntity AddBodyPart(string ContentType)
		{
			MimeEntityObject child = new MimeEntityObject();
			child.SetHeader("Content-Type", ContentType);
			children.Add(child);
			return child;
		}

		public HeaderCollectionClass GetHeader(string Name)
		{
			return new HeaderFields(headers.FindAll(h => string.Equals(h.Name, Name, StringComparison.OrdinalIgnoreCase)));
		}

		public void SetHeader(string Header, string Value)
		{
			headers.RemoveAll(h => string.Equals(h.Name, Header, StringComparison.OrdinalIgnoreCase));
			headers.Add(new HeaderField(Header, Value ?? string.Empty));
		}

		public object GetData()
		{
			return new DataStream(data);
		}

		public bool IsMultipart
		{
			get { return ContentType.StartsWith("multipart/"); }
		}

		public IMimeEntityCollection Children
		{
			get { return new EntityList(children); }
		}

		public string FileName
		{
			get
			{
				string disposition = First("Content-Disposition");
				ContentDisposition cd;
				if (disposition != null && ContentDisposition.TryParse(disposition, out cd) && !string.IsNullOrEmpty(cd.FileName))
					return cd.FileName;
				MimeKit.ContentType ct = ParsedContentType();
				return ct != null && ct.Name != null ? ct.Name : string.Empty;
			}
		}

		public string ContentType
		{
			get
			{
				MimeKit.ContentType ct = ParsedContentType();
				return ct != null ? ct.MimeType.ToLowerInvariant() : "text/plain";
			}
		}

		public string Charset
		{
			get
			{
				MimeKit.ContentType ct = ParsedContentType();
				return ct != null && ct.Charset != null ? ct.Charset : string.Empty;
			}
		}
		#endregion

		#region IMimeMessage
		public IMimeEntity AddAttachment(string ContentType, string FileName, bool bCompressed)
		{
			if (!IsMultipart)
			{
				// the single body moves into the first part of a multipart/mixed
				if (data.Length > 0 || First("Content-Type") != null)
				{
					MimeEntityObject body = new MimeEntityObject();
					body.headers.AddRange(headers.FindAll(h => h.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)));
					body.data = data;
					data = new MemoryStream();
					headers.RemoveAll(h => h.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase));
					children.Add(body);
				}
				SetHeader("Content-Type", "multipart/mixed");
			}

			MimeEntityObject att = (MimeEntityObject)AddBodyPart(ContentType);
			if (!string.IsNullOrEmpty(FileName))
			{
				att.SetHeader("Content-Disposition", "attachment; filename=\"" + FileName + "\"");
			}
			return att;
		}

		public void Load(object pStream)
		{
			IStream stream = (IStream)pStream;
			MemoryStream raw = new MemoryStream();
			byte[] buf = new byte[0x10000];
			IntPtr pRead = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
			try
			{
				while (true)
				{
					stream.Read(buf, buf.Length, pRead);
					int read = System.Runtime.InteropServices.Marshal.ReadInt32(pRead);
					if (read <= 0)
						break;
					raw.Write(buf, 0, read);
				}
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(pRead);
			}
			raw.Position = 0;

			MimeMessage message = MimeMessage.Load(raw);
			headers.Clear();
			children.Clear();
			data = new MemoryStream();
			foreach (Header h in message.Headers)
				headers.Add(new HeaderField(h.Field, h.Value));
			if (message.Body != null)
				Fill(this, message.Body);
		}

		public void Save(object pStream, bool bStuffDot)
		{
			IStream stream = (IStream)pStream;
			MimeMessage message = new MimeMessage();
			message.Headers.Clear();
			foreach (HeaderField h in headers)
			{
				if (!h.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					message.Headers.Add(h.Name, h.Value);
			}
			if (!message.Headers.Contains(HeaderId.Date))
				message.Date = DateTimeOffset.Now;
			message.Body = ToMimeKit(this);

			MemoryStream output = new MemoryStream();
			FormatOptions options = FormatOptions.Default.Clone();
			options.NewLineFormat = NewLineFormat.Dos;
			message.WriteTo(options, output);
			byte[] bytes = output.ToArray();
			if (bStuffDot)
				bytes = StuffDots(bytes);
			stream.Write(bytes, bytes.Length, IntPtr.Zero);
		}
		#endregion

		string First(string name)
		{
			HeaderField h = headers.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
			return h == null ? null : h.Value;
		}

		MimeKit.ContentType ParsedContentType()
		{
			string value = First("Content-Type");
			MimeKit.ContentType ct;
			return value != null && MimeKit.ContentType.TryParse(value, out ct) ? ct : null;
		}

		static void Fill(MimeEntityObject target, MimeEntity source)
		{
			foreach (Header h in source.Headers)
				target.headers.Add(new HeaderField(h.Field, h.Value));

			Multipart multipart = source as Multipart;
			MimePart part = source as MimePart;
			MessagePart embedded = source as MessagePart;
			if (multipart != null)
			{
				foreach (MimeEntity child in multipart)
				{
					MimeEntityObject c = new MimeEntityObject();
					Fill(c, child);
					target.children.Add(c);
				}
			}
			else if (part != null && part.Content != null)
			{
				part.Content.DecodeTo(target.data);
			}
			else if (embedded != null && embedded.Message != null)
			{
				embedded.Message.WriteTo(target.data);
			}
		}

		static MimeEntity ToMimeKit(MimeEntityObject source)
		{
			MimeKit.ContentType ct = source.ParsedContentType() ?? new MimeKit.ContentType("text", "plain");
			MimeEntity result;
			if (ct.IsMimeType("multipart", "*"))
			{
				Multipart multipart = new Multipart(ct.MediaSubtype);
				foreach (Parameter p in ct.Parameters)
				{
					if (!string.Equals(p.Name, "boundary", StringComparison.OrdinalIgnoreCase))
						multipart.ContentType.Parameters[p.Name] = p.Value;
				}
				foreach (MimeEntityObject child in source.children)
					multipart.Add(ToMimeKit(child));
				result = multipart;
			}
			else
			{
				MimePart part = new MimePart(ct);
				part.Content = new MimeContent(new MemoryStream(source.data.ToArray()));
				ContentEncoding encoding;
				string cte = source.First("Content-Transfer-Encoding");
				if (cte != null && MimeUtils.TryParse(cte, out encoding))
					part.ContentTransferEncoding = encoding;
				else
					part.ContentTransferEncoding = part.GetBestEncoding(EncodingConstraint.SevenBit);
				result = part;
			}

			foreach (HeaderField h in source.headers)
			{
				if (!h.Name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)
					|| string.Equals(h.Name, "Content-Type", StringComparison.OrdinalIgnoreCase)
					|| string.Equals(h.Name, "Content-Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
					continue;
				result.Headers.Add(h.Name, h.Value);
			}
			return result;
		}

		static byte[] StuffDots(byte[] bytes)
		{
			MemoryStream ms = new MemoryStream(bytes.Length + 16);
			bool lineStart = true;
			foreach (byte b in bytes)
			{
				if (lineStart && b == (byte)'.')
					ms.WriteByte((byte)'.');
				ms.WriteByte(b);
				lineStart = b == (byte)'\n';
			}
			return ms.ToArray();
		}

		class HeaderField : IHeaderField
		{
			public HeaderField(string name, string value)
			{
				Name = name;
				Value = value;
			}

			public string Name { get; private set; }
			public string Value { get; private set; }
		}

		class HeaderFields : HeaderCollectionClass
		{
			readonly List<HeaderField> items;

			public HeaderFields(List<HeaderField> items)
			{
				this.items = items;
			}

			public int Length
			{
				get { return items.Count; }
			}

			public IHeaderField this[int index]
			{
				get { return index >= 0 && index < items.Count ? items[index] : null; }
			}
		}

		class EntityList : IMimeEntityCollection
		{
			readonly List<MimeEntityObject> items;

			public EntityList(List<MimeEntityObject> items)
			{
				this.items = items;
			}

			public IEnumerator GetEnumerator()
			{
				return items.GetEnumerator();
			}

			public int Length
			{
				get { return items.Count; }
			}

			public IMimeEntity this[int index]
			{
				get { return items[index]; }
			}

			public void Remove(int index)
			{
				items.RemoveAt(index);
			}
		}

		/// <summary>The body of an entity as an IStream, positioned at its start.</summary>
		class DataStream : IStream
		{
			readonly MemoryStream data;
			long position;

			public DataStream(MemoryStream data)
			{
				this.data = data;
			}

			public void Read(byte[] pv, int cb, IntPtr pcbRead)
			{
				data.Position = position;
				int read = data.Read(pv, 0, cb);
				position += read;
				if (pcbRead != IntPtr.Zero)
					System.Runtime.InteropServices.Marshal.WriteInt32(pcbRead, read);
			}

			public void Write(byte[] pv, int cb, IntPtr pcbWritten)
			{
				data.Position = position;
				data.Write(pv, 0, cb);
				position += cb;
				if (pcbWritten != IntPtr.Zero)
					System.Runtime.InteropServices.Marshal.WriteInt32(pcbWritten, cb);
			}

			public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
			{
				long origin = dwOrigin == 0 ? 0 : dwOrigin == 1 ? position : data.Length;
				position = origin + dlibMove;
				if (plibNewPosition != IntPtr.Zero)
					System.Runtime.InteropServices.Marshal.WriteInt64(plibNewPosition, position);
			}

			public void SetSize(long libNewSize)
			{
				data.SetLength(libNewSize);
			}

			public void Stat(out STATSTG pstatstg, int grfStatFlag)
			{
				pstatstg = new STATSTG();
				pstatstg.type = 2;	// STGTY_STREAM
				pstatstg.cbSize = data.Length;
			}

			public void Commit(int grfCommitFlags)
			{
			}

			public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
			{
				throw new NotSupportedException();
			}

			public void Revert()
			{
				throw new NotSupportedException();
			}

			public void LockRegion(long libOffset, long cb, int dwLockType)
			{
				throw new NotSupportedException();
			}

			public void UnlockRegion(long libOffset, long cb, int dwLockType)
			{
				throw new NotSupportedException();
			}

			public void Clone(out IStream ppstm)
			{
				throw new NotSupportedException();
			}
		}
	}
}
