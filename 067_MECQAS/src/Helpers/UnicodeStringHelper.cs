/*
 * Replaces, one for one, each character that XML 1.0 text cannot hold with a space.
 * GetUnicodedString walks the input and hands each surrogate half to CheckNextChar or
 * CheckPreviousChar, which keep it only when it belongs to a proper pair. Control characters other
 * than tab, CR and LF, and the noncharacters U+FFFE, U+FFFF and U+FDD0 to U+FDEF, become spaces
 * directly. The output is always exactly as long as the input.
 */
using System;
using System.Text;

namespace MEC.QAS.Helpers
{
    internal static class UnicodeStringHelper
    {
        private const char SpaceChar = ' ';

        public static string GetUnicodedString(string stringToValidate)
        {
            // Null, empty or all-whitespace input is returned as given, so null stays null.
            if (String.IsNullOrWhiteSpace(stringToValidate))
            {
                return stringToValidate;
            }

            // Capacity equals the input length because exactly one character is appended per input
            // character.
            var sb = new StringBuilder(stringToValidate.Length);

            int lengthOfStringToValidate = stringToValidate.Length;

            for (var index = 0; index < lengthOfStringToValidate; index++)
            {
                char currentCharacter = stringToValidate[index];

                if (currentCharacter >= 0xD800 && currentCharacter <= 0xDBFF) // lead-surrogate
                {
                    currentCharacter = CheckNextChar(stringToValidate, lengthOfStringToValidate, index);
                }
                else if (currentCharacter < SpaceChar && currentCharacter != (char)0x09 && currentCharacter != (char)0x0D && currentCharacter != (char)0x0A)
                {
                    currentCharacter = SpaceChar;
                }
                else if (currentCharacter >= 0xDC00 && currentCharacter <= 0xDFFF) // trail-surrogate
                {
                    // Both helpers read the input, not the output, so the two halves of a pair
                    // always get the same verdict.
                    currentCharacter = CheckPreviousChar(stringToValidate, index);
                }
                else if (currentCharacter == (char)0xFFFF || currentCharacter == (char)0xFFFE) // non-characters
                {
                    currentCharacter = SpaceChar;
                }
                else if (currentCharacter >= 0xFDD0 && currentCharacter <= 0xFDEF) // non-characters
                {
                    currentCharacter = SpaceChar;
                }

                sb.Append(currentCharacter);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Keeps the trail surrogate at index only when the preceding input character is a lead
        /// surrogate; otherwise returns a space.
        /// </summary>
        private static char CheckPreviousChar(string stringToValidate, int index)
        {
            char outChar;
            if (index > 0)
            {
                char previousCharacter = stringToValidate[index - 1];
                if (previousCharacter < 0xD800 || previousCharacter > 0xDBFF)
                {
                    outChar = SpaceChar; // trail-surrogate without a lead-surrogate before it
                }
                else
                {
                    outChar = stringToValidate[index];
                }
            }
            else
            {
                outChar = SpaceChar; // trail-surrogate at beginning of string 
            }
            return outChar;
        }

        /// <summary>
        /// Keeps the lead surrogate at index only when the next input character is a trail
        /// surrogate; a lead in the last position has no partner and becomes a space.
        /// </summary>
        private static char CheckNextChar(string stringToValidate, int lengthOfStringToValidate, int index)
        {
            char outChar;
            if (index + 1 < lengthOfStringToValidate)
            {
                char nextCharacter = stringToValidate[index + 1];
                if (nextCharacter < 0xDC00 || nextCharacter > 0xDFFF)
                {
                    outChar = SpaceChar; // lead-surrogate without a trail-surrogate after it
                }
                else
                {
                    outChar = stringToValidate[index];
                }
            }
            else
            {
                outChar = SpaceChar; // lead-surrogate at end of string 
            }
            return outChar;
        }
    }
}
