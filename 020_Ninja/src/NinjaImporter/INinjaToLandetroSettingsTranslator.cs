/*
 * Holds source and target configurations as settable properties and translates an INinjaSettings
 * instance between them.
 */
using MailEssentials.Configuration;
using NinjaImporter.NinjaSettings;

namespace NinjaImporter
{
    public interface INinjaToLandetroSettingsTranslator
    {
        NinjaConfiguration SourceConfiguration { get; set; }
        IConfiguration TargetConfiguration { get; set; }

        void Translate(INinjaSettings settings);
    }
}
