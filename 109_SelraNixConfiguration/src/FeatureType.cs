/*
 * Enum of feature scopes; members take implicit values zero through four.
 */
namespace SelraNix.Configuration
{
    public enum FeatureType
    {
        Null,
        AntiSpamOnly,
        EmailSecurityOnly,
        FullEmailSecurityStrictly,
        Any
    }
}
