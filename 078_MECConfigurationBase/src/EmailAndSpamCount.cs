/*
 * Defines a marker attribute with no members, which is applied to several EmailLog properties, and
 * a serializable pair of integers: an enumeration value and a count. The constructor sets both,
 * and both stay settable afterwards.
 */
using System;


namespace MEC.Configuration.Base
{
    public class IndexableAttribute : Attribute
    {
        public IndexableAttribute()
            : base()
        {
        }
    }

    [Serializable]
    public class EmailCount
    {
        private int enumeration;

        public int Enumeration
        {
            get { return enumeration; }
            set { enumeration = value; }
        }
        private int count;

        public int Count
        {
            get { return count; }
            set { count = value; }
        }

        public EmailCount(int enumeration, int count)
        {
            this.enumeration = enumeration;
            this.count = count;
        }
    }
}
