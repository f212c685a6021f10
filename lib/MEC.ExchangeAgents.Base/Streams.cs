/*
 * The streams the agents hand the scan engine. BaseMessageStream presents a mail item's MIME content,
 * or the raw content of one MIME part, as an IStream: reads, seeks and Stat use a read stream opened
 * at construction; the first Write opens a separate write stream, and Commit closes it (which
 * replaces the content) and opens a new read stream. Once written to, the stream says so
 * (IRescannableStream), and the agents do not scan it again. ManagedIStream is an IStream over a
 * .NET stream (the persisted property bag).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;

namespace MEC.ExchangeAgents.Base
{
	public interface IRescannableStream
	{
		bool HasBeenWrittenTo { get; }
	}

	[ClassInterface(ClassInterfaceType.None)]
	public class ManagedIStream : IStream
	{
		const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);
		protected Stream m_stream;

		public ManagedIStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			m_stream = stream;
		}

		protected ManagedIStream()
		{
		}

		public virtual void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			int read = m_stream.Read(pv, 0, cb);
			if (pcbRead != IntPtr.Zero)
				Marshal.WriteInt32(pcbRead, read);
		}

		public virtual void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			m_stream.Write(pv, 0, cb);
			if (pcbWritten != IntPtr.Zero)
				Marshal.WriteInt32(pcbWritten, cb);
		}

		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			long pos = m_stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != IntPtr.Zero)
				Marshal.WriteInt64(plibNewPosition, pos);
		}

		public void SetSize(long libNewSize)
		{
		}

		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			byte[] buffer = new byte[16 * 1024];
			long total = 0;
			while ((ulong)total < (ulong)cb)
			{
				int read = m_stream.Read(buffer, 0, (int)Math.Min((ulong)buffer.Length, (ulong)cb - (ulong)total));
				if (read <= 0)
					break;
				pstm.Write(buffer, read, IntPtr.Zero);
				total += read;
			}
			if (pcbRead != IntPtr.Zero)
				Marshal.WriteInt64(pcbRead, total);
			if (pcbWritten != IntPtr.Zero)
				Marshal.WriteInt64(pcbWritten, total);
		}

		public virtual void Commit(int grfCommitFlags)
		{
			m_stream.Flush();
		}

		public void Revert()
		{
			throw new COMException("This stream does not support reverting", STG_E_INVALIDFUNCTION);
		}

		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new COMException("This stream does not support locking", STG_E_INVALIDFUNCTION);
		}

		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new COMException("This stream does not support unlocking", STG_E_INVALIDFUNCTION);
		}

		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
			pstatstg.type = 2; // STGTY_STREAM
			pstatstg.cbSize = m_stream.Length;
			pstatstg.grfMode = 2; // STGM_READWRITE
		}

		public void Clone(out IStream ppstm)
		{
			throw new COMException("This stream cannot be cloned", STG_E_INVALIDFUNCTION);
		}
	}

	[ClassInterface(ClassInterfaceType.None)]
	public class BaseMessageStream : ManagedIStream, IRescannableStream
	{
		readonly string m_category;
		readonly MailItem m_mailitem;
		readonly MimePart m_mimepart;
		Stream m_write;

		/// <summary>Over the whole mail item, or (mailitem null) over one MIME part.</summary>
		public BaseMessageStream(MailItem mailitem, MimePart mimepart, string category)
		{
			if ((mailitem == null) == (mimepart == null))
				throw new ArgumentException("Give either a mail item or a MIME part");
			m_mailitem = mailitem;
			m_mimepart = mimepart;
			m_category = category;
			m_stream = OpenRead();
		}

		public bool HasBeenWrittenTo { get; private set; }

		Stream OpenRead()
		{
			return m_mailitem != null ? m_mailitem.GetMimeReadStream() : m_mimepart.GetRawContentReadStream();
		}

		public override void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			if (m_write == null)
				m_write = m_mailitem != null ? m_mailitem.GetMimeWriteStream() : m_mimepart.GetRawContentWriteStream();
			HasBeenWrittenTo = true;
			m_write.Write(pv, 0, cb);
			if (pcbWritten != IntPtr.Zero)
				Marshal.WriteInt32(pcbWritten, cb);
		}

		/// <summary>Writes what was written into the message and reads the message anew.</summary>
		public override void Commit(int grfCommitFlags)
		{
			if (m_write == null)
			{
				Trace.WriteLine("BaseMessageStream::Commit: nothing to flush", m_category);
				return;
			}
			m_write.Flush();
			m_write.Close();
			m_write = null;
			m_stream.Close();
			m_stream = OpenRead();
		}
	}
}
