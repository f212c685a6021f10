/*
 * A message contract for one global whitelist entry, following the same rules as GlobalBlacklist.
 * Email is cut to 255 characters, and Description is cut to 250 characters, with null turned into
 * an empty string. The EmailType is kept as its int value.
 */
using System;
using System.Linq;

namespace MEC.Configuration.Base.ControlLists
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class GlobalWhitelist
    {
        private string _email;
        private string _description;

        public GlobalWhitelist()
        {
        }

        public GlobalWhitelist(string email, EmailType type)
        {
            this.Email = email;
            // For example, EmailType.Ip is stored as 0, which is also the value of an unset Type.
            Type = (int)type;
            Description = string.Empty;
        }

        public GlobalWhitelist(string email, EmailType type, string description)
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
                // Turning null into an empty string means Description is null only on a
                // parameterless instance that was never assigned.
                _description = (value == null ? String.Empty : value.Substring(0, Math.Min(250, value.Length)));
            }
        }
    }
}
