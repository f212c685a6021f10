/*
 * Holds one recipient's address, type, scan response and Id, and converts it to and from a compact
 * bracketed token that RecipientList chains into one string. Parse reverses ToString, so the
 * letters and layout in the two methods must stay in step.
 */
using System;
using System.Text;

namespace SelraNix.ExchangeAgents
{
    public class Recipient
    {
        #region Constructors

        public Recipient(string address, RecipientType recipientType)
        {
            Address = address;
            Type = recipientType;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds "[" + type letter + response letter + Id + ":" + address + "]". For example, an
        /// Smtp recipient that accepts, with Id 3 and address a@b, gives "[SA3:a@b]". Values
        /// outside the listed cases become U and D.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append("[");

            switch (Type)
            {
                case RecipientType.Smtp:
                    result.Append("S");
                    break;
                case RecipientType.Exchange:
                    result.Append("E");
                    break;
                case RecipientType.Unknown:
                default:
                    result.Append("U");
                    break;
            }

            switch (Response)
            {
                case RecipientResponse.AcceptsMessage:
                    result.Append("A");
                    break;
                case RecipientResponse.RejectsMessage:
                    result.Append("R");
                    break;
                case RecipientResponse.DoesNotCare:
                default:
                    result.Append("D");
                    break;
            }

            result.Append(Id);       //  use the array index
            result.Append(":");
            result.Append(Address);
            result.Append("]");

            return result.ToString();
        }

        public static Recipient Parse(string rawEntry)
        {
            // The first colon always follows the digits of the Id, so an address that itself
            // contains colons is still kept whole.
            int nameIndex = rawEntry.IndexOf(':');

            string address = rawEntry.Substring(nameIndex + 1);
            if (address.EndsWith("]"))
            {
                address = address.Substring(0, address.Length - 1);
            }

            Recipient rcpt = null;
            // Characters 1 and 2 are the type and response letters. An unrecognised type letter
            // makes Parse return null. An unrecognised response letter leaves Response at its
            // default.
            switch (rawEntry[1])
            {
                case 'E':
                    rcpt = new Recipient(address, RecipientType.Exchange);
                    break;
                case 'S':
                    rcpt = new Recipient(address, RecipientType.Smtp);
                    break;
                case 'U':
                    rcpt = new Recipient(address, RecipientType.Unknown);
                    break;
            }

            if (rcpt == null)
            {
                return null;
            }

            switch (rawEntry[2])
            {
                case 'D':
                    rcpt.Response = RecipientResponse.DoesNotCare;
                    break;
                case 'A':
                    rcpt.Response = RecipientResponse.AcceptsMessage;
                    break;
                case 'R':
                    rcpt.Response = RecipientResponse.RejectsMessage;
                    break;
            }

            // Setting Response above marks the recipient modified, so the mark is cleared here and
            // a freshly parsed recipient counts as unchanged.
            rcpt._modified = false;

            // The Id is the text between the two letters and the colon. In "[SA3:a@b]" that is
            // Substring(3, 1), giving 3. Non-numeric text makes int.Parse throw.
            rcpt.Id = int.Parse(rawEntry.Substring(3, nameIndex - 3));

            return rcpt;
        }

        #endregion

        #region Properties


        // used to keep track of the order (true index)
        public int Id
        {
            get;
            set;
        }

        public string Address
        {
            get;
            private set;
        }

        public RecipientType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Every set, even to the same value, marks the recipient modified, and only Parse clears
        /// that mark.
        /// </summary>
        public RecipientResponse Response
        {
            get
            {
                return _response;
            }
            set
            {
                _response = value;
                _modified = true;
            }
        }

        public bool Actioned
        {
            get;
            set;
        }

        public bool Modified
        {
            get
            {
                return _modified;
            }
        }


        #endregion

        private bool _modified = false;

        private RecipientResponse _response;
    }
}
