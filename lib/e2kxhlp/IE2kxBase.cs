using System.Collections.Specialized;

namespace e2k7
{
	/// <summary>
	/// One Exchange version's management helper (e2k7hlp for 2007, e2k12hlp for 2010 and later,
	/// e2k25hlp for 2013 to 2025), loaded by name by the switchboard (MECProc) and the post-install
	/// wizard: transport agents, server roles, transport folders, accepted domains, the transport
	/// service and the service mailbox with its impersonation rights.
	/// </summary>
	public interface IE2kxBase
	{
		bool IsAgentRegistered(string strAgentIdentity);
		bool IsAgentEnabled(string strAgentIdentity);
		int GetAgentPriority(string strAgentIdentity);
		void RegisterAgent(string strAgentIdentity, string strAssemblyPath, string strAgentFactory);
		void UnregisterAgent(string strAgentIdentity);
		void EnableAgent(string strAgentIdentity);
		void SetAgentPriority(string strAgentIdentity, int priority);
		void DisableAgent(string strAgentIdentity);
		void InstallAgent(string strAgent, string strAssemblyPath, string strAgentFactory);
		void UninstallAgent(string strAgentIdentity);
		bool IsMailboxServer(string HostDNSName);
		bool IsEdgeServer(string HostDNSName);
		bool IsHubTransportServer(string HostDNSName);
		bool IsUnifiedMessagingServer(string HostDNSName);
		bool IsClientAccessServer(string HostDNSName);
		string GetPickupFolder(string HostDNSName);
		string GetReplayFolder(string HostDNSName);
		void GetAcceptedDomain(StringDictionary sc);
		void StopTransportService();
		void StartTransportService();
		void RestartTransportService();
		void RestartService(string strService);
		void SetExchangePSSnapin(string snapin);
		bool CreateMailboxUser(string domain, string uname, string password);
		bool UserExists(string user);
		bool ManagementscopeExists(string scope);
		bool ManagementroleassignmentExists(string assigment);
		bool SetMailboxUserAccessRight(string domain, string user, bool createScope);
		bool GetManagementroleassignmentUser(string assigment, out string user);
		bool RemoveManagementscope(string scope);
		bool RemoveManagementroleassignment(string assigment);
		bool RemoveMailbox(string mailbox);
	}
}
