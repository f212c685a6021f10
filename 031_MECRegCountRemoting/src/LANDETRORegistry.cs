using Microsoft.Win32;

namespace MEC.RegCountRemoting
{
	/// <summary>
	/// Reads values below the registry key named in the product's registry ini file.
	/// </summary>
	internal class LANDETRORegistry
	{
		private RegistryKey regKey;
		public LANDETRORegistry(string reginifile)
		{
			IniFile ifRegIni = new IniFile(reginifile);
			ifRegIni.Section = "registrykey";

			// point to the correct place in the registry
			regKey = Registry.LocalMachine.OpenSubKey(ifRegIni.GetStrVal("usekey", ""));
		}
		public int GetIntVal(string relPath, string key)
		{
			// use registry path to get how many users have already been counted
			RegistryKey reg = null;
			if(relPath != "")
				reg = regKey.OpenSubKey(relPath);
			else
				reg = regKey;
		
			int usercount = (int)reg.GetValue(key);

			return usercount;
		}

		public string GetStringVal(string relPath, string key)
		{
			// use registry path to get the value
			RegistryKey reg = null;
			if(relPath != "")
                reg = regKey.OpenSubKey(relPath);
			else
				reg = regKey;
		
			string val = reg.GetValue(key).ToString();

			return val;
		}

	}
}
