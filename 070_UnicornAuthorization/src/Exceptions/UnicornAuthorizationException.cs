/*
 * A UnicornLicSvcException subtype that adds no state of its own. Each of its four constructors
 * passes its arguments straight to the base, including the protected serialization constructor, so
 * it stays usable with runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace UnicornAuthorization.Exceptions
{
    [Serializable]
    public class UnicornAuthorizationException : UnicornLicSvcException
    {
        public UnicornAuthorizationException()
            : base()
        { }

        public UnicornAuthorizationException(string message)
            : base(message)
        { }

        public UnicornAuthorizationException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected UnicornAuthorizationException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        { }
    }
}
