/*
 * Declares the asynchronous calls to the accounts service. Registration and authorization take a
 * username and password; license lookup and the free-license check and upgrade take an
 * authorization token. RefreshAuthorization exchanges a refresh token for new tokens, and
 * CheckAndUpdateAuthorizationToken returns an AuthorizationResult for the one it is given.
 */
using System.Threading.Tasks;
using Unicorn.AccountsApi.Client.Models.Dto;
using UnicornAuthorization.Models;

namespace UnicornAuthorization
{
    public interface IAuthorizationClient
    {
        Task<RegisterProductResponse> RegisterProductAsync(string username, string password);
        Task<AuthorizationResponse> AuthorizeAsync(string username, string password);
        Task<GetCurrentLicensesResponse> GetCurrentLicensesAsync(string authorizationToken);
        Task<RefreshAuthorizationResponse> RefreshAuthorization(string refreshToken);
        
        Task<AuthorizationResult> CheckAndUpdateAuthorizationToken(AuthorizationResult authorizationResult);
        Task<VerifyFreeLicenseUpgradeResponse> IsFreeLicenseUpgradeable(string authorizationToken, string productLicenseKey);
        Task<FreeLicenseUpgradeResponse> UpgradeFreeLicense(string authorizationToken, string productLicenseKey);
    }
}
