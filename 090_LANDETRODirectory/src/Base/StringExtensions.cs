using System;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Represents an extention class for the System.String class
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Remove the first occurence of a string inside a text
        /// </summary>
        /// <param name="text">the char text</param>
        /// <param name="textToRemove">the text to remove</param>
        /// <returns>the new text without the text to remove</returns>
        public static string RemoveFirstOccurence(this string text, string textToRemove)
        {
            int index = text.IndexOf(textToRemove, 0);
            if (index < 0) return text;
            return text.Remove(index, textToRemove.Length);
        }
    }

}
