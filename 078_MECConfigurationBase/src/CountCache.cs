/*
 * Stores a list of email counts and two timestamp strings in a serializable class, where the
 * constructor copies the given list but the EmailCount setter shares it.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class CountCache
    {
        private List<EmailCount> emailCount = new List<EmailCount>();
        /// <summary>
        /// Local time on a 24-hour clock, such as "2020-03-05 14:07:09", and nothing later checks
        /// that the text keeps this form.
        /// </summary>
        private string minDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        private string maxDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        public CountCache()
        {
        }

        public CountCache(List<EmailCount> emailCount, string minDateTime, string maxDateTime)
        {
            // AddRange copies the entries into this object's own list, so later changes to the
            // caller's list do not show here; a null list throws ArgumentNullException.
            this.emailCount.AddRange(emailCount);
            this.minDateTime = minDateTime;
            this.maxDateTime = maxDateTime;
        }

        public List<EmailCount> EmailCount
        {
            get { return emailCount; }
            // Unlike the constructor, this keeps the caller's list itself and accepts null.
            set { emailCount = value; }
        }

        public string MinDateTime
        {
            get { return minDateTime; }
            set { minDateTime = value; }
        }

        public string MaxDateTime
        {
            get { return maxDateTime; }
            set { maxDateTime = value; }
        }
    }
}
