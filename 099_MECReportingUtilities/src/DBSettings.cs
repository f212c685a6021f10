/*
 * Fetches the reporting configuration from a remotely activated RemotingHelper and hands it to
 * ConnectionManager, returning null instead of throwing when activation or the remote call fails.
 */
using System;

using MEC.Configuration;
using MEC.Configuration.Base;

namespace MEC.Reporting.Utilities
{
    public class DBSettings
    {
        /// <summary>
        /// A new remote object is obtained on every read of this property; any exception is logged
        /// and turned into null, which ConnectionManager treats as missing configuration.
        /// </summary>
        public ReportingConfigurationObj GetDbSettings
        {
            get
            {
                Log.SaveToLog("Entering GetDbSettings() >>>");
                try
                {
                    ReportingConfigurationObj reportingConfigurationObj = null;
                    RemotingActivator activator = new RemotingActivator();
                    RemotingHelper helper = (RemotingHelper)activator.GetObject(typeof(RemotingHelper));
                    reportingConfigurationObj = new ReportingConfigurationObj();
                    reportingConfigurationObj = helper.GetReportingSettings();
                    helper = null;
                    Log.SaveToLog("Returning GetDbSettings() <<<");
                    return reportingConfigurationObj;
                }
                catch (System.Exception ex)
                {
                    Log.SaveToLog(string.Format("Error: Failure in ConnectionManager whilst Get Reporting Database Settings: {0}", ex));
                    return null;
                }
            }
        }
    }
}
