/*
 * Declares an exception type, visible only inside this assembly, for a session failure, with an
 * optional message.
 */
using System;

[Serializable]
internal class SessionPermanentFailureException : System.Exception
{
    internal SessionPermanentFailureException() { }
    internal SessionPermanentFailureException(string message) : base(message) { }
}
