/*
 * Error of the quarantine store's database engine (ESE/Jet): the Jet error code of the failed call
 * (for example -1603, no current record, when a snapshot has no pages).
 */
using System;

namespace ESE
{
    [Serializable]
    public class JetException : Exception
    {
        private int errorCode;

        public JetException(int errorCode, string message) : base(message)
        {
            this.errorCode = errorCode;
        }

        protected JetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            errorCode = info.GetInt32("ErrorCode");
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorCode", errorCode);
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }
    }
}
