/*
 * Exposes an Exchange mail item's whole MIME content, or one MIME part's raw content, to COM code
 * as an IStream that works in one direction at a time. Reads, seeks, Stat and CopyTo all go
 * through a read stream that is opened at construction. The first Write opens a separate write
 * stream. Data written there is not visible to reads until Commit flushes and closes it, then
 * reopens the read stream from the same source. Locking, cloning and reverting are refused, and
 * resizing is ignored.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SystemIO = System.IO;
using Exchange = Microsoft.Exchange.Data.Transport;
using Exchange2007Data = Microsoft.Exchange.Data;
using Microsoft.Exchange.Data.Mime;
using System.Diagnostics;


namespace SelraNix.ExchangeAgents
{
    /// <summary>
    /// this class will respons to the call made by the COM SDK.
    /// It translate From a Exchange IO call into something the SDK can understands i.e Half duplex
    /// </summary>
    [ClassInterface( ClassInterfaceType.None )]
    public class ExMessageStream : IStream
    {
        private const string CATEGORY = "FenroTia";
        /// <summary>
        /// Source of all reads and seeks; it is replaced by a fresh stream on each Commit that had
        /// pending writes.
        /// </summary>
        private SystemIO.Stream ReadStream;
        /// <summary>
        /// Null until the first Write and set back to null by Commit, so a non-null value means
        /// uncommitted data exists.
        /// </summary>
        private SystemIO.Stream WriteStream;
        /// <summary>
        /// The constructor sets exactly one of these two; every place that opens a stream checks
        /// the mail item first.
        /// </summary>
        private Exchange.MailItem m_mailitem;
        private Exchange2007Data.Mime.MimePart m_mimepart;

        /// <summary>
        /// Needs exactly one non-null argument; passing both null or both set throws
        /// ArgumentNullException.
        /// </summary>
        public ExMessageStream( Exchange.MailItem  mailitem,Exchange2007Data.Mime.MimePart mimepart )
        {
            // validate the arguments
            if( (( mailitem == null ) && ( mimepart == null )) ||
                ( (mailitem != null) && ( mimepart != null )) )
                throw new ArgumentNullException("invalid argument");

            if ( mailitem != null )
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

        #region IStream members implementations
        public void Clone( out IStream ppstm )
        {
            throw new NotImplementedException("This stream cannot be cloned");
        }

        public void Commit( int grfCommitFlags )
        {
            Trace.WriteLine("ExMessageStream::Commit()", CATEGORY);
            if (WriteStream != null)
            {
                //Commit the changes and reset the state to reflect the fact that we can only read now
                WriteStream.Flush();
                WriteStream.Close();              
                // Clearing the field lets the next Write open a new write stream rather than
                // append to the closed one.
                WriteStream = null;

                if (ReadStream != null)
                    ReadStream.Close();

                // The read stream is reopened so that later reads start at the beginning and see
                // the committed content.
                if (m_mailitem != null)
                    ReadStream = m_mailitem.GetMimeReadStream();
                else
                    ReadStream = m_mimepart.GetRawContentReadStream();
            }
            else
            {
                Trace.WriteLine("nothing to flush", CATEGORY);
            }
        }

        public void CopyTo( IStream pstm, Int64 cb, IntPtr pcbRead, IntPtr pcbWritten )
        {
            //argument validation
            if ( pstm == null )
                throw new ArgumentNullException("pstm");
            if ( ReadStream == null )
                throw new ObjectDisposedException("ReadStream");
            
            //Transfer the data
            byte[] buffer = new byte[(int)Math.Min((ulong)cb, 81920UL)];

            Int64 totalBytesRead = 0;
            // Loops until cb bytes are copied or the source runs out. For example, with cb = 100
            // and 60 bytes left, it copies 60, the next Read returns 0, and 60 is reported.
            while ( (ulong)totalBytesRead < (ulong)cb )
            {    
                // read a buffer
                int read = ReadStream.Read(buffer, 0, (int)Math.Min((ulong)buffer.Length, (ulong)cb - (ulong)totalBytesRead));

                // end of stream reached?
                if( read == 0 )
                    break;
                
                IntPtr written = (IntPtr)0; 
                // write buffer to the IStream
                pstm.Write( buffer, read, written );

                totalBytesRead += read;
            }
            
            // Write back amount of total bytes read 
            if ( pcbRead != IntPtr.Zero )
                Marshal.WriteInt64( pcbRead, totalBytesRead );

            // Write back amount of total bytes written 
            if ( pcbWritten != IntPtr.Zero )
                Marshal.WriteInt64( pcbWritten, totalBytesRead );
        }

        public void LockRegion( long libOffset, long cb, int dwLockType )
        {
            // Fails with a COMException so the COM caller gets that HRESULT rather than a managed
            // exception type.
            throw new COMException("This stream does not support locking", unchecked((int)0x80030001)); //NotSuppoorted
        }

        public void Read( [Out] byte[] pv, int cb, IntPtr pcbRead )
        {
            if ( ReadStream == null)
                throw new ObjectDisposedException("ReadStream");
                
            // Reads at most cb bytes into pv from index 0. A short count at end of stream is
            // normal and is reported through the optional pcbRead.
            int read = ReadStream.Read(pv, 0, cb);
            if ( pcbRead == IntPtr.Zero )
            {
                return;
            }
            // The count is written as a 32-bit value, whereas Seek and CopyTo write 64-bit values.
            Marshal.WriteInt32( pcbRead, read );
        }

        public void Revert()
        {
            throw new NotImplementedException("This stream does not support reverting");
        }

        public void Seek( long dlibMove, int dwOrigin, System.IntPtr plibNewPosition )
        {
            if ( ReadStream == null)
                throw new ObjectDisposedException("originalStream");

            // The COM origin is cast directly, relying on STREAM_SEEK_SET, CUR and END having the
            // same values 0, 1 and 2 as SeekOrigin Begin, Current and End. Only the read stream
            // moves; the write stream is never repositioned.
            long Position = ReadStream.Seek( dlibMove, (System.IO.SeekOrigin)dwOrigin);

            if ( plibNewPosition == IntPtr.Zero )
            {
                return;
            }

            Marshal.WriteInt64( plibNewPosition, Position );
        }

        public void SetSize( Int64 libNewSize )
        {
            //do nothing because we do not support resizing the stream				
        }

        public void Stat( out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag )
        {
            if ( ReadStream == null)
                throw new ObjectDisposedException("ReadStream");

            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            //report we support read only access
            pstatstg.type = 2; // STGTY_STREAM
            // The size comes from the read stream, so bytes written since the last Commit are not
            // counted.
            pstatstg.cbSize = ReadStream.Length;
            pstatstg.grfMode = 2;	//STGM_READ				
            pstatstg.grfLocksSupported = 0;
        }

        public void UnlockRegion( long libOffset, long cb, int dwLockType )
        {
            throw new COMException("This stream does not support unlocking", unchecked((int)0x80030001)); //Not Supported
        }

        public void Write( byte[] pv, int cb, IntPtr pcbWritten )
        {
            //Initialize our write stream if we have to
            if ( WriteStream == null )
            {
                // The write stream is opened lazily on the first Write, from the same source the
                // reads use.
                if (m_mailitem != null)
                    WriteStream = m_mailitem.GetMimeWriteStream();
                else
                    WriteStream = m_mimepart.GetRawContentWriteStream();
            }

            // validate state
            if ( WriteStream == null )
                throw new ObjectDisposedException("WriteStream");

            // write bytes
            if ( pcbWritten == IntPtr.Zero )
            {
                WriteStream.Write( pv, 0, cb );
                return;
            }

            // All cb bytes are written and the full cb is reported; there is no partial-write
            // path.
            WriteStream.Write( pv, 0, cb );
            Marshal.WriteInt32( pcbWritten, cb ); 
        }
        #endregion
    }
}
