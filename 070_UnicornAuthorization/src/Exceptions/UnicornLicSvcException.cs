/*
 * Base exception for this library; both shown exception types derive from it, so one catch can
 * handle them all. Its four constructors mirror Exception's, and [Serializable] plus the protected
 * serialization constructor support runtime serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace UnicornAuthorization.Exceptions
{
    [Serializable]
    public class UnicornLicSvcException : Exception 
    {
        public UnicornLicSvcException()
            : base()
        { }

        public UnicornLicSvcException(string message)
            : base(message)
        { }

        public UnicornLicSvcException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected UnicornLicSvcException(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        { }
    }
}
