/*
 * A UnicornLicSvcException subtype that adds no state of its own. Every constructor forwards its
 * arguments unchanged to the base, and the protected serialization constructor keeps the type
 * usable with runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace UnicornAuthorization.Exceptions
{
    [Serializable]
    public class UnicornRegistrationException : UnicornLicSvcException
    {
        public UnicornRegistrationException()
            : base()
        { }

        public UnicornRegistrationException(string message)
            : base(message)
        { }

        public UnicornRegistrationException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected UnicornRegistrationException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        { }
    }
}
