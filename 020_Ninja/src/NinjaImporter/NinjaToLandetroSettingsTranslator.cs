/*
 * Base class for translators of one settings type. The untyped interface call is forwarded to a
 * typed Translate, together with the target configuration.
 */
using MailEssentials.Configuration;
using NinjaImporter.NinjaSettings;

namespace NinjaImporter
{
    public abstract class NinjaToLandetroSettingsTranslator<T> : INinjaToLandetroSettingsTranslator 
        where T: INinjaSettings
    {
        public NinjaConfiguration SourceConfiguration { get; set; }
        public IConfiguration TargetConfiguration { get; set; }
        /// <summary>
        /// The cast throws InvalidCastException if the section is not a T. TargetConfiguration must
        /// already be set, as ImportRunner does before each call.
        /// </summary>
        void INinjaToLandetroSettingsTranslator.Translate( INinjaSettings settings )
        {
            Translate( (T) settings, TargetConfiguration );
        }

        public abstract void Translate( T settings, IConfiguration targetConfiguration );
    }
}
