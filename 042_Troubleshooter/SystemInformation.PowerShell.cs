// The rest of the SystemInformation page (it is partial): the OutputInformation
// text that SetActive clears, and the PSI collector that GatherSystemInformation calls. PSI runs each checked item's
// command in the Exchange management shell of the site's CAS server (GetRemotePowershellURL) and writes the output.
using System;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Xml;

namespace Troubleshooter
{
	public partial class SystemInformation
	{
		private string OutputInformation;

		private void CollectPSI(XmlNode ClassSubElement, StreamWriter sw)
		{
			PSI = "";
			PSI += "\r\n";
			PSI += "==============================================================================\r\n";
			PSI += "PowerShell Information\r\n";
			PSI += "==============================================================================\r\n";
			PSI += "\r\n";

			try
			{
				WSManConnectionInfo connection = new WSManConnectionInfo(new Uri(GetRemotePowershellURL()),
					"http://schemas.microsoft.com/powershell/Microsoft.Exchange", (PSCredential)null);
				connection.AuthenticationMechanism = AuthenticationMechanism.Kerberos;
				using (Runspace runspace = RunspaceFactory.CreateRunspace(connection))
				{
					runspace.Open();
					foreach (XmlNode item in ClassSubElement.SelectNodes("item"))
					{
						foreach (XmlNode key in item.SelectNodes("key"))
						{
							if (key.Attributes["checked"].Value != "1")
								continue;
							PSI += String.Format("[{0}]\r\n", key.InnerText);
							using (PowerShell shell = PowerShell.Create())
							{
								shell.Runspace = runspace;
								shell.AddScript(key.InnerText);
								foreach (PSObject result in shell.Invoke())
									PSI += result + "\r\n";
							}
							PSI += "\r\n";
						}
						this.Invoke(new myperformstepdelegate(progressbar1_performstep));
					}
				}
			}
			catch (Exception e)
			{
				PSI += String.Format("PowerShell information lookup failed\r\nException [{0}]\r\n", e.Message);
			}

			PSI += "\r\n";
			sw.Write(PSI);
			sw.Flush();
		}
	}
}
