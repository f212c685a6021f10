/*
 * Option values for WCFClient<T>: identity mode for its inspector, and normal or infinite channel
 * lifetime.
 */
using System.ServiceModel;

namespace LANDETRO.Directory.WCF
{
    public enum AuthenticationType
    {
        Trusted,
        SendUserIdentity
    }

    public enum ClientLifeTime
    {
        WCFDefault,
        Infinite
    }
}
