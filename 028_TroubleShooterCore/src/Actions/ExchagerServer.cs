/*
 * Runs two Exchange cmdlets over remote PowerShell and writes the property values of every
 * returned object into the action's file. Execute loops over the commands, and
 * GetExchangeServerInfo opens a WS-Management runspace to the URL returned by
 * GetRemotePowershellURL. GetRemotePowershellURL searches Active Directory for a Client Access
 * server in this computer's site, and it runs again for each command. Errors in a command are
 * logged and rethrown, so one failing command ends the action with Failed status.
 * GetRemotePowershellURL itself does not throw and returns null on failure.
 */
namespace TroubleShooter.Core.Actions
{
    using System;
    using Action = TroubleShooter.Core.Models.Action;
    using System.Collections.ObjectModel;
    using System.DirectoryServices;
    using System.DirectoryServices.ActiveDirectory;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Threading;
    using TroubleShooter.Core.Properties;

    /// <summary>
    /// Action for collecting exchange server info
    /// </summary>
    public class ExchagerServer : IAction
    {
        public ExchagerServer()
        {
        }

        /// <summary>
        /// ExchangeServer action implementation
        /// </summary>
        /// <param name="model">Product model</param>
        /// <param name="action">Action model</param>
        /// <param name="ct">Cancellation token</param>
        public void Execute(ProductModel model, Action action, CancellationToken ct)
        {
            Log.Info("ExchangeServer Action starting <<<");

            StreamWriter outFile = null;
            // The commands run in this order, and each one's output is followed by a blank line.
            string[] commands = new string[] { "Get-ExchangeServer", "Get-ExchangeAdministrator" };

            try
            {
                ct.ThrowIfCancellationRequested();

                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_ExchangeServers);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    foreach (String psCmd in commands)
                    {
                        ct.ThrowIfCancellationRequested();
                        // An exception here leaves the later command unrun, but lines already
                        // written are kept because the helper flushes in its finally.
                        GetExchangeServerInfo(outFile, psCmd);
                        outFile.WriteLine();
                    }

                    outFile.Flush();
                }

