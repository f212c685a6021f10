/*
 * Wraps an accounts API client so callers can register a product, authorize with a username and
 * password, refresh an expired token, list current licenses, and check or perform a free license
 * upgrade. Every constructor chain ends in the first constructor. That constructor builds the
 * underlying client from the client ID and the configuration's product code. It then points the
 * client at a service base URL read from a machine-level environment variable, when one is set.
 * Each request method fills a request object, awaits the matching call on that one shared client
 * and returns its response unchanged. The injected mapper turns token responses into
 * AuthorizationResult objects for both the refresh path and the initial-authorization path.
 */
using System;
using Unicorn.AccountsApi.Client;
using Unicorn.AccountsApi.Client.Interfaces;
using Unicorn.AccountsApi.Client.Models.Dto;
using UnicornAuthorization.Configuration;
using UnicornAuthorization.Helpers;
using UnicornAuthorization.Models;
using UnicornAuthorization.Providers;
using System.Diagnostics;
using log4net;
using System.Threading.Tasks;
using Unicorn.AccountsApi.Client.Helpers;
using MEC.UnicornLicSvc.Base;

namespace UnicornAuthorization
{

    public class AuthorizationClient : IAuthorizationClient
    {
        /// <summary>
        /// This is the name of the environment variable, not a URL; the constructor reads its value
        /// from the machine scope.
        /// </summary>
        private const string UNICORNACCOUNTSAPIURL = "UNICORNACCOUNTSAPISERVICEBASEURL";
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IAuthorizationConfiguration authorizationConfiguration;
        private readonly IAccountsApiClient accountsApiClient;
        /// <summary>
        /// Copies response data into AuthorizationResult objects; CheckAndUpdateAuthorizationToken
        /// and SetAuthorizationData both use it.
        /// </summary>
        private readonly IAuthorizationResultMapper authorizationResultMapper;

        public AuthorizationClient(string clientId, IAuthorizationConfiguration authorizationConfiguration, IAuthorizationResultMapper authorizationResultMapper)
        {
            this.authorizationResultMapper = authorizationResultMapper;
            this.authorizationConfiguration = authorizationConfiguration;
            // The product code comes from the configuration, so that configuration decides which
            // product the client is built for.
            this.accountsApiClient = new AccountsApiClient(
                clientId, 
                authorizationConfiguration.ProductCode);

            // Only the machine-level value is read, so a variable set just for the user or the
            // process has no effect here.
            string unicornAccApiUrlVariableExists = Environment.GetEnvironmentVariable(UNICORNACCOUNTSAPIURL, EnvironmentVariableTarget.Machine);
            // With no value the constructor returns early and leaves Configuration as
            // AccountsApiClient set it; the debug log calls below still read its ServiceBaseUrl.
            if (String.IsNullOrEmpty(unicornAccApiUrlVariableExists))
            {
                UnicornLicSvcBase.LOG("AuthorizationClient no service base URL set System ENV variable.");
                return;
            }

            // A non-empty value becomes the ServiceBaseUrl of a new StagingConfiguration, which
            // replaces the client's configuration for all later calls.
            IConfiguration configuration = new StagingConfiguration()
            {
                ServiceBaseUrl = unicornAccApiUrlVariableExists
            };
            accountsApiClient.Configuration = configuration;
        }

        /// <summary>
        /// Supplies a default AuthorizationResultMapper.
        /// </summary>
        public AuthorizationClient(string clientId, IAuthorizationConfiguration authorizationConfiguration) : this(clientId, authorizationConfiguration, new AuthorizationResultMapper())
        {
        }

        /// <summary>
        /// Also supplies a default AuthorizationConfiguration, so the product code comes from it.
        /// </summary>
        public AuthorizationClient(string clientId) : this(clientId, new AuthorizationConfiguration())
        {
        }


        // can only execute once
        public async Task<RegisterProductResponse> RegisterProductAsync(string username, string password)
        {
            // The client ID is read back from the accounts client, so it is the one given to the
            // constructor.
            var registerProductRequest = new RegisterProductRequest
            {
                ClientId = this.accountsApiClient.ClientId,
                Username = username,
                Password = password,
                ProductCode = this.authorizationConfiguration.ProductCode
            };

            RegisterProductResponse x = await this.accountsApiClient.RegisterProductAsync(registerProductRequest);

            // log4net logs the anonymous object, which carries the username, product code, client
            // ID, base URL and result, but not the password.
            Log.Debug(new { Message = "There was a request to the accounts API.", registerProductRequest.Username, registerProductRequest.ProductCode, Method = "RegisterProductAsync", accountsApiClient.ClientId, accountsApiClient.Configuration.ServiceBaseUrl, x.Result });
            return x;
        }

