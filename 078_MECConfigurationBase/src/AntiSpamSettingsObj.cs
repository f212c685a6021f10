/*
 * Groups the anti-spam configuration into one serializable object with seven sections: DNS server,
 * general options, public folder scanning, remote commands, logging, generic actions and perimeter
 * SMTP servers. Each section is a private field exposed through a plain get/set property. Because
 * every field starts with a new instance, a freshly built object always has all seven sections
 * present. Callers can read a section and change it in place without assigning it first.
 */
using System;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Serializable lets binary and SOAP formatters write the private backing fields directly, so
    /// renaming a field changes the serialized form.
    /// </summary>
    [Serializable]
    public class AntiSpamSettingsObj
    {
        /// <summary>
        /// The setters store whatever they are given, null included, so the non-null default only
        /// holds until a caller replaces a section.
        /// </summary>
        private DNSServerObj dnsServer = new DNSServerObj();
        public DNSServerObj DNSServer
        {
            get
            {
                return dnsServer;
            }
            set
            {
                dnsServer = value;
            }
        }

        private GeneralObj general = new GeneralObj();
        public GeneralObj General
        {
            get
            {
                return general;
            }
            set
            {
                general = value;
            }
        } 

        private PublicFolderScanningObj publicFolderScanning = new PublicFolderScanningObj();
        public PublicFolderScanningObj PublicFolderScanning
        {
            get
            {
                return publicFolderScanning;
            }
            set
            {
                publicFolderScanning = value;
            }
        }

        private RemoteCommandsObj remoteCommands = new RemoteCommandsObj();
        public RemoteCommandsObj RemoteCommands
        {
            get
            {
                return remoteCommands;
            }
            set
            {
                remoteCommands = value;
            }
        }

        private AntiSpamLoggingObj antiSpamLogging = new AntiSpamLoggingObj();
        public AntiSpamLoggingObj AntiSpamLogging
        {
            get
            {
                return antiSpamLogging;
            }
            set
            {
                antiSpamLogging = value;
            }
        }

        private GenericActionsObj actions = new GenericActionsObj();
        public GenericActionsObj Actions 
        {
            get 
            { 
                return actions; 
            }
            set
            {
                actions = value;
            }
        }

        /// <summary>
        /// The initializer also runs for deserialization through the XML serializer, which calls
        /// the constructor, so sections missing from the input keep these defaults.
        /// </summary>
        private PerimeterSMTPServersObj perimeterSMTPServers = new PerimeterSMTPServersObj();
        public PerimeterSMTPServersObj PerimeterSMTPServers
        {
            get
            {
                return perimeterSMTPServers;
            }
            set
            {
                perimeterSMTPServers = value;
            }
        }
    }
} //end namespace
