/*
 * Builds an impersonating Exchange Web Services client for one mailbox, using the shared service
 * account as its credentials. GetExchangeService and GetExchangeServiceTest fill an
 * AutodiscoverySettings object and pass it to AutoDiscover or AutoDiscoverTest. Those either use
 * the configured service URL or run autodiscovery on the mailbox address, then attach the proxy
 * and the impersonation id. A WebException escaping the first attempt triggers a proxy check and
 * one retry with the same settings. The test pair returns null on a malformed configured URL
 * instead of falling back to autodiscovery, and lets an exception from its retry reach the caller.
 */
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;
using System;
using Microsoft.Exchange.WebServices.Data;

namespace MEC.ExInfoStore
{
    class Autodiscovery
    {
        /// <summary>
        /// Gets Exchange Service
        /// </summary>
        /// <param name="impersonatedUser">Impersonated user SMTP address</param>
        /// <param name="exchangeWebServiceURL">Exchange webservices URL</param>
        /// <param name="ignoreSSLPolicy">Ignore SSL policy during autodiscovery</param>
        /// <returns>Exchange Service</returns>
        internal ExchangeService GetExchangeService(string impersonatedUser, string exchangeWebServiceURL, bool ignoreSSLPolicy)
        {
            // Created before the try so the WebException handler can reuse the same settings for
            // its retry.
            AutodiscoverySettings settings = new AutodiscoverySettings();

            try
            {
                Log.Info("Getting Exchange Service <<<");

                // Because the id type is always SmtpAddress in this method, AutoDiscover runs
                // autodiscovery on this address, not on the service account name.
                settings.ImpersonatedUser = impersonatedUser;
                settings.ImpersonatedUserType = ConnectingIdType.SmtpAddress;
                // ServiceUtils.ServiceUser supplies the User, Password and Domain that
                // AutoDiscover turns into a NetworkCredential.
                settings.Credentials = ServiceUtils.ServiceUser;
                settings.ExchangeWebServiceURL = exchangeWebServiceURL;
                settings.IgnoreSSLPolicy = ignoreSSLPolicy;

                // AutoDiscover catches only AutodiscoverRemoteException. A WebException from it
                // lands in the catch below, and any other exception lands in the general catch.
                return AutoDiscover(settings);
            }
            catch (WebException wex)
            {
                Log.Error("Autodiscovery::GetExchangeService:: Web Exception encountered. Checking for proxy.");              

                // AutoDiscover reads ProxyUtilities.Proxy on every call, so the retry below picks
                // up its value after this check.
                ProxyUtilities.CheckException(wex);

                // retry autodiscovery
                try
                {
                    // Only one retry is made. A second failure of any type is logged and turned
                    // into null, so callers must handle a null service.
                    return AutoDiscover(settings);
                }
                catch (Exception retryEx)
                {
                    Log.Error(string.Format("Autodiscovery::GetExchangeService:: Failure encountered: {0}", retryEx));
                    return null;
                }
            }
            catch (Exception Ex)
            {
                // Failures other than WebException are not retried and give null.
                Log.Error(string.Format("Autodiscovery::GetExchangeService:: Failure encountered: {0}", Ex));
                return null;
            }
        }


        /// <summary>
        /// Gets Exchange Service
        /// </summary>
        /// <param name="impersonatedUser">Impersonated user SMTP address</param>
        /// <param name="exchangeWebServiceURL">Exchange webservices URL</param>
        /// <param name="ignoreSSLPolicy">Ignore SSL policy during autodiscovery</param>
        /// <returns>Exchange Service</returns>
        internal Microsoft.Exchange.WebServices.Data.ExchangeService GetExchangeServiceTest(string impersonatedUser, string exchangeWebServiceURL, bool ignoreSSLPolicy)
        {
            AutodiscoverySettings settings = new AutodiscoverySettings();

            try
            {
                Log.Info("Getting Exchange Service <<<");

                settings.ImpersonatedUser = impersonatedUser;
                settings.ImpersonatedUserType = ConnectingIdType.SmtpAddress;
                settings.Credentials = ServiceUtils.ServiceUser;
                settings.ExchangeWebServiceURL = exchangeWebServiceURL;
                settings.IgnoreSSLPolicy = ignoreSSLPolicy;

                // Same flow as GetExchangeService, but routed through AutoDiscoverTest, which
                // sends no mailbox failure notification.
                return AutoDiscoverTest(settings);
            }
            catch (WebException wex)
            {
                Log.Error("Autodiscovery::GetExchangeServiceTest:: Web Exception encountered. Checking for proxy.");

                // The retry after this check is not wrapped in a try, so an exception from the
                // second attempt propagates to the caller instead of becoming null.
                ProxyUtilities.CheckException(wex);

                // retry autodiscovery
                return AutoDiscoverTest(settings);
            }
            catch (Exception Ex)
            {
                Log.Error(string.Format("Autodiscovery::GetExchangeServiceTest:: Failure encountered: {0}", Ex));
                return null;
            }
        }


