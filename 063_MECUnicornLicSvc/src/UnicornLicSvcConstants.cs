/*
 * Integer codes named for an unauthorized result and an existing client id.
 */
namespace MEC.UnicornLicSvc

{
    class UnicornLicSvcConstants
    {
        public const int UNAUTHORIZED = -401;
        public const int CLIENTIDEXISTS = -60110;
    }
}
