/*
 * A serializable IP whitelist entry: an address, a mask, a description, an Id and a selection
 * flag.
 */
using System;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class IPWhitelistObj
    {
        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        public String Address { get; set; }

        public string Mask
        {
            get { return this.mask; }
            set { this.mask = value; }
        }
        /// <summary>
        /// Defaults to an all-ones IPv4 mask, so an entry whose Mask is never set covers only its
        /// own Address.
        /// </summary>
        private string mask = "255.255.255.255";

        public string Description { get; set; }

        public int Id { get; set; }
    }
}
