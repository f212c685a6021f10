/*
 * Wraps the Win32 private-profile calls so INI values are read and written against one file and a
 * current section, and uses such an INI file to locate a registry key. LANDETRORegistry reads a
 * key path from the usekey entry of the registrykey section and opens it under HKEY_LOCAL_MACHINE
 * once, at construction. It then serves int and string values from that key or from a subkey below
 * it.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.QAS
{
	/// <summary>
	/// Encapsulate the logic that reads settings from the INI file
	/// </summary>
	internal class IniFile
	{
		private System.Collections.Hashtable settings = new System.Collections.Hashtable();

		/// <summary>
		/// The section defaults to Settings, and every read and write uses whichever section is
		/// current when the call is made.
		/// </summary>
		private string currentSection = "Settings";
		private string iniFileName;

		public string Section
		{
			get	{ return currentSection; }
			set { currentSection = value; }
		}

		public IniFile(string fn)
		{
			iniFileName = fn;
		}

		public int GetIntVal(string key, int dflt)
		{
			return GetPrivateProfileInt(currentSection, key, 
				dflt, iniFileName); 
		}

		public string GetStrVal(string key, string dflt)
		{
			// Values longer than 255 characters are cut off, since the 256-character buffer
			// includes the terminator; a missing key yields dflt.
			System.Text.StringBuilder sb = new System.Text.StringBuilder(256); 
			GetPrivateProfileString(currentSection, key, dflt, sb, 
				sb.Capacity, iniFileName);
			return sb.ToString();
		}

		public void SetVal(string key, string val)
		{
			WritePrivateProfileString(currentSection, key, val, iniFileName);
		}

		public void SetVal(string key, int val)
		{
			WritePrivateProfileString(currentSection, key, val.ToString(), iniFileName);
		}
	}	
	
	//Read a particular value from the registry
	internal class LANDETRORegistry
	{
		private RegistryKey regKey;

		public LANDETRORegistry(string reginifile)
		{
			//read string value from specific reg key
			IniFile rini = new IniFile(reginifile);
			rini.Section = "registrykey";
			//Open the key specified
			regKey = Registry.LocalMachine.OpenSubKey(rini.GetStrVal("usekey",""));
		}
		//Get a int value from the registry
		public int GetIntVal(string relPath, string key)
		{
			RegistryKey linkKey=null;
			// An empty relPath reads from the configured key itself; otherwise relPath is opened
			// beneath that key.
			if (relPath != "")
				linkKey = regKey.OpenSubKey(relPath);
			else
				linkKey = regKey;
			// The value must be stored as a DWORD, and a missing value makes the unboxing cast
			// throw.
			try
			{
				return (int)linkKey.GetValue(key);
			}
			finally
			{
				if (linkKey != null && linkKey != regKey)
					linkKey.Close();
			}
		}
		//Get a string value from the registry
		public string GetStringVal(string relPath, string key)
		{
			RegistryKey linkKey=null;
			if (relPath != "")
				linkKey = regKey.OpenSubKey(relPath);
			else
				linkKey = regKey;
			try
			{
				return linkKey.GetValue(key).ToString();
			}
			finally
			{
				if (linkKey != null && linkKey != regKey)
					linkKey.Close();
			}
		}
	}// class
}
