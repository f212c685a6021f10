/*
 * Walks every loaded settings section of the source configuration and asks the factory for a
 * matching translator. It hands the section to that translator with both configurations attached.
 * Sections that have no translator are logged and skipped.
 */
using MailEssentials.Configuration;
using MailEssentials.Logger;
using NinjaImporter.NinjaSettings;

namespace NinjaImporter
{
    public class ImportRunner
    {
        private readonly static ILogger Log = LogManager.GetLogger("NinjaImport");
        public NinjaConfiguration ZenvivioConfiguration { get; set; }
        public IConfiguration MailEssentialsConfiguration { get; set; }
        
        public void Run()
        {
            foreach ( var section in ZenvivioConfiguration.ConfigurationSections ) {
                var translator = SettingsTranslatorFactory.GetTranslatorFor(section);
                if ( translator == null ) {
                    Log.Info("Did not find a translator for [{0}]", section.GetType());
                    continue;
                }
                Log.Info("Translating [{0}]", section.GetType());
                // Both configuration properties must be set before Run, because each translator is
                // given them here, just before Translate reads them.
                translator.SourceConfiguration = ZenvivioConfiguration;
                translator.TargetConfiguration = MailEssentialsConfiguration;
                translator.Translate(section);
            }
        }
    }
}
