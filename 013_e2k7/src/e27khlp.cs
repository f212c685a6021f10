/*
 * Manages transport agents, reads server roles and settings, and creates mailboxes by building
 * cmdlet calls, running them through PowerShell and reading named properties from the returned
 * objects. Almost every method opens its own RunspaceInvoke, first loads the snap-in named in
 * exchangepssnapin, and then runs one cmdlet. The only state shared between calls is that snap-in
 * name, set through SetExchangePSSnapin. Identity, path and service arguments go into the script
 * text through QuoteArgument, while CreateMailboxUser binds parameters on a Command object through
 * InvokeCommand. InstallAgent and UninstallAgent join the query methods and the single-step agent
 * methods into check-then-act sequences. Most methods log failures to Trace and return a default
 * value, but RegisterAgent, UnregisterAgent and IsMailboxServer let exceptions reach the caller.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Diagnostics;
using e2k7;

namespace e2k7
{
    /// <summary>
    /// Holds no per-call state apart from the snap-in name, so every method builds and disposes its
    /// own runspace, and no runspace is reused across calls.
    /// </summary>
    public class e27khlp : IE2kxBase
    {
        /// <summary>
        /// Category passed to every Trace.WriteLine in this class, so its messages can be filtered
        /// together.
        /// </summary>
        const string CATEGORY = "e2k7wizard";
        /// <summary>
        /// Name passed to "Add-PSSnapin" at the start of each runspace; it is concatenated unquoted
        /// into the script text, and it stays an empty string until SetExchangePSSnapin assigns it.
        /// </summary>
        private string exchangepssnapin = "";
        /// <summary>
        /// Runs a whole script string in a fresh RunspaceInvoke without loading the snap-in first,
        /// so only cmdlets available without it would resolve here.
        /// </summary>
        private ICollection<PSObject> InvokeCommand(string cmd)
        {
            using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
            {
                return scriptInvoker.Invoke(cmd);
            }
        }
        /// <summary>
        /// Runs one Command object, whose parameters are bound as objects rather than parsed from
        /// text, in a new runspace that first loads the snap-in; the caller gets the pipeline
        /// output, and any exception propagates after cleanup.
        /// </summary>
        private ICollection<PSObject> InvokeCommand(Command cmd)
        {
            Trace.WriteLine("Creating runspace...", CATEGORY);
            Runspace runspace = RunspaceFactory.CreateRunspace();
            Pipeline pipeLine = null;
            try
            {
                Trace.WriteLine("Info : Invoking Command : " + cmd, CATEGORY);
                runspace.Open();
                // The snap-in has to be added in this same runspace before the command pipeline
                // runs, because a freshly created runspace starts without it and the cmdlet name
                // would not resolve.
                runspace.CreatePipeline("Add-PSSnapin " + exchangepssnapin).Invoke();
                Trace.WriteLine("Creating pipeline...", CATEGORY);
                pipeLine = runspace.CreatePipeline();
                pipeLine.Commands.Add(cmd);
                // The result is returned from inside try, so the finally block still disposes the
                // runspace and pipeline after Invoke completes or throws.
                return pipeLine.Invoke();
            }
            finally
            {
                runspace.Dispose();
                runspace = null;
                // pipeLine stays null when Open or the snap-in load throws first, so it is
                // disposed only if it was created.
                if (pipeLine != null)
                {
                    pipeLine.Dispose();
                    pipeLine = null;
                }
            }
        }

        // Wraps a value in a single-quoted PowerShell literal so it cannot be read as script.
        private static string QuoteArgument(string value)
        {
            // Example: O'Neil becomes 'O''Neil', and null is treated as empty and gives ''.
            StringBuilder sb = new StringBuilder("'");
            foreach (char ch in value ?? "")
            {
                // PowerShell accepts the typographic quote marks as single-quote delimiters as
                // well as the ASCII one, so each of these is doubled to stay a literal character
                // inside the quoted string.
                if (ch == '\'' || ch == '\u2018' || ch == '\u2019' || ch == '\u201A' || ch == '\u201B')
                    sb.Append(ch);
                sb.Append(ch);
            }
            return sb.Append("'").ToString();
        }


        /// <summary>
        /// Reports whether Get-TransportAgent returns at least one object for the identity; any
        /// failure, including a failed snap-in load, is logged and gives false, so callers cannot
        /// tell "absent" from "query failed".
        /// </summary>
        public bool IsAgentRegistered(string strAgentIdentity)
        {
			Trace.WriteLine("IsAgentRegistered(" + strAgentIdentity + ")", CATEGORY);

            bool bAgentRegistered = false;

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> agents = scriptInvoker.Invoke("Get-TransportAgent -Identity " + QuoteArgument(strAgentIdentity));
                    bAgentRegistered = agents.Count > 0;
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: IsAgentRegistered exception: " + x.Message, CATEGORY);
            }
            return bAgentRegistered;
        }

        /// <summary>
        /// Returns the Enabled value of the last returned agent that has that property, or false
        /// when nothing matches; a non-boolean value makes the cast throw, which is caught and
        /// logged.
        /// </summary>
        public bool IsAgentEnabled(string strAgentIdentity)
        {
			Trace.WriteLine("IsAgentEnabled(" + strAgentIdentity + ")", CATEGORY);

            bool bAgentEnabled = false;

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> agents =
                        scriptInvoker.Invoke("Get-TransportAgent -Identity " + QuoteArgument(strAgentIdentity));
                    foreach (PSObject agent in agents)
                    {
                        PSPropertyInfo prop = agent.Properties["Enabled"];
                        if (prop != null)
                        {
                            // If several agents match, each later one overwrites this value, so
                            // only the last is returned.
                            bAgentEnabled = (bool)prop.Value;
                        }
                        else
                        {
                            Trace.WriteLine("error: prop is null", CATEGORY);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: IsAgentEnabled exception: " + x.Message, CATEGORY);
            }
            return bAgentEnabled;
        }

        /// <summary>
        /// Returns the Priority of the last matching agent, or 0 when no agent matches, the
        /// property is missing or the query throws, so 0 also stands for "unknown".
        /// </summary>
        public int GetAgentPriority(string strAgentIdentity)
        {
            int Priority = 0;

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> agents =
                        scriptInvoker.Invoke("Get-TransportAgent -Identity " + QuoteArgument(strAgentIdentity));
                    foreach (PSObject agent in agents)
                    {
                        PSPropertyInfo prop = agent.Properties["Priority"];
                        if (prop != null)
                        {
                            Priority = (int)prop.Value;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: IsAgentEnabled exception: " + x.Message, CATEGORY);
            }
            return Priority;
        }

        /// <summary>
        /// Installs the agent from the given assembly and factory type name; unlike the other agent
        /// actions it rethrows after logging, which lets InstallAgent skip enabling when
        /// registration fails.
        /// </summary>
        public void RegisterAgent(string strAgentIdentity, string strAssemblyPath, string strAgentFactory)
        {

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);
                    string strCommand = "Install-TransportAgent -Name " + QuoteArgument(strAgentIdentity) + " -AssemblyPath "
                        + QuoteArgument(strAssemblyPath) + "  -TransportAgentFactory " + QuoteArgument(strAgentFactory);

                    Trace.WriteLine("executing: " + strCommand, CATEGORY);
                    scriptInvoker.Invoke(strCommand);
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: RegisterAgent exception: " + x.Message, CATEGORY);
                throw;
            }
        }

        /// <summary>
        /// Uninstalls the agent with confirmation suppressed by -Confirm:$false so no prompt blocks
        /// the runspace; failures are rethrown to the caller.
        /// </summary>
        public void UnregisterAgent(string strAgentIdentity)
        {
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    string strCommand = "Uninstall-TransportAgent -Identity "
                        + QuoteArgument(strAgentIdentity) + " -Confirm:$false";

                    Trace.WriteLine("executing: " + strCommand, CATEGORY);
                    try
                    {
                        scriptInvoker.Invoke(strCommand);
                    }
                    catch (CmdletInvocationException e)
                    {
                        // The full exception text, including stack and inner details, is logged
                        // here; the outer catch then logs the message a second time before the
                        // exception leaves the method.
                        Trace.WriteLine("error: CmdletInvocationException: " + e.ToString(), CATEGORY);
                        throw;
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: UnregisterAgent exception: " + x.Message, CATEGORY);
                throw;
            }
        }

        /// <summary>
        /// Enables the agent; any failure is logged and swallowed, so callers get no signal that
        /// the agent stayed disabled.
        /// </summary>
        public void EnableAgent(string strAgentIdentity)
        {
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);
                    string strCommand = "Enable-TransportAgent -Identity " + QuoteArgument(strAgentIdentity);

                    Trace.WriteLine("executing: " + strCommand, CATEGORY);
                    scriptInvoker.Invoke(strCommand);
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: EnableAgent exception: " + x.Message, CATEGORY);
            }
        }

        /// <summary>
        /// The priority is appended as an unquoted integer, for example 3 gives "... -Identity
        /// 'name' –priority 3"; errors are logged and not rethrown.
        /// </summary>
        public void SetAgentPriority(string strAgentIdentity, int priority)
        {
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);
                    string strCommand = "Set-TransportAgent -Identity " + QuoteArgument(strAgentIdentity) + " –priority " + priority;

                    Trace.WriteLine("executing: " + strCommand, CATEGORY);
                    scriptInvoker.Invoke(strCommand);
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: SetAgentPriority exception: " + x.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Disables the agent without a confirmation prompt; every exception, including
        /// CmdletInvocationException from the inner catch, is logged and swallowed.
        /// </summary>
        public void DisableAgent(string strAgentIdentity)
        {
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);
                    string strCommand = "Disable-TransportAgent -Identity "
                        + QuoteArgument(strAgentIdentity) + " -Confirm:$false";

                    Trace.WriteLine("executing: " + strCommand, CATEGORY);
                    try
                    {
                        scriptInvoker.Invoke(strCommand);
                    }
                    catch (CmdletInvocationException e)
                    {
                        Trace.WriteLine("error: CmdletInvocationException: " + e.ToString(), CATEGORY);
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: DisableAgent exception: " + x.Message, CATEGORY);
            }
        }


        /// <summary>
        /// Brings the agent to the registered-and-enabled state: an unknown agent is installed and
        /// then enabled, a registered but disabled agent is only enabled, and an enabled one is
        /// left as is.
        /// </summary>
        public void InstallAgent(string strAgent, string strAssemblyPath, string strAgentFactory)
        {

            try
            {
                // IsAgentRegistered returns false on any query error, so a failed lookup also
                // leads to a registration attempt.
                if (!IsAgentRegistered(strAgent))
                {
                    // If RegisterAgent throws, EnableAgent is skipped and the exception ends up in
                    // this method's catch.
                    RegisterAgent(strAgent, strAssemblyPath, strAgentFactory);
                    EnableAgent(strAgent);
                }
                else if (!IsAgentEnabled(strAgent))
                {
                    EnableAgent(strAgent);
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: InstallAgent exception: " + x.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Disables the agent only if the queries report it enabled, then unregisters it; nothing
        /// happens when the registration check returns false, including when that check itself
        /// failed.
        /// </summary>
        public void UninstallAgent(string strAgentIdentity)
        {
            try
            {
                if (IsAgentRegistered(strAgentIdentity))
                {
                    // disable only when already enabled
                    if (IsAgentEnabled(strAgentIdentity))
                    {
                        DisableAgent(strAgentIdentity);
                    }
                    // UnregisterAgent rethrows its failures; they are caught and logged below, so
                    // the caller of UninstallAgent never sees them.
                    UnregisterAgent(strAgentIdentity);
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: UninstallAgent exception: " + x.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Same lookup as the other role checks but without a try block, so snap-in, cmdlet or cast
        /// failures propagate to the caller instead of returning false.
        /// </summary>
        public bool IsMailboxServer(string HostDNSName)
        {
            bool IsMailboxServer = false;

            using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
            {
                scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                ICollection<PSObject> agents = scriptInvoker.Invoke("Get-ExchangeServer -Identity " + QuoteArgument(HostDNSName));
                // With several matching servers, the flag of the last one with an IsMailboxServer
                // property decides the result.
                foreach (PSObject agent in agents)
                {
                    PSPropertyInfo prop = agent.Properties["IsMailboxServer"];
                    if (prop != null)
                    {
                        IsMailboxServer = (bool)prop.Value;
                    }
                }
            }
            return IsMailboxServer;
        }


        /// <summary>
        /// Returns the IsEdgeServer flag of the last matching server, or false when none matches or
        /// any step throws.
        /// </summary>
        public bool IsEdgeServer(string HostDNSName)
        {
            bool IsEdgeServer = false;

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> agents = scriptInvoker.Invoke("Get-ExchangeServer -Identity " + QuoteArgument(HostDNSName));
                    foreach (PSObject agent in agents)
                    {
                        PSPropertyInfo prop = agent.Properties["IsEdgeServer"];
                        if (prop != null)
                        {
                            IsEdgeServer = (bool)prop.Value;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: IsEdgeServer exception: " + x.Message, CATEGORY);
            }
            return IsEdgeServer;
        }


        /// <summary>
        /// Returns the IsHubTransportServer flag of the last matching server, or false when none
        /// matches or any step throws.
        /// </summary>
        public bool IsHubTransportServer(string HostDNSName)
        {
            bool IsHubTransportServer = false;

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> agents = scriptInvoker.Invoke("Get-ExchangeServer -Identity " + QuoteArgument(HostDNSName));
                    foreach (PSObject agent in agents)
                    {
                        PSPropertyInfo prop = agent.Properties["IsHubTransportServer"];
                        if (prop != null)
                        {
                            IsHubTransportServer = (bool)prop.Value;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: IsHubTransportServer exception: " + x.Message, CATEGORY);
            }
            return IsHubTransportServer;
        }


        /// <summary>
        /// Returns the IsUnifiedMessagingServer flag of the last matching server, or false when
        /// none matches or any step throws.
        /// </summary>
        public bool IsUnifiedMessagingServer(string HostDNSName)
        {
            bool IsUnifiedMessagingServer = false;

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> agents = scriptInvoker.Invoke("Get-ExchangeServer -Identity " + QuoteArgument(HostDNSName));
                    foreach (PSObject agent in agents)
                    {
                        PSPropertyInfo prop = agent.Properties["IsUnifiedMessagingServer"];
                        if (prop != null)
                        {
                            IsUnifiedMessagingServer = (bool)prop.Value;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: IsHubTransportServer exception: " + x.Message, CATEGORY);
            }
            return IsUnifiedMessagingServer;
        }


        /// <summary>
        /// Returns the IsClientAccessServer flag of the last matching server, or false when none
        /// matches or any step throws.
        /// </summary>
        public bool IsClientAccessServer(string HostDNSName)
        {
            bool IsClientAccessServer = false;

            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> agents = scriptInvoker.Invoke("Get-ExchangeServer -Identity " + QuoteArgument(HostDNSName));
                    foreach (PSObject agent in agents)
                    {
                        PSPropertyInfo prop = agent.Properties["IsClientAccessServer"];
                        if (prop != null)
                        {
                            IsClientAccessServer = (bool)prop.Value;
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: IsHubTransportServer exception: " + x.Message, CATEGORY);
            }
            return IsClientAccessServer;
        }


        /// <summary>
        /// Fills the caller's dictionary with one key per accepted domain name and an empty string
        /// as the value; the caller owns the dictionary and reads the result from it.
        /// </summary>
        public void GetAcceptedDomain(StringDictionary sc)
        {
            try
            {
                // Clearing first means a failure part-way leaves only the domains read so far, or
                // none, never stale entries from an earlier call.
                sc.Clear();
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> domains = scriptInvoker.Invoke("Get-AcceptedDomain");
                    foreach (PSObject domain in domains)
                    {
                        PSPropertyInfo prop = domain.Properties["DomainName"];
                        if (prop != null)
                        {
                            // StringDictionary keys ignore case, and Add throws on a key already
                            // present, so removing first lets two domains differing only in case
                            // collapse into one entry instead of aborting the loop.
                            sc.Remove(prop.Value.ToString());
                            sc.Add(prop.Value.ToString(), "");
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: GetAcceptedDomain exception: " + x.Message, CATEGORY);
            }
        }

        /// <summary>
        /// Returns the PickUpDirectoryPath of the matching transport server as text, or null when
        /// no server or property is found or the lookup throws, including when the property value
        /// itself is null.
        /// </summary>
        public string GetPickupFolder(string HostDNSName)
        {
            string pickup = null;
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> transportservers = scriptInvoker.Invoke("get-transportServer -Identity " + QuoteArgument(HostDNSName));
                    foreach (PSObject transportserver in transportservers)
                    {
                        PSPropertyInfo prop = transportserver.Properties["PickUpDirectoryPath"];
                        if (prop != null)
                        {
                            pickup = prop.Value.ToString();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: GetPickupFolder exception: " + x.Message, CATEGORY);
            }
            return pickup;
        }

        /// <summary>
        /// Returns the ReplayDirectoryPath of the matching transport server as text, or null under
        /// the same conditions as GetPickupFolder.
        /// </summary>
        public string GetReplayFolder(string HostDNSName)
        {
            string replay = null;
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);

                    ICollection<PSObject> transportservers = scriptInvoker.Invoke("get-transportServer -Identity " + QuoteArgument(HostDNSName));
                    foreach (PSObject transportserver in transportservers)
                    {
                        PSPropertyInfo prop = transportserver.Properties["ReplayDirectoryPath"];
                        if (prop != null)
                        {
                            replay = prop.Value.ToString();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: GetPickupFolder exception: " + x.Message, CATEGORY);
            }
            return replay;
        }

        public void StopTransportService()
        {
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);
                    // The service name is fixed, so no quoting is applied here.
                    scriptInvoker.Invoke("Stop-Service MSExchangeTransport");
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: StopTransportService exception: " + x.Message, CATEGORY);
            }
        }

        public void StartTransportService()
        {
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);
                    // Start-Service on an already running service does not raise an error, so
                    // calling this twice is harmless; other failures are logged and swallowed.
                    scriptInvoker.Invoke("Start-Service MSExchangeTransport");
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: StartTransportService exception: " + x.Message, CATEGORY);
            }
        }

        public void RestartTransportService()
        {
            // Delegates to RestartService with the transport service name and inherits its forced
            // restart and error handling.
            RestartService("MSExchangeTransport");
        }

        public void RestartService(string strService)
        {
            Trace.WriteLine("Restarting '" + strService + "' service", CATEGORY);
            try
            {
                using (RunspaceInvoke scriptInvoker = new RunspaceInvoke())
                {
                    scriptInvoker.Invoke("Add-PSSnapin " + exchangepssnapin);
                    // -force lets Restart-Service stop a service that other services depend on;
                    // errors are logged and not rethrown.
                    scriptInvoker.Invoke("Restart-Service " + QuoteArgument(strService) + " -force");
                }
            }
            catch (Exception x)
            {
                Trace.WriteLine("error: RestartService exception: " + x.Message, CATEGORY);
            }
        }

        // Set the snapin name. Call this once before any other methods.
        public void SetExchangePSSnapin(string snapin)
        {
            exchangepssnapin = snapin;
        }


        /// <summary>
        /// Creates a mailbox whose name, alias, account name and first name all equal uname and
        /// whose logon name is uname@domain; it returns true whenever the pipeline does not throw,
        /// and the pipeline output is not inspected.
        /// </summary>
        public bool CreateMailboxUser(string domain, string uname, string password)
        {

			Trace.WriteLine("CreateMailboxUser()", CATEGORY);

			try {
				string upn = uname + "@" + domain;

				// The password is copied character by character into a SecureString because the
				// Password parameter is given a SecureString rather than plain text; a null
				// password throws here and leads to false.
				SecureString secureString = new SecureString();
	            foreach (char t in password)
		            secureString.AppendChar(t);

                Command scriptInvoker = new Command("New-Mailbox");
                scriptInvoker.Parameters.Add("Name", uname);
                scriptInvoker.Parameters.Add("Alias", uname);
                scriptInvoker.Parameters.Add("UserPrincipalName", upn);
                scriptInvoker.Parameters.Add("SamAccountName", uname);
                scriptInvoker.Parameters.Add("FirstName", uname);
                // Initials and LastName are bound as empty strings rather than omitted.
                scriptInvoker.Parameters.Add("Initials", "");
                scriptInvoker.Parameters.Add("LastName", "");
                scriptInvoker.Parameters.Add("Password", secureString);
                // Bound as a boolean object, so the account's password does not have to be changed
                // at first logon.
                scriptInvoker.Parameters.Add("ResetPasswordOnNextLogon", false);

                // The Command overload is used so the values are bound as typed parameters and
                // need no QuoteArgument escaping.
                InvokeCommand(scriptInvoker);
                return true ;

			} catch (Exception x) {
				Trace.WriteLine("error: CreateMailboxUser exception: " + x.Message, CATEGORY);
				return false ;
			}

        }

        /// <summary>
        /// Returns false without contacting any server; the same holds for each method from here to
        /// RemoveMailbox, and GetManagementroleassignmentUser also sets user to an empty string.
        /// </summary>
        public bool SetMailboxUserAccessRight(string domain, string user, bool createScope)
        {
			return false;
        }

        public bool UserExists(string user)
        {
			return false;
        }

        public bool ManagementscopeExists(string scope)
        {
			return false;
        }

        public bool ManagementroleassignmentExists(string assigment)
        {
			return false;
        }

        public bool GetManagementroleassignmentUser(string assigment, out string user)
        {
			user = "" ;
			return false;
        }

        public bool RemoveManagementscope(string scope)
        {
			return false;
        }

        public bool RemoveManagementroleassignment(string assigment)
        {
			return false;
        }

        public bool RemoveMailbox(string mailbox)
        {
			return false;
        }
    } // e27khlp
}
