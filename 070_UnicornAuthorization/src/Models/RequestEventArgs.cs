/*
 * Event data whose only field records whether a request succeeded.
 */
using System;

namespace UnicornAuthorization.Models
{
    public class RequestEventArgs : EventArgs
    {
        public bool IsSuccess { get; set; }
    }
}
