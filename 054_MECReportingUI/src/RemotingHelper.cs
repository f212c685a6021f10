/*
 * Lazily creates the remote report manager and remoting helper proxies through RemotingActivator
 * and caches each in a static field, so every caller in the AppDomain shares one proxy of each
 * kind after the first request.
 */
using System.Web;


using MEC.Configuration.Base;
using MEC.Reporting.Base;
using IReporting = MEC.Reporting.Base.IReporting;
using System.Runtime.Remoting;

namespace MEC.Reporting.UI
{
    public class RemotingHelper
    {
        private static IReporting reportingHelper;
        private static IRemotingHelper remotingHelper;

        public static IReporting GetReportManagerInstant()
        {
            // The first call creates the proxy; later calls, including those from UpdateFilters,
            // reuse it.
            if (reportingHelper == null)
            {
                RemotingActivator remotObj = new RemotingActivator();
                reportingHelper = remotObj.GetObject<IReporting>();
            }
            return reportingHelper;
        }

        /// <summary>
        /// Return RemotingHelper object, create new one if it has not been created before
        /// </summary>
        /// <returns></returns>
        public static IRemotingHelper GetRemotingHelperInstant()
        {
            if (remotingHelper == null)
            {
                RemotingActivator remotObj = new RemotingActivator();
                remotingHelper = remotObj.GetObject<IRemotingHelper>();
            }
            return remotingHelper;
        }
    }
}
