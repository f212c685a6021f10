/*
 * Builds MIME notification messages and hands them to a pickup submission service as a serialized
 * stream with a property bag of routing flags, sender and recipients. Callers reach a Message only
 * through MessagingSubsystem, which keeps every live Message, and every Attachment made by
 * AddAttachment, in one table under integer IDs from a single counter, guarded by a reader/writer
 * lock. MessageObject wraps one such ID for callers outside the assembly. Content arrives either
 * as raw MIME through Write and Flush, which parse buffered bytes into the message, or as text and
 * HTML bodies that Submit adds just before serializing. MessageEnvelope carries the sender and
 * recipient list that Submit copies into the bag.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices.ComTypes;
using LANDETRO.MimeCOM;
using MailEssentials.Utilities.NativeWrappers;
using MailEssentials.Utilities.NativeWrappers.Mime.Analytics;
using PickupSMLib;
using IPropertyBag = PickupSMLib.IPropertyBag;
using System.Configuration;

using MailEssentials.Utilities.NativeWrappers.Mime;

namespace MEC.NotificationServices
{
	#region Message class
	/// <summary>
	/// Owns one native MIME message and, between writes and Flush, a temporary file holding raw
	/// message bytes; Dispose releases both.
	/// </summary>
	internal class Message : IDisposable
	{
		/// <summary>
		/// Category string passed to every Trace.WriteLine call in this class.
		/// </summary>
		protected string _cat = "Notification Services";
		string m_sText    = String.Empty;
		string m_sHtml    = String.Empty;

		internal IMimeMessage _msg;
		internal Stream m_MsgStream;
		private NotificationServices m_Host;
		private bool m_bCompressed	= false;
	    /// <summary>
	    /// Value stored by AddProperty under the name "ALK"; Submit forwards it to the bag only
	    /// when non-empty.
	    /// </summary>
	    private string ALK = String.Empty;

		internal Message(NotificationServices host)
		{
			m_Host	= host;
			// The MIME context comes from the host, so every message of one host shares it;
			// MimeFormatted is set before any content is loaded or added.
			_msg	= MimeFactory.CreateMimeMessage(m_Host._mimeCtx);
			_msg.MimeFormatted	= true;
		}

		internal string TextBody
		{
			get { return m_sText; }
			set { m_sText = value; }
		}

		internal string HTMLBody
		{	
			get { return m_sHtml; }
			set { m_sHtml = value; }
		}

		/// <summary>
		/// Reads the first header field of the given name and returns its value, or an empty string
		/// when that field is null; setting writes the header directly on the native message.
		/// </summary>
		internal string this[string Header] 
		{
			get 
			{
				IHeaderField header = ((IMimeEntity)_msg).GetHeader(Header)[0];
				if (header != null) 
				{
					return header.Value;
				}
				return String.Empty;
			}
			set 
			{ 
				((IMimeEntity)_msg).SetHeader(Header, value); 
			}
		}
	    
        /// <summary>
        /// Only the name "ALK" is recognised; any other name is silently ignored.
        /// </summary>
        internal void AddProperty(string propertyName, string propertyValue)
	    {
	        if (propertyName == "ALK")
	        {
	            this.ALK = propertyValue;
	        }
	    }

        /// <summary>
        /// The attribute lets the catch block below see corrupted-state exceptions such as
        /// AccessViolationException, which the runtime otherwise does not deliver to managed
        /// handlers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, System.Security.SecurityCritical]
        internal void Submit(MessageEnvelope env)
        {

            // Check if TextBody or HTMLBody were specified.
            if (m_sHtml.Length > 0 || m_sText.Length > 0)
            {
                // Add Body to message structure.
                BodyExtractor extractor = new BodyExtractor(_msg);
                // Bodies go into an existing multipart/alternative part when the loaded MIME
                // already has one, so raw content written through Write and Flush is extended
                // rather than replaced.
                IMimeEntity altContainer = extractor.FindPart("multipart/alternative");
                // If it is not found, create one.
                if (altContainer == null)
                {
                    altContainer = _msg.AddAttachment("multipart/alternative", null, false);
                }
                if (m_sHtml.Length > 0)
                {
                    // The HTML part is added before the plain-text part, so when both are set HTML
                    // comes first inside the alternative container.
                    IMimeEntity htBody = altContainer.AddBodyPart("text/html; charset=\"utf-8\"");
                    htBody.SetHeader("Content-Transfer-Encoding", "quoted-printable");
                    IStream HtmlBody = (IStream)htBody.GetData();
                    // The string is encoded as UTF-8 to match the charset declared in the part's
                    // Content-Type.
                    byte[] HtmlBodyPms = System.Text.Encoding.UTF8.GetBytes(m_sHtml);
                    HtmlBody.Write(HtmlBodyPms, HtmlBodyPms.Length, (IntPtr)0);
                    HtmlBody.Commit(0);
                    // The native stream is released immediately after Commit so the part's data
                    // reference is not held until garbage collection.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(HtmlBody)) System.Runtime.InteropServices.Marshal.ReleaseComObject(HtmlBody);
                }
                if (m_sText.Length > 0)
                {
                    IMimeEntity txBody = altContainer.AddBodyPart("text/plain; charset=\"utf-8\"");
                    txBody.SetHeader("Content-Transfer-Encoding", "quoted-printable");
                    IStream TextBody = (IStream)txBody.GetData();
                    byte[] TextBodyPms = System.Text.Encoding.UTF8.GetBytes(m_sText);
                    TextBody.Write(TextBodyPms, TextBodyPms.Length, (IntPtr)0);
                    TextBody.Commit(0);
                    if (System.Runtime.InteropServices.Marshal.IsComObject(TextBody)) System.Runtime.InteropServices.Marshal.ReleaseComObject(TextBody);
                }
            }

#pragma warning disable 0618

            // This is where we submit to the Pickup Directory Stream using the MailESSENTIALs property bag.
            IPropertyBag psmBag = null;
            // The bag collects all submission settings and is passed together with the message
            // stream in one call below.
            Utility.CreatePropertyHolder(out psmBag);

            // Attention is running on MailESSENTIALS or MES.Advanced?
            object psmVer = null;
            m_Host.pickupSM.GetProp("http://schemas.landetro.com/selranix/psm/platform/modexch", ref psmVer);
            // The bag's Write takes its value by ref as object, so the flag values are boxed once
            // here and reused for every flag.
            object zero = 0;
            object one = 1;

            // For MES4 with AAS step is Add Ticket and Simple Pickup Dir
            // For MES.Advanced with Advanced Security and Advanced Anti-spam is Replay Pickup Directory and Simple Pickup Dir
            if (((int)psmVer) >= 3)
            {
                // When the platform value read above is 3 or more, three operation flags are set;
                // otherwise only two, one of them a different flag, are written.
                psmBag.Write("http://schemas.landetro.com/selranix/psm/operations/replaypickupdir", ref zero);
                psmBag.Write("http://schemas.landetro.com/selranix/psm/operations/simplepickupdir", ref one);
                psmBag.Write("http://schemas.landetro.com/selranix/psm/operations/add-ticket", ref zero);
            }
            else
            {
                psmBag.Write("http://schemas.landetro.com/selranix/psm/operations/simplepickupdir", ref zero);
                psmBag.Write("http://schemas.landetro.com/selranix/psm/operations/add-dotstuffing", ref one);
            }
            
            psmBag.Write("http://schemas.landetro.com/selranix/psm/streams/streamtype", ref zero);
            StringBuilder sbRcpt = new StringBuilder();
            foreach (string s in env.Recipients)
            {
                sbRcpt.AppendFormat("{0}, ", s);
            }
            // Recipients are joined with ", " and the trailing separator is trimmed; for "a@x" and
            // "b@y" the builder holds "a@x, b@y, " and the bag gets "a@x, b@y". No recipients give
            // an empty string.
            object vRcpt = sbRcpt.ToString().TrimEnd(new char[]{',', ' '});
            object vSender = env.Sender;
            psmBag.Write("http://schemas.landetro.com/selranix/psm/recipients/receivers", ref vRcpt);
            // Although this property is used for routing decision, it bears the smtp sender address instead of MAIL FROM
            // when type is MESSAGE stream. 
            // This is bypassed for now so that MAIL FROM is always used for sender address.
            psmBag.Write("http://schemas.landetro.com/selranix/psm/recipients/sender", ref vSender);
            
            if (!string.IsNullOrEmpty(this.ALK))
            {
                object vAlk = this.ALK;
                psmBag.Write("http://schemas.landetro.com/selranix/psm/operations/use-alk", ref vAlk);
            }

            // The whole message is serialized into memory so the pickup service receives a
            // complete stream rewound to its start.
            using (MemoryStream zipStream = new MemoryStream())
            {
                ManagedIStream stream = new ManagedIStream(zipStream);
                _msg.Save(stream, false);
                zipStream.Seek(0, System.IO.SeekOrigin.Begin);
                System.Diagnostics.Trace.WriteLine("Submit PicksupSM", _cat);

                try
                {
                    m_Host.pickupSM.SubmitPickupStreamEx(psmBag, stream);
                }
                catch (Exception error)
                {
                    // Log the submission post-mortem so we can diagnose failures that
                    // occur in the out-of-process LandetroPSM.exe (whose logging output is not
                    // captured by the pipeline).
                    System.Diagnostics.Trace.WriteLine(
                        string.Format(
                            "PickupSM SubmitPickupStreamEx faulted. recipients=[{0}] sender=[{1}] error={2}",
                            vRcpt, vSender, error),
                        _cat);
                    // On failure the bag is released here because the throw below skips the
                    // release at the end of the method.
                    if (psmBag != null)
                    {
                        try { if (Marshal.IsComObject(psmBag)) Marshal.FinalReleaseComObject(psmBag); }
                        catch { }
                    }
                    // A SEHException/AccessViolationException thrown out of LandetroPSM.exe's
                    // message stream must NOT be rethrown verbatim, otherwise the Attendant
                    // manager-thread host dies with an unhandled exception and takes the
                    // whole Attendant service down (the service is designed to be resilient
                    // to per-action failures). Convert it into a managed exception so that
                    // only the current send fails and the service keeps running.
                    if (error is AccessViolationException || error is SEHException)
                    {
                        // The native fault is kept as the inner exception so the original details
                        // remain available to whoever catches this one.
                        throw new ApplicationException(
                            "PickupSM SubmitPickupStreamEx faulted with a native exception; " +
                            "notification submission aborted to protect the Attendant service.",
                            error);
                    }
                    throw;
                }
                zipStream.Close();
            }

            // Reached only after a successful submission; the failure path has already released
            // the bag.
            if (Marshal.IsComObject(psmBag)) Marshal.FinalReleaseComObject(psmBag);
#pragma warning restore 0618
        }

		/// <summary>
		/// Each temp file gets a GUID name under the configured TempPath, is opened exclusively
		/// with a 64 KB buffer, and is deleted by the OS when the stream closes.
		/// </summary>
		private static Stream CreateTempFile()
		{
			// Create a physical file to save the message data.
			string fileName = Path.Combine(Path.GetFullPath
				(ConfigurationManager.AppSettings["TempPath"]),	Guid.NewGuid().ToString());
			return new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 64 * 1024, FileOptions.DeleteOnClose);
		}

		/// <summary>
		/// Appends CRLF unless already present, so "abc" becomes "abc\r\n" while "abc\r\n" is
		/// written unchanged.
		/// </summary>
		internal void WriteLine(string sData)
		{
			if (m_MsgStream == null)
			{
				// Create a file to dump content.
				m_MsgStream	= CreateTempFile();
			}
			if (!sData.EndsWith("\r\n"))
			{
				sData += "\r\n";
			}
			
			// Strings are encoded with Encoding.Default, the system's default code page on .NET
			// Framework, not UTF-8.
			byte[] buffer = System.Text.Encoding.Default.GetBytes(sData);
			m_MsgStream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Same as WriteLine when bLine is true; when false the text is written as-is with no line
		/// ending added.
		/// </summary>
		internal void Write(string sData, bool bLine)
		{
			if (m_MsgStream == null)
			{
				// Create a file to dump content.
				m_MsgStream	= CreateTempFile();
			}
			if (bLine && !sData.EndsWith("\r\n"))
			{
				sData += "\r\n";
			}
			
			byte[] buffer = System.Text.Encoding.Default.GetBytes(sData);
			m_MsgStream.Write(buffer, 0, buffer.Length);
		}

		/// <summary>
		/// Raw bytes bypass any encoding, which suits MIME content not produced from strings.
		/// </summary>
		internal void Write(byte[] byData)
		{
			if (m_MsgStream == null)
			{
				// Create a file to dump content.
				m_MsgStream = CreateTempFile();
			}
			m_MsgStream.Write(byData, 0, byData.Length);
		}

		/// <summary>
		/// Parses everything written since the last Flush into the native message, then closes the
		/// temp file, which deletes it; the next Write starts a new file. Without any prior writes
		/// nothing happens.
		/// </summary>
		internal void Flush()
		{
			if (m_MsgStream != null)
			{
				m_MsgStream.Flush();
				Stream seek	= null;
				seek    = m_MsgStream;
				// The file must be rewound after writing, or Load would start reading at the end
				// and see no data.
				seek.Seek(0, System.IO.SeekOrigin.Begin);
				using(ManagedIStream stream = new ManagedIStream(seek))
				{
					_msg.Load(stream);
				}
				m_MsgStream.Close();
				m_MsgStream	= null;
			}
		}

		/// <summary>
		/// Closing the pending temp file here also deletes it, since it was opened with
		/// DeleteOnClose.
		/// </summary>
		public void Dispose()
		{
			if (Marshal.IsComObject(_msg)) Marshal.ReleaseComObject(_msg);
			if (m_MsgStream != null)
			{
				m_MsgStream.Close();
				// Will remove temp file.
			}
		}
	}
	#endregion

	#region MessagingSubsystem - This class publish all Message methods to the world outside.
	/// <summary>
	/// Exposes Message and Attachment operations by integer ID; being MarshalByRefObject, it can be
	/// used across application domain boundaries by reference.
	/// </summary>
	public class MessagingSubsystem : System.MarshalByRefObject , IAttManage
	{
		protected int _iInstanceID;
		protected NotificationServices _host;
		/// <summary>
		/// The writer lock guards inserts and removals in the table; the other calls take the
		/// reader lock, so several of them can run at once, on the same ID as well.
		/// </summary>
		protected System.Threading.ReaderWriterLock _lock = new System.Threading.ReaderWriterLock();
		/// <summary>
		/// Maps each ID to either a Message or an Attachment; both kinds share the same key space.
		/// </summary>
		private System.Collections.Hashtable _msgInstances = new System.Collections.Hashtable();

		internal MessagingSubsystem(NotificationServices host)
		{
			_host = host;
		}

		public int CreateMessage()
		{
			int req  = 0;
			try
			{
				_lock.AcquireWriterLock(Timeout.Infinite);
				// The counter wraps to 0 at Int32.MaxValue, so the ID after 2147483647 is 1; IDs
				// are never 0.
				if (_iInstanceID >= Int32.MaxValue)
				{
					_iInstanceID = 0;
				}
				req = ++_iInstanceID;

				Message msg = new Message(_host);
				_msgInstances[req] = msg;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
			return req;

		}

		public void FreeInstance(int iInstance)
		{
			try
			{
				_lock.AcquireWriterLock(Timeout.Infinite);
				// The as cast yields null for an Attachment ID, so such an entry is removed from
				// the table without Dispose being called.
				Message msg = _msgInstances[iInstance] as Message;
				_msgInstances.Remove(iInstance);
				if (msg != null)
				{
					msg.Dispose();
				}
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// A direct cast is used, so an unknown ID gives null and a NullReferenceException, and an
		/// Attachment ID an InvalidCastException; the same holds for every lookup below.
		/// </summary>
		public void Submit(int iInstance, MessageEnvelope env)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg.Submit(env);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public string GetHeader(int iInstance, string sHeader)
		{
			String sRes = String.Empty;
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				sRes = msg[sHeader];
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
			return sRes;
		}

		public void SetHeader(int iInstance, string sHeader, string sValue)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg[sHeader] = sValue;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public string GetHtmlBody(int iInstance)
		{
			String sRes = String.Empty;
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				sRes = msg.HTMLBody;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
			return sRes;
		}

		public string GetTextBody(int iInstance)
		{
			String sRes = String.Empty;
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				sRes = msg.TextBody;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
			return sRes;
		}

		public void SetHtmlBody(int iInstance, string sBody)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg.HTMLBody = sBody;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public void SetTextBody(int iInstance, string sBody)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg.TextBody = sBody;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

        /// <summary>
        /// Takes the writer lock because it both draws a new ID and inserts into the table; the
        /// returned ID refers to the Attachment, not the parent message.
        /// </summary>
        public int AddAttachment(int iInstance, String sContentType, String sFileName)
		{
			int req  = 0;
			try
			{
				_lock.AcquireWriterLock(Timeout.Infinite);
				if (_iInstanceID >= Int32.MaxValue)
				{
					_iInstanceID = 0;
				}
				req = ++_iInstanceID;
				Message msg = (Message)_msgInstances[iInstance];
				// The Attachment is built on the parent's native MIME message, so it is tied to
				// that message's content.
				Attachment att = new Attachment(msg._msg, sContentType, sFileName);
				_msgInstances[req] = att;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
			return req;
		}

		public string GetAttHeader(int iInstance, string sHeader)
		{
			String sRes = String.Empty;
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Attachment att = (Attachment)_msgInstances[iInstance];
				sRes = att[sHeader];
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
			return sRes;
		}

		public void SetAttHeader(int iInstance, string sHeader, string sValue)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Attachment att = (Attachment)_msgInstances[iInstance];
				att[sHeader] = sValue;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public void AddProperty(int iInstance, string propertyName, string propertyValue)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg.AddProperty(propertyName, propertyValue);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public void Flush(int iInstance)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg.Flush();
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Defaults to line mode, so CRLF is appended when missing.
		/// </summary>
		public void Write(int iInstance, string sData)
		{
			Write(iInstance, sData, true);
		}

		public void Write(int iInstance, string sData, bool bLine)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg.Write(sData, bLine);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public void Write(int iInstance, byte[] byData)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Message msg = (Message)_msgInstances[iInstance];
				msg.Write(byData);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

	}
	#endregion

	#region MessageObject
	/// <summary>
	/// Each instance creates its own NotificationServices host and one message ID in that host's
	/// subsystem; Dispose frees the ID and its native message.
	/// </summary>
	public class MessageObject : IDisposable
	{
		protected int _iInstance;
		MessagingSubsystem _msgSubsystem;

		public MessageObject()
		{
			NotificationServices host	= new NotificationServices();
			_msgSubsystem	= host.GetMessaging();
			// A host that returns no messaging subsystem is initialised with an empty argument and
			// asked again.
			if (_msgSubsystem == null)
			{
				host.Init("");
				_msgSubsystem	= host.GetMessaging();
			}
			_iInstance		= _msgSubsystem.CreateMessage();
		}

		public string HTMLBody
		{
			get { return _msgSubsystem.GetHtmlBody(_iInstance); }
			set { _msgSubsystem.SetHtmlBody(_iInstance, value); }
		}

		public string TextBody
		{
			get { return _msgSubsystem.GetTextBody(_iInstance); }
			set { _msgSubsystem.SetTextBody(_iInstance, value); }
		}

		public string this[string sHeader]
		{
			get { return _msgSubsystem.GetHeader(_iInstance, sHeader); }
			set { _msgSubsystem.SetHeader(_iInstance, sHeader, value); }
		}

		public void Submit(MessageEnvelope env)
		{
			_msgSubsystem.Submit(_iInstance, env);
		}

		public void Write(string sData, bool bLine)
		{
			_msgSubsystem.Write(_iInstance, sData, bLine);
		}

		public void Write(byte[] byData)
		{
			_msgSubsystem.Write(_iInstance, byData);
		}

        public void AddProperty(string propertyName, string propertyValue)
        {
            _msgSubsystem.AddProperty(_iInstance, propertyName, propertyValue);
        }

        public void Flush()
        {
            _msgSubsystem.Flush(_iInstance);
        }

		/// <summary>
		/// Passes the subsystem and this message's ID so the attachment is created through the same
		/// table and lock.
		/// </summary>
		public AttachmentObject AddAttachment(string sContentType, string sFileName)
		{
			return new AttachmentObject(_msgSubsystem, _iInstance, sContentType, sFileName);
		}

		public void Dispose()
		{
			_msgSubsystem.FreeInstance(_iInstance);
		}
	}
	#endregion

	#region MessageEnvelope
	/// <summary>
	/// Marked serializable so it can be passed by value, unlike MessagingSubsystem, which crosses
	/// boundaries by reference.
	/// </summary>
	[Serializable]
	public class MessageEnvelope
	{
		protected string m_sSender		= "";
		/// <summary>
		/// Initial capacity is 5; the list grows as needed.
		/// </summary>
		protected System.Collections.ArrayList m_Recipients = new System.Collections.ArrayList(5);

		public MessageEnvelope()
		{
		}

		public string Sender
		{
			get { return m_sSender; }
			set	{ m_sSender = value; }
		}

		/// <summary>
		/// Returns a new array on each read, so changing it leaves the envelope unchanged.
		/// </summary>
		public string[] Recipients
		{
			get { 
				return (string[])m_Recipients.ToArray(typeof(String));
			}
		}

		public void AddRecipient(string sRecipient)
		{
			m_Recipients.Add(sRecipient);
		}

		public void ClearRecipients()
		{
			m_Recipients.Clear();
		}

		/// <summary>
		/// Removes only the first entry equal to the given string, and does nothing when there is
		/// none.
		/// </summary>
		public void RemoveRecipient(string sRecipient)
		{
			m_Recipients.Remove(sRecipient);
		}

		/// <summary>
		/// Throws ArgumentOutOfRangeException when the index is outside the current list.
		/// </summary>
		public void RemoveRecipient(int iIndex)
		{
			m_Recipients.RemoveAt(iIndex);
		}
	}
	#endregion
}
