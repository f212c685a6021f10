using System;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// This object represents a Header checking language
    /// </summary>
    [Serializable]
    public class HeaderCheckingLangauage
    {
        public HeaderCheckingLangauage(int id, int groupId)
        {
            Id = id;
            GroupId = groupId;
        }
        /// <summary>
        /// Language Unique identifier (from database table BadLanguage)
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Language
        /// </summary>
        public string Language { get; set; }
        /// <summary>
        /// Language group Id
        /// </summary>
        public int GroupId { get; set; }
    }
}
