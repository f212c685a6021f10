/*
 * Helpers for side tasks. They read bookmark files written as XML-serialized strings, ask remote
 * services for the administrator address and license state, keep only users in licensed domains,
 * and mail failure notices to the administrator. The remoting helper and notification services are
 * created on first use and cached in static fields. The configuration object used for the
 * administrator lookup is fetched anew on each call. Every method except RemotingHelper and
 * InitNotifyServices catches its own exceptions, logs them and returns a fallback instead of
 * throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using SelraNix.ML.MECS;
using SelraNix.RemotingActivator;
using ML.Svc.Base;
using ML.Svc.Base.CS;
using Microsoft.Win32;
using MEC.Configuration.Base;
using MEC;
using MEC.NotificationServices;
using LANDETRO.Common.Win.Localization;
using System.IO;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;

namespace MEC.ExInfoStore
{
    internal static class Utilities
    {
        static IRemotingHelper REMOTING_HELPER;
        static INotificationServices NOTIFY_SERVICES;

        /// <summary>
        /// Reads one file holding a single XML-serialized string. A missing file is logged as
        /// information and yields an empty string. Any other failure, including a missing
        /// directory, is logged as an error and also yields an empty string.
        /// </summary>
        internal static String LoadBookMark(String fileName)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(String));

                using (FileStream ioFStream = new FileStream(fileName, FileMode.Open))
                {
                    return (String)serializer.Deserialize(ioFStream);
                }
            }
            catch (FileNotFoundException)
            {
                Log.Info(String.Format("Utilities::LoadBookMark:: BookMark not found!"));
                return String.Empty;
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Utilities::LoadBookMark:: Failure encountered: {0}", ex));
                return String.Empty;
            }
        }

        /// <summary>
        /// Reads the bookmarks saved in folderPath, then deletes every bookmark file found. Returns
        /// an empty list when there are none and null on any failure, so callers must tell these
        /// two cases apart.
        /// </summary>
        internal static List<String> LoadBookMarks(String folderPath)
        {
            try
            {
                List<String> bookMarks = new List<String>();
                List<FileInfo> filesInfo = new List<FileInfo>();
                List<String> allFiles = new List<string>();
                String fileSearchPattern = String.Format("*.{0}", FILE_EXT.BOOKMARK);
                // Only the top folder is searched, for names ending in the bookmark extension.
                allFiles.AddRange(Directory.EnumerateFiles(folderPath, fileSearchPattern, SearchOption.TopDirectoryOnly));

                if (allFiles.Count > 0)
                {

                    foreach (String file in allFiles)
                    {
                        FileInfo info = new FileInfo(file);
                        filesInfo.Add(info);
                    }

                    // Sorted newest first, so filesInfo[0] is the newest file and the anchor for
                    // the age check below.
                    filesInfo = (from item in filesInfo
                                orderby item.CreationTime
                               descending
                               select item).ToList();
                    foreach(FileInfo fileInfo in filesInfo)
                    {
                        // Only files created less than one hour before the newest are read.
                        // Example: with the newest at 10:00, a file from 09:30 differs by 0.5 and
                        // is read, while one from 08:59 differs by about 1.02 and is skipped. The
                        // newest differs by 0, so it is always read.
                        double hourDifference = (filesInfo[0].CreationTime - fileInfo.CreationTime).TotalHours;
                        if (hourDifference < 1)
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(String));

                            using (FileStream ioFStream = new FileStream(fileInfo.ToString(), FileMode.Open))
                            {
                                String bookMark = (String)serializer.Deserialize(ioFStream);
                                bookMarks.Add(bookMark);
                                Log.Info(String.Format("BookMark added: {0}", bookMark));
                            }
                        }
                    }
                    //Delete Bookmark Files info all are read
                    foreach (FileInfo fileInfo in filesInfo)
                    {
                        // Every enumerated file is deleted, including those skipped for age, so
                        // older bookmarks are discarded. If reading throws first, no file is
                        // deleted.
                        fileInfo.Delete();
                    }
                }
                
                return bookMarks;
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Utilities::LoadBookMarks:: Failure encountered when loading BookMark files: {0}", ex));
                return null;
            }
            
        }

        /// <summary>
        /// Creates a new remote configuration object on every call instead of caching one. Returns
        /// an empty string on failure, which the notify methods then use as both sender and
        /// recipient.
        /// </summary>
        internal static String GetAdministrator()
        {
            try
            {
                RemotingActivator remotingActivator = new RemotingActivator();
                IConfiguration config = (IConfiguration)remotingActivator.GetObject(typeof(SelraNix.ML.MECS.IConfiguration));
                return config.GetAdministrator();
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Utilities::GetAdministrator:: Failure encountered: {0}", ex));
                return String.Empty;
            }
        }

        /// <summary>
        /// Sets up remoting from the config file and creates the helper once. Exceptions are not
        /// caught here and reach the caller; on failure the field stays null, so the next call
        /// repeats the setup.
        /// </summary>
        internal static IRemotingHelper RemotingHelper()
        {
            if (REMOTING_HELPER == null)
            {
                // Setup remoting for sharedsettings (NotificationServices will not work if this is not 
                // done)
                RemotingConfigurationHelper.AutoSetupRemotingFromConfigFile();
                REMOTING_HELPER = new RemotingActivator().GetObject<IRemotingHelper>();
            }
            return REMOTING_HELPER;
        }

        internal static bool IsAntiMalwareLicensed()
        {
            try
            {
                // True means licensed: the result is the inverse of the manually-disabled flag.
                // Any failure, including a failed remoting setup, also yields true.
                return !RemotingHelper().GetLicenseProperty<bool>(LicenseProperty.IsThirdPartyScannerManuallyDisabled);
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Utilities::LoadLicensingSystem:: Failure encountered: {0}", ex));
                return true;
            }
        }

        /// <summary>
        /// Keeps only user names whose domain part matches one of the shared-settings domains,
        /// ignoring case; subdomains do not match. A name that is not a valid mail address makes
        /// MailAddress throw, and then the whole input list is returned unfiltered. A null list
        /// comes back as null.
        /// </summary>
        internal static List<String> FilterUserList(List<String> userList)
        {
            try
            {
                // Get list of our domains
                List<String> LicensedDomains = new List<String>();
                foreach (SharedSettingsDomainsObj Domain in RemotingHelper().GetSharedSettingsDomainList())
                {
                    LicensedDomains.Add(Domain.Domain);
                }
                // For each of the usernames that we have...
                List<String> FilteredUserList = new List<String>();
                foreach (String userName in userList)
                {
                    // Get the domain
                    MailAddress address = new MailAddress(userName);
                    // Compare the domain to our list of domains
                    if (LicensedDomains.Exists(delegate(String d)
                    {
                        return d.Equals(address.Host,
                            StringComparison.InvariantCultureIgnoreCase);
                    }))
                    {
                        // Add this username to our list of usernames under our
                        // domains
                        FilteredUserList.Add(userName);
                    }

                }
                return FilteredUserList;
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Utilities::FilterUserList:: User List was not filtered because of error: {0}", ex));
                Log.Warn("Utilities::FilterUserList:: Returning unfiltered list");
                // An error occurred, return the user list exactly as
                // it was provided
                return userList;
            }
        }
        /// <summary>
        /// Builds a notification from the localized prefix plus a fixed template name, fills its
        /// placeholders, and sends it from and to the administrator address. Templates are resolved
        /// before submission. Failures are logged and never reach the caller.
        /// </summary>
        internal static void NotifyMailboxFail(String mailbox, String scanError)
        {
            try
            {
                InitNotifyServices();
                // Send out notification
                NotificationSubsystem notifySub = NOTIFY_SERVICES.GetNotifications();
                int id = notifySub.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "EWSInfoStoreScanMailboxFail");
                Hashtable ht = new Hashtable();
                ht.Add("[MAILBOXADDRESS]", mailbox);
                ht.Add("[MAILBOXSCANERROR]", scanError);
                MessageEnvelope envelope = new MessageEnvelope();
                String adminAddress = GetAdministrator();
                envelope.Sender = adminAddress;
                envelope.AddRecipient(adminAddress);
                // Resolve Template:
                notifySub.ResolveTemplates(id, ht);
                // Submit to Queue:
                notifySub.Submit(id, envelope);
                Log.Info(String.Format("Utilities::NotifyMailboxFail:: Mailbox Fail Notification sent"));
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Utilities::NotifyMailboxFail:: Failure encountered: {0}", ex.ToString()));
            }
        }
        /// <summary>
        /// Same flow as NotifyMailboxFail but with the item template; the location argument fills
        /// the mailbox placeholder.
        /// </summary>
        internal static void NotifyItemFail(String subject, String location, String scanError)
        {
            try
            {
                InitNotifyServices();
                // Send out notification
                NotificationSubsystem notifySub = NOTIFY_SERVICES.GetNotifications();
                int id = notifySub.CreateNotification(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "EWSInfoStoreScanItemFail");
                Hashtable ht = new Hashtable();
                ht.Add("[ITEMSUBJECT]", subject);
                ht.Add("[MAILBOXADDRESS]", location);
                ht.Add("[ITEMSCANERROR]", scanError);
                MessageEnvelope envelope = new MessageEnvelope();
                String adminAddress = GetAdministrator();
                envelope.Sender = adminAddress;
                envelope.AddRecipient(adminAddress);
                // Resolve Template:
                notifySub.ResolveTemplates(id, ht);
                // Submit to Queue:
                notifySub.Submit(id, envelope);
                Log.Info(String.Format("Utilities::NotifyItemFail:: Item Fail Notification sent"));
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("Utilities::NotifyItemFail:: Failure encountered: {0}", ex.ToString()));
            }
        }
        /// <summary>
        /// Creates the notification proxy once. If creation throws, the exception reaches the
        /// calling notify method's catch, and the field stays null so a later call retries.
        /// </summary>
        private static void InitNotifyServices()
        {
            if (NOTIFY_SERVICES == null)
            {
                RemotingActivator RemotingActivator = new RemotingActivator();
                NOTIFY_SERVICES = (INotificationServices)RemotingActivator.GetObject(typeof(INotificationServices));
            }
        }
    }
}
