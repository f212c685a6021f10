using Ninja.Core;
using NinjaImporter.NinjaSettings;

namespace NinjaImporter.NinjaSettings
{
    /// <summary>
    /// Converts Ninja CharsetManagerSettings into LANDETRO ZenvivioCharsetManager settings.
    /// </summary>
    public class CharsetManagerSettingsProcessor : INinjaSettingsProcessor
    {
        /// <summary>
        /// Process a deserialized data and save to configuration class.
        /// </summary>
        /// <param name="deserializedData">Deserialized Zenvivio configuration.</param>
        /// <returns>The NinjaConfiguration configuration section or null if settings could not be assigned.</returns>
        public INinjaSettings ProcessDeserializedData( object deserializedData, NinjaConfiguration ninjaConfiguration )
        {
            var zenvivioCharsetManager = deserializedData as CharsetManagerSettings;
            if ( zenvivioCharsetManager == null )
                return null;
            
            var config = new ZenvivioCharsetManager();
            foreach (Charset charset in zenvivioCharsetManager.CustomCharsets)
            {
                config.Add(charset);
            }
            return config;
        }

    }
}
