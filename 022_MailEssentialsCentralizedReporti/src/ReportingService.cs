/*
 * The WCF service behind the net.tcp reporting endpoint. A single instance serves all clients, and
 * calls may run at the same time. The write operations refresh the shared writer through
 * ReportWriterSingleton.LoadConfiguration, refuse to write unless this node's reporting status is
 * On, and then write through ReportWriterSingleton.Instance. The registration operations read and
 * update the centralization settings through a remoting helper, which each method fetches again if
 * the field is null. Failures inside the try blocks are logged and turned into a FaultException
 * with a fixed message.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;

using MEC.Configuration;
using MEC.Configuration.Base;
using System.ServiceModel.Description;
using MEC;
using FenvoDex;
using MailEssentials.Logger;
using MailEssentials.Reporting;


namespace MailEssentials.CentralizedReporting
{
    /// <summary>
    /// Summary description for ReportingServiceDomain
    /// </summary>
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single, ConcurrencyMode=ConcurrencyMode.Multiple)]
    public class ReportingService : IReporting
    {        
        private static readonly ILoggerEx Log;
        
        /// <summary>
        /// Remoting activator
        /// </summary>
        private readonly RemotingActivator _activator;

        private IRemotingHelper _remotingHelper;

        /// <summary>
        /// Holds the type object itself, which ReportWriterSingleton's static constructor also
        /// locks on.
        /// </summary>
        private static object _classLock;

        /// <summary>
        /// Static initializer
        /// </summary>
        static ReportingService()
        {
            _classLock = typeof(ReportingService);
            lock (_classLock)
            {
                if (Log == null)
                {
                    Log = LogManager.GetLogger("ReportingService");
                }
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ReportingService()
        {
            // With InstanceContextMode.Single, the host creates one instance, and the helper
            // fetched here is shared by all calls.
            _activator = new RemotingActivator();
            _remotingHelper = _activator.GetObject<IRemotingHelper>();
        }

        #region service testing

        ///<summary>
        /// Testing the connection
        ///</summary>
        public void TestConnection()
        {
            Log.Info("ReportingService::Test");
        }

        /// <summary>
        /// Forces registration and possible federation with the ReportingHost and the FederatedReportingInfoCollector
        /// Server will tell the client where the reporting services are, if the reporting host has changed adresses
        /// Namely: The IIS port and database credentials.
        /// </summary>
        public void ForceReportingHostRegistration()
        {
            Log.Debug("ForceReportingHostRegistration() >>");
            try
            {
                if (_remotingHelper == null)
                    _remotingHelper = _activator.GetObject<IRemotingHelper>();

                // Get current centralization settings
                CentralizationObj oCC = _remotingHelper.GetCentralizationSettings();
                string centralizationPath = _remotingHelper.GetWebAddressPath();

                // Settings are rewritten only when something differs. That is, the status is not
                // On, the stored host URL differs from this node's web address path ignoring case,
                // or the helper reports that the remote server is not this machine. A stored URL
                // that differs from the path only in letter case causes no write.
                if (oCC.ReportingSettings.Status != CentralizationStatus.On
                    || oCC.ReportingSettings.HostURL.ToLowerInvariant() != centralizationPath.ToLowerInvariant()
                    || !_remotingHelper.IsMachinesTheSame(oCC.ReportingSettings.RemoteServer, Environment.MachineName.ToLowerInvariant()) )
                {
                    // Only Status and HostURL change, and the rest of the settings object is saved
                    // as it was read.
                    oCC.ReportingSettings.Status = CentralizationStatus.On;
                    oCC.ReportingSettings.HostURL = centralizationPath;
                    _remotingHelper.SetCentralizationSettings(oCC, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("ForceReportingHostRegistration - {0}", ex);
                // The fault carries only a fixed message, while the exception itself goes to the
                // log.
                throw new FaultException("Failed to force reporting host registration.");
            }

            Log.Debug("ForceReportingHostRegistration() <<");
        }


        /// <summary>
        /// Sets this node's reporting status to Off and saves the settings, whatever the status was
        /// before.
        /// </summary>
        public void ForceReportingHostLeave()
        {
            Log.Debug("ForceReportingHostLeave() >>");
            try
            {
                if (_remotingHelper == null)
                    _remotingHelper = _activator.GetObject<IRemotingHelper>();

                CentralizationObj centralizationObj = _remotingHelper.GetCentralizationSettings();

                centralizationObj.ReportingSettings.Status = CentralizationStatus.Off;
                _remotingHelper.SetCentralizationSettings(centralizationObj, true);

            }
            catch (Exception ex)
            {
                Log.Error("ForceReportingHostLeave - {0}", ex);
                throw new FaultException("Failed to force reporting host leave.");
            }

            Log.Debug("ForceReportingHostLeave() <<");
        }

        #endregion

        #region service methods

	    public void WriteEntry(ReportEntry entry)
	    {
            if(_remotingHelper == null)
                _remotingHelper = _activator.GetObject<IRemotingHelper>();

	        try
	        {
	            // Refreshes the writer first so it uses the current backend. Within the ten-minute
	            // window this returns at once.
	            ReportWriterSingleton.LoadConfiguration();
	            // A node whose reporting status is not On rejects entries. The exception thrown
	            // here is caught below and reaches the client as a FaultException.
	            if (_remotingHelper.GetCentralizationSettings().ReportingSettings.Status !=
	                CentralizationStatus.On)
	                throw new Exception("The node is not a reporting host!");
	            ReportWriterSingleton.Instance.Write(entry);
	        }
	        catch (Exception ex)
	        {
	            // Logged at info level before being converted to a fault.
	            Log.Info("Error: {0}", ex);
	            throw new FaultException("Failed to write entry to ReportWriter.");
	        }
	    }

        public void WriteEntries(IEnumerable<ReportEntry> entries)
	    {
	        Log.Info("ReprotingService::WriteEntries >>");

            if(_remotingHelper == null)
                _remotingHelper = _activator.GetObject<IRemotingHelper>();

            try
            {
                // Same order as WriteEntry: refresh the configuration, check the host status, then
                // write.
                ReportWriterSingleton.LoadConfiguration();

                if (_remotingHelper.GetCentralizationSettings().ReportingSettings.Status !=
                    CentralizationStatus.On)
                    throw new Exception("The node is not a reporting host!");

	            
	            // The whole batch is handed to the writer in one call.
	            ReportWriterSingleton.Instance.Write(entries);
            }
            catch (Exception ex)
            {
                Log.Info("Error: {0}", ex);
                throw new FaultException("Failed to write entry to ReportWriter.");
            }

            Log.Info("ReportingService::WriteEntries <<");
        }

        #endregion service methods
    }
}
