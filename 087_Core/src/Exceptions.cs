/*
 * Declares the exception types for backend failures. ClientPermanentFailureException is visible
 * only inside this assembly, while CredentialsException is public so callers outside it can catch
 * authentication failures.
 */
using System;

[Serializable]
internal class ClientPermanentFailureException : System.Exception
{
    internal ClientPermanentFailureException() { }
    internal ClientPermanentFailureException(string message) : base(message) { }
}

/// <summary>
/// Backend authentication exception
/// </summary>
[Serializable]
public class CredentialsException : Exception
{
    /// <summary>
    /// Credentials Exception Constructor
    /// </summary>
    public CredentialsException() { }

    /// <summary>
    /// Credentials Exception Constructor
    /// </summary>
    /// <param name="message">The exception message</param>
    public CredentialsException(string message) : base(message) { }
}
