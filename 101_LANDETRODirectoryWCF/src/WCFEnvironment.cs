/*
 * Holds a folder searched first for the settings file; set it before WCFClient<T>'s first use.
 */
namespace LANDETRO.Directory.WCF
{
    public static class WCFEnvironment
    {
        public static string ClientSettingsPath { get; set; }
    }
}
