/*
 * Holds a user name, domain and password, with the password kept in a SecureString rather than a
 * plain string.
 */
using System;
using System.Xml.Serialization;
using SelraNix.ML.MECS;
using SelraNix.RemotingActivator;
using CalnoNor;
using ML.Svc.Base.CS;
using ML.Svc.Base;
using System.Security;
using System.Security.Cryptography;


namespace MEC.ExInfoStore
{
    internal class Credentials
    {
        internal String User { get; set; }
        internal SecureString Password { get; set; }
        internal String Domain { get; set; }
    }
}
