using System;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// This object holds a new sender info
    /// </summary>
    [Serializable]
    public class NewSenderException
    {
        public NewSenderException(int id, string email)
        {
            Id = id;
            Email = email;
        }
        /// <summary>
        /// Unique Number which represents this instance
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Email of the new Sender
        /// </summary>
        public string Email { get; set; }
    }
}
