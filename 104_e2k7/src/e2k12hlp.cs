/*
 * Wraps Exchange management cmdlets for a setup helper: transport agent install, enable, priority
 * and removal, server role and transport folder queries, accepted domains, mailbox creation,
 * impersonation rights, and service restarts. Nearly every cmdlet call goes through InvokeCommand,
 * which opens a fresh Kerberos remote PowerShell runspace to the local machine's /PowerShell
 * endpoint for each call and turns the first pipeline error into an exception. Service control
 * instead runs script text in a local in-process runspace, and impersonation setup can fall back
 * to a separate powershell.exe. Most public methods trace failures and return false, 0 or null (or
 * just return); RegisterAgent and UnregisterAgent rethrow. Composite operations such as
 * InstallAgent and UninstallAgent check the current state first, then call the single-step methods
 * in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.IO;

namespace e2k7
{
  #region e2k12	
  public class e2k12hlp : IE2kxBase
  {
    /// <summary>
    /// Caches the remote PowerShell URL found by GetRemotePowershellURL. Empty means it has not
    /// been discovered yet; GetRunspace fills it on first use, so after one successful discovery
    /// the Active Directory search is not repeated for this instance.
    /// </summary>
    string kerbconnectionUri = "";
	/// <summary>
	/// Trace category attached to the diagnostic lines written by this class.
	/// </summary>
	private const string CATEGORY = "e2k7wizard";		
	#region Exchange 2010
	/// <summary>
	/// Configuration URI passed to WSManConnectionInfo, so the remote session opens the Exchange
	/// management endpoint rather than the default PowerShell shell.
	/// </summary>
	private const string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
	/// <summary>
	/// Runs one cmdlet against the local machine's remote PowerShell endpoint with Kerberos and the
	/// caller's own identity (a null credential). A new runspace is created, opened and disposed on
	/// every call, so no session state carries over between calls. If any non-terminating errors
	/// were recorded, the first one's text is thrown as an ApplicationException instead of
	/// returning results, and this is what lets callers treat a cmdlet error as a failure.
	/// </summary>
	private Collection<PSObject> InvokeCommand(Command cmd)
	{		
			string connectionURI = "http://" + Environment.MachineName + "/PowerShell";
		Trace.WriteLine("Creating connection info: " + connectionURI);
        PSCredential credential = null;
		WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri(connectionURI), shellUri, credential);
        connInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
	
        Trace.WriteLine("Creating runspace...", CATEGORY);
        Runspace runspace = RunspaceFactory.CreateRunspace(connInfo);

        Pipeline pipeline = null;
        try
        {
            // Open the Runspace.
			Trace.WriteLine("Info : Invoking Command : " + cmd.CommandText ,CATEGORY);		
            // Open happens inside the try, so a connection failure still reaches the finally and
            // disposes the runspace.
            runspace.Open();

            // Create a pipeline and the Command object.
            // We can only add Command objects using the constructor for Command objects.
            Trace.WriteLine("Creating pipeline...", CATEGORY);
            pipeline = runspace.CreatePipeline();
         
            pipeline.Commands.Add(cmd);
            // Execute the Command and return the results.

            Collection<PSObject> results = pipeline.Invoke();

            // Invoke throws on terminating errors. This check catches errors that were only
            // written to the error stream, which would otherwise be lost because the results come
            // back without them.
            if ((pipeline.Error != null) && (pipeline.Error.Count > 0))
            {
                Collection<object> errorresults = pipeline.Error.ReadToEnd();
                // Only the first error record becomes the message; any later records are dropped.
                throw new ApplicationException(errorresults[0].ToString());
            }

            return results;
        }
        finally
        {
            // Cleanup runs whether Invoke succeeded or threw. The pipeline is null here only if
            // Open or CreatePipeline failed.
            runspace.Dispose();
            runspace = null;
            if (pipeline != null)
            {
                pipeline.Dispose();
                pipeline = null;
            }
        }
	}
	
	/// <summary>
	/// Looks up a transport agent by identity on the Hub transport service. The registration,
	/// enabled and priority checks all read from this one query.
	/// </summary>
	private Collection<PSObject> GetTransportAgent(string strAgentIdentity)
	{
		Trace.WriteLine("Info : GetTransportAgent", CATEGORY );	
		Command getUMCmd = new Command("Get-TransportAgent");
		getUMCmd.Parameters.Add("TransportService", "Hub");
		getUMCmd.Parameters.Add("Identity", strAgentIdentity);
		return InvokeCommand(getUMCmd);
	}
	
	/// <summary>
	/// Shared query for the role checks; each of them reads one property of the returned server
	/// object.
	/// </summary>
	private Collection<PSObject> GetExchangeServer(string HostDNSName)
	{
		Trace.WriteLine("Info : GetExchangeServer", CATEGORY );	
		Command getUMCmd = new Command("Get-ExchangeServer");
		getUMCmd.Parameters.Add("Identity", HostDNSName);
		return InvokeCommand(getUMCmd);
	}
	
	private Collection<PSObject> GetTransportServer(string HostDNSName)
	{
		Trace.WriteLine("Info : GetTransportServer", CATEGORY );	
		Command getUMCmd = new Command("Get-TransportServer");
		getUMCmd.Parameters.Add("Identity", HostDNSName);
		return InvokeCommand(getUMCmd);
	}
	
	/// <summary>
	/// Any non-empty result counts as registered. If the cmdlet reports a missing agent as an
	/// error, InvokeCommand throws and the catch turns that into false too, so false covers both
	/// absence and connection failure.
	/// </summary>
	public bool IsAgentRegistered(string strAgentIdentity)
	{		
        Trace.WriteLine("IsAgentRegistered(" + strAgentIdentity + ")", CATEGORY);
		bool found = false;
		try
		{
			Collection<PSObject> pso = GetTransportAgent(strAgentIdentity);
			found = (pso.Count > 0);			
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsAgentRegistered exception: " + x.Message, CATEGORY );	
		}
		
		return found;
	}

    /// <summary>
    /// Runs script text, not a Command object, in a local in-process runspace, so local cmdlets
    /// such as the service ones work without the remote Exchange endpoint. The invoker is disposed
    /// after each call.
    /// </summary>
    private Collection<PSObject> InvokeCommandLocal(string cmd)
	{		
		using (RunspaceInvoke invoker = new RunspaceInvoke())
			return invoker.Invoke(cmd);
	}
	
	/// <summary>
	/// Keeps the Enabled value of the last returned object that has the property. With no result,
	/// or on any failure (including a non-bool value making the cast throw), the value stays false
	/// or at whatever was set before.
	/// </summary>
	public bool IsAgentEnabled(string strAgentIdentity)
	{
		bool enabled = false;
		try
		{
			Collection<PSObject> pso = GetTransportAgent(strAgentIdentity);
			foreach (PSObject p in pso)
			{
				
				PSPropertyInfo propInfo = p.Properties["Enabled"];
				if (propInfo != null) 
				{
					enabled = (bool)propInfo.Value;
				
				}

			}
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsAgentEnabled exception: " + x.Message, CATEGORY );	
		}
		
		return enabled;
	}
	
	/// <summary>
	/// Same pattern as IsAgentEnabled, but for Priority. 0 is returned both when the agent is
	/// missing and on failure, so callers cannot tell those apart from a real priority of 0.
	/// </summary>
	public int GetAgentPriority(string strAgentIdentity)
	{
		int priority = 0;
		try
		{
			Collection<PSObject> pso = GetTransportAgent(strAgentIdentity);
			foreach (PSObject p in pso)
			{
				
				PSPropertyInfo propInfo = p.Properties["Priority"];
				if (propInfo != null) 
				{
					priority = (int)propInfo.Value;				
				}

			}
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsAgentEnabled exception: " + x.Message, CATEGORY );	
		}
		
		return priority;
	}
	
	/// <summary>
	/// Installs the agent assembly on the Hub transport service under the given name and factory
	/// type. Unlike most methods here, it rethrows after tracing, so callers such as InstallAgent
	/// see the failure.
	/// </summary>
	public void RegisterAgent(string strAgentIdentity, string strAssemblyPath, string strAgentFactory)
	{
		try
		{
			Command installTAComm = new Command("Install-TransportAgent");
			installTAComm.Parameters.Add("TransportService", "Hub");
			installTAComm.Parameters.Add("Name", strAgentIdentity);
			installTAComm.Parameters.Add("AssemblyPath", strAssemblyPath);
			installTAComm.Parameters.Add("TransportAgentFactory", strAgentFactory);
			Trace.WriteLine("executing: " + installTAComm.CommandText, CATEGORY );	
			InvokeCommand(installTAComm);
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: RegisterAgent exception: " + x.Message, CATEGORY );	
			throw;
		}
	}
	
	
	/// <summary>
	/// Both catch levels rethrow, so an uninstall failure always reaches the caller. The inner
	/// handler only adds the full exception text to the trace for cmdlet errors.
	/// </summary>
	public void UnregisterAgent(string strAgentIdentity)
	{
		try
		{ 
			Command dis = new Command("Uninstall-TransportAgent");
			dis.Parameters.Add("TransportService", "Hub");
			dis.Parameters.Add("Identity", strAgentIdentity);
			// Confirm false suppresses the cmdlet's confirmation prompt, which a non-interactive
			// remote pipeline could not answer.
			dis.Parameters.Add("Confirm" , false);
			Trace.WriteLine("executing: " + dis.CommandText, CATEGORY );	
			try
			{
				InvokeCommand(dis);
			}
			catch(System.Management.Automation.CmdletInvocationException ex)
			{
				Trace.WriteLine("error: CmdletInvocationException: " + ex.ToString(), CATEGORY );	
				throw;
			}
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: UnregisterAgent exception: " + x.Message, CATEGORY );	
			throw;
		}
	}
	
	/// <summary>
	/// Failures are traced and swallowed, so InstallAgent carries on as if enabling had succeeded.
	/// </summary>
	public void EnableAgent(string strAgentIdentity)
	{
		try
		{
			Command dis = new Command("Enable-TransportAgent");
			dis.Parameters.Add("TransportService", "Hub");
			dis.Parameters.Add("Identity", strAgentIdentity);
			Trace.WriteLine("executing: " + dis.CommandText, CATEGORY );	
			InvokeCommand(dis);
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: EnableAgent exception: " + x.Message, CATEGORY );	
		}
	}	

	/// <summary>
	/// Sets the agent's position in the Hub agent order; failures are only traced. GetAgentPriority
	/// reads the same value back.
	/// </summary>
	public void SetAgentPriority(string strAgentIdentity, int priority)
	{
		try
		{
			Command dis = new Command("Set-TransportAgent");
			dis.Parameters.Add("TransportService", "Hub");
			dis.Parameters.Add("Identity", strAgentIdentity);
			dis.Parameters.Add("priority", priority);
			Trace.WriteLine("executing: " + dis.CommandText, CATEGORY );	
			InvokeCommand(dis);
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: SetAgentPriority exception: " + x.Message, CATEGORY );	
		}
	}	

	
	/// <summary>
	/// Both catch levels swallow the failure, so UninstallAgent still goes on to UnregisterAgent
	/// even when disabling failed.
	/// </summary>
	public void DisableAgent(string strAgentIdentity)
	{
		try
		{
			Command dis = new Command("Disable-TransportAgent");
			dis.Parameters.Add("TransportService", "Hub");
			dis.Parameters.Add("Identity", strAgentIdentity);
			dis.Parameters.Add("Confirm" , false);
			Trace.WriteLine("executing: " + dis.CommandText, CATEGORY );	
			try			
			{
				InvokeCommand(dis);
		}
			catch(System.Management.Automation.CmdletInvocationException ex)
			{
				Trace.WriteLine("error: CmdletInvocationException: " + ex.ToString(), CATEGORY );	
			}
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: DisableAgent exception: " + x.Message, CATEGORY );	
		}
	}
	

	/// <summary>
	/// Idempotent install. An unregistered agent is registered and then enabled, a registered but
	/// disabled one is only enabled, and a registered, enabled one is left alone. If RegisterAgent
	/// throws, the catch here skips EnableAgent and nothing reaches the caller.
	/// </summary>
	public void InstallAgent(string strAgent, string strAssemblyPath, string strAgentFactory)
	{	
		try
		{
			if (!IsAgentRegistered(strAgent))
			{
			
				RegisterAgent(strAgent,
					strAssemblyPath,
					strAgentFactory);

				EnableAgent(strAgent);

			}		
			else
				if (!IsAgentEnabled(strAgent))
				{
					EnableAgent(strAgent);
				}
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: InstallAgent exception: " + x.Message, CATEGORY );	
		}
	}	
	
	/// <summary>
	/// Reverse of InstallAgent: disable first if enabled, then unregister. An unregistered agent is
	/// skipped, and an exception from UnregisterAgent stops here in the trace.
	/// </summary>
	public void UninstallAgent(string strAgentIdentity)
	{
		try
		{
			if (IsAgentRegistered(strAgentIdentity))
			{
				if (IsAgentEnabled(strAgentIdentity))
				{
					DisableAgent(strAgentIdentity);
				
				}
	
				UnregisterAgent(strAgentIdentity);
			}
		}
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: UninstallAgent exception: " + x.Message, CATEGORY );	
		}
	}	

	/// <summary>
	/// Reads one role flag from Get-ExchangeServer. The four checks that follow use the same loop:
	/// each keeps the last returned object's value and gives false on no result or failure.
	/// </summary>
	public bool IsMailboxServer(string HostDNSName)
	{
		bool val = false;
		try
		{
			Collection<PSObject> tp = GetExchangeServer(HostDNSName);
			foreach(PSObject p in tp)
			{				
				PSPropertyInfo propInfo = p.Properties["IsMailboxServer"];
				if (propInfo != null) 
				{
					val = (bool)propInfo.Value;					
				}
			}
        }
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsMailboxServer exception: " + x.Message, CATEGORY );	
		}
		return val;
	}
	
	public bool IsEdgeServer(string HostDNSName)
	{
		bool val = false;
		try
		{
			Collection<PSObject> tp = GetExchangeServer(HostDNSName);
			foreach(PSObject p in tp)
			{				
				PSPropertyInfo propInfo = p.Properties["IsEdgeServer"];
				if (propInfo != null) 
				{
					val = (bool)propInfo.Value;					
				}
			}
        }
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsEdgeServer exception: " + x.Message, CATEGORY );	
		}
		return val;
	}	
	
	public bool IsHubTransportServer(string HostDNSName)
	{
		bool val = false;
		try
		{
			Collection<PSObject> tp = GetExchangeServer(HostDNSName);
			foreach(PSObject p in tp)
			{				
				PSPropertyInfo propInfo = p.Properties["IsHubTransportServer"];
				if (propInfo != null) 
				{
					val = (bool)propInfo.Value;					
				}
			}
        }
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsHubTransportServer exception: " + x.Message, CATEGORY );	
		}
		return val;
	}	

	public bool IsUnifiedMessagingServer(string HostDNSName)
	{
		bool val = false;
		try
		{
			Collection<PSObject> tp = GetExchangeServer(HostDNSName);
			foreach(PSObject p in tp)
			{				
				PSPropertyInfo propInfo = p.Properties["IsUnifiedMessagingServer"];
				if (propInfo != null) 
				{
					val = (bool)propInfo.Value;					
				}
			}
        }
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsHubTransportServer exception: " + x.Message, CATEGORY );	
		}
		return val;
	}
	
	public bool IsClientAccessServer(string HostDNSName)
	{
		bool val = false;
		try
		{
			ICollection<PSObject> tp = GetExchangeServer(HostDNSName);
			foreach(PSObject p in tp)
			{				
				PSPropertyInfo propInfo = p.Properties["IsClientAccessServer"];
				if (propInfo != null) 
				{
					val = (bool)propInfo.Value;					
				}
			}
        }
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: IsHubTransportServer exception: " + x.Message, CATEGORY );	
		}
		return val;
	}
	
		/// <summary>
		/// Returns the pickup directory as text, or null when the server is not found or the lookup
		/// fails. A property that exists with a null value makes ToString throw, which is caught,
		/// so null comes back then as well.
		/// </summary>
		public string GetPickupFolder(string HostDNSName)
		{
			string retval= null;
			try
			{
				Collection<PSObject> tp = GetTransportServer(HostDNSName);
				foreach(PSObject p in tp)
				{				
					PSPropertyInfo propInfo = p.Properties["PickUpDirectoryPath"];
					if (propInfo != null) 
					{                   
																
						retval = propInfo.Value.ToString();
					}
				}
			}
			catch(Exception x) 
			{ 
				Trace.WriteLine("error: GetPickupFolder exception: " + x.Message, CATEGORY );	
			}
			return retval;
		}
		
		/// <summary>
		/// Same lookup as GetPickupFolder, reading the replay directory instead.
		/// </summary>
		public string GetReplayFolder(string HostDNSName)
		{
			string retval= null;
			try
			{
				Collection<PSObject> tp = GetTransportServer(HostDNSName);
				foreach(PSObject p in tp)
				{				
					PSPropertyInfo propInfo = p.Properties["ReplayDirectoryPath"];
					if (propInfo != null) 
					{                   
																
						retval = propInfo.Value.ToString();
					}
				}
			}
			catch(Exception x) 
			{ 
				Trace.WriteLine("error: GetPickupFolder exception: " + x.Message, CATEGORY );	
			}
			return retval;
		}
    const string gada = "Get-AcceptedDomain";

	/// <summary>
	/// Fills the caller's dictionary with each accepted domain name as a key and an empty string as
	/// its value. Clearing first means the dictionary holds only this call's results; on failure it
	/// keeps whatever was added before the error.
	/// </summary>
	public void GetAcceptedDomain(StringDictionary sc)
	{
		try
		{

            sc.Clear();

            Command gadaComm = new Command(gada);
            Collection<PSObject> tp = InvokeCommand(gadaComm);
			foreach(PSObject p in tp)
			{				
				PSPropertyInfo propInfo = p.Properties["DomainName"];
				if (propInfo != null) 
				{                   
                    // StringDictionary.Add throws on a duplicate key, and keys compare
                    // case-insensitively. Removing first lets a repeated name, such as two entries
                    // differing only in case, collapse into one key instead of aborting the loop.
                    sc.Remove(propInfo.Value.ToString());
                    sc.Add(propInfo.Value.ToString(), "");
				}
			}
        }
		catch(Exception x) 
		{ 
			Trace.WriteLine("error: GetAcceptedDomain exception: " + x.Message, CATEGORY );	
		}
	}
	#endregion
	
#region Service manipulation
			
		/// <summary>
		/// Script text run through InvokeCommandLocal; the service name is fixed, so no quoting is
		/// needed.
		/// </summary>
		const string StopTransportCommand = "Stop-Service MSExchangeTransport";
		public void StopTransportService()
		{
			Trace.WriteLine("Stopping Transport Service", CATEGORY );	
			try
			{
				InvokeCommandLocal(StopTransportCommand);
			}
			catch(Exception x) 
			{ 
				Trace.WriteLine("error: StopTransportService exception: " + x.Message, CATEGORY );	
			}
		}
		
		const string StartTransportCommand = "Start-Service MSExchangeTransport";		
		public void StartTransportService()
		{
			Trace.WriteLine("Starting Transport Service", CATEGORY );	
			try
			{
				InvokeCommandLocal(StartTransportCommand);

			}
			catch(Exception x) 
			{ 
				Trace.WriteLine("error: StartTransportService exception: " + x.Message, CATEGORY );	
			}
		}
		
		/// <summary>
		/// Delegates to RestartService with the transport service name.
		/// </summary>
		public void RestartTransportService()
		{
			RestartService("MSExchangeTransport");

		}
		
		/// <summary>
		/// The name goes inside a single-quoted literal, and -force lets the restart go ahead when
		/// other services depend on this one.
		/// </summary>
		const string RestartServiceCommandFormat = "Restart-Service '{0}' -force" ;		
		public void RestartService(string strService)
		{
			Trace.WriteLine("Restarting '"+  strService + "' service", CATEGORY );	
			try
			{
				// Doubling single quotes keeps the name inside the literal: a'b becomes
				// Restart-Service 'a''b' -force. A null name becomes an empty literal.
				string s = string.Format(RestartServiceCommandFormat,(strService ?? "").Replace("'", "''"));
				InvokeCommandLocal(s);
			}
			catch(Exception x) 
			{ 
				Trace.WriteLine("error: RestartService exception: " + x.Message, CATEGORY );	
			}
		}
		
		public void SetExchangePSSnapin(string snapin)
		{
		}
			
		#endregion
		
		#region user manipulation
		
			public bool CreateMailboxUser(string domain, string uname, string password)
			{		
				Trace.WriteLine("CreateMailboxUser(" + domain + "," + uname + ",********)", CATEGORY );	
				try
				{
					string s = uname + "@" + domain;
                    // The cmdlet takes a SecureString for Password, so the plain string is copied
                    // in one character at a time and then sealed read-only.
                    SecureString ss = new SecureString();
                    foreach (char c in password)
                    {
                        ss.AppendChar(c);
                    }
                    ss.MakeReadOnly();                   
                

					Command cmuComm = new Command("New-Mailbox");
					cmuComm.Parameters.Add("Name", uname);

                    cmuComm.Parameters.Add("Alias", uname);
                    cmuComm.Parameters.Add("UserPrincipalName", s);
                    cmuComm.Parameters.Add("SamAccountName", uname);
                    cmuComm.Parameters.Add("FirstName", uname);
                    cmuComm.Parameters.Add("Initials", "");
                    cmuComm.Parameters.Add("LastName", "");
                    cmuComm.Parameters.Add("Password", ss);
                    // The account keeps the given password instead of requiring a change at first
                    // logon.
                    cmuComm.Parameters.Add("ResetPasswordOnNextLogon", false);

					InvokeCommand(cmuComm);
					return true;
				}
				catch(Exception x) 
				{ 
					Trace.WriteLine("error: CreateMailboxUser exception: " + x.Message, CATEGORY );	
					return false;
				}
			}
			/// <summary>
			/// This check and the two below return true for any non-empty result. Any error,
			/// including a not-found error raised by the cmdlet, is traced and mapped to false;
			/// NotSupportedException is only traced differently, as a warning with its full text.
			/// </summary>
			public bool UserExists(string user)
			{			
				Trace.WriteLine("UserExists(" + user + ")", CATEGORY );	
				try
				{			
                    Command ueComm = new Command("get-user");
                    ueComm.Parameters.Add("Identity", user);
                    
                    Collection<PSObject> pso = InvokeCommand(ueComm);
					return (pso.Count > 0);

				}
				catch(System.NotSupportedException ex)
				{
					Trace.WriteLine("warning: UserExists exception: " + ex, CATEGORY );	
					return false;
				}

				catch(Exception x) 
				{ 
					Trace.WriteLine("error: UserExists exception: " + x.Message, CATEGORY );	
					return false;
				}
			}	
			
			public bool ManagementscopeExists(string scope)
			{			
				Trace.WriteLine("ManagementscopeExists(" + scope + ")", CATEGORY );	
				try
				{			
                    Command mseComm = new Command("get-ManagementScope");
                    mseComm.Parameters.Add("Identity", scope);

                    Collection<PSObject> pso = InvokeCommand(mseComm);
					return (pso.Count > 0);
				}
				catch(System.NotSupportedException ex)
				{
					Trace.WriteLine("warning: ManagementscopeExists exception: " + ex, CATEGORY );	
					return false;
				}

				catch(Exception x) 
				{ 
					Trace.WriteLine("error: ManagementscopeExists exception: " + x.Message, CATEGORY );	
					return false;
				}
			}	
			
			public bool ManagementroleassignmentExists(string assigment)
			{			
				Trace.WriteLine("ManagementroleassignmentExists(" + assigment + ")", CATEGORY );	
				try
				{
                    Command mraComm = new Command("get-Managementroleassignment");
                    mraComm.Parameters.Add("Identity", assigment);

                    Collection<PSObject> pso = InvokeCommand(mraComm);
					return (pso.Count > 0);
				}
				catch(System.NotSupportedException ex)
				{
					Trace.WriteLine("warning: ManagementroleassignmentExists exception: " + ex, CATEGORY );	
					return false;
				}

				catch(Exception x) 
				{ 
					Trace.WriteLine("error: ManagementroleassignmentExists exception: " + x.Message, CATEGORY );	
					return false;
				}
			}	
			
			public bool SetMailboxUserAccessRight(string domain, string user, bool createScope)
			{		
				Trace.WriteLine("SetMailboxUserAccessRight(" + domain + "," + user + ")", CATEGORY );	
				try
				{				
					if (createScope)
					{

                        Command mcComm = new Command("New-ManagementScope");
                        mcComm.Parameters.Add("Name", "LANDETRO_MA_UMP");
                        // The filter limits the scope, and so the impersonation right granted
                        // below, to user mailbox recipients.
                        mcComm.Parameters.Add("RecipientRestrictionFilter", "recipienttype -eq 'UserMailbox'");

                        try
                        {
                            InvokeCommand(mcComm);
                        }
                        catch (Exception scopEx)
                        {
                            string scopMsg = scopEx.ToString();
                            // Errors are classified by searching the full exception text, since a
                            // cmdlet error arrives from InvokeCommand as a generic
                            // ApplicationException.
                            if (scopMsg.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                scopMsg.IndexOf("ObjectExists", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                Trace.WriteLine("Info: LANDETRO_MA_UMP scope already exists; continuing.", CATEGORY);
                            }
                            else if (scopMsg.IndexOf("no-language", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                scopMsg.IndexOf("syntax is not supported by this runspace", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                Trace.WriteLine("Info: New-ManagementScope failed due to NoLanguage runspace; attempting external EMS fallback", CATEGORY);
                                // With createScope true, the fallback also creates the role
                                // assignment if it is missing. The in-process assignment below
                                // still runs afterwards, and the script's existence checks let a
                                // second fallback call skip what the first one created.
                                if (!ExecuteImpersonationCommandsViaExternalShell(domain, user, true))
                                {
                                    // A bare throw rethrows the original scope exception with its
                                    // stack when the fallback also fails; the outer catch turns it
                                    // into false.
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
					}

						
                    Command raComm = new Command("New-ManagementRoleAssignment");
                    raComm.Parameters.Add("Name", "LANDETRO_MRA_UMP");
                    raComm.Parameters.Add("role", "applicationimpersonation");
                    raComm.Parameters.Add("user", domain + "\\" + user);
                    raComm.Parameters.Add("customrecipientwritescope", "LANDETRO_MA_UMP");

                    try
                    {
                        InvokeCommand(raComm);
                    }
                    catch (Exception roleEx)
                    {
                        string roleMsg = roleEx.ToString();
                        if (roleMsg.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            roleMsg.IndexOf("ObjectExists", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Trace.WriteLine("Info: LANDETRO_MRA_UMP role assignment already exists; continuing.", CATEGORY);
                        }
                        else if (roleMsg.IndexOf("no-language", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            roleMsg.IndexOf("syntax is not supported by this runspace", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Trace.WriteLine("Info: New-ManagementRoleAssignment failed due to NoLanguage runspace; attempting external EMS fallback", CATEGORY);
                            // Same classification as for the scope. With createScope false, the
                            // script only ensures the assignment.
                            if (!ExecuteImpersonationCommandsViaExternalShell(domain, user, false))
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
    
                
		
					return true;
				}
			
				catch(Exception x) 
				{ 
					Trace.WriteLine("error: SetMailboxUserAccessRight exception: " + x.Message, CATEGORY );	
					return false;
				}
			}

            /// <summary>
            /// Runs the scope and role assignment creation in a separate powershell.exe that
            /// imports a full remote Exchange session, for when the in-process runspace rejects the
            /// commands. Each object is created only when the matching Get- cmdlet finds nothing,
            /// so reruns are harmless. Returns true only when the process exits with code 0 within
            /// 30 seconds; any other outcome, including an exception here, gives false.
            /// </summary>
            private bool ExecuteImpersonationCommandsViaExternalShell(string domain, string user, bool createScope)
            {
                try
                {
                    // Doubling single quotes keeps the account inside the single-quoted -User
                    // literal; for example, corp\a'b becomes corp\a''b.
                    string escUser = (domain + "\\" + user).Replace("'", "''");

                    StringBuilder script = new StringBuilder();

                    // Create remote EMS session
                    script.Append("$sess = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri 'http://" + Environment.MachineName + "/PowerShell' -Authentication Kerberos; ");
                    // Import-PSSession brings the session's cmdlets into the child shell as local
                    // proxies; Out-Null keeps the returned module object out of stdout.
                    script.Append("Import-PSSession $sess -DisableNameChecking | Out-Null; ");

                    if (createScope)
                    {
                        script.Append("if (-not (Get-ManagementScope 'LANDETRO_MA_UMP' -ErrorAction SilentlyContinue)) { New-ManagementScope -Name 'LANDETRO_MA_UMP' -RecipientRestrictionFilter \"RecipientType -eq 'UserMailbox'\" }; ");
                    }

                    script.Append("if (-not (Get-ManagementRoleAssignment 'LANDETRO_MRA_UMP' -ErrorAction SilentlyContinue)) { New-ManagementRoleAssignment -Name 'LANDETRO_MRA_UMP' -Role ApplicationImpersonation -User '" + escUser + "' -CustomRecipientWriteScope 'LANDETRO_MA_UMP' }; ");
                    script.Append("Remove-PSSession $sess; ");
                    // Inserting the prefix after the body is built wraps every statement in one
                    // try block. With ErrorActionPreference Stop, any failure jumps to the catch,
                    // which writes the message to stderr and exits with 1.
                    script.Insert(0, "$ErrorActionPreference = 'Stop'; try { ").Append(" } catch { [Console]::Error.WriteLine($_.ToString()); exit 1 }");

                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = "powershell.exe";
                    // EncodedCommand expects Base64 of UTF-16LE text, which is what
                    // Encoding.Unicode produces. Encoding avoids quoting the script's quotes and
                    // semicolons on the command line, and NoProfile with ExecutionPolicy Bypass
                    // keeps profile scripts and the execution policy out of the run.
                    psi.Arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script.ToString()));
                    // Redirecting the streams requires UseShellExecute to be false; no console
                    // window is shown.
                    psi.UseShellExecute = false;
                    psi.RedirectStandardError = true;
                    psi.RedirectStandardOutput = true;
                    psi.CreateNoWindow = true;

                    using (Process proc = Process.Start(psi))
                    {
                        // Process.Start can return null when no new process was started, and that
                        // counts as failure.
                        if (proc == null)
                        {
                            return false;
                        }

                        string stdout = null;
                        string stderr = null;
                        using (StreamReader so = proc.StandardOutput)
                        using (StreamReader se = proc.StandardError)
                        {
                            // Each stream is drained on its own thread, so a child that fills one
                            // pipe buffer cannot stall while this thread waits for it to exit.
                            System.Threading.Thread outThread = new System.Threading.Thread(() => { stdout = so.ReadToEnd(); });
                            System.Threading.Thread errThread = new System.Threading.Thread(() => { stderr = se.ReadToEnd(); });
                            outThread.Start();
                            errThread.Start();

                            // The limit is 30000 ms. On timeout the child is killed, and the
                            // readers are joined so they finish before the streams are disposed;
                            // the result is false.
                            if (!proc.WaitForExit(30000))
                            {
                                try { proc.Kill(); } catch { }
                                outThread.Join();
                                errThread.Join();
                                return false;
                            }
                            // Joining after a normal exit ensures stdout and stderr hold the
                            // complete output before they are traced.
                            outThread.Join();
                            errThread.Join();
                        }

                        Trace.WriteLine("External EMS stdout: " + stdout, CATEGORY);
                        if (!String.IsNullOrEmpty(stderr))
                        {
                            Trace.WriteLine("External EMS stderr: " + stderr, CATEGORY);
                        }

                        // A nonzero code, such as the 1 from the script's catch, means failure.
                        return proc.ExitCode == 0;
                    }

                }
                catch (Exception x)
                {
                    Trace.WriteLine("error: ExecuteImpersonationCommandsViaExternalShell exception: " + x, CATEGORY);
                    return false;
                }
            }
						
			/// <summary>
			/// Looks up a role assignment and returns its assignee through user. user is set to
			/// empty first, so it is assigned on every path. Returns true only when an assignment
			/// was found and its RoleAssigneeName read; a missing property makes the read throw,
			/// giving false with user still empty.
			/// </summary>
			public bool GetManagementroleassignmentUser(string assigment,out string user)
			{		
				Trace.WriteLine("GetManagementroleassignmentUser(" + assigment + ")", CATEGORY );	
				user = "";
				try
				{
                    Command getmraComm = new Command("get-Managementroleassignment");
                    getmraComm.Parameters.Add("Identity", assigment);

                    Collection<PSObject> pso = InvokeCommand(getmraComm);
					if (pso.Count >0)
					{
						// Only the first matching assignment is used.
						user = pso[0].Properties["RoleAssigneeName"].Value.ToString();
						return true;
					}
					else
                        return false;
				}
			
				catch(Exception x) 
				{ 
					Trace.WriteLine("error: GetManagementroleassignmentUser exception: " + x.Message, CATEGORY );	
					return false;
				}
			}
			
			
			/// <summary>
			/// This and the two removal methods below pass Confirm false so the cmdlet runs without
			/// prompting. Each reports true whenever InvokeCommand returned without throwing, and
			/// false after tracing otherwise.
			/// </summary>
			public bool RemoveManagementscope(string scope)
			{		
				Trace.WriteLine("RemoveManagementscope(" + scope + ")", CATEGORY );	
				try
				{
                    Command rmsComm = new Command("remove-managementscope");
                    rmsComm.Parameters.Add("Identity", scope);
                    rmsComm.Parameters.Add("Confirm", false);

                    Collection<PSObject> pso = InvokeCommand(rmsComm);
					return true;
				}
			
				catch(Exception x) 
				{ 
					Trace.WriteLine("error: RemoveManagementscope exception: " + x.Message, CATEGORY );	
					return false;
				}
			}		
			
			public bool RemoveManagementroleassignment(string assigment)
			{		
				Trace.WriteLine("RemoveManagementroleassignmentExists(" + assigment + ")", CATEGORY );	
				try
				{
                    Command rmraComm = new Command("remove-managementroleassignment");
                    rmraComm.Parameters.Add("Identity", assigment);
                    rmraComm.Parameters.Add("Confirm", false);

                    Collection<PSObject> pso = InvokeCommand(rmraComm);
					return true;
				}
			
				catch(Exception x) 
				{ 
					Trace.WriteLine("error: RemoveManagementroleassignmentExists exception: " + x.Message, CATEGORY );	
					return false;
				}
			}	
			
			public bool RemoveMailbox(string mailbox)
			{		
				Trace.WriteLine("RemoveMailbox(" + mailbox + ")", CATEGORY );	
				try
				{
                    Command rmComm = new Command("remove-mailbox");
                    rmComm.Parameters.Add("Identity", mailbox);
                    rmComm.Parameters.Add("Confirm", false);

                    Collection<PSObject> pso = InvokeCommand(rmComm);
					return true;
				}
			
				catch(Exception x) 
				{ 
					Trace.WriteLine("error: RemoveMailbox exception: " + x.Message, CATEGORY );	
					return false;
				}
			}	
		#endregion
			
	/// <summary>
	/// Builds, but does not open, a Kerberos runspace to the discovered remote PowerShell URL; the
	/// caller owns opening and disposing it. The URL is discovered on first use and cached in
	/// kerbconnectionUri.
	/// </summary>
	private Runspace GetRunspace()
	{  
		if (string.IsNullOrEmpty(kerbconnectionUri))
		{
			kerbconnectionUri = GetRemotePowershellURL();
		}
        PSCredential credential = null;
	    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri(kerbconnectionUri), shellUri, credential);
        connInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
		return RunspaceFactory.CreateRunspace(connInfo);
	}
			///********************************************
			//get remote powershell URL by finding CAS
			///********************************************
			public static string GetRemotePowershellURL()
			{
				string connectionUri = string.Empty;
				// Discovery is limited to the Active Directory site of the computer this runs on.
				// The forest name comes from the site's first domain and is used below as the LDAP
				// server name.
				System.DirectoryServices.ActiveDirectory.ActiveDirectorySite site = System.DirectoryServices.ActiveDirectory.ActiveDirectorySite.GetComputerSite();
				string domain = site.Domains[0].Forest.Name;
				System.DirectoryServices.DirectoryEntry mySiteObject = site.GetDirectoryEntry();
				string SiteName = mySiteObject.Path.Substring(mySiteObject.Path.LastIndexOf('/') + 1);
            
				mySiteObject.Dispose();
				site.Dispose();
            
				// Get the Configuration naming context of current domain
				System.DirectoryServices.DirectoryEntry RootDSE = new System.DirectoryServices.DirectoryEntry("LDAP://rootDSE");
				// Exchange server objects live under the configuration naming context, which is
				// read from rootDSE of the default domain controller.
				string configurationName = RootDSE.Properties["configurationNamingContext"].Value.ToString();
				RootDSE.Dispose();
            
				System.DirectoryServices.DirectoryEntry entry = new System.DirectoryServices.DirectoryEntry("LDAP://" + domain + "/" + configurationName);
				// Matches Exchange server objects in this site whose versionNumber is at or above
				// the fixed threshold.
				string filter = "(&(objectClass=msExchExchangeServer)" + "(versionNumber>=1937801568)" + "(msExchServerSite=" + SiteName + "))";

				// Only the roles, network addresses and serial number are loaded; the serial
				// number is not read below.
				using (System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher(entry, filter, new string[] { "msexchcurrentserverroles", "networkaddress", "serialnumber" }, System.DirectoryServices.SearchScope.Subtree))
				{
					// Setting a page size turns on paged results, so servers beyond the
					// directory's per-query limit are still returned.
					searcher.PageSize = 1000;
					using (System.DirectoryServices.SearchResultCollection result = searcher.FindAll())
					foreach (System.DirectoryServices.SearchResult s in result)
					{
						// The roles attribute is read from its first value. A result missing it
						// makes the indexer throw, and nothing in this method catches that.
						int roles = (int)s.Properties["msexchcurrentserverroles"][0];
						// 4 is the Client Access role
						if ((roles & 4) != 0)
						{
							//Found Exchange Server with CAS role.
							foreach (Object o in s.Properties["networkaddress"])
							{
							
								string address = o.ToString();
								// The break leaves only this address loop, so the outer loop goes
								// on and a later Client Access server overwrites the choice; the
								// last matching server wins.
								if (address.StartsWith("ncacn_ip_tcp"))
								{
									// Drops the 12-character prefix and the separator after it;
									// for example, ncacn_ip_tcp:srv01 becomes srv01.
									connectionUri = address.Substring(13);
					                break;
								}

							}
						}
					}
				}
				entry.Dispose();
				if (string.IsNullOrEmpty(connectionUri))
				{
					// No Client Access server with a TCP address was found in the site, so there
					// is no URL to build.
					throw new Exception("Failed to Locate CAS Exchange Server");
				}
				return "http://" + connectionUri + "/Powershell";
			}
	#endregion
  }
}
