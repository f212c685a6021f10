using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MailEssentials.Utilities.NativeWrappers
{
	/// <summary>
	/// An OLE IStream seen as a .NET stream. Close commits the IStream and, when ownsStream is set,
	/// releases it.
	/// </summary>
	public class StreamOnIStream : Stream
	{
		private IStream _stream;
		private readonly bool _ownsStream;

		public StreamOnIStream(IStream stream, bool ownsStream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			_stream = stream;
			_ownsStream = ownsStream;
		}

		public override bool CanRead { get { return _stream != null; } }
		public override bool CanSeek { get { return _stream != null; } }
		public override bool CanWrite { get { return _stream != null; } }

		public override long Length
		{
			get
			{
				System.Runtime.InteropServices.ComTypes.STATSTG stat;
				_stream.Stat(out stat, 1);	// STATFLAG_NONAME
				return stat.cbSize;
			}
		}

		public override long Position
		{
			get { return Seek(0, SeekOrigin.Current); }
			set { Seek(value, SeekOrigin.Begin); }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			byte[] buf = offset == 0 ? buffer : new byte[count];
			IntPtr pRead = Marshal.AllocHGlobal(sizeof(int));
			try
			{
				_stream.Read(buf, count, pRead);
				int read = Marshal.ReadInt32(pRead);
				if (offset != 0)
					Array.Copy(buf, 0, buffer, offset, read);
				return read;
			}
			finally
			{
				Marshal.FreeHGlobal(pRead);
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (offset != 0)
			{
				byte[] buf = new byte[count];
				Array.Copy(buffer, offset, buf, 0, count);
				buffer = buf;
			}
			_stream.Write(buffer, count, IntPtr.Zero);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			IntPtr pPos = Marshal.AllocHGlobal(sizeof(long));
			try
			{
				_stream.Seek(offset, (int)origin, pPos);
				return Marshal.ReadInt64(pPos);
			}
			finally
			{
				Marshal.FreeHGlobal(pPos);
			}
		}

		public override void SetLength(long value)
		{
			_stream.SetSize(value);
		}

		public override void Flush()
		{
			_stream.Commit(0);
		}

		protected override void Dispose(bool disposing)
		{
			if (_stream != null)
			{
				_stream.Commit(0);
				if (_ownsStream && Marshal.IsComObject(_stream))
					Marshal.ReleaseComObject(_stream);
				_stream = null;
			}
			base.Dispose(disposing);
		}
	}
}
