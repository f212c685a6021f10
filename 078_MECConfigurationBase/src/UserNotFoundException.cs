/*
 * A serializable exception that carries only a message. Its protected constructor lets the runtime
 * rebuild it from serialized data.
 */
using System;
using System.Runtime.Serialization;


namespace MEC.Configuration.Base
{
    [Serializable]
    public class UserNotFoundException : Exception
    {
        public UserNotFoundException(string message) : base(message)
        {
        }

        protected UserNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
