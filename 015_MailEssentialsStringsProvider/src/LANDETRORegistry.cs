using Microsoft.Win32;


namespace MailEssentials.StringsProvider
{
	#region Class LANDETRORegistry
    /// <summary>
    /// Manages the suite registry keys.
    /// </summary>
    class LANDETRORegistry
    {
        RegistryKey regKey;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reginifile">Full path to registrykey.ini file.</param>
        public LANDETRORegistry(string reginifile)
        {
            IniFile iniFile = new IniFile(reginifile);
            iniFile.Section = "registrykey";

            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            this.regKey = rk.OpenSubKey(iniFile.GetStrVal("suitekey", ""));
        }

        /// <summary>
        /// Gets a integer value at a registry key/value pair.
        /// </summary>
        /// <param name="relPath">Path in registry</param>
        /// <param name="key">Specific key</param>
        /// <returns>The integer value</returns>
        public int GetIntVal(string relPath, string key)
        {
            RegistryKey reg = null;
            if (relPath != "")
            {
                reg = this.regKey.OpenSubKey(relPath);
            }
            else
            {
                reg = regKey;
            }

            try
            {
                return (int)reg.GetValue(key);
            }
            finally
            {
                if (reg != null && reg != regKey) reg.Close();
            }
        }
        /// <summary>
        /// Gets a string valiu at a registry key/value pair.
        /// </summary>
        /// <param name="relPath">Path in registry</param>
        /// <param name="key">Specific key</param>
        /// <returns>The string value</returns>
        public string GetStringVal(string relPath, string key)
        {
            RegistryKey reg = null;
            if (relPath != "")
            {
                reg = this.regKey.OpenSubKey(relPath);
            }
            else
            {
                reg = regKey;
            }

            try
            {
                return reg.GetValue(key).ToString();
            }
            finally
            {
                if (reg != null && reg != regKey) reg.Close();
            }
        }
    }
    #endregion
}
