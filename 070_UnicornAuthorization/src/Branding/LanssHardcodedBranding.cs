/*
 * Holds two fixed branding strings: a data subdirectory path fragment and an extra-short product
 * name.
 */
namespace Branding
{
    internal class LanssHardcodedBranding
    {
        internal static readonly string DATA_SUBDIR     = "\\LANDETRO.ME.Unicorn";
        internal static readonly string PRODUCTNAME_EXTRASHORT = "ME";
    }
}
