using System;
using System.IO;
using System.Net;
using System.ServiceModel;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Multi-node setup (master/slave roles, hosts, quarantine and reporting hosts), kept in
	/// Centralization.xml in the settings folder; readers poll its last change time.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string CentralizationFile = "Centralization.xml";

		/// <summary>The multi-node configuration service every node publishes (client service), as the master answers it.</summary>
		[ServiceContract(Name = "IMultiNodeConfigurationService")]
		private interface IMultiNodeConfigurationService
		{
			[OperationContract]
			CentralizationObj GetCentralizationHost();
		}

		public CentralizationObj GetCentralizationSettings()
		{
			return LoadSettings<CentralizationObj>(CentralizationFile) ?? new CentralizationObj();
		}

		/// <summary>
		/// Stores the multi-node settings of this node. Callers acting for the master (its client
		/// service) pass isSkipCallsToMaster; a node reaches its master through the master's client
		/// service (Enroll), not through this store.
		/// </summary>
		public void SetCentralizationSettings(CentralizationObj quarHost, bool isSkipCallsToMaster = false)
		{
			if (quarHost == null)
				throw new ArgumentNullException("quarHost");
			SaveSettings(CentralizationFile, quarHost);
			Log.Info("SetCentralizationSettings: status {0}, master {1}, skip master {2}",
				quarHost.MultiNodeSetup.Status, quarHost.MultiNodeSetup.MasterURL, isSkipCallsToMaster);
		}

		public DateTime? GetCentralizationLastModified()
		{
			string path = Path.Combine(ConfigDir, CentralizationFile);
			if (!File.Exists(path))
				return null;
			return File.GetLastWriteTimeUtc(path);
		}

		public bool IsQuarantineHostAlreadyExist()
		{
			return !string.IsNullOrWhiteSpace(GetCentralizationSettings().QuarantineSettings.RemoteServer);
		}

		public bool IsReportingHostAlreadyExist()
		{
			return !string.IsNullOrWhiteSpace(GetCentralizationSettings().ReportingSettings.RemoteServer);
		}

		/// <summary>
		/// The settings of the master of this node: its own on a master or a single node, else asked
		/// from the master's multi-node configuration service with the stored credentials.
		/// </summary>
		public CentralizationObj GetMasterCentralizationSettings()
		{
			CentralizationObj own = GetCentralizationSettings();
			MultiNodeSetupObj setup = own.MultiNodeSetup;
			if (setup.Status != MultiNodeStatus.Slave || string.IsNullOrWhiteSpace(setup.MasterServer))
				return own;

			string address = string.Format("http://{0}:{1}/MultiNodeConfigurationService", setup.MasterServer, setup.RemotePort);
			BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly);
			binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
			binding.MaxReceivedMessageSize = int.MaxValue;
			ChannelFactory<IMultiNodeConfigurationService> factory =
				new ChannelFactory<IMultiNodeConfigurationService>(binding, new EndpointAddress(address));
			try
			{
				if (!string.IsNullOrEmpty(setup.Username))
					factory.Credentials.Windows.ClientCredential = new NetworkCredential(setup.Username, setup.Password);
				IMultiNodeConfigurationService master = factory.CreateChannel();
				CentralizationObj result = master.GetCentralizationHost();
				((IClientChannel)master).Close();
				IsConfigurationConnectionAlive = true;
				return result;
			}
			catch (Exception ex)
			{
				Log.Error("GetMasterCentralizationSettings: {0}: {1}", address, ex.Message);
				IsConfigurationConnectionAlive = false;
				throw;
			}
			finally
			{
				if (factory.State == CommunicationState.Faulted)
					factory.Abort();
				else
					factory.Close();
			}
		}
	}
}
