// Stands in for the accounts API client (vendor library, not served).
// Really: posts each request as JSON to <ServiceBaseUrl>/api/<operation> and reads the JSON answer;
// an HTTP failure without a readable answer comes back as a failed Result with Code = -<HTTP status>;
// no answer at all (no service URL, nothing reachable at it) comes back as a failed Result with Code = 0.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Unicorn.AccountsApi.Client.Exceptions;
using Unicorn.AccountsApi.Client.Interfaces;
using Unicorn.AccountsApi.Client.Models.Dto;

namespace Unicorn.AccountsApi.Client.Interfaces
{
    public interface IAccountsApiClient
    {
        string ClientId { get; }
        IConfiguration Configuration { get; set; }
        Task<RegisterProductResponse> RegisterProductAsync(RegisterProductRequest request);
        Task<AuthorizationResponse> AuthorizeAsync(AuthorizationRequest request);
        Task<GetCurrentLicensesResponse> GetCurrentLicensesAsync(GetCurrentLicensesRequest request);
        Task<RefreshAuthorizationResponse> RefreshAuthorizationAsync(RefreshAuthorizationRequest request);
        Task<VerifyFreeLicenseUpgradeResponse> VerifyFreeLicenseUpgradeAsync(VerifyFreeLicenseUpgradeRequest request);
        Task<FreeLicenseUpgradeResponse> FreeLicenseUpgradeAsync(FreeLicenseUpgradeRequest request);
    }
}

namespace Unicorn.AccountsApi.Client
{
    public class AccountsApiClient : IAccountsApiClient
    {
        private static readonly HttpClient http = new HttpClient();

        public string ClientId { get; }
        public string ProductCode { get; }
        public IConfiguration Configuration { get; set; }

        public AccountsApiClient(string clientId, string productCode)
        {
            ClientId = clientId;
            ProductCode = productCode;
            Configuration = new DefaultConfiguration();
        }

        public Task<RegisterProductResponse> RegisterProductAsync(RegisterProductRequest request)
            => PostAsync<RegisterProductResponse>("api/products/register", request);

        public Task<AuthorizationResponse> AuthorizeAsync(AuthorizationRequest request)
            => PostAsync<AuthorizationResponse>("api/authorize", request);

        public Task<GetCurrentLicensesResponse> GetCurrentLicensesAsync(GetCurrentLicensesRequest request)
            => PostAsync<GetCurrentLicensesResponse>("api/licenses/current", request);

        public Task<RefreshAuthorizationResponse> RefreshAuthorizationAsync(RefreshAuthorizationRequest request)
            => PostAsync<RefreshAuthorizationResponse>("api/authorize/refresh", request);

        public Task<VerifyFreeLicenseUpgradeResponse> VerifyFreeLicenseUpgradeAsync(VerifyFreeLicenseUpgradeRequest request)
            => PostAsync<VerifyFreeLicenseUpgradeResponse>("api/licenses/free-upgrade/verify", request);

        public Task<FreeLicenseUpgradeResponse> FreeLicenseUpgradeAsync(FreeLicenseUpgradeRequest request)
            => PostAsync<FreeLicenseUpgradeResponse>("api/licenses/free-upgrade", request);

        private async Task<T> PostAsync<T>(string operation, object request) where T : ResponseBase, new()
        {
            string baseUrl = Configuration?.ServiceBaseUrl;
            if (string.IsNullOrEmpty(baseUrl))
            {
                return NoAnswer<T>("No accounts API service base URL is configured.");
            }

            var uri = new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), operation);
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            HttpResponseMessage sent;
            try
            {
                sent = await http.PostAsync(uri, content).ConfigureAwait(false);
            }
            catch (HttpRequestException ex)
            {
                return NoAnswer<T>("The accounts API at " + baseUrl + " cannot be reached: " + ex.Message);
            }
            using (HttpResponseMessage response = sent)
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                T answer = null;
                try
                {
                    answer = string.IsNullOrWhiteSpace(body) ? null : JsonConvert.DeserializeObject<T>(body);
                }
                catch (JsonException ex)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        throw new AccountsApiException("The accounts API answered " + operation + " with unreadable data.", ex);
                    }
                }

                if (answer == null || answer.Result == null)
                {
                    answer = answer ?? new T();
                    answer.Result = new ApiResult
                    {
                        IsSuccess = response.IsSuccessStatusCode,
                        Code = response.IsSuccessStatusCode ? 0 : -(int)response.StatusCode,
                        Message = response.ReasonPhrase
                    };
                }
                return answer;
            }
        }

        private static T NoAnswer<T>(string message) where T : ResponseBase, new()
        {
            return new T { Result = new ApiResult { IsSuccess = false, Code = 0, Message = message } };
        }
    }
}
