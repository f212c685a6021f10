/*
 * Describes a perimeter SMTP server by ID, IP text and description; as a WCF message contract,
 * each of these travels as a message header.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel;


namespace MEC.Configuration.Base
{
    [Serializable]
    [MessageContract]
    public class PerimeterSmtpServer
    {
        [MessageHeader]
        public virtual int ID { get; set; }

        [MessageHeader]
        public virtual String IP { get; set; }
        [MessageHeader]
        public virtual String Description { get; set; }
    }
}
