/*
 * Holds recipients in order and numbers each one by its list position. It turns the whole list
 * into a single length-prefixed text record and back again.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelraNix.ExchangeAgents
{
    public class RecipientList : List<Recipient>
    {
        public Recipient Add( string address, RecipientType recipientType )
        {
            Recipient item = new Recipient(address, recipientType);
            this.Add(item);
            // IndexOf compares references here, so it finds the object just added at the end: with
            // three entries already present, the new one gets Id 3.
            item.Id = this.IndexOf(item);

            return item;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RCPTLIST:");
            foreach (Recipient recipient in this)
            {
                string sTemp = recipient.ToString();
                // Each entry is prefixed by its character count, for example "9[EA0:a@b]", so the
                // parser can slice entries without scanning their addresses.
                sb.Append(sTemp.Length);
                sb.Append(sTemp);
            }

            return sb.ToString();
        }


        public static RecipientList Parse( string sRawRecipientList )
        {
            if (!sRawRecipientList.StartsWith("RCPTLIST:"))
                return null;

            RecipientList list = new RecipientList();
            string temp = sRawRecipientList.Remove(0, "RCPTLIST:".Length);
            int index = 0;
            while (index < temp.Length)
            {
                // The digits before the next '[' give the entry length. The slice of that length
                // starting at '[' is one entry, and the next entry starts right after it.
                int indexOfStartTag = temp.IndexOf('[', index);
                string sLenPart = temp.Substring(index, indexOfStartTag - index);
                int length = int.Parse(sLenPart);
                string sEntry = temp.Substring(indexOfStartTag, length);

                list.Add(Recipient.Parse(sEntry));

                //move to next message
                index = indexOfStartTag + length;
            }

            return list;
        }
    }
}
