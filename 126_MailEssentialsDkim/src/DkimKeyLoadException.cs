using System;

namespace MailEssentials.Dkim
{
    /// <summary>
    /// Exception thrown when there is an error loading an RSA private key
    /// </summary>
    public class DkimKeyLoadException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the DkimKeyLoadException class
        /// </summary>
        public DkimKeyLoadException() { }

        /// <summary>
        /// Initializes a new instance of the DkimKeyLoadException class with a specified error message
        /// </summary>
        public DkimKeyLoadException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the DkimKeyLoadException class with a specified error message and inner exception
        /// </summary>
        public DkimKeyLoadException(string message, Exception innerException) : base(message, innerException) { }
    }
}
