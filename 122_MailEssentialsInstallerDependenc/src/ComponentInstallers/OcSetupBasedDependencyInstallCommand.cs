/*
 * Installs a dependency by running ocsetup.exe from the system folder once for each component in
 * the semicolon-separated Components list, in order. Each run gets the component name, then the
 * extra arguments, then quiet, no-restart and passive switches. The loop stops at the first
 * failing exit code. Run returns true only when every component it ran succeeded, and restart
 * codes count as success.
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
	[XmlType("ocsetup")]
	public class OcSetupBasedDependencyInstallCommand : ProductDependencyInstallCommand
	{
	    private static readonly ILoggerEx Log = LogManager.GetLogger("OcSetupInstall");
	    
		[XmlElement("extraarguments")]
		public string Arguments { get; set; }

		[XmlElement("components")]
		public string Components { get; set; }

		public override bool Run(ProductDependency parentDependency)
		{
		    if (String.IsNullOrEmpty(Components))
				throw new InvalidOperationException("Components not specified");

			var subComponents = Components.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

			// Empty entries are removed by the split, so a value such as ";;" passes the earlier
			// check but fails here.
			if (subComponents.Length == 0)
				throw new InvalidOperationException("Component list is empty");

			var ocsetupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "ocsetup.exe");

			int exitCode = 0;

			// The exitCode condition ends the loop after a failure: for "A;B;C" with B failing, C
			// is never started and false is returned.
			for (int i = 0; i < subComponents.Length && exitCode == 0; i++)
			{
				string subComponent = subComponents[i];

			    var installProcess = new Process
			    {
			        StartInfo =
			        {
			            FileName = ocsetupPath,
			            Arguments = subComponent + " " + Arguments + " /quiet /norestart /passive",
			            UseShellExecute = false,
			        }
			    };
			    
			    Log.Info("Starting ocsetup [{0}]", installProcess.StartInfo.Arguments);
                installProcess.Start();
                installProcess.WaitForExit();

                exitCode = installProcess.ExitCode;
                
                Log.Info("Ocsetup [{0}] >> {1}", installProcess.StartInfo.Arguments, exitCode);
                installProcess.Dispose();

                if (exitCode == 3010 || exitCode == 1641)
                {
                    RebootRequired = true;
                    // The exit code is reset to 0 so the loop goes on to the next component, and
                    // the result is still true if this was the last one.
                    exitCode = 0;
                }
            }
            
            return (exitCode == 0);
		}
	}
}
