/*
 * One keyword entry for the body or subject keyword lists in WhitelistObj, with an Id and a
 * selection flag that is serialized with it.
 */
using System;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class WhitelistKeywordObj
    {
        private bool isSelected;

        public bool IsSelected 
        {
            get { return isSelected; }
            set{ isSelected = value; } 
        }

        public string Keyword { get; set; }
        
        public int Id { get; set; }
    }
}
