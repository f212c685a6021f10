/*
 * Drives Exchange management from .NET by building PowerShell cmdlets and running most of them in
 * a fresh remote runspace against this machine's /PowerShell endpoint with Kerberos, then reading
 * named properties off the returned objects. For transport-agent work, a failure in that runspace
 * falls back to a separate powershell.exe process that loads the Exchange snap-in and runs an
 * equivalent script, and that process's exit code decides success. Higher-level steps are built
 * from these: InstallAgent checks, uninstalls (disable, then unregister), re-registers and enables
 * an agent, and SetMailboxUserAccessRight creates a management scope and then a role assignment
 * bound to it. Most public methods catch errors, trace them under one category and return false,
 * null or a default. RegisterAgent, UnregisterAgent and EnableAgent rethrow when both paths fail.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace e2k7
{
	/// <summary>
	/// No runspace outlives a method here, because InvokeCommand opens and disposes its own
	/// runspace on each call. The only instance state is the lazily cached URL used by GetRunspace.
	/// </summary>
	public class e2k25hlp : IE2kxBase
	{
		/// <summary>
		/// Category passed to Trace.WriteLine on most trace lines, so a listener can filter this
		/// class's output.
		/// </summary>
		private const string CATEGORY = "e2k7wizard";
		/// <summary>
		/// Shell URI passed to WSManConnectionInfo; it selects the Exchange configuration of the
		/// remote endpoint, so Exchange cmdlets such as Get-TransportAgent resolve.
		/// </summary>
		private const string shellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
		/// <summary>
		/// The scope and role-assignment names are also written as literals in the script built by
		/// ExecuteImpersonationCommandsViaExternalShell, so a rename must change both places.
		/// </summary>
		private const string MANAGEMENT_SCOPE_NAME = "LANDETRO_MA_UMP";
		private const string ROLE_ASSIGNMENT_NAME = "LANDETRO_MRA_UMP";

		private Collection<PSObject> InvokeCommand(Command cmd)
		{
			string connectionUri = "http://" + System.Environment.MachineName + "/PowerShell";
			Trace.WriteLine("Creating connection info: " + connectionUri);
			PSCredential credential = null;

			// A null credential makes the connection use the process's own identity, authenticated
			// by Kerberos on the next line.
			WSManConnectionInfo ci = new WSManConnectionInfo(new Uri(connectionUri), shellUri, credential);
			ci.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
			Trace.WriteLine("Creating runspace...", CATEGORY);
			Runspace rs = RunspaceFactory.CreateRunspace(ci);
			Pipeline pipeLine = null;
			try
			{
				Trace.WriteLine("Info : Invoking Command : " + cmd.CommandText, CATEGORY);

				rs.Open();
				Trace.WriteLine("Creating pipeline...", CATEGORY);
				pipeLine = rs.CreatePipeline();
				pipeLine.Commands.Add(cmd);
				// Terminating errors throw from Invoke directly; non-terminating ones are only
				// collected in pipeLine.Error, which is checked next.
				Collection<PSObject> res = pipeLine.Invoke();
				if (pipeLine.Error.Count > 0)
				{
					Collection<Object> errors = pipeLine.Error.ReadToEnd();
					// Only the first error's text is kept. SetMailboxUserAccessRight later
					// searches this text for phrases such as "already exists".
					throw new ApplicationException(errors[0].ToString());
				}

				return res;
			}
			finally
			{
				// The finally block disposes the runspace and pipeline on both the success and the
				// throw path.
				rs.Dispose();
				rs = null;
				if (pipeLine != null)
				{
					pipeLine.Dispose();
					pipeLine = null;
				}
			}
		}

		/// <summary>
		/// Empty means GetRunspace has not yet computed the URL; it is filled on the first call and
		/// reused afterwards.
		/// </summary>
		private string kerbconnectionUri = "";

		/// <summary>
		/// Runs a script string in an in-process local runspace rather than the Exchange endpoint,
		/// for service control. Because the argument is script text, callers must quote any values
		/// they embed, as RestartService does.
		/// </summary>
		private Collection<PSObject> InvokeCommandLocal(string cmd)
		{
			using (RunspaceInvoke runspace = new RunspaceInvoke())
			{
				return runspace.Invoke(cmd);
			}
		}

		/// <summary>
		/// Shared lookup for IsAgentRegistered, IsAgentEnabled, GetAgentPriority and
		/// TryGetAgentRegistration, always scoped to the Hub transport service. Any error the
		/// cmdlet writes reaches the caller as an exception from InvokeCommand.
		/// </summary>
		private Collection<PSObject> GetTransportAgent(string strAgentIdentity)
		{
			Trace.WriteLine("Info : GetTransportAgent", CATEGORY);
			Command cmd = new Command("Get-TransportAgent");
			cmd.Parameters.Add("TransportService", "Hub");
			cmd.Parameters.Add("Identity", strAgentIdentity);

			return InvokeCommand(cmd);
		}

		/// <summary>
		/// Shared by the Is*Server role checks, which each read one boolean property from the
		/// result.
		/// </summary>
		private Collection<PSObject> GetExchangeServer(string HostDNSName)
		{
			Trace.WriteLine("Info : GetExchangeServer", CATEGORY);
			Command cmd = new Command("Get-ExchangeServer");
			cmd.Parameters.Add("Identity", HostDNSName);

			return InvokeCommand(cmd);
		}

		/// <summary>
		/// Shared by GetPickupFolder and GetReplayFolder.
		/// </summary>
		private Collection<PSObject> GetTransportServer(string HostDNSName)
		{
			Trace.WriteLine("Info : GetTransportServer", CATEGORY);
			Command cmd = new Command("Get-TransportServer");
			cmd.Parameters.Add("Identity", HostDNSName);

			return InvokeCommand(cmd);
		}

		/// <summary>
		/// Returns true when the remote lookup returns at least one object. If it throws, the
		/// external script decides. If that also fails, the result stays false, so false means
		/// either "not registered" or "could not tell".
		/// </summary>
		public bool IsAgentRegistered(string strAgentIdentity)
		{
			Trace.WriteLine("IsAgentRegistered(" + strAgentIdentity + ")", CATEGORY);
			bool bRet = false;

			try
			{
				Collection<PSObject> commandResults = GetTransportAgent(strAgentIdentity);
				bRet = commandResults.Count > 0;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsAgentRegistered exception: " + e.Message, CATEGORY);
				// Fall back to external PowerShell
				try
				{
					bRet = IsAgentRegisteredExternal(strAgentIdentity);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: IsAgentRegistered external fallback exception: " + ex2.Message, CATEGORY);
				}
			}

			return bRet;
		}

		/// <summary>
		/// The script exits 0 when the agent is found and 1 otherwise. It is not wrapped by
		/// WrapForStrictErrors: SilentlyContinue keeps a missing agent from failing the script, and
		/// the exit code carries the answer. InvokeExternalPowerShell throws on exit 1, and the
		/// catch turns that into false.
		/// </summary>
		private bool IsAgentRegisteredExternal(string strAgentIdentity)
		{
			Trace.WriteLine("IsAgentRegisteredExternal(" + strAgentIdentity + ")", CATEGORY);

			string command = SnapinPrefix +
				"$a = Get-TransportAgent -TransportService Hub -Identity " + QuoteForPowerShell(strAgentIdentity) +
				" -ErrorAction SilentlyContinue; if ($a) { exit 0 } else { exit 1 }";

			try
			{
				InvokeExternalPowerShell(ExternalPowerShellExe, command);
				Trace.WriteLine("IsAgentRegisteredExternal(" + strAgentIdentity + ") = True", CATEGORY);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsAgentRegisteredExternal(" + strAgentIdentity + ") exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Reads Enabled from each returned object, so the last object wins and an empty result
		/// stays false. A missing or non-bool value makes the cast throw, which sends control to
		/// the external fallback.
		/// </summary>
		public bool IsAgentEnabled(string strAgentIdentity)
		{
			bool bRet = false;

			try
			{
				Collection<PSObject> commandResults = GetTransportAgent(strAgentIdentity);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["Enabled"];
					if (propInfo != null)
					{
						bRet = (bool)propInfo.Value;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsAgentEnabled exception: " + e.Message, CATEGORY);
				// Fall back to external PowerShell
				try
				{
					bRet = IsAgentEnabledExternal(strAgentIdentity);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: IsAgentEnabled external fallback exception: " + ex2.Message, CATEGORY);
				}
			}

			return bRet;
		}

		/// <summary>
		/// The script exits 0 only when the agent exists and its Enabled property is true; any
		/// other outcome returns false.
		/// </summary>
		private bool IsAgentEnabledExternal(string strAgentIdentity)
		{
			Trace.WriteLine("IsAgentEnabledExternal(" + strAgentIdentity + ")", CATEGORY);

			string command = SnapinPrefix +
				"$a = Get-TransportAgent -TransportService Hub -Identity " + QuoteForPowerShell(strAgentIdentity) +
				" -ErrorAction SilentlyContinue; if ($a -and $a.Enabled) { exit 0 } else { exit 1 }";

			try
			{
				InvokeExternalPowerShell(ExternalPowerShellExe, command);
				Trace.WriteLine("IsAgentEnabledExternal(" + strAgentIdentity + ") = True", CATEGORY);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsAgentEnabledExternal(" + strAgentIdentity + ") exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Reads Priority from each returned object, so the last object wins. The result is 0 when
		/// nothing is found or when both the remote and external paths fail.
		/// </summary>
		public int GetAgentPriority(string strAgentIdentity)
		{
			int iRet = 0;

			try
			{
				Collection<PSObject> commandResults = GetTransportAgent(strAgentIdentity);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["Priority"];
					if (propInfo != null)
					{
						iRet = (int)propInfo.Value;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: GetAgentPriority exception: " + e.Message, CATEGORY);
				try
				{
					iRet = GetAgentPriorityExternal(strAgentIdentity);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: GetAgentPriority external fallback exception: " + ex2.Message, CATEGORY);
				}
			}

			return iRet;
		}

		/// <summary>
		/// The script prints either the agent's Priority or 0. Output such as "  7\r\n" is trimmed
		/// and parsed to 7, and unparsable text yields 0. A non-zero exit throws out of this
		/// method, and GetAgentPriority catches it.
		/// </summary>
		private int GetAgentPriorityExternal(string strAgentIdentity)
		{
			Trace.WriteLine("GetAgentPriorityExternal(" + strAgentIdentity + ")", CATEGORY);

			string command = SnapinPrefix +
				"$a = Get-TransportAgent -TransportService Hub -Identity " + QuoteForPowerShell(strAgentIdentity) + " -ErrorAction SilentlyContinue; if ($a) { Write-Output $a.Priority } else { Write-Output 0 }";

			string output = InvokeExternalPowerShellWithOutput(ExternalPowerShellExe, command);
			Trace.WriteLine("GetAgentPriorityExternal(" + strAgentIdentity + ") raw output: '" + output.Trim() + "'", CATEGORY);

			int priority;
			if (int.TryParse(output.Trim(), out priority))
			{
				return priority;
			}

			Trace.WriteLine("warning: GetAgentPriorityExternal could not parse priority, returning 0", CATEGORY);
			return 0;
		}

		/// <summary>
		/// Installs the agent on the Hub service remotely and falls back to the external shell. The
		/// bare throw inside the inner catch rethrows the external failure, so a caller sees an
		/// exception only when both paths fail.
		/// </summary>
		public void RegisterAgent(string strAgentIdentity, string strAssemblyPath, string strAgentFactory)
		{
			try
			{
				Command cmd = new Command("Install-TransportAgent");
				cmd.Parameters.Add("TransportService", "Hub");
				cmd.Parameters.Add("Name", strAgentIdentity);
				cmd.Parameters.Add("AssemblyPath", strAssemblyPath);
				cmd.Parameters.Add("TransportAgentFactory", strAgentFactory);

				Trace.WriteLine("executing: " + cmd.CommandText, CATEGORY);

				InvokeCommand(cmd);
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: RegisterAgent exception: " + e.Message, CATEGORY);
				// Try external EMS fallback
				try
				{
					RegisterAgentExternal(strAgentIdentity, strAssemblyPath, strAgentFactory);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: RegisterAgent external EMS exception: " + ex2.Message, CATEGORY);
					throw;
				}
			}
		}

		/// <summary>
		/// Confirm=false keeps the cmdlet from waiting for a confirmation answer. When both paths
		/// fail, the external exception is rethrown.
		/// </summary>
		public void UnregisterAgent(string strAgentIdentity)
		{
			try
			{
				Command cmd = new Command("Uninstall-TransportAgent");
				cmd.Parameters.Add("TransportService", "Hub");
				cmd.Parameters.Add("Identity", strAgentIdentity);
				cmd.Parameters.Add("Confirm", false);

				Trace.WriteLine("executing: " + cmd.CommandText, CATEGORY);

				InvokeCommand(cmd);
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: UnregisterAgent exception: " + e.Message, CATEGORY);
				try
				{
					UnregisterAgentExternal(strAgentIdentity);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: UnregisterAgent external EMS exception: " + ex2.Message, CATEGORY);
					throw;
				}
			}
		}

		/// <summary>
		/// Same two-path pattern as RegisterAgent: when both paths fail, the external exception is
		/// rethrown.
		/// </summary>
		public void EnableAgent(string strAgentIdentity)
		{
			try
			{
				Command cmd = new Command("Enable-TransportAgent");
				cmd.Parameters.Add("TransportService", "Hub");
				cmd.Parameters.Add("Identity", strAgentIdentity);

				Trace.WriteLine("executing: " + cmd.CommandText, CATEGORY);

				InvokeCommand(cmd);
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: EnableAgent exception: " + e.Message, CATEGORY);
				// Try external EMS fallback
				try
				{
					EnableAgentExternal(strAgentIdentity);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: EnableAgent external EMS exception: " + ex2.Message, CATEGORY);
					throw;
				}
			}
		}

		/// <summary>
		/// The external variants wrap their script with WrapForStrictErrors, so any cmdlet error
		/// ends the process with exit 1. InvokeExternalPowerShell then raises that as an
		/// ApplicationException.
		/// </summary>
		private void RegisterAgentExternal(string identity, string assemblyPath, string factory)
		{
			string command = SnapinPrefix +
				"Install-TransportAgent -TransportService Hub -Name " + QuoteForPowerShell(identity) +
				" -AssemblyPath " + QuoteForPowerShell(assemblyPath) +
				" -TransportAgentFactory " + QuoteForPowerShell(factory);

			InvokeExternalPowerShell(ExternalPowerShellExe, WrapForStrictErrors(command));
		}

		private void EnableAgentExternal(string identity)
		{
			string command = SnapinPrefix +
				"Enable-TransportAgent -TransportService Hub -Identity " + QuoteForPowerShell(identity);

			InvokeExternalPowerShell(ExternalPowerShellExe, WrapForStrictErrors(command));
		}

		/// <summary>
		/// Uses -Confirm:$false for the same reason the remote DisableAgent passes Confirm=false.
		/// </summary>
		private void DisableAgentExternal(string identity)
		{
			string command = SnapinPrefix +
				"Disable-TransportAgent -TransportService Hub -Identity " + QuoteForPowerShell(identity) + " -Confirm:$false";

			InvokeExternalPowerShell(ExternalPowerShellExe, WrapForStrictErrors(command));
		}

		private void UnregisterAgentExternal(string identity)
		{
			string command = SnapinPrefix +
				"Uninstall-TransportAgent -TransportService Hub -Identity " + QuoteForPowerShell(identity) + " -Confirm:$false";

			InvokeExternalPowerShell(ExternalPowerShellExe, WrapForStrictErrors(command));
		}

		// Exchange EMS cmdlets emit non-terminating errors which PowerShell treats as exit-code 0.
		// InvokeExternalPowerShell only inspects the Win32 exit code, so we wrap every external
		// agent command with try/catch + exit 1 to surface real failures.
		private static string WrapForStrictErrors(string script)
		{
			// With the "Stop" preference, a non-terminating error becomes a terminating one and
			// lands in the catch. The catch writes the error text to stderr, which
			// InvokeExternalPowerShellWithOutput then includes in its exception message.
			return "$ErrorActionPreference = 'Stop'; try { " + script + " } catch { [Console]::Error.WriteLine($_.ToString()); exit 1 }";
		}

		/// <summary>
		/// Discards standard output but keeps the same failure behaviour: a non-zero exit code
		/// throws.
		/// </summary>
		private void InvokeExternalPowerShell(string powershellExe, string command)
		{
			InvokeExternalPowerShellWithOutput(powershellExe, command);
		}

		/// <summary>
		/// The script is encoded as UTF-16LE Base64 for -EncodedCommand, so quotes and semicolons
		/// in it need no command-line escaping. -NonInteractive stops the child from prompting.
		/// There is no timeout: the call waits until the child exits. A non-zero exit throws with
		/// the code, stderr and stdout; otherwise stdout is returned.
		/// </summary>
		private string InvokeExternalPowerShellWithOutput(string powershellExe, string command)
		{
			Trace.WriteLine("Invoking external PowerShell: " + command, CATEGORY);

			string encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(command));
			ProcessStartInfo psi = new ProcessStartInfo(powershellExe,
				"-NoProfile -NonInteractive -ExecutionPolicy RemoteSigned -EncodedCommand " + encodedCommand);
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.CreateNoWindow = true;

			using (Process p = Process.Start(psi))
			{
				string error = null;
				// Stderr is drained on a second thread while this thread reads stdout. Reading the
				// two pipes one after the other on a single thread can stall when the child fills
				// the pipe that is not being read.
				Thread errorThread = new Thread(() => { error = p.StandardError.ReadToEnd(); });
				errorThread.Start();
				string output = p.StandardOutput.ReadToEnd();
				errorThread.Join();
				// Called after both streams reach end-of-file, so ExitCode is available on the
				// next line.
				p.WaitForExit();

				if (!string.IsNullOrEmpty(error))
				{
					Trace.WriteLine("External PowerShell stderr: " + error.Trim(), CATEGORY);
				}

				if (p.ExitCode != 0)
				{
					throw new ApplicationException("External PowerShell failed (" + p.ExitCode + "): " + error + "\n" + output);
				}

				Trace.WriteLine("External PowerShell completed successfully (exit code 0)", CATEGORY);
				return output;
			}
		}

		/// <summary>
		/// Expands %SystemRoot% at each call, so the path follows the Windows installation folder
		/// rather than a hard-coded drive.
		/// </summary>
		private static string ExternalPowerShellExe
		{
			get
			{
				return Environment.ExpandEnvironmentVariables("%SystemRoot%\\System32\\WindowsPowerShell\\v1.0\\powershell.exe");
			}
		}

		/// <summary>
		/// A fresh powershell.exe has no Exchange cmdlets loaded, so every external agent script
		/// starts with this snap-in load.
		/// </summary>
		private static string SnapinPrefix
		{
			get
			{
				return "Add-PSSnapin Microsoft.Exchange.Management.PowerShell.SnapIn; ";
			}
		}

		/// <summary>
		/// Produces a single-quoted PowerShell literal, which does not expand $variables. Embedded
		/// quotes are doubled: O'Brien becomes 'O''Brien', and null becomes ''.
		/// </summary>
		private static string QuoteForPowerShell(string value)
		{
			if (value == null)
			{
				return "''";
			}

			return "'" + value.Replace("'", "''") + "'";
		}

		/// <summary>
		/// Uses the same remote-then-external pattern, but failures on both paths are only traced
		/// and not rethrown, so the caller gets no signal that the priority was left unchanged.
		/// </summary>
		public void SetAgentPriority(string strAgentIdentity, int priority)
		{
			try
			{
				Command cmd = new Command("Set-TransportAgent");
				cmd.Parameters.Add("TransportService", "Hub");
				cmd.Parameters.Add("Identity", strAgentIdentity);
				cmd.Parameters.Add("priority", priority);

				Trace.WriteLine("executing: " + cmd.CommandText, CATEGORY);

				InvokeCommand(cmd);
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: SetAgentPriority exception: " + e.Message, CATEGORY);
				// External PowerShell fallback
				try
				{
					SetAgentPriorityExternal(strAgentIdentity, priority);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: SetAgentPriority external fallback exception: " + ex2.Message, CATEGORY);
				}
			}
		}

		/// <summary>
		/// The int is concatenated as digits without quoting, so a priority of 3 yields "-Priority
		/// 3".
		/// </summary>
		private void SetAgentPriorityExternal(string strAgentIdentity, int priority)
		{
			Trace.WriteLine("SetAgentPriorityExternal(" + strAgentIdentity + ", " + priority + ")", CATEGORY);

			string command = SnapinPrefix +
				"Set-TransportAgent -TransportService Hub -Identity " + QuoteForPowerShell(strAgentIdentity) +
				" -Priority " + priority;

			InvokeExternalPowerShell(ExternalPowerShellExe, WrapForStrictErrors(command));

			Trace.WriteLine("SetAgentPriorityExternal(" + strAgentIdentity + ", " + priority + ") succeeded", CATEGORY);
		}

		/// <summary>
		/// Unlike EnableAgent, a failure on both paths is traced and not rethrown, so
		/// UninstallAgent carries on to unregister.
		/// </summary>
		public void DisableAgent(string strAgentIdentity)
		{
			try
			{
				Command cmd = new Command("Disable-TransportAgent");
				cmd.Parameters.Add("TransportService", "Hub");
				cmd.Parameters.Add("Identity", strAgentIdentity);
				cmd.Parameters.Add("Confirm", false);

				Trace.WriteLine("executing: " + cmd.CommandText, CATEGORY);

				InvokeCommand(cmd);
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: DisableAgent exception: " + e.Message, CATEGORY);
				try
				{
					DisableAgentExternal(strAgentIdentity);
				}
				catch (Exception ex2)
				{
					Trace.WriteLine("error: DisableAgent external EMS exception: " + ex2.Message, CATEGORY);
				}
			}
		}

		public void InstallAgent(string strAgent, string strAssemblyPath, string strAgentFactory)
		{
			// An already-registered agent is unregistered and registered fresh so that it binds
			// to the assembly at the given path.
			try
			{
				// This branch reads the old registration, removes the agent, confirms the removal,
				// and then registers the agent from the new path.
				if (IsAgentRegistered(strAgent))
				{
					Trace.WriteLine("InstallAgent: agent '" + strAgent + "' already registered, re-registering with correct assembly path", CATEGORY);
					string previousAssemblyPath;
					string previousFactory;
					// The old assembly path and factory must be read before uninstalling, because
					// afterwards there is nothing left to query for a restore.
					TryGetAgentRegistration(strAgent, out previousAssemblyPath, out previousFactory);
					// UninstallAgent swallows its own errors, which is why success is checked by
					// querying registration again right after.
					UninstallAgent(strAgent);

					// Only continue to register if the agent was actually unregistered; otherwise
					// re-registering would fail with "already registered".
					if (IsAgentRegistered(strAgent))
					{
						Trace.WriteLine("error: InstallAgent: could not unregister existing agent '" + strAgent + "'; keeping the existing registration", CATEGORY);
						// UninstallAgent disables the agent before trying to unregister it. When
						// unregistering fails, the agent would stay disabled, so it is re-enabled
						// to leave the old registration working.
						EnableAgent(strAgent);
						return;
					}

					try
					{
						RegisterAgent(strAgent, strAssemblyPath, strAgentFactory);
					}
					catch (Exception reregEx)
					{
						Trace.WriteLine("error: InstallAgent: registration of '" + strAgent + "' failed after unregister: " + reregEx.Message + "; retrying", CATEGORY);
						try
						{
							// A single retry with the same arguments; a second failure moves on to
							// the restore attempt.
							RegisterAgent(strAgent, strAssemblyPath, strAgentFactory);
						}
						catch (Exception retryEx)
						{
							// Restore the previous registration if it could be read; otherwise rethrow.
							Trace.WriteLine("error: InstallAgent: retry failed for '" + strAgent + "': " + retryEx.Message, CATEGORY);
							// A restore happens only when TryGetAgentRegistration read both
							// values. Even after a restore, control falls through to EnableAgent
							// on the outer path.
							if (previousAssemblyPath != null && previousFactory != null)
							{
								Trace.WriteLine("InstallAgent: attempting to restore previous registration of '" + strAgent + "' [" + previousAssemblyPath + "]", CATEGORY);
								// If the restore also throws, the outer catch traces it, and the
								// final registration check below reports the outcome.
								RegisterAgent(strAgent, previousAssemblyPath, previousFactory);
							}
							else
							{
								throw;
							}
						}
					}
				}
				else
				{
					// When the agent was not registered, it is registered directly. A failure here
					// skips EnableAgent and goes to the outer catch.
					RegisterAgent(strAgent, strAssemblyPath, strAgentFactory);
				}
				// Reached after a fresh registration, a successful re-registration or a restore.
				// InstallAgent itself does not throw for failures in this block, so callers learn
				// the outcome only from the trace or by calling IsAgentRegistered.
				EnableAgent(strAgent);
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: InstallAgent exception: " + e.Message, CATEGORY);
			}

			// Final diagnostic: always report whether the agent ended up registered.
			if (!IsAgentRegistered(strAgent))
			{
				Trace.WriteLine("error: InstallAgent: agent '" + strAgent + "' is NOT registered after installation — the server has fewer LANDETRO agents than before; the wizard must not report success for this agent", CATEGORY);
			}
		}

		// Best-effort: reads the AssemblyPath and TransportAgentFactory of a registered agent,
		// so that a failed re-registration can restore the prior registration.
		private bool TryGetAgentRegistration(string strAgentIdentity, out string assemblyPath, out string agentFactory)
		{
			// Both outputs are set to null before the lookup, so they are definitely assigned and
			// stay null when the lookup fails or a property is absent. The last returned object
			// wins for each value.
			assemblyPath = null;
			agentFactory = null;
			try
			{
				Collection<PSObject> commandResults = GetTransportAgent(strAgentIdentity);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo assemblyProp = item.Properties["AssemblyPath"];
					PSPropertyInfo factoryProp = item.Properties["TransportAgentFactory"];
					if (assemblyProp != null && assemblyProp.Value != null)
					{
						assemblyPath = assemblyProp.Value.ToString();
					}
					if (factoryProp != null && factoryProp.Value != null)
					{
						agentFactory = factoryProp.Value.ToString();
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("warning: TryGetAgentRegistration(" + strAgentIdentity + ") failed: " + e.Message, CATEGORY);
			}
			return assemblyPath != null && agentFactory != null;
		}

		/// <summary>
		/// The agent is disabled before it is unregistered, and only when it is currently enabled.
		/// UnregisterAgent rethrows when both of its paths fail, but the catch here absorbs that,
		/// so this method never reports failure.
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
			catch (Exception e)
			{
				Trace.WriteLine("error: UninstallAgent exception: " + e.Message, CATEGORY);
			}
		}

		/// <summary>
		/// Reads one boolean property from Get-ExchangeServer, with the last returned object
		/// winning. There is no external fallback, so an unreachable endpoint, an unknown host or a
		/// missing property all give false. The next four role checks follow the same rule with
		/// their own property names.
		/// </summary>
		public bool IsMailboxServer(string HostDNSName)
		{
			bool bRet = false;

			try
			{
				Collection<PSObject> commandResults = GetExchangeServer(HostDNSName);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["IsMailboxServer"];
					if (propInfo != null)
					{
						bRet = (bool)propInfo.Value;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsMailboxServer exception: " + e.Message, CATEGORY);
			}

			return bRet;

		}

		public bool IsEdgeServer(string HostDNSName)
		{
			bool bRet = false;

			try
			{
				Collection<PSObject> commandResults = GetExchangeServer(HostDNSName);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["IsEdgeServer"];
					if (propInfo != null)
					{
						bRet = (bool)propInfo.Value;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsEdgeServer exception: " + e.Message, CATEGORY);
			}

			return bRet;

		}

		public bool IsHubTransportServer(string HostDNSName)
		{
			bool bRet = false;

			try
			{
				Collection<PSObject> commandResults = GetExchangeServer(HostDNSName);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["IsHubTransportServer"];
					if (propInfo != null)
					{
						bRet = (bool)propInfo.Value;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsHubTransportServer exception: " + e.Message, CATEGORY);
			}

			return bRet;

		}


		public bool IsUnifiedMessagingServer(string HostDNSName)
		{
			bool bRet = false;

			try
			{
				Collection<PSObject> commandResults = GetExchangeServer(HostDNSName);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["IsUnifiedMessagingServer"];
					if (propInfo != null)
					{
						bRet = (bool)propInfo.Value;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsUnifiedMessagingServer exception: " + e.Message, CATEGORY);
			}

			return bRet;

		}

		public bool IsClientAccessServer(string HostDNSName)
		{
			bool bRet = false;

			try
			{
				Collection<PSObject> commandResults = GetExchangeServer(HostDNSName);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["IsClientAccessServer"];
					if (propInfo != null)
					{
						bRet = (bool)propInfo.Value;
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: IsClientAccessServer exception: " + e.Message, CATEGORY);
			}

			return bRet;

		}

		/// <summary>
		/// Returns the pickup directory path as text. The result is null when no object carries the
		/// property or the lookup fails.
		/// </summary>
		public string GetPickupFolder(string HostDNSName)
		{
			string strRet = null;

			try
			{
				Collection<PSObject> commandResults = GetTransportServer(HostDNSName);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["PickUpDirectoryPath"];
					if (propInfo != null)
					{
						strRet = propInfo.Value.ToString();
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: GetPickupFolder exception: " + e.Message, CATEGORY);
			}

			return strRet;

		}

		/// <summary>
		/// Same lookup as GetPickupFolder, but for the replay directory path.
		/// </summary>
		public string GetReplayFolder(string HostDNSName)
		{
			string strRet = null;

			try
			{
				Collection<PSObject> commandResults = GetTransportServer(HostDNSName);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["ReplayDirectoryPath"];
					if (propInfo != null)
					{
						strRet = propInfo.Value.ToString();
					}
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: GetReplayFolder exception: " + e.Message, CATEGORY);
			}

			return strRet;

		}

		/// <summary>
		/// Fills the caller's dictionary with accepted domain names as keys and empty strings as
		/// values. StringDictionary stores keys in lower case, so "Example.com" and "example.com"
		/// collapse to one entry. Remove before Add avoids the exception Add raises for an existing
		/// key. The dictionary is cleared first, so on failure it may end up empty or partly
		/// filled.
		/// </summary>
		public void GetAcceptedDomain(StringDictionary sc)
		{
			try
			{
				sc.Clear();
				Command cmd = new Command("Get-AcceptedDomain");
				Collection<PSObject> commandResults = InvokeCommand(cmd);
				foreach (PSObject item in commandResults)
				{
					PSPropertyInfo propInfo = item.Properties["DomainName"];
					if (propInfo != null)
					{
						sc.Remove(propInfo.Value.ToString());
						sc.Add(propInfo.Value.ToString(), "");
					}
				}


			}
			catch (Exception e)
			{
				Trace.WriteLine("error: GetAcceptedDomain exception: " + e.Message, CATEGORY);
			}

		}

		/// <summary>
		/// Runs through the local in-process runspace rather than the Exchange endpoint; errors are
		/// only traced.
		/// </summary>
		public void StopTransportService()
		{

			Trace.WriteLine("Stopping Transport Service", CATEGORY);

			try
			{
				InvokeCommandLocal("Stop-Service MSExchangeTransport");
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: StopTransportService exception: " + e.Message, CATEGORY);
			}

		}

		public void StartTransportService()
		{

			Trace.WriteLine("Starting Trasnport Service", CATEGORY);

			try
			{
				InvokeCommandLocal("Start-Service MSExchangeTransport");
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: StartTransportService exception: " + e.Message, CATEGORY);
			}
		}

		public void RestartTransportService()
		{
			RestartService("MSExchangeTransport");
		}

		/// <summary>
		/// The name is quoted so spaces or quotes in it cannot change the script. "-force" lets
		/// Restart-Service act on a service that has dependent services.
		/// </summary>
		public void RestartService(string strService)
		{

			Trace.WriteLine("Restarting '" + strService + "' service", CATEGORY);

			try
			{
				InvokeCommandLocal("Restart-Service " + QuoteForPowerShell(strService) + " -force");
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: RestartService exception: " + e.Message, CATEGORY);
			}
		}

		public void SetExchangePSSnapin(string snapin)
		{
		}


		public bool CreateMailboxUser(string domain, string uname, string password)
		{
			Trace.WriteLine("CreateMailboxUser(" + domain + "," + uname + ",********)", CATEGORY);
			try
			{

				string upn = uname + "@" + domain;
				SecureString ss = new SecureString();
				foreach (char c in password)
					ss.AppendChar(c);
				ss.MakeReadOnly();

			Command cmd = new Command("New-Mailbox");
			cmd.Parameters.Add("Name", uname);
			cmd.Parameters.Add("Alias", uname);
			cmd.Parameters.Add("UserPrincipalName", upn);
			cmd.Parameters.Add("SamAccountName", uname);
			cmd.Parameters.Add("FirstName", uname);
			cmd.Parameters.Add("Initials", "");
			cmd.Parameters.Add("LastName", "");
			cmd.Parameters.Add("Password", ss);
			cmd.Parameters.Add("ResetPasswordOnNextLogon", false);

			InvokeCommand(cmd);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: CreateMailboxUser exception: " + e.Message, CATEGORY);
				return false;
			}

		}

		/// <summary>
		/// True when Get-User returns at least one object. Any exception returns false, so false
		/// also covers a failed lookup. NotSupportedException is traced in full as a warning rather
		/// than as an error.
		/// </summary>
		public bool UserExists(string user)
		{
			Trace.WriteLine("UserExists(" + user + ")", CATEGORY);
			try
			{
				Command cmd = new Command("get-user");
				cmd.Parameters.Add("Identity", user);

			Collection<PSObject> commandResults = InvokeCommand(cmd);
				return commandResults.Count > 0;
			}
			catch (NotSupportedException e)
			{
				Trace.WriteLine("warning: UserExists exception: " + e, CATEGORY);
				return false;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: UserExists exception: " + e.Message, CATEGORY);
				return false;
			}


		}

		/// <summary>
		/// Same pattern as UserExists, but applied to management scopes.
		/// </summary>
		public bool ManagementscopeExists(string scope)
		{
			Trace.WriteLine("ManagementscopeExists(" + scope + ")", CATEGORY);
			try
			{
				Command cmd = new Command("get-ManagementScope");
				cmd.Parameters.Add("Identity", scope);

			Collection<PSObject> commandResults = InvokeCommand(cmd);
				return commandResults.Count > 0;
			}
			catch (NotSupportedException e)
			{
				Trace.WriteLine("warning: ManagementscopeExists exception: " + e, CATEGORY);
				return false;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: ManagementscopeExists exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Same pattern as UserExists, but applied to management role assignments.
		/// </summary>
		public bool ManagementroleassignmentExists(string assigment)
		{
			Trace.WriteLine("ManagementroleassignmentExists(" + assigment + ")", CATEGORY);
			try
			{
				Command cmd = new Command("get-Managementroleassignment");
				cmd.Parameters.Add("Identity", assigment);

				Collection<PSObject> commandResults = InvokeCommand(cmd);
				return commandResults.Count > 0;
			}
			catch (NotSupportedException e)
			{
				Trace.WriteLine("warning: ManagementroleassignmentExists exception: " + e, CATEGORY);
				return false;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: ManagementroleassignmentExists exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// The scope is created first because the role assignment names it as its custom recipient
		/// write scope. Each step's failure is classified by searching the exception text. "Already
		/// exists" counts as success, a no-language runspace sends the work to the external shell,
		/// and anything else makes the method return false.
		/// </summary>
		public bool SetMailboxUserAccessRight(string domain, string user, bool createScope)
		{
			Trace.WriteLine("SetMailboxUserAccessRight(" + domain + "," + user + ")", CATEGORY);
			try
			{
				if (createScope)
				{
					Command cmd = new Command("New-ManagementScope");
					cmd.Parameters.Add("Name", MANAGEMENT_SCOPE_NAME);
					cmd.Parameters.Add("RecipientRestrictionFilter", "recipienttype -eq 'UserMailbox'");
					try
					{
						InvokeCommand(cmd);
					}
					catch (Exception e)
					{
						// Handle benign scenarios:
						// 1) Runspace NoLanguage mode
						// 2) Scope already exists but caller didn't pre-check correctly
						string msg = e.ToString();
						// The search runs over e.ToString(), so a phrase counts wherever it
						// appears, including in the message of an inner exception.
						if (msg.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0 ||
							msg.IndexOf("ObjectExists", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							Trace.WriteLine("Info: LANDETRO_MA_UMP scope already exists; continuing.", CATEGORY);
						}
						else if (msg.IndexOf("no-language", StringComparison.OrdinalIgnoreCase) >= 0 ||
								 msg.IndexOf("syntax is not supported by this runspace", StringComparison.OrdinalIgnoreCase) >= 0)
						{
							Trace.WriteLine("Info: New-ManagementScope failed due to NoLanguage runspace; attempting external EMS fallback", CATEGORY);
							// The external script creates the scope and also the role assignment.
							// The remote New-ManagementRoleAssignment below then reports "already
							// exists", which is accepted as success.
							if (!ExecuteImpersonationCommandsViaExternalShell(domain, user, createScope: true))
							{
								throw;
							}
						}
						else
						{
							throw;
						}
					}
				}

				// Create role assignment - ignore existing assignment errors
				Command cmd2 = new Command("New-ManagementRoleAssignment");
				cmd2.Parameters.Add("Name", ROLE_ASSIGNMENT_NAME);
				cmd2.Parameters.Add("role", "applicationimpersonation");
				cmd2.Parameters.Add("user", domain + "\\" + user);
				cmd2.Parameters.Add("customrecipientwritescope", MANAGEMENT_SCOPE_NAME);
				try
				{
					InvokeCommand(cmd2);
				}
				catch (Exception e)
				{
					string msg = e.ToString();
					if (msg.IndexOf("already exists", StringComparison.OrdinalIgnoreCase) >= 0 ||
						msg.IndexOf("ObjectExists", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						Trace.WriteLine("Info: LANDETRO_MRA_UMP role assignment already exists; continuing.", CATEGORY);
					}
					else if (msg.IndexOf("no-language", StringComparison.OrdinalIgnoreCase) >= 0 ||
							 msg.IndexOf("syntax is not supported by this runspace", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						Trace.WriteLine("Info: New-ManagementRoleAssignment failed due to NoLanguage runspace; attempting external EMS fallback", CATEGORY);
						// With createScope false, the external script creates only the role
						// assignment.
						if (!ExecuteImpersonationCommandsViaExternalShell(domain, user, createScope: false))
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
			catch (Exception e)
			{
				Trace.WriteLine("error: SetMailboxUserAccessRight exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Builds an idempotent script that checks each object by name before creating it, wraps it
		/// with WrapForStrictErrors, and runs it in powershell.exe resolved through the process's
		/// search path. It returns true only for exit code 0, returns false on a timeout or any
		/// exception, and never throws.
		/// </summary>
		private bool ExecuteImpersonationCommandsViaExternalShell(string domain, string user, bool createScope)
		{
			try
			{
				// Doubles single quotes because the identity is embedded inside '...' in the
				// script; for example, "corp\o'neil" becomes corp\o''neil.
				string escapedIdentity = (domain + "\\" + user).Replace("'", "''");
				StringBuilder sb = new StringBuilder();
				sb.Append("Add-PSSnapin Microsoft.Exchange.Management.PowerShell.SnapIn; ");
				if (createScope)
				{
					sb.Append("if (-not (Get-ManagementScope 'LANDETRO_MA_UMP' -ErrorAction SilentlyContinue)) { New-ManagementScope -Name 'LANDETRO_MA_UMP' -RecipientRestrictionFilter \"RecipientType -eq 'UserMailbox'\" }; ");
				}
				sb.Append("if (-not (Get-ManagementRoleAssignment 'LANDETRO_MRA_UMP' -ErrorAction SilentlyContinue)) { New-ManagementRoleAssignment -Name 'LANDETRO_MRA_UMP' -Role ApplicationImpersonation -User '" + escapedIdentity + "' -CustomRecipientWriteScope 'LANDETRO_MA_UMP' }; ");

				string encodedCommand = Convert.ToBase64String(Encoding.Unicode.GetBytes(WrapForStrictErrors(sb.ToString())));
				var psi = new ProcessStartInfo
				{
					FileName = "powershell.exe",
					Arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand " + encodedCommand,
					UseShellExecute = false,
					RedirectStandardError = true,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				};

				using (var proc = Process.Start(psi))
				{
					// Process.Start can return null when no new process was started; that case
					// counts as failure.
					if (proc == null)
						return false;

					string stdout = null;
					string stderr = null;
					using (var reader = proc.StandardOutput)
					using (var errReader = proc.StandardError)
					{
						// Both pipes are drained on their own threads, so this thread is free to
						// wait with a timeout and a full pipe cannot block the child.
						Thread outThread = new Thread(() => { stdout = reader.ReadToEnd(); });
						Thread errThread = new Thread(() => { stderr = errReader.ReadToEnd(); });
						outThread.Start();
						errThread.Start();
						// Waits at most 30000 ms, that is 30 seconds, before the process is killed
						// and the call reports failure.
						bool exited = proc.WaitForExit(30000);
						if (!exited)
						{
							try { proc.Kill(); } catch { }
							// Killing the process closes its pipes, so both reader threads reach
							// end-of-file and the joins return.
							outThread.Join();
							errThread.Join();
							return false;
						}
						outThread.Join();
						errThread.Join();
					}

					Trace.WriteLine("External EMS stdout: " + stdout, CATEGORY);
					if (!String.IsNullOrEmpty(stderr))
						Trace.WriteLine("External EMS stderr: " + stderr, CATEGORY);

					return proc.ExitCode == 0;
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: ExecuteImpersonationCommandsViaExternalShell exception: " + e, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Reports the assignee of the first matching role assignment through user. It returns
		/// false with user left as "" when nothing matches. A missing RoleAssigneeName property
		/// throws and also yields false.
		/// </summary>
		public bool GetManagementroleassignmentUser(string assigment, out string user)
		{
			Trace.WriteLine("GetManagementroleassignmentUser(" + assigment + ")", CATEGORY);
			user = "";
			try
			{
				Command cmd = new Command("get-Managementroleassignment");
				cmd.Parameters.Add("Identity", assigment);

				Collection<PSObject> commandResults = InvokeCommand(cmd);
				if (commandResults.Count > 0)
				{
					user = commandResults[0].Properties["RoleAssigneeName"].Value.ToString();
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: GetManagementroleassignmentUser exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// True means the cmdlet finished without writing an error; the returned objects are not
		/// inspected. Confirm=false suppresses the confirmation prompt.
		/// </summary>
		public bool RemoveManagementscope(string scope)
		{
			Trace.WriteLine("RemoveManagementscope(" + scope + ")", CATEGORY);
			try
			{
				Command cmd = new Command("remove-managementscope");
				cmd.Parameters.Add("Identity", scope);
				cmd.Parameters.Add("Confirm", false);
				Collection<PSObject> commandResults = InvokeCommand(cmd);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: RemoveManagementscope exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Same pattern as RemoveManagementscope, but applied to a role assignment.
		/// </summary>
		public bool RemoveManagementroleassignment(string assigment)
		{

			Trace.WriteLine("RemoveManagementroleassignmentExists(" + assigment + ")", CATEGORY);
			try
			{
				Command cmd = new Command("remove-managementroleassignment");
				cmd.Parameters.Add("Identity", assigment);
				cmd.Parameters.Add("Confirm", false);
				Collection<PSObject> commandResults = InvokeCommand(cmd);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: RemoveManagementroleassignmentExists exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Same pattern as RemoveManagementscope, but applied to a mailbox.
		/// </summary>
		public bool RemoveMailbox(string mailbox)
		{

			Trace.WriteLine("RemoveMailbox(" + mailbox + ")", CATEGORY);
			try
			{
				Command cmd = new Command("remove-mailbox");
				cmd.Parameters.Add("Identity", mailbox);
				cmd.Parameters.Add("Confirm", false);
				Collection<PSObject> commandResults = InvokeCommand(cmd);
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine("error: RemoveMailbox exception: " + e.Message, CATEGORY);
				return false;
			}
		}

		/// <summary>
		/// Computes the endpoint URL once and caches it in kerbconnectionUri. The runspace is
		/// returned unopened, so the caller must open and dispose it.
		/// </summary>
		private Runspace GetRunspace()
		{
			if (String.IsNullOrEmpty(kerbconnectionUri))
			{
				kerbconnectionUri = GetRemotePowershellURL();
            }
			PSCredential cred = null;
			WSManConnectionInfo ci = new WSManConnectionInfo(new Uri(kerbconnectionUri), shellUri,cred);
			ci.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
			return RunspaceFactory.CreateRunspace(ci);
		}
		/// <summary>
		/// Builds the same local-machine endpoint URL that InvokeCommand constructs inline.
		/// </summary>
		public static string GetRemotePowershellURL()
		{
			return "http://" + System.Environment.MachineName + "/Powershell";
		}
	}
}
