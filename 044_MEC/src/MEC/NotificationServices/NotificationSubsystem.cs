/*
 * Keeps a registry of live notifications and their attachments behind integer handles, so callers
 * such as NotificationObject and attachment wrappers hold only an ID and route every operation
 * through here. CreateNotification and AddAttachment draw IDs from one counter and store both
 * kinds of object in one Hashtable. A ReaderWriterLock guards the table: the writer lock is taken
 * only to add or remove entries, and the reader lock for everything that looks an entry up. Submit
 * sends the message and may also write a Windows event-log entry, depending on a host
 * configuration matched by template ID. An ID stays usable until FreeInstance removes it.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using MailEssentials.Utilities.NativeWrappers;

namespace MEC.NotificationServices
{
    /// <summary>
    /// Derives from MarshalByRefObject, so callers in another application domain get a proxy and
    /// every call runs against this one registry.
    /// </summary>
    public class NotificationSubsystem : MarshalByRefObject, IAttManage
    {
		/// <summary>
		/// Last ID handed out, shared by notifications and attachments: a notification and an
		/// attachment created in turn get consecutive IDs, e.g. 5 then 6.
		/// </summary>
		protected int		 _iInstanceID = 0;
		private NotificationServices _host;

		/// <summary>
		/// Guards _ntfInstances and _iInstanceID; every method waits with Timeout.Infinite, so a
		/// call blocks until the lock is free rather than failing.
		/// </summary>
		protected System.Threading.ReaderWriterLock _lock = new System.Threading.ReaderWriterLock();
		/// <summary>
		/// Maps boxed int IDs to either a Notification or an Attachment. Each lookup casts to the
		/// type it expects, so an ID of the other kind throws InvalidCastException, and an unknown
		/// ID yields null, which throws NullReferenceException on first use.
		/// </summary>
		private Hashtable _ntfInstances = new Hashtable();
		protected string _cat = "Notification Services";

		#region CreateNotification
		/// <summary>
		/// Internal, so only the NotificationServices host in this assembly creates the subsystem;
		/// the host is passed on to every Notification and supplies the event-log configurations
		/// used by Submit.
		/// </summary>
		internal  NotificationSubsystem(NotificationServices host)
		{
			this._host = host;
		}

		public int CreateNotification(string sUrl)
		{
			int iReturn = 0;

			try
			{
                System.Diagnostics.Trace.WriteLine("CreateNotification: >>", _cat);
				_lock.AcquireWriterLock(Timeout.Infinite);

				// Wraps before the increment can overflow: at 2147483646 the counter resets to 0,
				// so the next ID is 1 and notification IDs stay between 1 and int.MaxValue - 1.
				if(_iInstanceID >= int.MaxValue-1)
				{
					_iInstanceID = 0;
				}
                
				iReturn = ++_iInstanceID;
				
                Notification notification;
				notification = new Notification(sUrl, this._host);
				_ntfInstances[iReturn] = notification;
                System.Diagnostics.Trace.WriteLine("CreateNotification: <<", _cat);
				
			}
			catch(Exception e)
			{
			    System.Diagnostics.Trace.WriteLine(string.Format("ERROR EXCEPTION: {0}", e.ToString()), _cat);
				// Rethrows after tracing so the caller sees the original exception, while the
				// finally still releases the writer lock.
				throw;
			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
			return iReturn;
		}

		public void ResolveTemplates(int iInstance,Hashtable dicTagValues)
		{ 
			try
			{
                System.Diagnostics.Trace.WriteLine("ResolveTemplates: hashtable>>", _cat);
				_lock.AcquireReaderLock(Timeout.Infinite);
				Notification notification = (Notification)_ntfInstances[iInstance];
				notification.ResolveTemplates(dicTagValues);
				System.Diagnostics.Trace.WriteLine("ResolveTemplates: hashtable<<", _cat);

			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public void ResolveTemplates(int iInstance,string sXmlData)
		{
			try
			{
                System.Diagnostics.Trace.WriteLine("ResolveTemplates: xml>>", _cat);
				_lock.AcquireReaderLock(Timeout.Infinite);
				Notification notification = (Notification)_ntfInstances[iInstance];
				System.Xml.XmlDocument xmlData = new System.Xml.XmlDocument();
				// LoadXml throws XmlException on malformed input; the reader lock is still
				// released by the finally.
				xmlData.LoadXml(sXmlData);
				notification.ResolveTemplates(xmlData);
                System.Diagnostics.Trace.WriteLine("ResolveTemplates: xml<<", _cat);

			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}
		#endregion

		#region Get/Set Header
		public string GetHeader(int iInstance,string sHeader)
		{
			string returnValue = string.Empty;
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Notification notification = (Notification)_ntfInstances[iInstance];
				returnValue = notification[sHeader];
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}

			return returnValue;
		}

		public void SetHeader(int iInstance,string sHeader,string sValue)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Notification notification = (Notification)_ntfInstances[iInstance];
				notification[sHeader] = sValue;
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}
		#endregion 

        /// <summary>
        /// Add Property
        /// </summary>
        public void AddProperty(int iInstance, string propertyName, string propertyValue)
        {
            try
            {
                _lock.AcquireReaderLock(Timeout.Infinite);
                Notification notification = (Notification)_ntfInstances[iInstance];
                notification.AddProperty(propertyName, propertyValue);
            }
            finally
            {
                _lock.ReleaseReaderLock();
            }
        }

        #region Submit
        public void Submit(int iInstance,MessageEnvelope envelope)
		{
			try
			{
                System.Diagnostics.Trace.WriteLine("Submit: >>", _cat);
                MEC.Configuration.Base.EventLogConfig templateConfig = null;

                string subject = String.Empty;
                string text = String.Empty;
                string templateId = String.Empty;
                

				_lock.AcquireReaderLock(Timeout.Infinite);
				Notification notification = (Notification)_ntfInstances[iInstance];

                // The event-log template is looked up only when the notification has a text body;
                // without one, templateConfig stays null, the message is submitted and no
                // event-log entry is written.
                if (notification.m_sTextBody != null)
                {
                    if (!String.IsNullOrEmpty(notification.sTemplateID))
                    {
                        templateId = notification.sTemplateID;
                    }

                    // Prefers the event subject, trimmed, over the plain subject; if both are null
                    // the subject stays empty.
                    if (notification.m_sEventSubject != null)
                    {
                        subject = notification.m_sEventSubject.ToString().Trim();
                    }
                    else if (notification.m_sSubject != null)
                    {
                        subject = notification.m_sSubject.ToString();
                    }

                    if (notification.m_sTextBody != null)
                    {
                        text = notification.m_sTextBody.ToString();
                    }

                    templateConfig = GetEventLogTemplate(templateId);
                }

                // Submission is skipped only when a template was found and it disables
                // notifications; a missing or failed lookup still sends the message.
                if ((templateConfig == null) || templateConfig.IsNotificationEnabled)
                {
				    notification.Submit(envelope);
                }

                // The event-log write is attempted whenever a template was found, whether or not
                // the message was sent; WriteInEventLog itself checks IsLoggingEnabled.
                if (templateConfig != null)
                {
                    WriteInEventLog(templateConfig, subject, text);
                }

				System.Diagnostics.Trace.WriteLine("Submit: <<", _cat);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

        private MEC.Configuration.Base.EventLogConfig GetEventLogTemplate(string templateId)
        {
            try
            {
                MEC.Configuration.Base.EventLogConfig templateConfig = null;
                
                // Returns null when the host has no configurations. Otherwise it matches
                // TemplateID case-insensitively by lowercasing both sides. Single throws when
                // there is no match or more than one, and the catch below turns that into null, so
                // Submit then acts as if there were no template.
                if ((this._host.EventLogConfigs != null) && (this._host.EventLogConfigs.Count > 0))
                {
                    templateConfig = this._host.EventLogConfigs.Where(config => config.TemplateID.ToLower() == templateId.ToLower()).Single();

                   if (templateConfig == null)
                   {
                       System.Diagnostics.Trace.WriteLine(string.Format("Error: Template [{0}] cannot be found in the event log configuration!", templateId), _cat);
                   }
                }


                return templateConfig;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: Error while getting the event log configuration - " + ex, _cat);
                return null;
            }
        }

        private void WriteInEventLog(MEC.Configuration.Base.EventLogConfig templateConfig, string subject, string text)
        {
            // Every exception is traced and swallowed, so an event-log failure never propagates
            // out of Submit.
            try
            {
                if (templateConfig != null)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("EventID: {0}", templateConfig.EventID), _cat);
                    System.Diagnostics.Trace.WriteLine(string.Format("TemplateID: {0}", templateConfig.TemplateID), _cat);
                    System.Diagnostics.Trace.WriteLine(string.Format("IsLoggingEnabled: {0}", templateConfig.IsLoggingEnabled), _cat);
                    System.Diagnostics.Trace.WriteLine(string.Format("EntryType: {0}", templateConfig.EntryType), _cat);

                    if (templateConfig.IsLoggingEnabled)
                    {
                        // The same name serves as event source and log, so CreateEventSource
                        // registers the source under a custom log of that name.
                        string source = "LANDETRO MailEssentials";
                        string log = "LANDETRO MailEssentials";


                        if (!System.Diagnostics.EventLog.SourceExists(source))
                        {
                            System.Diagnostics.EventLog.CreateEventSource(source, log);
                            System.Diagnostics.Trace.WriteLine("Created event source.", _cat);
                            // Submit holds the reader lock: let writers in while the new source settles.
                            LockCookie cookie = _lock.ReleaseLock();
                            try
                            {
                                // TimeSpan takes days, hours, minutes and seconds, so this waits
                                // ten minutes before the first entry is written to the new source.
                                System.Threading.Thread.Sleep(new TimeSpan(0, 0, 10, 0));
                            }
                            finally
                            {
                                // RestoreLock re-acquires the reader lock given up by ReleaseLock,
                                // so the ReleaseReaderLock in Submit's finally still has a lock to
                                // release.
                                _lock.RestoreLock(ref cookie);
                            }
                        }

                        // Entry text is the subject, a blank line, then the body: subject "Disk
                        // full" and text "C: at 99%" give "Disk full\r\n\r\nC: at 99%". The text
                        // is also stored on the shared config object.
                        templateConfig.Log = string.Format("{0}\r\n\r\n{1}", subject, text);

                        try
                        {
                            System.Diagnostics.EventLog.WriteEntry(source, templateConfig.Log, templateConfig.EntryType, templateConfig.EventID);
                        }
                        catch (System.ComponentModel.Win32Exception)
                        {
                            // On a Win32 error, every entry in that log on the local machine is
                            // cleared and the write is retried once; a second failure reaches the
                            // outer catch and is only traced.
                            System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog(log, ".", source);
                            eventLog.Clear();
                            System.Diagnostics.EventLog.WriteEntry(source, templateConfig.Log, templateConfig.EntryType, templateConfig.EventID);
                        }

                        System.Diagnostics.Trace.WriteLine("Written in the event log.", _cat);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: Error while writing to the event log - " + ex, _cat);
            }
        }
		#endregion

		#region Attachments methods
		/// <summary>
		/// Registers an attachment of an existing notification's message under a new ID drawn from
		/// the same counter. Callers then pass that new ID, not the notification's, to the header,
		/// Write and Flush methods.
		/// </summary>
		public int AddAttachment(int iInstance,string sContentType, string sFileName)
		{
			int iReturn = 0;
			try
			{
				_lock.AcquireWriterLock(Timeout.Infinite);

				// Resets only once the counter equals int.MaxValue, so an attachment can receive
				// int.MaxValue itself: from 2147483646 the next attachment ID is 2147483647, and
				// the call after that starts again at 1.
				if(_iInstanceID >= int.MaxValue)
				{
					_iInstanceID = 0;
				}

				iReturn = ++_iInstanceID;

				// If iInstance is not a notification, the cast throws, or notification is null and
				// reading _msg throws; either way the writer lock is released and nothing is
				// stored.
				Notification notification = (Notification)_ntfInstances[iInstance];

				Attachment attachment;
				attachment = new Attachment(notification._msg, sContentType, sFileName);
				_ntfInstances[iReturn] = attachment;

			}
			finally
			{
				_lock.ReleaseWriterLock();
			}

			return iReturn;
		}

		public string GetAttHeader(int iInstance,string sHeader)
		{
			string returnValue = string.Empty;
			try
			{

				_lock.AcquireReaderLock(Timeout.Infinite);
				Attachment attachment = (Attachment)_ntfInstances[iInstance];
				returnValue = attachment[sHeader];
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}

			return returnValue;
		}
		
		public void SetAttHeader(int iInstance,string sHeader,string sValue)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Attachment attachment = (Attachment)_ntfInstances[iInstance];
				attachment[sHeader] = sValue;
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
				Attachment attachment = (Attachment)_ntfInstances[iInstance];
				attachment.Flush();
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Write overloads only look up an existing attachment, so they take the reader lock and
		/// several attachments can be written to at once.
		/// </summary>
		public void Write(int iInstance,string sData)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Attachment attachment = (Attachment)_ntfInstances[iInstance];
				attachment.Write(sData);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public void Write(int iInstance,string sData,bool bWriteLine)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Attachment attachment = (Attachment)_ntfInstances[iInstance];
				attachment.Write(sData,bWriteLine);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		public void Write(int iInstance,byte[] byData)
		{
			try
			{
				_lock.AcquireReaderLock(Timeout.Infinite);
				Attachment attachment = (Attachment)_ntfInstances[iInstance];
				attachment.Write(byData);
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}
		#endregion

		#region Free Instance
		public void FreeInstance(int iInstance)
		{
			try
			{
                System.Diagnostics.Trace.WriteLine("FreeInstance: >>", _cat);
				_lock.AcquireWriterLock(Timeout.Infinite);
				// Removing an unknown ID does nothing. Freeing a notification leaves any
				// attachments created from it registered under their own IDs until they are freed
				// too.
				_ntfInstances.Remove(iInstance);
                System.Diagnostics.Trace.WriteLine("FreeInstance: <<", _cat);

			}
			finally
			{
				_lock.ReleaseWriterLock();
			}
		}
		#endregion
	
    }
}
