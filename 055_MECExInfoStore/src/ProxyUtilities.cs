/*
 * Holds the process-wide proxy used for web requests and turns it off after certain HTTP failures.
 * Proxy starts as the system proxy, and UseProxy swaps between that and a WebProxy with no
 * address.
 */
using System.Net;

namespace MEC.ExInfoStore
{
    internal static class ProxyUtilities
    {
        static IWebProxy webProxy = WebRequest.GetSystemWebProxy();
        
        internal static IWebProxy Proxy { get { return webProxy; } }

        internal static void UseProxy(bool enable)
        {
            // A WebProxy with a null address sends requests straight to the server.
            if (enable)
                webProxy = WebRequest.GetSystemWebProxy();
            else
                webProxy = new WebProxy((string)null);
        }
        /// <summary>
        /// Turns the proxy off on protocol errors with status 502, 504, 407 or 401, or with no HTTP
        /// response. Only UseProxy(true) turns it back on.
        /// </summary>
        public static void CheckException(WebException we)
        {
            if (we.Status == WebExceptionStatus.ProtocolError)
            {
                if ((we.Response != null) && (we.Response is HttpWebResponse))
                {
                    HttpWebResponse hwr = (HttpWebResponse)we.Response;
                    if ((hwr.StatusCode == HttpStatusCode.BadGateway) ||
                        (hwr.StatusCode == HttpStatusCode.GatewayTimeout) ||
                        (hwr.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) ||
                        (hwr.StatusCode == HttpStatusCode.Unauthorized)
                        )
                    {
                        ProxyUtilities.UseProxy(false);
                    }
                }
                else
                {
                    ProxyUtilities.UseProxy(false);
                }
            }
        }

    }
}
