/*
 * Sorts items by the whole number before the first semicolon of their string form, so "10;b.txt"
 * sorts after "3;a.txt" (3 is less than 10) instead of coming first as it would in a text sort.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace   SelraNix.Configuration
{
    public class AttachmentSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            // Both sides are split on ';' and their first pieces are parsed; if a piece is not a
            // whole number, Convert.ToInt32 throws instead of returning a result.
            if (Convert.ToInt32(x.ToString().Split(';')[0]) < Convert.ToInt32((y.ToString().Split(';')[0])))
            {
                return -1;
            }
            if (Convert.ToInt32(x.ToString().Split(';')[0]) == Convert.ToInt32((y.ToString().Split(';')[0])))
            {
                return 0;
            }
            if (Convert.ToInt32(x.ToString().Split(';')[0]) > Convert.ToInt32((y.ToString().Split(';')[0])))
            {
                return 1;
            }
            return int.MaxValue;
        }
    }
}
