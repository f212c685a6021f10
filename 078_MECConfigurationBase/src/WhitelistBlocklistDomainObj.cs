/*
 * A row model for one whitelist or blocklist entry. It pairs the entry text with a
 * ControlLists.EmailType, so the same shape serves addresses, domains and IPs. It also carries an
 * Id, a description, a TotalEntries count and a selection flag that is serialized with it.
 */
using System;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class WhitelistBlocklistDomainObj
    {
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        public ControlLists.EmailType EmailType { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public int TotalEntries { get; set; }

        public int Id { get; set; }
    }
}
