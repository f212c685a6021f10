/*
 * Host services for plug-ins: a settings directory path and a service lookup by Guid.
 */
namespace MEC.QAS
{
    using System;

    public interface IHost
    {
        // Methods
        string GetSettingsDir();
        object QueryForService(Guid serviceID);
    }
}
