namespace MailEssentialsClientService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MEC.Configuration.Base;
    using SelraNix.Configuration;
    using System.ServiceModel;
    using System.IO;
    using System.Security.Permissions;
    using System.IdentityModel.Selectors;
    using MEC.Sid;
    using System.Security.Principal;
    using System.Runtime.Remoting;

    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    [System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Allowed)]
    public class WindowsClientAccessServiceHttps : IClientAccessService
    {
        #region IClientAccessService Members

        string category = "ClientAccessService";
        Dictionary<Guid, string> bodies = new Dictionary<Guid, string>();
        MemoryStream stream = new MemoryStream();

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToGlobalBlocklist(string blocklistedEmail)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToGlobalBlocklist(blocklistedEmail, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToGlobalWhitelist(string whitelistedEmail)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToGlobalWhitelist(whitelistedEmail, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToLegit(byte[] chunk, ClientAccessChunkStat status)
        {
            MasterClass.LogDebug("AddToLegit-ByteArray...", category);

            try
            {
                if (status == ClientAccessChunkStat.Begin)
                {
                    stream.Position = 0;
                    stream.SetLength(0);

                    MasterClass.LogDebug("AddToLegit-ByteArray...Stream reset", category);
                }

                if (chunk != null)
                {
                    stream.Write(chunk, 0, chunk.Length);

                    MasterClass.LogDebug(string.Format("AddToLegit-ByteArray...Chunk written. Total length is {0}", stream.Length), category);
                }

                if (status == ClientAccessChunkStat.End)
                {
                    MasterClass.LogDebug("AddToLegit-ByteArray...Finished writing stream", category);

                    var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

                    MasterClass.SharedService.AddToLegit(stream.ToArray(), userName);

                    MasterClass.LogDebug("AddToLegit-ByteArray...Stream passed to Bayesian", category);

                    stream.Position = 0;
                    stream.SetLength(0);

                    MasterClass.LogDebug("AddToLegit-ByteArray...Stream reset", category);
                }
            }
            catch (Exception e)
            {
                MasterClass.LogError("AddToLegit-ByteArray..." + e, category);

                return ClientAccessResult.Fail;
            }

            return ClientAccessResult.Success;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToLegit(Guid identifier, string subject, string body, List<ClientAttachment> attachments, Boolean streamBodyFinished)
        {
            try
            {
                if (bodies.ContainsKey(identifier))
                {
                    MasterClass.LogDebug("AddToLegit-Props... Identifier exists", category);

                    bodies[identifier] += body;
                }
                else
                {
                    MasterClass.LogDebug("AddToLegit-Props... Identifier does not exists", category);

                    bodies.Add(identifier, body);
                }

                if (streamBodyFinished)
                {
                    MasterClass.LogDebug("AddToLegit-Props... Streaming body finished!", category);

                    var result = AddToLegit(subject, bodies[identifier], attachments);

                    bodies.Remove(identifier);

                    MasterClass.LogDebug("AddToLegit-Props... Identifier removed!", category);

                    if (result == ClientAccessResult.Fail)
                        return result;

                    MasterClass.LogDebug("AddToLegit-Props... Added to legit!", category);
                }

                return ClientAccessResult.Success;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("AddToLegit-Props... FAILED - " + ex, category);

                return ClientAccessResult.Fail;
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalBlocklist(string blocklistedEmail)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToPersonalBlocklist(blocklistedEmail, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalBlocklist(List<string> blocklistedEmails)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToPersonalBlocklist(blocklistedEmails, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalWhitelist(string whitelistedEmail)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToPersonalWhitelist(whitelistedEmail, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToPersonalWhitelist(List<string> whitelistedEmails)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToPersonalWhitelist(whitelistedEmails, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToSpam(byte[] chunk, ClientAccessChunkStat status)
        {
            MasterClass.LogDebug("AddToSpam-ByteArray...", category);

            try
            {
                if (status == ClientAccessChunkStat.Begin)
                {
                    stream.Position = 0;
                    stream.SetLength(0);

                    MasterClass.LogDebug("AddToSpam-ByteArray...Stream reset", category);
                }

                if (chunk != null)
                {
                    stream.Write(chunk, 0, chunk.Length);

                    MasterClass.LogDebug(string.Format("AddToSpam-ByteArray...Chunk written. Total length is {0}", stream.Length), category);
                }

                if (status == ClientAccessChunkStat.End)
                {
                    MasterClass.LogDebug("AddToSpam-ByteArray...Finished writing stream", category);

                    stream.Flush();

                    MasterClass.LogDebug("AddToSpam-ByteArray...Flushed stream", category);

                    var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

                    MasterClass.SharedService.AddToSpam(stream.ToArray(), userName);

                    MasterClass.LogDebug("AddToSpam-ByteArray...Stream passed to Bayesian", category);

                    stream.Position = 0;
                    stream.SetLength(0);

                    MasterClass.LogDebug("AddToSpam-ByteArray...Stream reset", category);
                }
            }
            catch (Exception e)
            {
                MasterClass.LogError("AddToSpam-ByteArray..." + e, category);

                return ClientAccessResult.Fail;
            }

            return ClientAccessResult.Success;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult AddToSpam(Guid identifier, string subject, string body, List<ClientAttachment> attachments, Boolean streamBodyFinished)
        {
            try
            {
                if (bodies.ContainsKey(identifier))
                {
                    MasterClass.LogDebug("AddToSpam-Props... Identifier exists", category);

                    bodies[identifier] += body;
                }
                else
                {
                    MasterClass.LogDebug("AddToSpam-Props... Identifier does not exists", category);

                    bodies.Add(identifier, body);
                }

                if (streamBodyFinished)
                {
                    MasterClass.LogDebug("AddToSpam-Props... Streaming body finished!", category);

                    var result = AddToSpam(subject, bodies[identifier], attachments);

                    bodies.Remove(identifier);

                    MasterClass.LogDebug("AddToSpam-Props... Identifier removed!", category);

                    if (result == ClientAccessResult.Fail)
                        return result;

                    MasterClass.LogDebug("AddToSpam-Props... Added to spam!", category);
                }
                
                 return ClientAccessResult.Success; 
            }
            catch (Exception ex)
            {
                MasterClass.LogError("AddToSpam-Props... FAILED - " + ex, category);

                return ClientAccessResult.Fail;
            }
        }
        #endregion

        #region Other method signatures
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string GetBuildVersion()
        {
            return MasterClass.SharedService.GetBuildVersion();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool HandShake()
        {
            if (String.IsNullOrEmpty(RemotingConfiguration.ApplicationName))
                RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

            return MasterClass.SharedService.HandShake();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalWhitelist(string whitelistedEmail)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.DelFromPersonalWhitelist(whitelistedEmail, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalWhitelist(List<string> whitelistedEmails)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.DelFromPersonalWhitelist(whitelistedEmails, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalBlocklist(string blocklistedEmail)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.DelFromPersonalBlocklist(blocklistedEmail, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult DelFromPersonalBlocklist(List<string> blocklistedEmails)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.DelFromPersonalBlocklist(blocklistedEmails, userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public ClientAccessResult SaveEnvironmentData(EnvironmentData data)
        {
            return MasterClass.SharedService.SaveEnvironmentData(data);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public OutlookPluginConfigurationSettings GetConfigurationSettings()
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.GetConfigurationSettings(userName);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int GetContextValue()
        {
            return MasterClass.SharedService.GetContextValue();
        }

        private ClientAccessResult AddToSpam(string subject, string body, List<ClientAttachment> attachments)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToSpam(subject, body, attachments, userName);
        }

        private ClientAccessResult AddToLegit(string subject, string body, List<ClientAttachment> attachments)
        {
            var userName = ServiceSecurityContext.Current.PrimaryIdentity.Name;

            return MasterClass.SharedService.AddToLegit(subject, body, attachments, userName);
        }

        #endregion
    }

    public class CustomUserNameValidator : UserNamePasswordValidator
    {
        string category = "ClientAccessService";

        public override void Validate(string userName, string password)
        {
            try
            {
                if (String.IsNullOrEmpty(RemotingConfiguration.ApplicationName))
                    RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);

                AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);

                MasterClass.LogDebug("ValidateCredentials...", category);
                MasterClass.LogDebug(string.Format("ValidateCredentials... Username: {0}", userName), category);

                if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
                {
                    MasterClass.LogWarning("ValidateCredentials... Username or password is null!", category);

                    throw new FaultException("Wrong username or password!", new FaultCode("WrongUserNameOrPassword"));
                }

                var remotingHelper = MasterClass.GetRemotingHelperInstance();

                var usingActiveDirectory = remotingHelper.GetUserManagementObject().UsingActiveDirectory;

                if (usingActiveDirectory)
                {
                    MasterClass.LogDebug("ValidateCredentials... Active Directory authentication", category);

                    if ((!userName.Contains('\\')) && (!userName.Contains('@')))
                    {
                        userName = string.Format("{0}@{1}", userName, GetSId.GetLocalDomain());

                        MasterClass.LogDebug(string.Format("ValidateCredentials... Domain not entered! Assuming it belongs to the local domain: {0}", userName), category);
                    }

                    try
                    {
                        var isKeyExists = remotingHelper.IsAuthenticate(userName, password, true);

                        if (!isKeyExists)
                        {
                            MasterClass.LogWarning("ValidateCredentials... Wrong username or password!", category);

                            throw new FaultException("Wrong username or password!", new FaultCode("WrongUserNameOrPassword"));
                        }

                        MasterClass.LogDebug("ValidateCredentials...  User authenticated", category);

                        return;
                    }
                    catch (Exception ex)
                    {
                        MasterClass.LogWarning("ValidateCredentials... " + ex, category);

                        throw new FaultException("Wrong username or password!", new FaultCode("WrongUserNameOrPassword"));
                    }
                }
                else
                {
                    MasterClass.LogDebug("ValidateCredentials... Local authentication", category);

                    var isKeyExists = remotingHelper.IsAuthenticate(userName, password, false);

                    if (!isKeyExists)
                    {
                        MasterClass.LogWarning("ValidateCredentials... Wrong username or password!", category);

                        throw new FaultException("Wrong username or password!", new FaultCode("WrongUserNameOrPassword"));
                    }

                    MasterClass.LogDebug("ValidateCredentials... User authenticated", category);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("ValidateCredentials... " + ex, category);

                throw ex;
            }
        }
    }
}
