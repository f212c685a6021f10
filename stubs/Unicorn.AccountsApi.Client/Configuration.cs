// Stands in for the accounts API client's configuration types (vendor library, not served).
// Really: holds the base URL of the accounts web service that AccountsApiClient posts to.
// The vendor library's built-in service address cannot be had: the default configuration takes it from the
// process environment variable UNICORNACCOUNTSAPISERVICEBASEURL (the product's own override reads the
// Machine-scope variable, which Mono always reports as unset).
namespace Unicorn.AccountsApi.Client.Interfaces
{
    public interface IConfiguration
    {
        string ServiceBaseUrl { get; set; }
    }
}

namespace Unicorn.AccountsApi.Client.Helpers
{
    using Unicorn.AccountsApi.Client.Interfaces;

    public class StagingConfiguration : IConfiguration
    {
        public string ServiceBaseUrl { get; set; }
    }
}

namespace Unicorn.AccountsApi.Client
{
    using System;
    using Unicorn.AccountsApi.Client.Interfaces;

    internal class DefaultConfiguration : IConfiguration
    {
        public string ServiceBaseUrl { get; set; } = Environment.GetEnvironmentVariable("UNICORNACCOUNTSAPISERVICEBASEURL");
    }
}
