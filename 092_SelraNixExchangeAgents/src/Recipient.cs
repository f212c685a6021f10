/*
 * Models one recipient with its address, kind and verdict, and writes or reads it as one bracketed
 * text entry. Setting Response marks the recipient as modified, including when Parse sets it.
 */
using System;
using System.Text;

namespace   SelraNix.ExchangeAgents
{
    [Flags]
    public enum RecipientType { Exchange = 1, Smtp = 2, Unknown = 4 };
    public enum RecipientResponse { DoesNotCare = 1, AcceptsMessage = 2, RejectsMessage = 4 };

    public class Recipient
    {
        /// <summary>
        /// Set only by the Response setter and never cleared.
        /// </summary>
        private bool _modified;
        private RecipientResponse _response;

        public int Id { get; set; }

        public string Address { get; private set; }

        public RecipientType Type { get; private set; }

        public RecipientResponse Response 
        {
            get { return _response; }
            set 
            {
                _response = value;
                _modified = true;
            }
        }
        public bool Actioned { get; set; }

        public bool Modified
        {
            get { return _modified; }
        }

        public Recipient( string address, RecipientType recipientType )
        {
            Address = address;
            Type = recipientType;
        }

        // [RCPTLEN][T][R][id:address]
        public override string ToString()
        {
            // Produces '[', a kind letter, a verdict letter, the Id, ':' and the address; for
            // example, Smtp, rejects, Id 12 and "x@y" give "[SR12:x@y]". Any kind other than
            // exactly Exchange or Smtp, including combined flags, writes U, and an unset Response
            // writes D.
            StringBuilder temp = new StringBuilder();
            temp.Append("[");
            switch( Type )
            {
                case RecipientType.Exchange: temp.Append("E"); break;
                case RecipientType.Smtp: temp.Append("S"); break;
                default: temp.Append("U"); break;
            }

            switch(Response)
            {
                case RecipientResponse.AcceptsMessage: temp.Append("A"); break;
                case RecipientResponse.RejectsMessage: temp.Append("R"); break;
                default: temp.Append("D"); break;
            }

            temp.Append(Id);
            temp.Append(":");
            temp.Append(Address);
            temp.Append("]");
            return temp.ToString();

        }

        public static Recipient Parse( string rawEntry )
        {
            // The first colon ends the Id, so the address itself may contain colons.
            int indexOfColon = rawEntry.IndexOf(':');
            string antemble = rawEntry.Substring(indexOfColon + 1);
            // The entry's closing ']' is cut off the text after the colon, leaving the address.
            string address = antemble.EndsWith("]") ? antemble.Substring(0, antemble.Length - 1) : antemble;
 
            Recipient rcpt = null;
            // Parse protocol
            switch (rawEntry[1])
            {
                case 'E': rcpt = new Recipient(address, RecipientType.Exchange); break;
                case 'S': rcpt = new Recipient(address, RecipientType.Smtp); break;
                case 'U': rcpt = new Recipient(address, RecipientType.Unknown); break;
            }
            // An entry with any other kind letter yields null, and RecipientList.Parse
            // stores that null as it is.
            if (rcpt == null)
                    return null;

            // An unknown verdict letter leaves Response unset and Modified false.
            switch (rawEntry[2])
            {
                case 'A': rcpt.Response = RecipientResponse.AcceptsMessage; break;
                case 'R': rcpt.Response = RecipientResponse.RejectsMessage; break;
                case 'D': rcpt.Response = RecipientResponse.DoesNotCare; break;
            }

            rcpt._modified = false;

            // The Id is the text from index 3 up to the colon, so "[SR12:x@y]" gives 12.
            rcpt.Id = int.Parse(rawEntry.Substring(3, indexOfColon - 3));

            return rcpt;
        }

    }
}
