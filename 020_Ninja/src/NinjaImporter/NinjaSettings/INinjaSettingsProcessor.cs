/*
 * Turns a deserialized object plus its configuration into INinjaSettings.
 */
namespace NinjaImporter.NinjaSettings
{
    public interface INinjaSettingsProcessor
    {
        INinjaSettings ProcessDeserializedData( object deserializedData, NinjaConfiguration ninjaConfiguration );
    }
}
