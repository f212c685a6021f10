using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host creates the bootstrapper application that this attribute names.
[assembly: BootstrapperApplication(typeof(MailEssentials.Installer.UX.LANDETROInstallerBA))]
