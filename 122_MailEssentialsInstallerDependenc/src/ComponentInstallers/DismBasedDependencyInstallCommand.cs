/*
 * Installs a dependency by running DISM with /quiet and /norestart followed by the configured
 * arguments, then blocks until DISM exits. Exit code 0 returns true. The codes 3010 and 1641 also
 * return true, and they set RebootRequired. Any other code returns false.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using MailEssentials.Installer.Common.Utils;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Logger;

namespace MailEssentials.Installer.Dependencies.ComponentInstallers
{
	[Serializable]
	[XmlType("dism")]
	public class DismBasedDependencyInstallCommand : ProductDependencyInstallCommand
	{
	    private static readonly ILoggerEx Log = LogManager.GetLogger("DismInstall");

	    [XmlElement("arguments")]
		public string Arguments { get; set; }

		
		public override bool Run(ProductDependency parentDependency)
		{
			string dismPath = DismFinder.GetDismPath();

		    var installProcess = new Process
		    {
		        StartInfo =
		        {
		            FileName = dismPath,
		            Arguments = "/quiet /norestart " + Arguments,
		            UseShellExecute = false,
		        }
		    };
		    
            Log.Info("Starting dism [{0}]", installProcess.StartInfo.Arguments);
		    installProcess.Start();
            installProcess.WaitForExit();

            var exitCode = installProcess.ExitCode;

            Log.Info("Dism [{0}] >> {1}", installProcess.StartInfo.Arguments, exitCode);
            // The exit code is copied out before Dispose, because a disposed Process no longer
            // gives access to its ExitCode.
            installProcess.Dispose();
		    
            // When the code is not 3010 or 1641, RebootRequired is left as it was before this run.
            if (exitCode == 3010 || exitCode == 1641)
			{
				RebootRequired = true;
				return true;
			}

            return (exitCode == 0); 
		}
	}
}
