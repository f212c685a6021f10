using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MailEssentials.Utilities.NativeWrappers
{
	/// <summary>
	/// A .NET stream seen as an OLE IStream, to hand managed streams to the native (COM) libraries.
	/// Disposing it does not close the stream.
	/// </summary>
	public class ManagedIStream : IStream, IDisposable
	{
		private Stream _stream;

		public ManagedIStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			_stream = stream;
		}

		/// <summary>The stream the IStream reads and writes.</summary>
		public Stream UnderlyingStream { get { return _stream; } }

		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			int read = _stream.Read(pv, 0, cb);
			if (pcbRead != IntPtr.Zero)
				Marshal.WriteInt32(pcbRead, read);
		}

		public void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			_stream.Write(pv, 0, cb);
			if (pcbWritten != IntPtr.Zero)
				Marshal.WriteInt32(pcbWritten, cb);
		}

		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			long pos = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != IntPtr.Zero)
				Marshal.WriteInt64(plibNewPosition, pos);
		}

		public void SetSize(long libNewSize)
		{
			_stream.SetLength(libNewSize);
		}

		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
			pstatstg.type = 2;	// STGTY_STREAM
			pstatstg.cbSize = _stream.Length;
		}

		public void Commit(int grfCommitFlags)
		{
			_stream.Flush();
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

		public void Dispose()
		{
			_stream = null;
		}
	}
}
