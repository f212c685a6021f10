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
			return (int)r.GetValue(key);
		}
		
		public string GetStringVal(string relPath, string key)
		{
			RegistryKey r = null;
			if (relPath != "")
				r = regKey.OpenSubKey(relPath);
			else
				r = regKey;
			return r.GetValue(key).ToString();
		}
		
		public string GetInstalledLanguage()
		{
			return regKey.OpenSubKey("Config").GetValue("language").ToString();
		}
	}
}
