/*
 * Bundles what is needed to connect to Exchange Web Services: credentials, the service URL, an
 * SSL-policy override flag, and the user to impersonate with its identifier type.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

namespace MEC.ExInfoStore
{
    internal class AutodiscoverySettings
    {
        internal Credentials Credentials{ get; set; }
        internal Boolean IgnoreSSLPolicy { get; set; }
        internal String ExchangeWebServiceURL{ get; set; }
        internal String ImpersonatedUser { get; set; }
        internal ConnectingIdType ImpersonatedUserType { get; set; }
    }
}
