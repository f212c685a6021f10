/*
 * Contract for filling an AuthorizationResult from either an initial authorization response or a
 * refresh response.
 */
using Unicorn.AccountsApi.Client.Models.Dto;
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Helpers
{
    public interface IAuthorizationResultMapper
    {
        void Map(AuthorizationResult result, AuthorizationResponse response);
        void Map(AuthorizationResult result, RefreshAuthorizationResponse response);
    }
}
