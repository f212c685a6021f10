/*
 * Presents a mail item's MIME content, or the raw content of one MIME part, to COM code as an
 * IStream. Reads, seeks and Stat use a read stream opened at construction. The first Write opens a
 * separate write stream, and Commit flushes and closes it, then opens a new read stream. Cloning,
 * reverting and region locking are refused.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Runtime.InteropServices;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Mime;
using System.IO;
using System.Diagnostics;

namespace MEC.ExchangeAgents
{
    /// <summary>
    /// ClassInterfaceType.None exposes only the IStream interface to COM, with no generated class
    /// interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class ExMessageStream : IStream
    {
        /// <summary>
        /// Trace category string
        /// </summary>
        const string CATEGORY = @"LandetroAvRoutingAgent";

        System.IO.Stream ReadStream;
        System.IO.Stream WriteStream;

        MailItem m_mailitem = null;
        MimePart m_mimepart = null;

        /* Wraps either a whole mail item or a single MIME part;
         * separate streams are kept for reading and writing */
        public ExMessageStream(
            MailItem mailitem,
            MimePart mimepart)
        {
            // Exactly one source must be given; passing both or neither throws.
            if ((mailitem == null && mimepart == null) ||
                (mailitem != null && mimepart != null))
                throw new ArgumentNullException("invalid argument");

            if (mailitem != null)
            {
                m_mailitem = mailitem;
                ReadStream = m_mailitem.GetMimeReadStream();
            }
            else
            {
                m_mimepart = mimepart;
                ReadStream = m_mimepart.GetRawContentReadStream();
            }
        }

        public void Clone(
            out IStream ppstm)
        {
            throw new NotImplementedException("This stream cannot be cloned");
        }

        public void Commit(int grfCommitFlags)
        {
            Trace.WriteLine("ExMessageStream::Commit()", CATEGORY);

            // After the writer is closed, a new read stream replaces the one opened earlier; with
            // no write pending, nothing changes.
            if (WriteStream != null)
            {
                WriteStream.Flush();
                WriteStream.Close();
                WriteStream = null;

                if (ReadStream != null)
                    ReadStream.Close();

                if (m_mailitem != null)
                    ReadStream = m_mailitem.GetMimeReadStream();
                else
                    ReadStream = m_mimepart.GetRawContentReadStream();
            }
            else
                Trace.WriteLine("nothing to flush", CATEGORY);
        }

        public void CopyTo(
            IStream pstm,
            long cb,
            IntPtr pcbRead,
            IntPtr pcbWritten)
        {
            if (null == pstm)
            {
                throw new ArgumentNullException("pstm");
            }

            if (null == ReadStream)
            {
                throw new ObjectDisposedException("ReadStream");
            }

            // Copies in 16 KB chunks until cb bytes are copied or the source ends; for a cb of
            // 40000 that means reads of 16384, 16384 and 7232 bytes. cb is unsigned; a cb of 0 copies
            // nothing and leaves both counters unwritten.
            if (cb != 0)
            {
                byte[] buffer = new byte[1024 * 16];

                ulong remaining = (ulong)cb;

                int totalWritten = 0;

                while (remaining > 0)
                {
                    int read = 0;


                    read = ReadStream.Read(
                        buffer,
                        0,
                        Convert.ToInt32(Math.Min(1024UL * 16, remaining)));

                    if (0 >= read)
                    {
                        break;
                    }

                    remaining -= (ulong)read;

                    IntPtr numWritten = new IntPtr(0);
                    // The destination's own byte count is not requested, so both counters below
                    // report the bytes read.
                    pstm.Write(buffer, read, numWritten);

                    totalWritten += read;
                }

                if (pcbRead != IntPtr.Zero)
                {
                    // Both counters are written as 64-bit values, while Read and Write report
                    // 32-bit counts.
                    Marshal.WriteInt64(pcbRead, totalWritten);
                }
                if (pcbWritten != IntPtr.Zero)
                {
                    Marshal.WriteInt64(pcbWritten, totalWritten);
                }
            }
        }

        public void LockRegion(
            long libOffset,
            long cb,
            int dwLockType)
        {
            throw new COMException(
                "This stream does not support locking",
                unchecked((int)0x80030001));
        }

        public void Read(
            [Out] byte[] pv,
            int cb,
            IntPtr pcbRead)
        {
            if (null == ReadStream)
            {
                throw new ObjectDisposedException("ReadStream");
            }

            // A short read, or a zero read at the end of the data, is passed on through pcbRead
            // rather than raised as an error.
            int read = ReadStream.Read(pv, 0, cb);

            if (IntPtr.Zero != pcbRead)
            {
                Marshal.WriteInt32(pcbRead, read);
            }
        }

        public void Revert()
        {
            throw new NotImplementedException("This stream does not support reverting");
        }

        public void Seek(
            long dlibMove,
            int dwOrigin,
            IntPtr plibNewPosition)
        {
            if (null == ReadStream)
            {
                throw new ObjectDisposedException("originalStream");
            }

            // The COM origin values 0, 1 and 2 (set, current, end) line up with SeekOrigin Begin,
            // Current and End, so a direct cast works.
            long newPos = ReadStream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (IntPtr.Zero != plibNewPosition)
            {
                Marshal.WriteInt64(plibNewPosition, newPos);
            }
        }

        /// <summary>
        /// Size changes are accepted and ignored.
        /// </summary>
        public void SetSize(
            long libNewSize)
        {
        }

        public void Stat(
            out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg,
            int grfStatFlag)
        {
            if (null == this.ReadStream)
            {
                throw new ObjectDisposedException("ReadStream");
            }

            // The size comes from the read stream, so bytes written but not yet committed are not
            // counted.
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();

            // Type of Storage object (STGTY_STREAM=2). 
            pstatstg.type = 2;

            // Size of stream (in bytes).
            pstatstg.cbSize = ReadStream.Length;

            // Access mode flags.
            pstatstg.grfMode = 2;

            // Reported lock type.
            pstatstg.grfLocksSupported = 0;
        }

        public void UnlockRegion(
            long libOffset,
            long cb,
            int dwLockType)
        {
            throw new COMException(
                "This stream does not support unlocking",
                unchecked((int)0x80030001));
        }

        public void Write(
            byte[] pv,
            int cb,
            IntPtr pcbWritten)
        {
            // The write stream is opened on the first Write and kept until Commit; it is separate
            // from ReadStream, so reads and seeks do not move the write position.
            if (null == WriteStream)
            {
                if (m_mailitem != null)
                    WriteStream = m_mailitem.GetMimeWriteStream();
                else
                    WriteStream = m_mimepart.GetRawContentWriteStream();
            }

            if (null == WriteStream)
            {
                throw new ObjectDisposedException("WriteStream");
            }

            if (IntPtr.Zero == pcbWritten)
            {
                WriteStream.Write(pv, 0, cb);
            }
            else
            {
                WriteStream.Write(pv, 0, cb);

                // cb is reported as written without a separate count, since Stream.Write either
                // writes all the bytes or throws.
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }
    }
}
