using System;
using System.Runtime.Serialization;
using LANDETRO.Common;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Represents an error that occurs during LANDETRODirectory operation
    /// </summary>
    [Serializable]
    public class LANDETRODirectoryException : LocalizedException
    {
        protected string LocalizedPrefix { get { return "ERROR.GFIDIRECTORY"; } }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LANDETRODirectoryException()
            : base(LANDETRODirectoryError.Unknown.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', LANDETRODirectoryError.Unknown.ToString());
            iEventID = 1000;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The PasswordValidation error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public LANDETRODirectoryException(PasswordValidation error)
            : base(error.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)error;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The LANDETRODirectoryError error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public LANDETRODirectoryException(LANDETRODirectoryError error)
            : base(error.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)error;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The string error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public LANDETRODirectoryException(string error)
            : base(error.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error);
            iEventID = 1000;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The LANDETRODirectoryError error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public LANDETRODirectoryException(LANDETRODirectoryError error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)error;
        }

        /// <summary>
        /// The Serialization constructor.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="context">The context.</param>
        protected LANDETRODirectoryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The string error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public LANDETRODirectoryException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error);
            iEventID = 1000;
        }
    }
}
