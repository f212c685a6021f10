// Stands in for the accounts API client's exception type (vendor library, not served).
// Really: thrown when the service's answer cannot be read.
using System;
using System.Runtime.Serialization;

namespace Unicorn.AccountsApi.Client.Exceptions
{
    [Serializable]
    public class AccountsApiException : Exception
    {
        public AccountsApiException(string message) : base(message) { }
        public AccountsApiException(string message, Exception innerException) : base(message, innerException) { }
        protected AccountsApiException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
