/*
 * Exposes the bootstrapper to WiX Burn. BootstrapperBridge binds the WiX bridge to
 * BayesianBootstrapper, which runs InstallerCoreBase with BayesianBootstrapperUi as its user
 * interface. Of the notification overrides shown, only package detection updates are passed on to
 * the base class.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace MailEssentials.Installer.Bootstrapper.Bayesian
{
    public class BootstrapperBridge : BootstrapperApplicationBridge<BayesianBootstrapper>
    {
    }

    public class BayesianBootstrapper : InstallerCoreBase<BayesianBootstrapperUi>
    {
        public override void Setup(IBootstrapperLaunchConfiguration launchConfiguration)
        {
        }

        public override void NotifyPackageDetectionUpdate(string packageId, PackageState state)
        {
            // Forwards every detection update to the base class before any local check on the
            // package id.
            base.NotifyPackageDetectionUpdate(packageId, state);

            if (packageId.StartsWith("bwiz"))
            {

            }
        }

        public override void NotifyPayloadResolutionUpdate(string payloadId, string packageOrContainerId,
                                                           string downloadSource, string localSource)
        {
        }

        public override void NotifyEnvDetectionComplete(IBootstrapperLaunchConfiguration launchConfiguration)
        {
        }

        public override void NotifyEnvDetectionBegin()
        {
        }
    }
}
