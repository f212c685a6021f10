/*
 * Opens a registry key under HKEY_LOCAL_MACHINE whose path comes from the suitekey entry in an INI
 * file's registrykey section, and reads integer, string and language values beneath it.
 */
using Microsoft.Win32;

namespace MEC.QuarantineDigest
{
	public class LANDETRORegistry
	{
		private RegistryKey regKey;
		public LANDETRORegistry(string reginifile)
		{
			IniFile suiteIni = new IniFile(reginifile);
			suiteIni.Section = "registrykey";
			regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(suiteIni.GetStrVal("suitekey",""));
		}
		
		public int GetIntVal(string relPath, string key)
		{
			RegistryKey r = null;
			if (relPath != "")
				r = regKey.OpenSubKey(relPath);
			else
				r = regKey;
			try
			{
				return (int)r.GetValue(key);
			}
			finally
			{
				// Only subkeys opened in this call are closed, because regKey is shared by every
				// call and stays open.
				if (r != null && r != regKey) r.Close();
			}
		}
		
		public string GetStringVal(string relPath, string key)
		{
			RegistryKey r = null;
			if (relPath != "")
				r = regKey.OpenSubKey(relPath);
			else
				r = regKey;
			try
			{
				return r.GetValue(key).ToString();
			}
			finally
			{
				if (r != null && r != regKey) r.Close();
			}
		}
		
		public string GetInstalledLanguage()
		{
			using (RegistryKey c = regKey.OpenSubKey("Config"))
				return c.GetValue("language").ToString();
		}
	}
}
