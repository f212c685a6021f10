/*
 * A message contract for one global blocklist entry. It holds the entry text capped at 255
 * characters, its EmailType stored as an int and a description capped at 250 characters. The typed
 * constructors convert the enum to its number and always set Description, while the parameterless
 * one leaves both strings null.
 */
using System;
using System.Linq;

namespace MEC.Configuration.Base.ControlLists
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class GlobalBlacklist
    {
        private string _email;
        private string _description;

        public GlobalBlacklist()
        {
        }

        public GlobalBlacklist(string email, EmailType type)
        {
            this.Email = email;
            // Stored as the enum's number, so for example EmailType.Domain becomes 3.
            Type = (int)type;
            // Set explicitly so that this constructor path never leaves Description null.
            Description = string.Empty;
        }

        public GlobalBlacklist(string email, EmailType type, string description)
        {
            this.Email = email;
            Type = (int)type;
            Description = description;
        }

        [System.ServiceModel.MessageHeader]
        public virtual int Id { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string Email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value.Substring(0, Math.Min(255, value.Length));
            }
        }

        [System.ServiceModel.MessageHeader]
        public virtual int Type { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // A null description becomes an empty string; longer text keeps only its first 250
                // characters.
                _description = (value == null)? String.Empty : value.Substring(0, Math.Min(250, value.Length));
            }
        }
    }
}
