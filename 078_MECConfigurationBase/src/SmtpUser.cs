/*
 * Pairs a mail address with a string ID, both sent as WCF message headers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;


namespace MEC.Configuration.Base
{
    [Serializable]
    [MessageContract]
    public class SmtpUser
    {
        [MessageHeader]
        public virtual string ID { get; set; }
        [MessageHeader]
        public virtual string Mail { get; set; }

        public SmtpUser()
        {
            // A new instance gets a fresh GUID in braced "B" form until a caller replaces it.
            ID = System.Guid.NewGuid().ToString("B");
        }
    }
}
