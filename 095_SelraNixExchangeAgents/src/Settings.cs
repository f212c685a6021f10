using MEC.ExchangeAgents.Base;
using MEC;
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Remoting;

namespace SelraNix.ExchangeAgents
{
    /// <summary>
    /// Edge-server settings for the ZalmeZa category, holding the Outlook meeting disclaimer switch
    /// on top of the base settings.
    /// </summary>
    public class Settings : MEC.ExchangeAgents.Base.SettingsBase
    {
        private const string Category = "ZalmeZa";
        public Settings() : base(Category)
        {
            // The constructor fixes the server role to edge, not hub transport, instead of reading
            // it from configuration.
            m_bIsEdgeServer = true;
            m_bIsHubTransportServer = false;
        }

        public bool DisableOLMeetingDisclaimer { get; private set; }

        /// <summary>
        /// Each Component row in the XML file is registered as a well-known remoting client type,
        /// so creating that type afterwards yields a proxy to the row's URL.
        /// </summary>
        protected override void LoadComponents(String file)
        {
            RemotingClientSettings rcs = new RemotingClientSettings();
            // IgnoreSchema loads only the data that fits the typed dataset's own schema.
            rcs.ReadXml(file, XmlReadMode.IgnoreSchema);

            foreach (RemotingClientSettings.ComponentRow component in rcs.Component)
            {
                WellKnownClientTypeEntry newEntry = new WellKnownClientTypeEntry(
                    component.RemotableObject,
                    component.Assembly,
                    component.URL);
                RemotingConfiguration.RegisterWellKnownClientType(newEntry);
            }
        }

        protected override void ReadConfigFile()
        {
            Trace.WriteLine("Settings::ReadConfigFile()", Category);

            try
            {
                // The path of the assembly containing ZalmeZa is used, so OpenExeConfiguration
                // opens that path with ".config" appended.
                string modulePath = typeof(ZalmeZa).Assembly.Location;
                Trace.WriteLine(string.Format("Settings::ReadConfigFile modulePath={0}", modulePath), Category);

                m_configuration = ConfigurationManager.OpenExeConfiguration(modulePath);
                AppSettingsSection appSettingsSection = (AppSettingsSection)m_configuration.AppSettings;
                ReadConfig(modulePath, Category);

                try
                {
                    // Any value other than exactly "0" enables the switch, so "1" or even "false"
                    // gives true; a missing key makes the indexer return null and lands in the
                    // NullReferenceException handler.
                    DisableOLMeetingDisclaimer = appSettingsSection.Settings["DisableOLMeetingDisclaimer"].Value != "0";
                }
                catch (NullReferenceException exc)
                {
                    Trace.WriteLine("DisableOLMeetingDisclaimer value not set", Category);
                    Trace.TraceWarning("Exception stack trace suppressed: {0}", exc);
                    DisableOLMeetingDisclaimer = false;
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(string.Format("warning: ReadConfigFile Exception: {0}", exc.Message), Category);
                    Trace.TraceWarning("Exception stack trace suppressed: {0}", exc);
                    DisableOLMeetingDisclaimer = false;
                }

                Trace.WriteLine(string.Format("DisableOLMeetingDisclaimer: {0}", DisableOLMeetingDisclaimer), Category);

                Trace.WriteLine("Settings::ReadConfigFile completed OK", Category);
            }
            catch (Exception exc)
            {
                // Any earlier failure, such as a missing config file, is logged and not rethrown,
                // and the switch is left false.
                Trace.WriteLine(string.Format("error: ReadConfigFile exception (continuing with defaults): {0}", exc), Category);
                DisableOLMeetingDisclaimer = false;
            }
        }
    }
}
