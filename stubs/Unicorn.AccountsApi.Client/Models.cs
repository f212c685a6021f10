// Stands in for the accounts API client's models and request/response DTOs (vendor library, not served).
// Really: the JSON bodies sent to and read from the accounts web service.
using System;
using System.Collections.Generic;

namespace Unicorn.AccountsApi.Client.Models
{
    public class License
    {
        public string ProductKey { get; set; }
        public int Seats1 { get; set; }
        public bool IsExpired { get; set; }
        public bool IsTrial { get; set; }
        public bool IsBeta { get; set; }
        public bool IsFree { get; set; }
        public bool IsNotForResale { get; set; }
        public DateTime? LicenseStartDate { get; set; }
        public DateTime? LicenseEndDate { get; set; }

        public string LicenseEndDateString
        {
            get { return LicenseEndDate.HasValue ? LicenseEndDate.Value.ToString("yyyy-MM-dd") : string.Empty; }
        }
    }
}

namespace Unicorn.AccountsApi.Client.Models.Dto
{
    using Unicorn.AccountsApi.Client.Models;

    public class ApiResult
    {
        public bool IsSuccess { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public abstract class ResponseBase
    {
        public ApiResult Result { get; set; }
    }

    public class RegisterProductRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ProductCode { get; set; }
    }

    public class RegisterProductResponse : ResponseBase { }

    public class AuthorizationRequest
    {
        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class AuthorizationResponse : ResponseBase
    {
        public string AuthorizationToken { get; set; }
        public string TokenType { get; set; }
        public int ExpiresIn { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RefreshAuthorizationRequest
    {
        public string ClientId { get; set; }
        public string RefreshToken { get; set; }
    }

    public class RefreshAuthorizationResponse : AuthorizationResponse { }

    public class GetCurrentLicensesRequest
    {
        public string AuthorizationToken { get; set; }
    }

    public class GetCurrentLicensesResponse : ResponseBase
    {
        public List<License> Licenses { get; set; }
    }

    public class VerifyFreeLicenseUpgradeRequest
    {
        public string AuthorizationToken { get; set; }
        public string ProductKey { get; set; }
    }

    public class VerifyFreeLicenseUpgradeResponse : ResponseBase { }

    public class FreeLicenseUpgradeRequest
    {
        public string AuthorizationToken { get; set; }
        public string ProductKey { get; set; }
    }

    public class FreeLicenseUpgradeResponse : ResponseBase
    {
        public string ProductKey { get; set; }
    }
}
