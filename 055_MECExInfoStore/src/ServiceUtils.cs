/*
 * Supplies the service account's credentials, caching them in static fields and reloading them
 * when the remote configuration's refresh counter changes. Each read of ServiceUser calls
 * IsRefreshCtx, which fetches the configuration object through RemotingActivator and compares its
 * ReadRefresh value with the USN stored by the last GetServiceUser call. A mismatch, or a failed
 * check, makes the getter reload the credentials before returning them.
 */
namespace MEC.ExInfoStore
{
    using System;
    using System.Security;
    using SelraNix.ML.Base;
    using SelraNix.ML.MECS;
    using Microsoft.Exchange.WebServices.Data;
    using MEC.ConfigurationServices;
    using MEC.Configuration.Base.ExInfoStore;
    using MG = MEC.Configuration.Base.ExInfoStore;
    using MEC;
    using MEC.Utilities;
    using MEC.Sid;
    using Fin = System.IO;
    using System.Security.Principal;
    using MEC.NotificationServices;
    using MailEssentials.Utilities;

    internal static class ServiceUtils
    {
        /// <summary>
        /// Refresh counter read during the last GetServiceUser call; IsRefreshCtx compares the
        /// current counter against it.
        /// </summary>
        static uint USN;
        static Credentials SERVICE_USER = null;
        internal static Credentials ServiceUser
        {
            get
            {
                // GetServiceUser only assigns SERVICE_USER on success, so after a failed reload
                // the getter returns the earlier credentials, or null if none were ever loaded.
                if (SERVICE_USER == null
                    || IsRefreshCtx())
                {
                    GetServiceUser();
                }
                return SERVICE_USER;
            }
        }
        static private void GetServiceUser()
        {
            try
            {
                Log.Info("Getting Service User <<<");

                String un;
                String pass;
                RemotingActivator ra = new RemotingActivator();
                SelraNix.ML.MECS.IConfiguration config = (SelraNix.ML.MECS.IConfiguration)ra.GetObject(typeof(SelraNix.ML.MECS.IConfiguration));

                config.GetMoveToExchangeUsernamePassword(out un, out pass);
                // USN is stored before the password is decrypted and the name parsed, so if those
                // later steps throw, the counter already matches and no further reload is
                // attempted until the configuration changes again.
                USN = config.ReadRefresh();

                String descrypt = EncDec.Decrypt(pass, ENCRYPTION.PASS_PHRASE, ENCRYPTION.SALT, ENCRYPTION.ALGO, ENCRYPTION.ITERATIONS, ENCRYPTION.VECTOR, ENCRYPTION.KEY_SIZE);
                String domain = null;
                String username = null;
                MailEssentials.Utilities.Identity.SecurityIdentifier.ParseDomainAndUsername(un, ref domain, ref username);
                Credentials cred = new Credentials();
                cred.Domain = domain;
                // When the account name cannot be split into domain and user, username stays null
                // and the unsplit name is used as User.
                if (username != null)
                {
                    cred.User = username;
                }
                else 
                {
                    cred.User = un;
                }
                // The decrypted password is copied character by character into a SecureString.
                cred.Password = new SecureString();
                foreach (char c in descrypt.ToCharArray())
                {
                    cred.Password.AppendChar(c);
                }
                SERVICE_USER = cred;

                Log.Info(String.Format("Service User Domain found: {0} >>>", domain == null ? "null" : domain));
                Log.Info(String.Format("Service User found: {0} >>>", cred.User));
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("GetServiceUser:: Failure encountered when geting Service User: {0}", e));
            }
        }

        //This will check if the Configuration object was update
        private static bool IsRefreshCtx()
        {
            bool fCheck = false;
            try {
            RemotingActivator ra = new RemotingActivator();
            SelraNix.ML.MECS.IConfiguration config = (SelraNix.ML.MECS.IConfiguration)ra.GetObject(typeof(SelraNix.ML.MECS.IConfiguration));
                uint tmp= config.ReadRefresh();
                // Any difference counts as a refresh, not only an increase.
                if (tmp!= USN)
                {
                    fCheck= true;
                }
                return fCheck;
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("GetServiceUser:: Refresh Context check failed: {0}", e));
                //Well, if we cannot check we need to just refresh...
                return true;
            }
        }
    }

}
