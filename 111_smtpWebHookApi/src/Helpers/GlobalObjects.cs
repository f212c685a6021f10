using System;
using MEC;
using MEC.Configuration.Base;

namespace smtpWebHookApi.Helpers
{
    /// <summary>The configuration back end, through the client row of the program's config.</summary>
    public static class GlobalObjects
    {
        public static IRemotingHelper GetRemotingHelperInstance()
        {
            return (IRemotingHelper)new RemotingActivator().GetObject(typeof(IRemotingHelper));
        }
    }
}
