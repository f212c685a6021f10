/*
 * Orders strings of the form "number;rest" by the integer before the first semicolon.
 */
using System;
using System.Collections;

namespace SelraNix.Configuration
{
    public class ContentCheckingSorter : IComparer
    {		
        public int Compare(Object x, Object y)
        {
            // This is a numeric, not a text, comparison, so "2;a" sorts before "10;b". A prefix
            // that is not an integer makes Convert.ToInt32 throw a FormatException.
            if (Convert.ToInt32((x.ToString().Split(';'))[0]) < Convert.ToInt32((y.ToString().Split(';'))[0]))
            {
                return -1;
            }
            else if (Convert.ToInt32((x.ToString().Split(';'))[0]) == Convert.ToInt32((y.ToString().Split(';'))[0]))
            {
                return 0;
            }
            else if (Convert.ToInt32((x.ToString().Split(';'))[0]) > Convert.ToInt32((y.ToString().Split(';'))[0]))
            {
                return 1;
            }
            return (int.MaxValue);
        }
    }
}
