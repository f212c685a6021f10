/*
 * Builds a MIME notification email from a template folder and hands it to the host's pickup
 * submitter. The constructor checks that the URL starts with the localized prefix and maps the
 * rest to a folder under the host's template path. It then loads subject.txt, text.txt and
 * html.txt into builders when they exist, and creates an empty multipart/related message. Callers
 * fill the placeholders either by plain tag replacement from a Hashtable or by running each
 * template as an XSLT stylesheet over an XmlDocument, and then call Submit. Submit adds text and
 * HTML alternatives, images the HTML refers to, and files from the Attachments folder, saves the
 * message to a temp file and submits it.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Text;
using System.Xml.Xsl;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;

using LANDETRO.MimeCOM;
using MailEssentials.Utilities.NativeWrappers;
using MailEssentials.Utilities.NativeWrappers.Mime;
using System.Configuration;
using LANDETRO.Common.Win.Localization;

namespace MEC.NotificationServices
{
	// Notification generator

	internal class Notification
	{
		/// <summary>
		/// Chunk size of 64 KiB, used to copy attachment and image files into MIME streams and as
		/// the temp file's buffer size.
		/// </summary>
		private const int BUFFER_SIZE = 0x10000;

		/// <summary>
		/// Trace category for every message this class writes.
		/// </summary>
		private const string _cat = "NotificationServices";

		/// <summary>
		/// Created in the constructor from the host's MIME context; Submit saves it.
		/// </summary>
		internal IMimeMessage _msg;							// notification message
		public string sTemplateID;							// template ID
		string m_sTemplatePath;						// path to template files
		/// <summary>
		/// Null when subject.txt is absent; every later step skips a null builder.
		/// </summary>
		public StringBuilder m_sSubject;							// subject[path/subject.txt]
		/// <summary>
		/// Set only by ResolveTemplates(Hashtable), as a copy taken before [HOSTNAME] is replaced
		/// in the main subject.
		/// </summary>
		public StringBuilder m_sEventSubject;				// subject without the hostname macro
		public StringBuilder m_sTextBody;							// text body[path/text.txt]
		/// <summary>
		/// Null when html.txt is absent.
		/// </summary>
		StringBuilder m_sHtmlBody;							// Html body[path/html.txt]
		
		/// <summary>
		/// Supplies TemplatesPath, the MIME context and the pickup submitter.
		/// </summary>
		NotificationServices m_Host;						// object who created this instance

		/// <summary>
		/// Set only through AddProperty; Submit passes it on only when it is not empty.
		/// </summary>
		private string ALK;

        /// <summary>
        /// Computed once, when the class is first used; every constructor call requires the URL to
        /// start with it.
        /// </summary>
        internal static string scUrlPrefix = LocalizationProvider.GetLocalizedTemplateName("MEComplete").ToString();


		//provide notification management
        internal Notification(string sUrl, NotificationServices host)
        {			
            sTemplateID = string.Empty;
            ALK = string.Empty;

            Trace.WriteLine(string.Format("Notification: creating notification[{0} / {1}]...", sUrl, scUrlPrefix), _cat);

			m_Host = host;
			// notification url
			if(sUrl.StartsWith(scUrlPrefix))	// should start with the template url prefix
			{								
                // See if this template is customized.
                sTemplateID = sUrl.Substring(scUrlPrefix.Length);
		        Trace.WriteLine (string.Format ("Notification: initializing notification[{0}]...", sTemplateID), _cat);

				// 
				// See if this template exists
				//
				sUrl = m_Host.TemplatesPath; 

				// Example: with TemplatesPath C:\T and template ID Alert, the folder is
				// C:\T\Alert, and it must exist.
				sUrl = Path.Combine(sUrl, sTemplateID);
				if (Directory.Exists (sUrl))
				{
					m_sTemplatePath = sUrl;
		            Trace.WriteLine (string.Format ("Notification: template path [{0}]", m_sTemplatePath), _cat);
				}
				else
				{
		            Trace.WriteLine (string.Format("ERROR: Notification: notification template[{0}] does not exist", sUrl), _cat);
                    // A missing folder fails the constructor, so no Notification exists without a
                    // template path.
                    throw new ApplicationException(string.Format("Template [{0}] was not found", sUrl));
				}
			}
			else
			{
				// invalid url
                Trace.WriteLine (string.Format("ERROR: Notification: invalid notification template url[{0}]",sUrl), _cat);
                // URLs without the prefix are rejected before any file is read.
                throw new ApplicationException(string.Format("Invalid template url [{0}]",sUrl));
            }			
			// copy body into string buffers
			string sFile;

			// subject
			sFile = m_sTemplatePath+"/subject.txt";
			// Each of the three files is optional. If all three are missing, Submit sends nothing.
			if (File.Exists (sFile))
			{
				// The capacity is only an initial size; the builder grows to fit the file.
				m_sSubject = new StringBuilder (2048);
                using (StreamReader reader = new StreamReader(sFile))
                {
                    m_sSubject.Append(reader.ReadToEnd());
                }
			}

			// text body
			sFile = m_sTemplatePath+"/text.txt";
			if ( File.Exists (sFile) )
			{
				m_sTextBody = new StringBuilder (2048);
                using (StreamReader reader = new StreamReader(sFile))
                {
                    m_sTextBody.Append(reader.ReadToEnd ());
                }
			}

			// html body
			sFile = m_sTemplatePath+"/html.txt";
			if ( File.Exists (sFile) )
			{
				m_sHtmlBody = new StringBuilder (4096);
                using (StreamReader reader = new StreamReader(sFile))
                {
                    m_sHtmlBody.Append(reader.ReadToEnd ());
                }
			}

			// create  notification message
			_msg = MimeFactory.CreateMimeMessage (m_Host._mimeCtx);
			// The message is marked as MIME formatted before any part or header is added.
			_msg.MimeFormatted = true;

			// set message content type
			IMimeEntity entity = (IMimeEntity) _msg;
			// Submit finds this part by its content type and nests the text/HTML alternatives and
			// the images under it.
			entity.SetHeader("Content-Type", "multipart/related");
			Trace.WriteLine ("Notication: notification created", _cat);
        }

		#region Static attachments
        
		// Appends static attachments from own Attachments folder
		void AppendAttachments(IMimeMessage msg)
		{
			// Any failure to enumerate the folder is traced and swallowed, so attachments never
			// stop a send.
			try
			{
                // path to attachment folder
				String sFilesPath = Path.Combine(m_sTemplatePath, "Attachments");
				
				// checl if file folder exists
				if (!Directory.Exists(sFilesPath))
					return;
				// ok, collect files
				DirectoryInfo dir = new DirectoryInfo(sFilesPath);		// file storage
				// Only files directly in the folder are taken, not subfolders.
				FileInfo[] files = dir.GetFiles();						// get files in this folder
				// Each file becomes an octet-stream part whose file name is also its Content-ID
				// and Content-Location, so the HTML can refer to it as cid:name.
				foreach(FileInfo file in files)
				{
					// Starts as null so the finally block releases only a stream that was actually
					// obtained.
					IStream iStm = null;
					try
					{
						// create and get attachment data stream
						IMimeEntity imeAtt = msg.AddAttachment("application/octet-stream",file.Name,false);
						imeAtt.SetHeader("Content-ID",file.Name);
						imeAtt.SetHeader("Content-Location",file.Name);
						imeAtt.SetHeader("Content-Transfer-Encoding","base64");
						// Raw file bytes are written to this stream; the base64 header set above
						// tells the MIME layer how to encode them.
						iStm = (IStream)imeAtt.GetData();


						// copy data from file to attachment data stream
						byte[] buf = new byte[BUFFER_SIZE];
						using ( FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read) )
						{
							while (true)
							{
								// Example: a 150,000-byte file is read as 65,536, 65,536 and
								// 18,928 bytes, and then a read of 0 ends the loop.
								int iRead = fs.Read(buf,0,BUFFER_SIZE);
								if (iRead == 0)
									break;
								// Only iRead bytes are written, so the short last chunk carries no
								// stale buffer data; the null pointer skips the written-count
								// report.
								iStm.Write(buf,iRead,IntPtr.Zero);
							}
							// Committed once, after all chunks are written.
							iStm.Commit(0);
						}
					}
					catch(Exception data)
					{
						// A failure on one file is traced and the loop goes on to the next file.
						Trace.WriteLine (String.Format("ERROR: AppendAttachments: failed to add attachment[{0}], err[{1}]",file.FullName,data),_cat);
					}
					finally
					{
						// The COM wrapper is released whether or not the copy succeeded.
						if (iStm != null)
							if (System.Runtime.InteropServices.Marshal.IsComObject(iStm)) System.Runtime.InteropServices.Marshal.ReleaseComObject(iStm);
					}
				}	
			}
			catch(Exception data)
			{
				Trace.WriteLine (String.Format("ERROR: AppendAttachments: failed to enumerate static attachments[{0}]",data),_cat);
			}
		}
		#endregion
        /// <summary>
        /// Each key is upper-cased and every occurrence of it in the loaded templates is replaced
        /// by the value's text. Example: key "user" with value "Ann" turns every "USER" into "Ann".
        /// Hashtable order is not defined, so templates should not rely on one tag being replaced
        /// before another.
        /// </summary>
        internal void ResolveTemplates(Hashtable dicTagValues)
        {
            foreach (DictionaryEntry entry in dicTagValues)
            {
                if (m_sSubject != null)
                    m_sSubject.Replace(entry.Key.ToString().ToUpper(), entry.Value.ToString());
                if (m_sTextBody != null)
                    m_sTextBody.Replace(entry.Key.ToString().ToUpper(), entry.Value.ToString());
                if (m_sHtmlBody != null)
                    m_sHtmlBody.Replace(entry.Key.ToString().ToUpper(), entry.Value.ToString());
            }
            // Example: with machine name SRV1, the subject "[[HOSTNAME]] Alert" gives the event
            // subject " Alert" and the main subject "[SRV1] Alert", because "[[HOSTNAME]]"
            // contains "[HOSTNAME]".
            if (m_sSubject != null)
            {
                m_sEventSubject = new StringBuilder(m_sSubject.ToString());
                m_sEventSubject.Replace("[[HOSTNAME]]", string.Empty);
                m_sSubject.Replace("[HOSTNAME]", Environment.MachineName);
            }
        }

        /// <summary>
        /// Appends a hostname element as the last child of the root, so the document must have a
        /// root element. Each call adds another element.
        /// </summary>
        internal void AddHostname(XmlDocument xmlData)
        {
            XmlElement elHostname = xmlData.CreateElement("hostname");
            elHostname.InnerText = Environment.MachineName;
            xmlData.DocumentElement.AppendChild(elHostname);
        }

        /// <summary>
        /// Each template's text is itself an XSLT stylesheet: it is compiled, run over xmlData, and
        /// its output replaces the template's text. One transform object is reused, and each Load
        /// replaces the stylesheet loaded before it.
        /// </summary>
        internal void ResolveTemplates(XmlDocument xmlData)
        {
            XslCompiledTransform xsl = new XslCompiledTransform();

            if (m_sSubject != null)
            {
                using (StringWriter sw = new StringWriter())
                {
                    using (StringReader stringReader = new StringReader(m_sSubject.ToString()))
                    {
                        // With no resolver on the reader, external references in the template are
                        // not fetched while it is parsed.
                        using (XmlReader xmlReader = new XmlTextReader(stringReader) { XmlResolver = null })
                        {
                            // Null settings fall back to the default XSLT settings, and with no
                            // resolver, xsl:include and xsl:import cannot be loaded.
                            xsl.Load(xmlReader, null, null);

                            // The hostname element is added only on the subject pass, and only
                            // when a subject exists; the text and HTML transforms that follow then
                            // see it too.
                            AddHostname(xmlData);
                            xsl.Transform(xmlData, null, sw);
                            // Clearing and appending keeps the same builder object rather than
                            // replacing the field.
                            m_sSubject.Remove(0, m_sSubject.Length);
                            m_sSubject.Append(sw.ToString());
                        }
                    }
                }
            }
            if (m_sTextBody != null)
            {
                using (StringWriter sw = new StringWriter())
                {
                    using (StringReader stringReader = new StringReader(m_sTextBody.ToString()))
                    {
                        using (XmlReader xmlReader = new XmlTextReader(stringReader) { XmlResolver = null })
                        {
                            xsl.Load(xmlReader, null, null);
                            xsl.Transform(xmlData, null, sw);
                            m_sTextBody.Remove(0, m_sTextBody.Length);
                            m_sTextBody.Append(sw.ToString());
                        }
                    }
                }
            }
            if (m_sHtmlBody != null)
            {
                using (StringWriter sw = new StringWriter())
                {
                    using (StringReader stringReader = new StringReader(m_sHtmlBody.ToString()))
                    {
                        using (XmlReader xmlReader = new XmlTextReader(stringReader) { XmlResolver = null })
                        {
                            xsl.Load(xmlReader, null, null);
                            xsl.Transform(xmlData, null, sw);
                            m_sHtmlBody.Remove(0, m_sHtmlBody.Length);
                            m_sHtmlBody.Append(sw.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The getter returns the value of the first header field returned for the name, or an
        /// empty string when that field is null. The setter passes straight to SetHeader.
        /// </summary>
        internal string this[string header]
		{
			get
			{
                IHeaderField hf = ((IMimeEntity) _msg).GetHeader(header)[0];
				if (hf != null)
				{
					return hf.Value;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
                ((IMimeEntity) _msg).SetHeader(header, value);
			}
		}

        /// <summary>
        /// This is used to add a custom property to this notification.
        /// Currently only the property "ALK" is supported.
        /// </summary>
        /// <param name="propertyName">The name of the property to set.</param>
        /// <param name="propertyValue">The value of the property to set.</param>
        internal void AddProperty(string propertyName, string propertyValue)
        {
            // The name must match exactly and is case-sensitive; any other name is ignored.
            if (propertyName == "ALK")
            {
                ALK = propertyValue;
            }
        }

        /// <summary>
        /// Creates a file with a GUID name in the configured TempPath. DeleteOnClose removes it
        /// when the stream closes, and FileShare.None keeps others from opening it meanwhile.
        /// </summary>
        private static Stream CreateTempFile()
        {
            string sFilename = Path.Combine(Path.GetFullPath(ConfigurationManager.AppSettings["TempPath"]), Guid.NewGuid().ToString());
            FileStream m_OutputStream = new FileStream(sFilename, FileMode.Create,
                FileAccess.ReadWrite, FileShare.None, BUFFER_SIZE, FileOptions.DeleteOnClose);
            return m_OutputStream;
        }

        /// <summary>
        /// Call only after a ResolveTemplates overload has filled the templates. The message is
        /// built in place, so each instance is meant to be submitted once.
        /// </summary>
        internal void Submit(MessageEnvelope envelope)
        {
            Trace.WriteLine("Notification::Submit: >>", _cat);
            BodyExtractor be = new BodyExtractor(_msg);
            // This relies on the constructor having made the root multipart/related. The
            // alternative part sits under it, and images are added beside it later.
            IMimeEntity mixed = be.FindPart("multipart/related");
            IMimeEntity alternative = mixed.AddBodyPart("multipart/alternative");

            // Set message header
            IMimeEntity entity = (IMimeEntity)_msg;
            // Add header
            bool bAdded = false;
            // A subject alone sets bAdded, so a template with only subject.txt is still sent.
            if (m_sSubject != null)
            {
                entity.SetHeader("Subject", m_sSubject.ToString());
                Trace.WriteLine(string.Format("Notification::Submit: subject[{0}]",m_sSubject.ToString()), _cat);
                bAdded = true;
            }
            if (m_sTextBody != null)
            {
                // The body is written as UTF-8 bytes, which matches the charset declared in the
                // content type.
                IMimeEntity text = alternative.AddBodyPart("text/plain; charset=\"utf-8\"");
                text.SetHeader("Content-Transfer-Encoding", "quoted-printable");
                IStream istm = (IStream)text.GetData();
                byte[] ToBytes = Encoding.UTF8.GetBytes(m_sTextBody.ToString());
                istm.Write(ToBytes, ToBytes.Length, IntPtr.Zero);
                istm.Commit(0);
                if (System.Runtime.InteropServices.Marshal.IsComObject(istm)) System.Runtime.InteropServices.Marshal.ReleaseComObject(istm);
                bAdded = true;
            }
            if (m_sHtmlBody != null)
            {
                IMimeEntity html = alternative.AddBodyPart("text/html; charset=\"utf-8\"");
                html.SetHeader("Content-Transfer-Encoding", "quoted-printable");
                IStream istm = (IStream)html.GetData();
                byte[] ToBytes = Encoding.UTF8.GetBytes(m_sHtmlBody.ToString());
                istm.Write(ToBytes,ToBytes.Length, IntPtr.Zero);
                istm.Commit(0);
                if (System.Runtime.InteropServices.Marshal.IsComObject(istm)) System.Runtime.InteropServices.Marshal.ReleaseComObject(istm);
                bAdded = true;
            }
            // If no template file was loaded, nothing is saved or submitted.
            if (bAdded == true)
            {
                // add images
                Trace.WriteLine("Notification::Submit: adding images...", _cat);
                // Images go into the related part, while static attachments are added to the
                // message itself.
                AppendImgs(mixed);

                // add static attachments
                Trace.WriteLine("Notification::Submit: adding static attachments...", _cat);
                AppendAttachments(_msg);

                // set sender for a message
                Trace.WriteLine(string.Format("Notification::Submit: sender[{0}]",envelope.Sender), _cat);
                entity.SetHeader("From", envelope.Sender);
                
                // save message to pickup directory.
                string receivers = string.Join(";", envelope.Recipients);

                // The To header joins recipients with ";", while the submitter's receivers list
                // below uses ", ".
                entity.SetHeader("To", receivers);

                // Create pickup dictionary to submit the message (using IMimePump and PickupSubmitter)
                PickupSMLib.IPropertyBag bagSubmit = null;
                // Property bag of options for this single submission.
                PickupSMLib.Utility.CreatePropertyHolder(out bagSubmit);

                // get version of product
                object objNeedRet = null;
                // The host submitter's platform value chooses which set of pickup options is
                // written below.
                m_Host.pickupSM.GetProp("http://schemas.landetro.com/selranix/psm/platform/modexch",ref objNeedRet);

                // configure what do we want to do with a formed message
                object vFalse = 0;
                // Flags are boxed 0 and 1 because Write takes its value as a ref object.
                object vTrue = 1;

                // Values of 3 or more take this branch, and anything lower takes the other one.
                if ((int)objNeedRet >= 3)	// ExchSrv2003
                {
                    bagSubmit.Write("http://schemas.landetro.com/selranix/psm/operations/replaypickupdir",ref vFalse);
                    bagSubmit.Write("http://schemas.landetro.com/selranix/psm/operations/simplepickupdir",ref vTrue);
                    
                    // do we need SMTP sink to make a ticket (we did it in IMimePump explicitly by IMimeMessage::MakeTicket)
                    bagSubmit.Write("http://schemas.landetro.com/selranix/psm/operations/add-ticket",ref vFalse);
                }
                else	// Exch2000
                {
                    bagSubmit.Write("http://schemas.landetro.com/selranix/psm/operations/simplepickupdir",ref vFalse);
                    bagSubmit.Write("http://schemas.landetro.com/selranix/psm/operations/add-dotstuffing",ref vTrue);
                }
                // The stream type is written as 0 in both branches.
                bagSubmit.Write("http://schemas.landetro.com/selranix/psm/streams/streamtype",ref vFalse);

                StringBuilder sbReceivers = new StringBuilder();
                foreach (string recipient in envelope.Recipients)
                {
                    sbReceivers.AppendFormat("{0}, ", recipient);
                }
                // Example: recipients a@x and b@y build "a@x, b@y, ", which is trimmed to "a@x,
                // b@y". TrimEnd removes every trailing comma and space.
                object receivers1 = sbReceivers.ToString().TrimEnd(new char[] { ',', ' ' });
                object sender = envelope.Sender;

                bagSubmit.Write("http://schemas.landetro.com/selranix/psm/recipients/receivers",ref receivers1);
                bagSubmit.Write("http://schemas.landetro.com/selranix/psm/recipients/sender",ref sender);

                // Written only when AddProperty has set a value.
                if (!string.IsNullOrEmpty(ALK))
                {
                    object alk = ALK;
                    bagSubmit.Write("http://schemas.landetro.com/selranix/psm/operations/use-alk", ref alk);
                }

                // Serialize IMimeMessage object into a file
                // It must be saved before submitting message to a pickup dir to avoid 
                // premature deletion of the file.

                Stream stmMsg = CreateTempFile();
                try
                {
                    // Wraps the managed file stream as a COM IStream so the MIME message can save
                    // into it.
                    ManagedIStream iStream = new ManagedIStream(stmMsg);
                    _msg.Save(iStream, false);
                    // Rewinds the stream so the submitter reads the message from its first byte.
                    stmMsg.Seek(0, SeekOrigin.Begin);
                    Trace.WriteLine("Submit PicksupSM", _cat);
                    m_Host.pickupSM.SubmitPickupStreamEx(bagSubmit, iStream);
                    // Closing triggers DeleteOnClose. The Dispose in finally still removes the
                    // file if Save or submission throws.
                    stmMsg.Close();
                }
                finally
                {
                    stmMsg.Dispose();
                }

                // release objects
                if (System.Runtime.InteropServices.Marshal.IsComObject(bagSubmit)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(bagSubmit);
            }
            else 
            {
                // Reached when subject, text and HTML were all absent.
                Trace.WriteLine (String.Format ("Notification::Submit: notification template is empty, nothing to send"),_cat);
            }
            Trace.WriteLine("Notification::Submit: <<", _cat);
        }
		#region Specific attachments

        // Append images into multipart/related section of a mime message
		void AppendImgs(IMimeEntity related)
		{
            // Any failure listing or scanning is traced and swallowed, so images never stop a
            // send.
            try
            {
                // Images are looked up only in the template's img subfolder; without that folder,
                // nothing is embedded.
                string sImgPath = Path.Combine(m_sTemplatePath, "img");
                if (!Directory.Exists (sImgPath))
                {
                    return;
                }

                // Records image names already embedded, so an image referenced several times is
                // added once.
                Hashtable HTMLImgList = new Hashtable();

                string strHTML;
                // Only the first 90,000 characters of the HTML are scanned for image references.
                if (m_sHtmlBody.Length > 90000)
                {
                    strHTML = m_sHtmlBody.ToString(0, 90000);

                }
                else
                {
                    strHTML = m_sHtmlBody.ToString();
                }
                // Group 1 holds the quoted src value.
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("<.* src=\"(.*?)\".*>",System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                for (System.Text.RegularExpressions.Match m = re.Match(strHTML); m.Success; m = m.NextMatch())
                {
                    string sImg = m.Groups[1].Value;
                    // Example: src="cid:logo.png" becomes logo.png, which is looked up as
                    // img\logo.png.
                    if (sImg.StartsWith("cid:"))
                    {
                        sImg = sImg.Substring(4);
                    }
                        
                    string imgFileName = Path.Combine(sImgPath, sImg);
                    // References without a file of that name in the img folder are skipped.
                    if (File.Exists(imgFileName))
                    {

                        if (HTMLImgList[sImg] == null)
                        {
                            IStream istmImage = null;
                            try
                            {
                                // validate image type by extension
                                //
                                string sType = Path.GetExtension(sImg);
                                // Example: logo.png gives ".png" and then "png", so the content
                                // type is image/png.
                                if (sType.StartsWith("."))
                                    sType = sType.Substring(1);

                                // create a sub entity in a mime message
                                IMimeEntity image = related.AddBodyPart("image/" + sType);

                                // The Content-ID is the name without cid:, which matches what the
                                // HTML refers to.
                                image.SetHeader("Content-ID", sImg);

                                // and base64 encode it
                                image.SetHeader("Content-Transfer-Encoding", "base64");

                                // copy image into message
                                istmImage = (IStream)image.GetData();

                                // Same chunked copy as for attachments: read until a read returns
                                // 0, then commit.
                                byte[] buf = new byte[BUFFER_SIZE];
                                using (FileStream fs = new FileStream(imgFileName, FileMode.Open, FileAccess.Read))
                                {
                                    while (true)
                                    {
                                        int iRead = fs.Read(buf, 0, BUFFER_SIZE);
                                        if (iRead == 0)
                                            break;
                                        istmImage.Write(buf, iRead, IntPtr.Zero);
                                    }
                                    istmImage.Commit(0);
                                }
                                // Marked only after the copy succeeds; after a failure the name
                                // stays unmarked, so a later reference to it tries again.
                                HTMLImgList[sImg] = true;
                            }
                            catch (System.Exception err)
                            {
                                // A failure on one image is traced and the scan goes on to the
                                // next match.
                                Trace.WriteLine(string.Format("ERROR: AppendImg: failed to add image[{0}], err[{1}]", imgFileName, err), _cat);
                            }
                            finally
                            {
                                if (istmImage != null)
                                    if (System.Runtime.InteropServices.Marshal.IsComObject(istmImage)) System.Runtime.InteropServices.Marshal.ReleaseComObject(istmImage);
                            }
                        }
                        
                    }
                }
            }
            catch (System.Exception err)
            {
                Trace.WriteLine(string.Format("ERROR: AppendImg: failed to enumerate images[{0}]", err), _cat);
            }
           
		}
		#endregion
    }
}
