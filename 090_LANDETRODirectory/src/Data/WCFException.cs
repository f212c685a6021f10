using System;
using System.Runtime.Serialization;
using LANDETRO.Common;

namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// Represents an error that occurs during WCF operation
    /// </summary>
    [Serializable]
    public class WCFException : LocalizedException
    {
        protected string LocalizedPrefix { get { return "ERROR.WCF"; } }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public WCFException()
            : base(WCFError.Unknown.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', WCFError.Unknown.ToString());
            iEventID = 6101;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The WCFError error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public WCFException(WCFError error)
            : base(error.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error.ToString());
            iEventID = (int)error;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The string error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public WCFException(string error)
            : base(error.ToString())
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error);
            iEventID = 6101;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The string error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public WCFException(string error, Exception inner)
            : base(error.ToString(), inner)
        {
            strLocalizedID = string.Concat(LocalizedPrefix, '.', error);
            iEventID = 6101;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="error"> The WCFError error to be reffered and used as an extendedMessage in the newly created UserException</param>
        public WCFException(WCFError error, Exception inner)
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
        public WCFException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
