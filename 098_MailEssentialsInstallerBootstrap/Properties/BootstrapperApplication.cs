using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// the class Burn's managed host creates
[assembly: BootstrapperApplication(typeof(MailEssentials.Installer.Bootstrapper.MainInstall.BootstrapperBridge))]
