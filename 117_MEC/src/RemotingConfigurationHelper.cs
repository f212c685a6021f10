/*
 * Configures .NET Remoting for the process. It can apply a remoting configuration file, or read
 * component rows from an XML file and register each as a well-known client type. The file is
 * applied only while no channel is registered, and a client type is registered only when it
 * resolves and is not registered yet.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Xml;

namespace MEC
{
    public static class RemotingConfigurationHelper
    {
        #region Methods (3) 

        // Public Methods (3) 

        public static void AutoSetupRemotingFromConfigFile()
        {
            // Uses the current application domain's configuration file as the path.
            AutoSetupRemotingFromConfigFile(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
        }

        public static void AutoSetupRemotingFromConfigFile(string path)
        {
            // Skips the file entirely when any channel already exists.
            if (ChannelServices.RegisteredChannels.Length == 0)
            {
                RemotingConfiguration.Configure(path, false);
            }
        }

        public static void LoadRemotingClientMetadata(string path)
        {
            RemotingClientSettings x = new RemotingClientSettings();
            XmlReaderSettings settings = new XmlReaderSettings();
            // Prohibiting DTDs and clearing the resolver keeps the reader from loading external
            // entities or documents.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                x.ReadXml(reader, XmlReadMode.IgnoreSchema);
            }
            foreach (RemotingClientSettings.ComponentRow row in x.Component)
            {
                WellKnownClientTypeEntry w = new WellKnownClientTypeEntry(row.RemotableObject, row.Assembly, row.URL);
                // Rows whose type does not resolve, or whose type is already registered, are
                // skipped instead of failing.
                if (w.ObjectType != null && RemotingConfiguration.IsWellKnownClientType(w.ObjectType) == null)
                {
                    RemotingConfiguration.RegisterWellKnownClientType(w);
                }
            }
        }

        #endregion Methods 
    }
}
