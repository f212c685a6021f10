/*
 * Tracks an address for auto-whitelisting together with a count and a timestamp. The constructors
 * default Count to 1 and TimeStamp to the current local time unless these are passed in. Every set
 * of Email truncates it to at most 255 characters.
 */
using System;
using System.Linq;

namespace MEC.Configuration.Base.ControlLists
{
    [Serializable]
    [System.ServiceModel.MessageContract]
    public class AutoWhitelist
    {
        private string _email;

        public AutoWhitelist()
        {
            Count = 1;
            // DateTime.Now gives local time, not UTC.
            TimeStamp = DateTime.Now;
        }

        public AutoWhitelist(string email)
        {
            this.Email = email;
            Count = 1;
            TimeStamp = DateTime.Now;
        }

        public AutoWhitelist(string email, int count)
        {
            this.Email = email;
            Count = count;
            TimeStamp = DateTime.Now;
        }

        public AutoWhitelist(string email, int count, DateTime timestamp)
        {
            this.Email = email;
            Count = count;
            TimeStamp = timestamp;
        }

        [System.ServiceModel.MessageHeader]
        public virtual int Id { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual string Email
        {
            get { return _email; }
            // A 300-character address keeps its first 255 characters; shorter values pass through
            // whole.
            set { _email = value.Substring(0, Math.Min(255, value.Length)); }
        }

        [System.ServiceModel.MessageHeader]
        public virtual int Count { get; set; }

        [System.ServiceModel.MessageHeader]
        public virtual DateTime TimeStamp { get; set; }
    }
}