                Log.Info("ExchangeServer Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                action.Message = string.Format(Resources.Msg_ExchangeServers, Resources.Name_ExchangeServers);
                action.Status = TASK_STATUS.Failed;

                Log.Error(string.Format("Error: ExchangeServer Action failed with error: {0}", ex));
            }
            finally
            {
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Get ExchageServer info
        /// </summary>
        /// <param name="outFile">Out file stream writer</param>
        /// <param name="psCmd">Powershell command to be executed</param>
        private void GetExchangeServerInfo(StreamWriter outFile, string psCmd)
        {
            // Declared outside the try so the finally can release them when Open or Invoke throws.
            Runspace runspace = null;
            Pipeline pipeline = null;

            try
            {
                // setup remote powershell connection with the Exchange CAS server
                string schemaUrl = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
                // A null URL from a failed lookup makes the Uri constructor below throw, and the
                // catch logs that error and rethrows it.
                string casServerPowershellUrl = GetRemotePowershellURL();
                // No explicit credential is passed, so the Kerberos session runs under the
                // identity of the calling process.
                PSCredential credential = null;
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(casServerPowershellUrl), schemaUrl, credential);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
                using (runspace = RunspaceFactory.CreateRunspace(connectionInfo))
                {
                    runspace.Open();
                    // The command text is passed as a script with no added parameters.
                    pipeline = runspace.CreatePipeline(psCmd);

                    Collection<PSObject> commandResults = pipeline.Invoke();
                    commandResults.GetEnumerator();

                    foreach (PSObject mo in commandResults)
                    {
                        // A second enumerator over Members is advanced once per foreach pass, so
                        // memberInfo is the member the loop has currently reached.
                        System.Collections.IEnumerator e = mo.Members.GetEnumerator();
                        foreach (System.Object o in mo.Members)
                        {
                            e.MoveNext();
                            PSMemberInfo memberInfo = (PSMemberInfo)e.Current;

                            // Only plain properties are written, as name and value lines, and
                            // methods and other member kinds are skipped.
                            if (memberInfo.MemberType == PSMemberTypes.Property)
                            {
                                outFile.WriteLine(StringExt.InfoLine(memberInfo.Name, memberInfo.Value));
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(string.Format("Error: ExchangeServer command {0} failed with error: {1}", psCmd, ex));
                throw;
            }
            finally
            {
                // Flushing in finally keeps in the file whatever this command wrote before a
                // failure.
                outFile.Flush();

                if (runspace != null)
                {
                    runspace.Dispose();
                }

                if (pipeline != null)
                {
                    pipeline.Dispose();
                }
            }
        }

        /// <summary>
        /// Get Remote powershell URL from Exchange
        /// </summary>
        /// <returns>Remote powershell URL for the CAS server in the same site as this computer</returns>
        public String GetRemotePowershellURL()
        {
            try
            {
                String casServerName = string.Empty;

                // build directory entry to root of Exchange
                ActiveDirectorySite activeDirectorySite = ActiveDirectorySite.GetComputerSite();

                // The forest name of the site's first domain becomes the server part of the LDAP
                // search root, and a site with no domains throws, so the method returns null.
                String domain = activeDirectorySite.Domains[0].Forest.Name;

                // retrieve Active Directory Site info
                DirectoryEntry siteDirectoryEntry = activeDirectorySite.GetDirectoryEntry();

                String siteName = siteDirectoryEntry.Path.Substring(siteDirectoryEntry.Path.LastIndexOf('/') + 1);
                siteDirectoryEntry.Dispose();
                activeDirectorySite.Dispose();

                // build directory entry to root of Exchange in AD
                DirectoryEntry rootDSE = new DirectoryEntry("LDAP://rootDSE");
                // The search root below combines the forest name with this naming context DN, and
                // rootDSE is disposed as soon as the value has been read.
                String configurationNamingContext = rootDSE.Properties["configurationNamingContext"].Value.ToString();
                rootDSE.Dispose();

                // find any Exchange servers in the same site as this computer, running Exchange 2013 or later
                string serverFilter = "(&(objectClass=msExchExchangeServer)(versionNumber>=1937801568)(msExchServerSite=" + siteName + "))";

                using (DirectoryEntry exchRoot = new DirectoryEntry("LDAP://" + domain + "/" + configurationNamingContext))
                using (DirectorySearcher searcher = new DirectorySearcher(
                                                                exchRoot,
                                                                serverFilter,
                                                                new string[] { "msexchcurrentserverroles", "networkaddress", "serialnumber" },
                                                                SearchScope.Subtree))
                {                
                    // A non-zero PageSize makes the search paged, so results are not cut off at
                    // the server's size limit.
                    searcher.PageSize = 1000;
                    using (SearchResultCollection searchResultCollection = searcher.FindAll())
                    foreach (SearchResult searchResult in searchResultCollection)
                    {
                        // The first roles value is cast straight to int, so a matching server
                        // without this attribute throws and the whole lookup returns null.
                        int serverRoles = (int)searchResult.Properties["msexchcurrentserverroles"][0];

                        // check if CAS server
                        if ((serverRoles & 4) != 0)
                        {
                            // Only the first ncacn_ip_tcp address of a server is used, but the
                            // outer loop keeps going, so when several servers qualify the last one
                            // found wins.
                            foreach (Object networkAddress in searchResult.Properties["networkaddress"])
                            {
                                String naStr = networkAddress.ToString();
                                // Substring(13) drops the 12-character prefix and the one
                                // character after it, so ncacn_ip_tcp:EXCH01 gives EXCH01.
                                if (naStr.StartsWith("ncacn_ip_tcp"))
                                {
                                    // set server name to the netbios server name
                                    casServerName = naStr.Substring(13);
                                    break;
                                }
                            }
                        }
                    }
                } 

                // An empty name means no server matched, and since this exception is caught below,
                // callers get null rather than this message.
                if (string.IsNullOrEmpty(casServerName))
                {
                    throw new Exception("Failed to Locate CAS Exchange Server");
                }

                return "http://" + casServerName + "/Powershell";
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error: Remote powershell URL lookup failed with error: {0}", ex));
                return null;
            }            
        }
    }
}
