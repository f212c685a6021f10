/*
 * Static helpers drive the license-service flow on top of an IAuthorizationClient and a
 * CustomerInformationProvider. They register and authorize a user, keep the stored token fresh,
 * list licenses, pick one, and check or perform a free upgrade. Every call through the
 * authorization client is raced against Task.Delay using the caller's timeout in milliseconds. A
 * timeout or a failed Result is logged under the given category and turned into false, null or an
 * exception, depending on the method. InitializeUnicornAPI creates the provider and client the
 * other methods take. The token-based methods read AuthorizationResult.AuthorizationToken from the
 * provider, so the provider must already hold an authorization result.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnicornAuthorization.Providers;
using UnicornAuthorization;
using Unicorn.AccountsApi.Client.Models;
using UnicornAuthorization.Exceptions;
using System.Diagnostics;



namespace MEC.UnicornLicSvc.Base
{
    public class UnicornLicSvcBase
    {
        /// <summary>
        /// Refreshes the stored token if it has expired, then writes the result back to the
        /// provider and saves it. Returns false on a timeout or a failed refresh, and true
        /// otherwise.
        /// </summary>
        public static async Task<bool> ValidateAuthorizationToken(CustomerInformationProvider customerInformationProvider, IAuthorizationClient authorizationClient, int UNICORN_API_REQUEST_TIMOUT, string CATEGORY)
        {

            
            // verify auth token first
            var taskAuthorizationResult = authorizationClient.CheckAndUpdateAuthorizationToken(customerInformationProvider.AuthorizationResult);
            // Task.Delay takes milliseconds, so a value of 5000 gives the request five seconds; on
            // a timeout the request task is not awaited any further and its outcome is dropped.
            var completedTask = await Task.WhenAny(taskAuthorizationResult, Task.Delay(UNICORN_API_REQUEST_TIMOUT));

            if (completedTask == taskAuthorizationResult)
            {
                // Result does not block here because WhenAny returned this task, so it has
                // completed; an exception inside it would be rethrown as an AggregateException.
                if (taskAuthorizationResult.Result == null)
                {
                    LOG("CheckAndUpdateAuthorizationToken token re-authorization failed, please re-authorize with LANDETRO Account credentials", CATEGORY);
                    return false;
                }
                else
                {
                    // assign it to the customer information
                    customerInformationProvider.AuthorizationResult = taskAuthorizationResult.Result;
                    // The result is saved even when the token was still valid and the same
                    // instance came back.
                    customerInformationProvider.Save(); // also save this information for future use
                }

            }
            else
            {
                LOG("CheckAndUpdateAuthorizationToken Request TIMEOUT.", CATEGORY);
                return false;
            }


            return true;

        }

        public static bool isAutoSyncUnicorn()
        {
            // A new provider is built only to read its InitializedFromFile flag, so the answer
            // reflects the state the provider constructor sets up, not any instance the caller
            // holds.
            var customerInformationProvider = new CustomerInformationProvider();
            return customerInformationProvider.InitializedFromFile;
        }

        public static void desyncUnicorn()
        {
            CustomerInformationProvider.ClearInformation();
        }

        // verification if upgradable
        public static async Task<bool> VerifyLicenseUpgrade(string productKey, CustomerInformationProvider customerInformationProvider, IAuthorizationClient authorizationClient, int UNICORN_API_REQUEST_TIMOUT, string CATEGORY)
        {
            // The token is read straight from the provider without being refreshed, so calling
            // ValidateAuthorizationToken first keeps an expired token from being sent; a null
            // AuthorizationResult throws before any request is made.
            var taskVerifyLicenseUpgradeResponse = authorizationClient.IsFreeLicenseUpgradeable(customerInformationProvider.AuthorizationResult.AuthorizationToken, productKey);
            var completedTask = await Task.WhenAny(taskVerifyLicenseUpgradeResponse, Task.Delay(UNICORN_API_REQUEST_TIMOUT));

            if (completedTask == taskVerifyLicenseUpgradeResponse)
            {
                var verifyLicenseUpgradeResponse = taskVerifyLicenseUpgradeResponse.Result;
                // Only a successful Result yields true. A failure and a timeout both end in false,
                // so callers cannot tell them apart from the return value.
                if (verifyLicenseUpgradeResponse.Result.IsSuccess)
                {
                    return true;
                }
                else
                {
                    LOG($"VerifyLicenseUpgrade Request failed({verifyLicenseUpgradeResponse.Result.Code})", CATEGORY);
                }
            }
            else
            {
                LOG("VerifyLicenseUpgrade Request TIMEOUT.", CATEGORY);
            }
            return false;
        }

        // Upgrade license
        public static async Task<string> UpgradeFreeLicense(string productKey, CustomerInformationProvider customerInformationProvider, IAuthorizationClient authorizationClient, int UNICORN_API_REQUEST_TIMOUT, string CATEGORY)
        {
            var taskUpgradeFreeLicenseResponse = authorizationClient.UpgradeFreeLicense(customerInformationProvider.AuthorizationResult.AuthorizationToken, productKey);

            var completedTask = await Task.WhenAny(taskUpgradeFreeLicenseResponse, Task.Delay(UNICORN_API_REQUEST_TIMOUT));

            if (completedTask == taskUpgradeFreeLicenseResponse)
            {
                var upgradeFreeLicenseResponse = taskUpgradeFreeLicenseResponse.Result;
                if (upgradeFreeLicenseResponse.Result.IsSuccess)
                {
                    // Returns the ProductKey carried by the response; a failure or a timeout
                    // returns null.
                    return upgradeFreeLicenseResponse.ProductKey;
                }
                else
                {
                    LOG($"UpgradeFreeLicense Request failed({upgradeFreeLicenseResponse.Result.Code})", CATEGORY);
                    return null;
                }
            }
            else
            {
                LOG("UpgradeFreeLicense Request TIMEOUT.", CATEGORY);
                return null;
            }

        }

        public static async Task<List<License>> GetAvailableLicenses(CustomerInformationProvider customerInformationProvider,IAuthorizationClient authorizationClient,int UNICORN_API_REQUEST_TIMOUT,string CATEGORY)
        {
            var taskGetCurrentLicensesResponse = authorizationClient.GetCurrentLicensesAsync(customerInformationProvider.AuthorizationResult.AuthorizationToken);

            var completedTask = await Task.WhenAny(taskGetCurrentLicensesResponse, Task.Delay(UNICORN_API_REQUEST_TIMOUT));

            if (completedTask == taskGetCurrentLicensesResponse)
            {
                var getCurrentLicensesResponse = taskGetCurrentLicensesResponse.Result;
                if (getCurrentLicensesResponse.Result.IsSuccess)
                {
                    // A non-null list from here is what SelectLicenseProcessRules expects; a
                    // failed Result or a timeout falls through to null.
                    return getCurrentLicensesResponse.Licenses;
                }
                else
                {
                    LOG($"GetCurrentLicensesAsync Request failed({getCurrentLicensesResponse.Result.Code})", CATEGORY);
                }
            }
            else
            {
                LOG("GetCurrentLicensesAsync Request TIMEOUT.", CATEGORY);
            }
            return null;
        }

        /// <summary>
        /// Walks the licenses in order, keeping one candidate, and the first license is taken as it
        /// is. A later license replaces the candidate when the candidate is expired, even if the
        /// later one is also expired, or when the candidate is a trial and the later one is not.
        /// Example: for [expired A, trial B, active C], A is taken, then B replaces A because A is
        /// expired, then C replaces B because B is a trial and C is not. An empty list returns
        /// null; a null list throws when foreach reads it.
        /// </summary>
        public static License SelectLicenseProcessRules(List<License> licenses)
        {

            License currentLicense = null;
            foreach (var license in licenses) // evaluate licenses
            {
                if (currentLicense != null)
                {
                    if (currentLicense.IsExpired == true || (currentLicense.IsTrial == true && license.IsTrial == false)) // If the current license is expired, or it is a trial license and the evaluated license is not, select the evaluated license.
                    {
                        currentLicense = license; // select
                    }
                    else if (currentLicense.IsExpired == false && currentLicense.IsTrial == false && license.IsExpired == false && license.IsTrial == false) // The license modes of both licenses are activated.
                    {
                        // DateTime.Now is local time, unlike the UtcNow expiry check in
                        // AuthorizationClient; a current license that has already started is never
                        // replaced in this branch.
                        if (currentLicense.LicenseStartDate != null && currentLicense.LicenseStartDate > DateTime.Now)
                        {
                            if (license.LicenseStartDate != null && license.LicenseStartDate > DateTime.Now)
                            {
                                // Both end dates must be present; the later end date wins, and a
                                // tie keeps the current license.
                                if (currentLicense.LicenseEndDate != null && license.LicenseEndDate != null && currentLicense.LicenseEndDate < license.LicenseEndDate)
                                {
                                    currentLicense = license; // select
                                }

                            }
                        }

                    }
                }
                else
                {
                    currentLicense = license;
                }


            }
            return currentLicense;
        }


        /// <summary>
        /// Registers the product when the user has no stored client ID, then authorizes, maps the
        /// result into the provider and saves it. Failures are thrown as exceptions rather than
        /// returned as false, so true is the only outcome that does not throw.
        /// </summary>
        public static async Task<bool> CreateOrReAuthorizeUnicornLicense(string username, string userpasswd, CustomerInformationProvider customerInformationProvider, AuthorizationClient authorizationClient, int UNICORN_API_REQUEST_TIMOUT, string CATEGORY)
        {
            // Read before registration; the same value is written back with SetClientId once
            // registration succeeds or is tolerated.
            string savedClientId = customerInformationProvider.ClientIdProvider.GetClientId(username);

            if (!customerInformationProvider.ClientIdProvider.UserHasId(username))
            {
                var taskRegisterProductResponse = authorizationClient.RegisterProductAsync(username, userpasswd);
                var completedTask = await Task.WhenAny(taskRegisterProductResponse, Task.Delay(UNICORN_API_REQUEST_TIMOUT));

                if (completedTask == taskRegisterProductResponse)
                {
                    var registerProductResponse = taskRegisterProductResponse.Result;
                    if (registerProductResponse.Result.IsSuccess)
                    {
                        LOG("RegisterProductAsync::Request new registration created.");
                    }
                    else
                    {
                        // For this code the failure is only logged, and the flow continues to
                        // SetClientId and authorization instead of throwing.
                        if (registerProductResponse.Result.Code == -60110)
                        {
                            LOG("RegisterProductAsync::Client ID already exists at LANDETRO Account, most probable cause is that the config file has been removed");
                        }
                        else
                        {
                            LOG($"RegisterProductAsync::Request failed({registerProductResponse.Result.Code}: {registerProductResponse.Result.Message}[{UNICORN_API_REQUEST_TIMOUT}]).", CATEGORY);
                            // throw error to abort finishing the authorization process
                            if (registerProductResponse.Result.Code == -401)
                            {
                                // A -401 code throws UnicornAuthorizationException, the same type
                                // used for a failed authorization below; every other code throws
                                // UnicornRegistrationException.
                                throw new UnicornAuthorizationException($"A failure occured while registering the user with code [{registerProductResponse.Result.Code}] : {registerProductResponse.Result.Message}");
                            }
                            throw new UnicornRegistrationException($"A failure occured while registering the product with code [{registerProductResponse.Result.Code}] : {registerProductResponse.Result.Message}");
                        }
                    }
                }
                else
                {
                    LOG("RegisterProductAsync::Request TIMEOUT.", CATEGORY);
                    // A timeout aborts the method before any client ID is stored or any
                    // authorization is attempted.
                    throw new UnicornLicSvcException("The registration request to LANDETRO Accounts timed out"); // timeout // abort
                }
                customerInformationProvider.ClientIdProvider.SetClientId(username, savedClientId);
            }
            else
            {
                LOG("RegisterProductAsync::ClientID for \"" + username + "\" found: " + customerInformationProvider.ClientIdProvider.GetClientId(username));
            }

            // ClientID is unique, can be reused
            var taskAuthorizationResponse = authorizationClient.AuthorizeAsync(username, userpasswd);

            var completedTask1 = await Task.WhenAny(taskAuthorizationResponse, Task.Delay(UNICORN_API_REQUEST_TIMOUT));

            if (completedTask1 == taskAuthorizationResponse)
            {
                var authorizationResponse = taskAuthorizationResponse.Result;
                if (authorizationResponse.Result.IsSuccess)
                {
                    // Only the provider's in-memory AuthorizationResult changes here; the Save
                    // call at the end persists it.
                    authorizationClient.SetAuthorizationData(username, customerInformationProvider, authorizationResponse);
                    LOG("AuthorizeAsync::Request new authorization created.", CATEGORY);
                }
                else
                {

                    LOG($"AuthorizeAsync::Request failed({authorizationResponse.Result.Code}: {authorizationResponse.Result.Message}[{UNICORN_API_REQUEST_TIMOUT}]).", CATEGORY);
                    // either or both of username and password is wrong
                    throw new UnicornAuthorizationException($"A failure occured while authorizing the user with code [{authorizationResponse.Result.Code}] : {authorizationResponse.Result.Message}");
                }
            }
            else
            {
                LOG("AuthorizeAsync::Request TIMEOUT.", CATEGORY);
                throw new UnicornLicSvcException("The authorization request to LANDETRO Accounts timed out"); // timeout // abort
            }

            // Reached only after a successful authorization, since every failure path above
            // throws.
            customerInformationProvider.Save();
            return true;
        }

        

        /// <summary>
        /// Creates the provider and a client bound to the username's stored client ID. The client
        /// is built even when the user has no ID, and the return value tells the caller which case
        /// applies.
        /// </summary>
        public static bool InitializeUnicornAPI(out CustomerInformationProvider customerInformationProvider, out AuthorizationClient authorizationClient, string username)
        {
            customerInformationProvider = new CustomerInformationProvider();
            var authorizationConfiguration = new UnicornAuthorization.Configuration.AuthorizationConfiguration();
            var authorizationResultMapper = new UnicornAuthorization.Helpers.AuthorizationResultMapper();

            var clientId = customerInformationProvider.ClientIdProvider.GetClientId(username);

            LOG("InitializeUnicornAPI-ClientID: " + clientId);
            LOG("InitializeUnicornAPI-customerInformationProvider.InitializedFromFile: " + customerInformationProvider.InitializedFromFile.ToString());

            authorizationClient = new AuthorizationClient(clientId, authorizationConfiguration, authorizationResultMapper);
            return customerInformationProvider.ClientIdProvider.UserHasId(username);
        }


        public static void LOG(string msg, string category="UnicornLicSvc")
        {
            // Trace.WriteLine passes the category to each registered trace listener; when no
            // category is given, the default one is used.
            Trace.WriteLine((msg), category);
        }

    }
}
