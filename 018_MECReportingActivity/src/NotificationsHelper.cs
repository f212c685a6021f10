/*
 * Emails the administrator that reporting is not working, and looks up the short product name that
 * the notification template shows. The name comes from a registry key in the 32-bit view of the
 * local machine hive, with a fixed default name when that key does not exist.
 */
using System;
using System.Collections;
using System.Configuration;
using Microsoft.Win32;
using MEC.NotificationServices;
using LANDETRO.Common.Win.Localization;
using MailEssentials.Logger;

namespace MEC.ReportingActivity
{
    public class NotificationsHelper
    {
        static readonly ILoggerEx Log = LogManager.GetLogger("ReportingActivity");

        /// <summary>
        /// The administrator address is both the sender and the only recipient. Any failure, from
        /// template lookup to submit, is logged and swallowed, so callers get no sign that the mail
        /// was not sent.
        /// </summary>
        public static void SendNotificationReportsNotWorking(string administratorEmail)
        {
            Log.Info("SendNotificationReportsNotWorking >>");
            try
            {
                //build notification object
                NotificationObject notification = new NotificationObject(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + "ReportingNotWorking");
                MessageEnvelope envelope = new MessageEnvelope();
                envelope.Sender = administratorEmail;
                envelope.AddRecipient(envelope.Sender);

                // Each [PRODUCTNAME] placeholder in the templates is replaced with the short
                // product name before the notification is submitted.
                Hashtable replace = new Hashtable
                {
                    {"[PRODUCTNAME]", GetShortProductName()}  
                };

                notification.ResolveTemplates(replace);
                notification.Submit(envelope);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to send notification (ReportsNotWorking): {0}", ex);
            }
            Log.Info("SendNotificationReportsNotWorking <<");
        }

        /// <summary>
        /// Returns the short form of the product name from the registry
        /// </summary>
        /// <returns>Text with the product name.</returns>
        public static string GetShortProductName()
        {
            Log.Info("GetShortProductName: Getting product name...");
            var productPath = ConfigurationManager.AppSettings["ProductPath"];
            IniFile iniFile = new IniFile(productPath + "\\registrykey.ini");
            iniFile.Section = "registrykey";
            string usekey = iniFile.GetStrVal("usekey", "");


            // The 32-bit registry view is opened explicitly, so the same key is read whatever the
            // bitness of the process. If the key exists but has no "Short" value, null is returned
            // rather than the default name.
            using (RegistryKey reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                .OpenSubKey(@"StandardSchema\MSECGW\ProductName\"))
            {
                if (reg == null) return "LANDETRO MailEssentials";

                string shortName = (string)reg.GetValue("Short");
                Log.Info("GetShortProductName: Short product name [" + shortName + "]");
                Log.Info("GetShortProductName: Getting product name...ok");
                return shortName;
            }
        }

    } // class NotificationsHelper

}
