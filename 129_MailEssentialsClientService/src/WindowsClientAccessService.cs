/*
 * Exposes personal and global block and allow list edits, spam and legitimate-mail training,
 * configuration lookups and a handshake to a Windows client over WCF. Most operations just forward
 * to MasterClass.SharedService, adding the caller's identity name. The two training paths hold
 * state between calls. Raw message bytes build up in the stream field from a Start chunk to a
 * Finished chunk, and body text builds up in the bodies dictionary under a Guid until
 * streamBodyFinished. This state lives in instance fields, so a sequence only works if every call
 * in it reaches the same service instance. No InstanceContextMode is set, so the WCF default for
 * the binding decides that.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Activation;
using MEC.Configuration.Base;
using SelraNix.Configuration;

#endregion

namespace MailEssentialsClientService
{
    /// <summary>
    /// AddressFilterMode.Any dispatches messages whatever their To address. ASP.NET compatibility
    /// is allowed, not required, so the service can be hosted either way.
    /// </summary>
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class WindowsClientAccessService : IClientAccessService
    {
        /// <summary>
        /// Log category passed with every debug and error message this class writes.
        /// </summary>
        private readonly string category = "ClientAccessService";
        /// <summary>
        /// Holds partly received message bodies keyed by the client's Guid. The spam and legit
        /// paths share it. An entry is removed only after a finished call gets past the forwarding
        /// call; if that call throws, the entry stays.
        /// </summary>
        private Dictionary<Guid, string> bodies = new Dictionary<Guid, string>();
        /// <summary>
        /// Buffer for chunked raw-message uploads, shared by AddToLegit and AddToSpam. Interleaving
        /// the two uploads on one instance mixes their bytes.
        /// </summary>
        private MemoryStream stream = new MemoryStream();

        #region IClientAccessService Members

        /// <summary>
        /// Allowed means the operation runs impersonated only when the service is configured to
        /// impersonate callers for all operations.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToGlobalBlocklist(string blocklistedEmail)
        {
            return MasterClass.SharedService.AddToGlobalBlocklist(blocklistedEmail,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToGlobalWhitelist(string whitelistedEmail)
        {
            return MasterClass.SharedService.AddToGlobalWhitelist(whitelistedEmail,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        /// <summary>
        /// Builds one message from chunks. A Start call empties the buffer, every non-null chunk is
        /// appended, and a Finished call sends the whole buffer on. Example: Start with 100 bytes
        /// gives length 100, a middle call with 50 gives 150, and Finished with 30 sends 180 bytes.
        /// A null chunk changes only the status. A call that is neither Start nor Finished just
        /// appends and returns Success.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToLegit(byte[] chunk, ClientAccessChunkStat status)
        {
            MasterClass.LogDebug("AddToLegit-ByteArray...", category);
            try
            {
                if (status == ClientAccessChunkStat.Start)
                {
                    // Setting both Position and length to zero makes the next write start at
                    // offset 0 and leaves no stale bytes after it.
                    stream.Position = 0;
                    stream.SetLength(0);
                    MasterClass.LogDebug("AddToLegit-ByteArray...Stream reset", category);
                }
                if (chunk != null)
                {
                    stream.Write(chunk, 0, chunk.Length);
                    MasterClass.LogDebug(String.Format("AddToLegit-ByteArray...Chunk written. Total length is {0}", stream.Length), category);
                }
                if (status == ClientAccessChunkStat.Finished)
                {
                    MasterClass.LogDebug("AddToLegit-ByteArray...Finished writing stream", category);
                    // ToArray copies the whole buffer whatever the current Position is, so all
                    // written bytes are sent.
                    MasterClass.SharedService.AddToLegit(stream.ToArray(),
                        ServiceSecurityContext.Current.PrimaryIdentity.Name);
                    MasterClass.LogDebug("AddToLegit-ByteArray...Stream passed to Bayesian", category);
                    // Clearing after a successful forward means a later upload starts empty even
                    // if its client skips Start. If the forward throws, this is skipped and the
                    // old bytes stay until the next Start.
                    stream.Position = 0;
                    stream.SetLength(0);
                    MasterClass.LogDebug("AddToLegit-ByteArray...Stream reset", category);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("AddToLegit-ByteArray..." + ex, category);
                return ClientAccessResult.Failure;
            }
            return ClientAccessResult.Success;
        }

        /// <summary>
        /// Joins body fragments sent under one Guid in arrival order. Only the finished call's
        /// subject and attachments are used. Example: identifier G with "Hel" and false stores
        /// "Hel" and returns Success; then G with "lo" and true sends "Hello" on and drops G.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToLegit(Guid identifier, string subject, string body,
            List<ClientAttachment> attachments, bool streamBodyFinished)
        {
            try
            {
                if (bodies.ContainsKey(identifier))
                {
                    MasterClass.LogDebug("AddToLegit-Props... Identifier exists", category);
                    // String concatenation treats a null fragment as empty, so a null in the
                    // middle adds nothing.
                    bodies[identifier] = bodies[identifier] + body;
                }
                else
                {
                    MasterClass.LogDebug("AddToLegit-Props... Identifier does not exists", category);
                    bodies.Add(identifier, body);
                }

                if (streamBodyFinished)
                {
                    MasterClass.LogDebug("AddToLegit-Props... Streaming body finished!", category);
                    // Calls the private three-argument overload below, which adds the caller's
                    // identity.
                    ClientAccessResult willReturn = AddToLegit(subject, bodies[identifier], attachments);
                    // Removed whether the forward reported Success or Failure, so a retry must
                    // resend the whole body.
                    bodies.Remove(identifier);
                    MasterClass.LogDebug("AddToLegit-Props... Identifier removed!", category);
                    if (willReturn == ClientAccessResult.Failure)
                        return willReturn;
                    MasterClass.LogDebug("AddToLegit-Props... Added to legit!", category);
                }
                return ClientAccessResult.Success;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("AddToLegit-Props... FAILED - " + ex, category);
                return ClientAccessResult.Failure;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalBlocklist(string blocklistedEmail)
        {
            return MasterClass.SharedService.AddToPersonalBlocklist(blocklistedEmail,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalBlocklist(List<string> blocklistedEmails)
        {
            return MasterClass.SharedService.AddToPersonalBlocklist(blocklistedEmails,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalWhitelist(string whitelistedEmail)
        {
            return MasterClass.SharedService.AddToPersonalWhitelist(whitelistedEmail,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalWhitelist(List<string> whitelistedEmails)
        {
            return MasterClass.SharedService.AddToPersonalWhitelist(whitelistedEmails,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        /// <summary>
        /// Same chunk protocol as the byte-array AddToLegit, using the same shared buffer.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToSpam(byte[] chunk, ClientAccessChunkStat status)
        {
            MasterClass.LogDebug("AddToSpam-ByteArray...", category);
            try
            {
                if (status == ClientAccessChunkStat.Start)
                {
                    stream.Position = 0;
                    stream.SetLength(0);
                    MasterClass.LogDebug("AddToSpam-ByteArray...Stream reset", category);
                }
                if (chunk != null)
                {
                    stream.Write(chunk, 0, chunk.Length);
                    MasterClass.LogDebug(String.Format("AddToSpam-ByteArray...Chunk written. Total length is {0}", stream.Length), category);
                }
                if (status == ClientAccessChunkStat.Finished)
                {
                    MasterClass.LogDebug("AddToSpam-ByteArray...Finished writing stream", category);
                    // Flush does not change a MemoryStream's contents; ToArray below reads the
                    // buffer directly.
                    stream.Flush();
                    MasterClass.LogDebug("AddToSpam-ByteArray...Flushed stream", category);

                    MasterClass.SharedService.AddToSpam(stream.ToArray(),
                        ServiceSecurityContext.Current.PrimaryIdentity.Name);

                    MasterClass.LogDebug("AddToSpam-ByteArray...Stream passed to Bayesian", category);

                    stream.Position = 0;
                    stream.SetLength(0);
                    MasterClass.LogDebug("AddToSpam-ByteArray...Stream reset", category);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("AddToSpam-ByteArray..." + ex, category);
                return ClientAccessResult.Failure;
            }
            return ClientAccessResult.Success;
        }

        /// <summary>
        /// Same fragment joining as the Guid overload of AddToLegit, in the same dictionary. Using
        /// one Guid for both spam and legit uploads at once would merge their bodies.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToSpam(Guid identifier, string subject, string body,
            List<ClientAttachment> attachments, bool streamBodyFinished)
        {
            try
            {
                if (bodies.ContainsKey(identifier))
                {
                    MasterClass.LogDebug("AddToSpam-Props... Identifier exists", category);
                    bodies[identifier] = bodies[identifier] + body;
                }
                else
                {
                    MasterClass.LogDebug("AddToSpam-Props... Identifier does not exists", category);
                    bodies.Add(identifier, body);
                }

                if (streamBodyFinished)
                {
                    MasterClass.LogDebug("AddToSpam-Props... Streaming body finished!", category);
                    // Goes to the private string overload, which attaches the caller's name.
                    ClientAccessResult willReturn = AddToSpam(subject, bodies[identifier], attachments);
                    bodies.Remove(identifier);
                    MasterClass.LogDebug("AddToSpam-Props... Identifier removed!", category);
                    if (willReturn == ClientAccessResult.Failure)
                        return willReturn;
                    MasterClass.LogDebug("AddToSpam-Props... Added to spam!", category);
                }
                return ClientAccessResult.Success;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("AddToSpam-Props... FAILED - " + ex, category);
                return ClientAccessResult.Failure;
            }
        }

        /// <summary>
        /// Passes no caller identity; the result is the same for every client.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetBuildVersion()
        {
            return MasterClass.SharedService.GetBuildVersion();
        }

        /// <summary>
        /// The only operation in this class that does setup. It configures remoting from the config
        /// file if no application name is set yet, and marks the AppDomain so SQL Server Compact
        /// runs under web hosting, before forwarding the handshake.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool HandShake()
        {
            if (string.IsNullOrEmpty(RemotingConfiguration.ApplicationName))
            {
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            }
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            return MasterClass.SharedService.HandShake();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalWhitelist(string whitelistedEmail)
        {
            return MasterClass.SharedService.DelFromPersonalWhitelist(whitelistedEmail,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalWhitelist(List<string> whitelistedEmails)
        {
            return MasterClass.SharedService.DelFromPersonalWhitelist(whitelistedEmails,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalBlocklist(string blocklistedEmail)
        {
            return MasterClass.SharedService.DelFromPersonalBlocklist(blocklistedEmail,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalBlocklist(List<string> blocklistedEmails)
        {
            return MasterClass.SharedService.DelFromPersonalBlocklist(blocklistedEmails,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        /// <summary>
        /// Unlike the list operations, this passes no caller name along with the data.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult SaveEnvironmentData(EnvironmentData data)
        {
            return MasterClass.SharedService.SaveEnvironmentData(data);
        }

        /// <summary>
        /// The settings are looked up for the calling identity, so different users can get
        /// different results.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public OutlookPluginConfigurationSettings GetConfigurationSettings()
        {
            return MasterClass.SharedService.GetConfigurationSettings(
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetContextValue()
        {
            return MasterClass.SharedService.GetContextValue();
        }

        #endregion

        #region Extra methods

        /// <summary>
        /// Used by the Guid overload only after the full body has been assembled. It adds the
        /// caller's name from the current security context.
        /// </summary>
        private ClientAccessResult AddToSpam(string subject, string body, List<ClientAttachment> attachments)
        {
            return MasterClass.SharedService.AddToSpam(subject, body, attachments,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        /// <summary>
        /// Counterpart of the helper above for legitimate mail, called once the body is complete.
        /// </summary>
        private ClientAccessResult AddToLegit(string subject, string body, List<ClientAttachment> attachments)
        {
            return MasterClass.SharedService.AddToLegit(subject, body, attachments,
                ServiceSecurityContext.Current.PrimaryIdentity.Name);
        }

        #endregion
    }
}
