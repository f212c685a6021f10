/*
 * Installs a dependency with a single pkgmgr.exe run from the system folder. All components are
 * passed at once through /iu, and the output is logged to a temp file named after the dependency
 * id. Restart exit codes count as success and set RebootRequired.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Logger;

namespace MailEssentials.Installer.Dependencies.ComponentInstallers
{
	[Serializable]
	[XmlType("pkgmgr")]
	public class PackageManagerBasedDependencyInstallCommand : ProductDependencyInstallCommand
	{
	    private static readonly ILoggerEx Log = LogManager.GetLogger("PkgMgrInstall");
	    
		[XmlElement("arguments")]
		public string Arguments { get; set; }

		[XmlElement("components")]
		public string Components { get; set; }
		
		public override bool Run(ProductDependency parentDependency)
		{
			var pkgMgrPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "pkgmgr.exe");
			
			if (String.IsNullOrEmpty(Components))
				throw new InvalidOperationException("Components not specified");

			var subComponents = Components.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

			// The split only checks that there is at least one component; the raw Components
			// string, with any empty entries, is what pkgmgr receives.
			if (subComponents.Length == 0)
				throw new InvalidOperationException("Component list is empty");
			
			// For id X this gives gfimesdep_X.log in the temp folder. A null parentDependency
			// throws here.
			var logFile = Path.Combine(Path.GetTempPath(), "gfimesdep_" + parentDependency.Id + ".log");
			
            // For Components "A;B" and no extra arguments the command line is /quiet /norestart
            // /l:"<log>" /iu:A;B; extra arguments are added after one space only when they are not
            // empty.
            var installProcess = new Process
            {
                StartInfo =
                {
                    FileName = pkgMgrPath,
                    Arguments = "/quiet /norestart /l:\"" + logFile + "\" /iu:" + Components + (String.IsNullOrEmpty(Arguments) ? "" : " " + Arguments),
                    UseShellExecute = false,
                }
            };
            
            Log.Info("Starting pkgmgr [{0}]", installProcess.StartInfo.Arguments);
		    installProcess.Start();
            installProcess.WaitForExit();

            var exitCode = installProcess.ExitCode;

            Log.Info("Pkgmgr [{0}] >> {1}", installProcess.StartInfo.Arguments, exitCode);
            installProcess.Dispose();

            // Exit code 0 returns true. Codes 3010 and 1641 also return true and set
            // RebootRequired. Any other code returns false.
            if (exitCode == 3010 || exitCode == 1641)
			{
				RebootRequired = true;
				return true;
			}

			return (exitCode == 0);
		}
	}
}