        public async Task<AuthorizationResponse> AuthorizeAsync(string username, string password)
        {
            var authorizationRequest = new AuthorizationRequest
            {
                ClientId = this.accountsApiClient.ClientId,
                Username = username,
                Password = password
            };
            // Unlike registration, this request sets no product code.
            AuthorizationResponse x = await this.accountsApiClient.AuthorizeAsync(authorizationRequest);

            Log.Debug(new { Message = "There was a request to the accounts API.", authorizationRequest.Username, Method = "AuthorizeAsync", accountsApiClient.ClientId, accountsApiClient.Configuration.ServiceBaseUrl, x.Result });
            return x;
        }



        public async Task<GetCurrentLicensesResponse> GetCurrentLicensesAsync(string authorizationToken)
        {
            var request = new GetCurrentLicensesRequest
            {
                AuthorizationToken = authorizationToken
            };
            // Only the token identifies the caller; no client ID is put on this request.
            GetCurrentLicensesResponse x = await this.accountsApiClient.GetCurrentLicensesAsync(request);

            Log.Debug(new { Message = "There was a request to the accounts API.", Method = "AuthorizeAsync", accountsApiClient.ClientId, accountsApiClient.Configuration.ServiceBaseUrl, x.Result });
            return x;
        }

        public async Task<RefreshAuthorizationResponse> RefreshAuthorization(string refreshToken)
        {
            var refreshAuthorizationRequest = new RefreshAuthorizationRequest
            {
                ClientId = this.accountsApiClient.ClientId,
                RefreshToken = refreshToken
            };

            RefreshAuthorizationResponse x = await this.accountsApiClient.RefreshAuthorizationAsync(refreshAuthorizationRequest);

            Log.Debug(new { Message = "There was a request to the accounts API.", Method = "RefreshAuthorizationAsync", accountsApiClient.ClientId, accountsApiClient.Configuration.ServiceBaseUrl, x.Result });
            return x;
        }

        public async Task<AuthorizationResult> CheckAndUpdateAuthorizationToken(AuthorizationResult authorizationResult)
        {
            var now = DateTime.UtcNow;
            // A token counts as expired when its expiry is at or before the current UTC time, so a
            // token expiring exactly now is refreshed. A token that has not yet expired is
            // returned as the same instance, without any request.
            if (authorizationResult.ExpiresUTC <= now)
            {
                var refreshAuthorizationResponse = await RefreshAuthorization(authorizationResult.RefreshToken);

                // A failed refresh returns null instead of throwing; ValidateAuthorizationToken
                // treats null as a failed re-authorization.
                if (refreshAuthorizationResponse.Result.IsSuccess)
                {

                    // A fresh object is built and only Username is carried over, so every other
                    // field comes from the mapper applied to the refresh response.
                    AuthorizationResult result = new AuthorizationResult
                    {
                        Username = authorizationResult.Username
                    };

                    authorizationResultMapper.Map(result, refreshAuthorizationResponse);

                    return result;
                }
                return null;
            }

            return authorizationResult;
        }

        public void SetAuthorizationData(string username, CustomerInformationProvider customerInformationProvider, AuthorizationResponse authorizationResponse)
        {

            // This method does not call Save; CreateOrReAuthorizeUnicornLicense calls it
            // afterwards to persist the result.
            AuthorizationResult authorizationResult = new AuthorizationResult { Username = username };
            authorizationResultMapper.Map(authorizationResult, authorizationResponse);
            customerInformationProvider.AuthorizationResult = authorizationResult;
   
        }

        public async Task<VerifyFreeLicenseUpgradeResponse> IsFreeLicenseUpgradeable(string authorizationToken, string productLicenseKey)
        {
            var request = new VerifyFreeLicenseUpgradeRequest
            {
                AuthorizationToken = authorizationToken,
                ProductKey = productLicenseKey
            };
            // The response is returned as received, with no logging, so a failure shows only in
            // its Result.
            VerifyFreeLicenseUpgradeResponse x = await this.accountsApiClient.VerifyFreeLicenseUpgradeAsync(request);
            
            return x;
        }

        public async Task<FreeLicenseUpgradeResponse> UpgradeFreeLicense(string authorizationToken, string productLicenseKey)
        {
            var request = new FreeLicenseUpgradeRequest
            {
                AuthorizationToken = authorizationToken,
                ProductKey = productLicenseKey
            };
            // As with the verify call, the response is returned as received and is not logged.
            FreeLicenseUpgradeResponse x = await this.accountsApiClient.FreeLicenseUpgradeAsync(request);
            
            return x;
        }

    }
}
