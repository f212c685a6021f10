/*
 * Declares the settable product code that AuthorizationConfiguration fills with a default.
 */
namespace UnicornAuthorization.Configuration
{
    public interface IAuthorizationConfiguration
    {
        string ProductCode { get; set; }
    }
}
