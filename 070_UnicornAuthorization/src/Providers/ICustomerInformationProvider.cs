/*
 * Contract for the stored client ids and authorization result, with Save to persist them.
 */
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Providers
{
    public interface ICustomerInformationProvider
    {
        IClientIdProvider ClientIdProvider { get; }
        AuthorizationResult AuthorizationResult { get; set; }

        void Save();
    }
}