        /// <summary>
        /// Exchange get exchange service autodiscovery
        /// </summary>
        /// <param name="settings">Autodiscovery settings</param>
        /// <returns>Exchange endpoint</returns>
        private Microsoft.Exchange.WebServices.Data.ExchangeService AutoDiscover(AutodiscoverySettings settings)
        {

            // The try handles only AutodiscoverRemoteException. WebException and other failures
            // propagate to the caller, which decides whether to retry.
            try
            {

                Microsoft.Exchange.WebServices.Data.ExchangeService exchs = new Microsoft.Exchange.WebServices.Data.ExchangeService(ExchangeVersion.Exchange2007_SP1);
                // These are the service account's credentials; the mailbox itself is reached
                // through the impersonation id set at the end.
                exchs.Credentials = new System.Net.NetworkCredential(settings.Credentials.User, settings.Credentials.Password, settings.Credentials.Domain);
                exchs.TraceEnabled = false;

                // Ignore SSL error
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    delegate(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                    {
                        // ServicePointManager.ServerCertificateValidationCallback is process-wide,
                        // so this delegate governs every HTTPS connection validated through
                        // ServicePointManager until it is replaced. It captures this settings
                        // object, and a certificate with errors passes only when IgnoreSSLPolicy
                        // is true.
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None || settings.IgnoreSSLPolicy;
                    };

                // Defaults to the service account name. It is replaced below by the impersonated
                // address when the id type is SmtpAddress.
                string userSMTP = settings.Credentials.User;
                Log.Info("Autodiscovery::Autodiscover::Credentials User = " + settings.Credentials.User);

                if (settings.ImpersonatedUserType == ConnectingIdType.SmtpAddress)
                {
                    userSMTP = settings.ImpersonatedUser;

                    Log.Info("Autodiscovery::Autodiscover::Impersonated User = " + settings.ImpersonatedUser);
                }

                // A null, empty or whitespace-only URL means autodiscovery by address; any other
                // value is used as the endpoint directly.
                if (string.IsNullOrWhiteSpace(settings.ExchangeWebServiceURL))
                {
                    exchs.AutodiscoverUrl(userSMTP);
                }
                else
                {
                    try
                    {
                        Log.Info("Autodiscovery::Autodiscover::Exchange Web Services URL = " + settings.ExchangeWebServiceURL);
                        // new Uri throws on a malformed or relative string such as "server/EWS",
                        // which sends control to the fallback below.
                        exchs.Url = new Uri(settings.ExchangeWebServiceURL);
                    }
                    catch
                    {
                        Log.Warn("Autodiscovery::Autodiscover:: Custom discovery URL failed. Trying using AutoDiscovery URL");

                        // A malformed configured URL is treated as if none were configured.
                        exchs.AutodiscoverUrl(userSMTP);
                    }
                }

                // Add proxy
                exchs.WebProxy = ProxyUtilities.Proxy;

                // The impersonation id uses the same type and address as the autodiscovery lookup,
                // so requests act on that mailbox under the service account's credentials.
                var userId = new ImpersonatedUserId(settings.ImpersonatedUserType, settings.ImpersonatedUser);

                exchs.ImpersonatedUserId = userId;

                Log.Info("Getting Exchange Service >>>");

                return exchs;
            }
            catch (AutodiscoverRemoteException arex)
            {
                // Remote autodiscovery errors are reported per mailbox and not rethrown, so
                // GetExchangeService never retries them.
                Utilities.NotifyMailboxFail(settings.ImpersonatedUser, arex.Message);
                Log.Error(string.Format("Autodiscovery::Autodiscover:: Failure encountered: {0}", arex));
                return null;
            }
        }


        /// <summary>
        /// Exchange get exchange service autodiscovery
        /// </summary>
        /// <param name="settings">Autodiscovery settings</param>
        /// <returns>Exchange endpoint</returns>
        private Microsoft.Exchange.WebServices.Data.ExchangeService AutoDiscoverTest(AutodiscoverySettings settings)
        {

            try
            {

                Microsoft.Exchange.WebServices.Data.ExchangeService exchs = new Microsoft.Exchange.WebServices.Data.ExchangeService(ExchangeVersion.Exchange2007_SP1);
                exchs.Credentials = new System.Net.NetworkCredential(settings.Credentials.User, settings.Credentials.Password, settings.Credentials.Domain);
                exchs.TraceEnabled = false;

                // Ignore SSL error
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    delegate(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None || settings.IgnoreSSLPolicy;
                    };

                string userSMTP = settings.Credentials.User;
                Log.Info("Autodiscovery::Autodiscover::Credentials User = " + settings.Credentials.User);

                if (settings.ImpersonatedUserType == ConnectingIdType.SmtpAddress)
                {
                    userSMTP = settings.ImpersonatedUser;

                    Log.Info("Autodiscovery::Autodiscover::Impersonated User = " + settings.ImpersonatedUser);
                }

                if (string.IsNullOrWhiteSpace(settings.ExchangeWebServiceURL))
                {
                    exchs.AutodiscoverUrl(userSMTP);
                }
                else
                {
                    try
                    {
                        Log.Info("Autodiscovery::Autodiscover::Exchange Web Services URL = " + settings.ExchangeWebServiceURL);
                        // There is no fallback here: a malformed URL makes this method return null
                        // rather than autodiscover.
                        exchs.Url = new Uri(settings.ExchangeWebServiceURL);
                    }
                    catch
                    {
                        Log.Warn("Autodiscovery::Autodiscover:: Custom discovery URL failed.");
                        return null;
                    }
                }

                // Add proxy
                exchs.WebProxy = ProxyUtilities.Proxy;

                var userId = new ImpersonatedUserId(settings.ImpersonatedUserType, settings.ImpersonatedUser);

                exchs.ImpersonatedUserId = userId;

                Log.Info("Getting Exchange Service >>>");

                return exchs;
            }
            catch (AutodiscoverRemoteException arex)
            {
                // Unlike AutoDiscover, this sends no mailbox failure notification for remote
                // autodiscovery errors.
                Log.Error(string.Format("Autodiscovery::Autodiscover:: Failure encountered: {0}", arex));
                return null;
            }
        }
    }

}
