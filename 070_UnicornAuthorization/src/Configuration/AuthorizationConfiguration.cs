/*
 * Holds the product code, which defaults to the branding constant PRODUCTNAME_EXTRASHORT and can
 * be overwritten by callers.
 */
using Branding;

namespace UnicornAuthorization.Configuration
{
    public class AuthorizationConfiguration : IAuthorizationConfiguration
    {
        public string ProductCode { get; set; }

        public AuthorizationConfiguration()
        {
            ProductCode = LanssHardcodedBranding.PRODUCTNAME_EXTRASHORT;
        }
    }
}
