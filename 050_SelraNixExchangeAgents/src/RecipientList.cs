/*
 * Keeps recipients in order, giving each its list index as Id. It packs the whole list into one
 * string and back by chaining each Recipient's token behind a length prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelraNix.ExchangeAgents
{
    public class RecipientList : List<Recipient>
    {
        #region Public Methods


        public Recipient Add(string address, RecipientType recipientType)
        {
            Recipient newRcpt = new Recipient(address, recipientType);
            // Recipient does not override Equals, so IndexOf finds this same object, just
            // appended, making the Id Count - 1.
            this.Add(newRcpt);
            //  assign this a unique id to identify it - the index is ok
            newRcpt.Id = this.IndexOf(newRcpt);

            return newRcpt;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            //  each entry is individually delimited so I can recover the pieces
            result.Append("RCPTLIST:");

            foreach (Recipient item in this)
            {
                string rcptEntry = item.ToString();
                // Each entry is written as its length then its token, e.g. "9[SA3:a@b]", so Parse
                // can cut entries apart even when an address holds brackets.
                result.Append(rcptEntry.Length);
                result.Append(rcptEntry);
            }

            return result.ToString();
        }

        public static RecipientList Parse(string sRawRecipientList)
        {
            if (!sRawRecipientList.StartsWith("RCPTLIST:"))
            {
                return null;
            }

            RecipientList result = new RecipientList();

            string raw = sRawRecipientList.Remove(0, "RCPTLIST:".Length);
            int nameVsLen = 0;

            while (nameVsLen < raw.Length)
            {
                // The digits before the next '[' give the length, and the cut takes exactly that
                // many characters from that '['. An entry that Recipient.Parse rejects is added as
                // null.
                int openIndex = raw.IndexOf('[', nameVsLen);
                string lenString = raw.Substring(nameVsLen, openIndex - nameVsLen);
                int len = int.Parse(lenString);

                string entryString = raw.Substring(openIndex, len);
                result.Add(Recipient.Parse(entryString));
                nameVsLen = openIndex + len;
            }

            return result;
        }


        #endregion
    }
}
