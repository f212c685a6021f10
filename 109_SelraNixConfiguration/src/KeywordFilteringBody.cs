/*
 * Holds one keyword with an optional operand and a selection flag; Operand stays null unless the
 * two-string constructor sets it.
 */
using System;

namespace SelraNix.Configuration
{
    public class KeywordFilteringBody
    {
        public String Word { get; set; }
        public String Operand { get; set; }
        public Boolean IsSelected { get; set; }

        /// <summary>
        /// Leaves every property at its default: null strings and a false flag.
        /// </summary>
        public KeywordFilteringBody()
        {
        }

        public KeywordFilteringBody(String word)
        {
            Word = word;
            IsSelected = false;

        }

        public KeywordFilteringBody(String word, String operand)
        {
            Word = word;
            Operand = operand;
            IsSelected = false;
        }

        /// <summary>
        /// Only constructor that can start the entry selected.
        /// </summary>
        public KeywordFilteringBody(String word, Boolean isSelected)
        {
            Word = word;
            IsSelected = isSelected;
        }
    }
}
