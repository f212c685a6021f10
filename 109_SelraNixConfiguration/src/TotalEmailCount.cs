/*
 * Holds one email count for a date, tagged with an integer Enumeration. The constructor sets all
 * three values, and each stays settable afterwards.
 */
using System;

namespace SelraNix.Configuration
{
    public class TotalEmailCount
    {
        public int Enumeration { get; set; }
        public DateTime Date { get; set; }
        public int Count { get; set; }

        public TotalEmailCount(int enumeration, DateTime date, int count)
        {
            Enumeration = enumeration;
            Date = date;
            Count = count;
        }
    }
}
