// The rest of ProductModel (it is partial): the PowerShell step its constructor
// adds when PowerShell is installed. Each command of _powerShellCommands runs in the Exchange management shell of the
// site's CAS server (GetRemotePowershellURL) through powershell.exe; the output goes to PowershellInformation.txt.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Gatherer
{
	public abstract partial class ProductModel
	{
		public void CollectPowershellInformation()
		{
			try
			{
				StringBuilder output = new StringBuilder();
				output.Append(Environment.NewLine);
				output.Append("==============================================================================\r\n");
				output.Append("Powershell Information\r\n");
				output.Append("==============================================================================\r\n");
				output.Append(Environment.NewLine);

				string url = GetRemotePowershellURL();
				foreach (string command in _powerShellCommands)
				{
					string script = string.Format("$s = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri '{0}' -Authentication Kerberos; Import-PSSession $s | Out-Null; {1} | Format-List; Remove-PSSession $s", url, command);
					ProcessStartInfo psi = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command \"" + script + "\"");
					psi.UseShellExecute = false;
					psi.CreateNoWindow = true;
					psi.RedirectStandardOutput = true;
					psi.RedirectStandardError = true;
					output.Append("[" + command + "]" + Environment.NewLine);
					using (Process process = Process.Start(psi))
					{
						output.Append(process.StandardOutput.ReadToEnd());
						output.Append(process.StandardError.ReadToEnd());
						process.WaitForExit();
					}
					output.Append(Environment.NewLine);
				}

				File.WriteAllText(Path.Combine(_destinationDirectory, "PowershellInformation.txt"), output.ToString());
			}
			catch (Exception ex)
			{
				LogEvent("Error while gathering powershell information {0}", ex);
			}
		}
	}
}
