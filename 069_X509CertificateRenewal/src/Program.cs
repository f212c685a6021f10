/*
 * Renews machine certificates when run with the single argument /renew. It first removes
 * certificates matching a fixed subject name from each chosen LocalMachine store, then issues new
 * ones into the same stores. Both steps go through a remoting helper built on first use from the
 * loaded remoting configuration. Main fills the shared Stores list before either step runs, and
 * both steps depend on it.
 */
namespace X509CertificateRenewal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Remoting;
    using System.Security.Cryptography.X509Certificates;

    using MEC;
    using MEC.Configuration.Base;

    /// <summary>
    /// Contains the main functionality to be executed
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Gets or sets the store name where the certificate 
        /// will be removed and added
        /// </summary>
        internal static List<StoreName> Stores { get; set; }

        /// <summary>
        /// Cached proxy that the RemotingHelper property fills on first access; it stays null until
        /// then.
        /// </summary>
        private static IRemotingHelper _remotingHelper;

        /// <summary>
        /// Main function
        /// </summary>
        /// <param name="args">Arguments for the application</param>
        private static void Main(string[] args)
        {
            // Loads the remoting settings from the config file only when no well-known client
            // types are registered yet, so an already configured domain is left as it is.
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                RemotingConfiguration.Configure("X509CertificateRenewal.exe.config", false);
            }
            // The single argument is compared case-insensitively, so "/RENEW" also works. Any
            // other argument count or value only prints the usage line.
            if ((args.Count() == 1) && ((args[0].ToLowerInvariant() == "/renew")))
            {
                Stores = new List<StoreName>();
                Stores.Add(StoreName.My);
                Stores.Add(StoreName.TrustedPeople);
                // The Root store is added only on OS version 5.2, making three stores there and
                // two elsewhere.
                if (IsWindows2003())
                {
                    Stores.Add(StoreName.Root);
                }
                Console.WriteLine("Removing Certificates...");
                // Removal finishes for every store before any new certificate is issued.
                RemoveCertificates();
                Console.WriteLine("Removing Certificates...Success");
                Console.WriteLine("Issuing Certificates...");
                CreateCertificates();
                Console.WriteLine("Issuing Certificates...Success");
            }
            else
            {
                Console.WriteLine("This tool should be used with the parameter /renew.");
            }
            Console.WriteLine("Press any key to continue...");
            Console.ReadKey();
        }

        /// <summary>
        /// Removes certificates from the stores
        /// </summary>
        internal static void RemoveCertificates()
        {
            foreach (var store in Stores)
            {
                RemotingHelper.RemoveCertificate(
                    "LANDETROMailEssentials",
                    X509FindType.FindBySubjectName,
                    store,
                    StoreLocation.LocalMachine
                );
            }
        }

        /// <summary>
        /// Creates the certificates
        /// </summary>
        internal static void CreateCertificates()
        {
            foreach (var store in Stores)
            {
                // GetCertificate is called again for each store, and its result is passed along
                // with the same subject name and store.
                RemotingHelper.CreateCertificate(
                    RemotingHelper.GetCertificate("LANDETROMailEssentials"),
                    "LANDETROMailEssentials",
                    X509FindType.FindBySubjectName,
                    store,
                    StoreLocation.LocalMachine,
                    true
                );
            }
        }

        /// <summary>
        /// Determines if the Windows Operating system version is 2003
        /// </summary>
        /// <returns>
        ///   <c>true</c> if Windows Operating system version is 2003; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsWindows2003()
        {
            // Windows Server 2003 reports version 5.2, so 5.2 returns true and, for example, 6.1
            // returns false.
            if ((System.Environment.OSVersion.Version.Major == 5) &&
                (System.Environment.OSVersion.Version.Minor == 2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the remoting helper
        /// </summary>
        internal static IRemotingHelper RemotingHelper
        {
            get
            {
                // The activator runs only on the first access; later calls return the same proxy.
                if (_remotingHelper == null)
                {
                    RemotingActivator activator = new RemotingActivator();
                    _remotingHelper = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));
                }
                return _remotingHelper;
            }
        }
    }
}
