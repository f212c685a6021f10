/*
 * Reads settings from an INI file through the Win32 private profile functions, which are imported
 * statically. IniFile keeps a current section that every read and write uses. LANDETRORegistry
 * uses IniFile once, in its constructor, to read the registry path stored under the "usekey" key.
 * It then opens that path under HKLM in the 32-bit registry view and keeps the key for later value
 * reads.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections;
using System.Text;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.QAS
{
    class IniFile  //利用windows的dll函数封装ini文件操作的类
    {
        private String iniFileName;  //Ini文件名称
        private string currentSection = "Settings";   //默认的Section
        private Hashtable settings = new Hashtable();

        /// <summary>
        /// Changing this redirects all later Get and Set calls on this instance to the new section.
        /// </summary>
        public string Section
        {
            get { return currentSection; }
            set { currentSection = value; }
        }

        public IniFile(String fn)
        {
            iniFileName = fn;
        }

        public int GetIntVal(string key, int dflt)
        {
            return GetPrivateProfileInt(currentSection, key, dflt, iniFileName);
        }

        /// <summary>
        /// The buffer holds 256 characters, so longer values come back truncated. The default is
        /// returned when the key is absent.
        /// </summary>
        public string GetStrVal(string key, string dflt)
        {
            StringBuilder sb = new StringBuilder(256);
            GetPrivateProfileString(currentSection, key, dflt, sb, sb.Capacity, iniFileName);
            return sb.ToString();
        }

        public void SetVal(string key, string val)
        {
            WritePrivateProfileString(currentSection, key, val, iniFileName);
        }

        /// <summary>
        /// Stores the number as decimal text, which GetIntVal can parse back.
        /// </summary>
        public void SetVal(string key, int val)
        {
            WritePrivateProfileString(currentSection, key, val.ToString(), iniFileName);
        }

    }

    class LANDETRORegistry
    {   //只实现读取功能，不能修改，修改时注意x64
        private RegistryKey regKey;

        public LANDETRORegistry(string reginifile)
        {
            IniFile inifile = new IniFile(reginifile);
            inifile.Section = "registrykey";
            // On 64-bit Windows the Registry32 view maps to the WOW6432Node branch, so 32-bit and
            // 64-bit processes read the same keys.
            regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(inifile.GetStrVal("usekey", ""));
        }

        /// <summary>
        /// An empty relPath reads from the base key itself. Otherwise a read-only subkey is opened.
        /// The stored value must be a DWORD for the int cast to succeed.
        /// </summary>
        public int GetIntVal(string relPath, string key)
        {
            RegistryKey curKey = null;
            if (relPath != "")
            {
                curKey = regKey.OpenSubKey(relPath);
            }
            else
            {
                curKey = regKey;
            }

            try
            {
                return (int)curKey.GetValue(key);
            }
            finally
            {
                // Only a subkey opened here is closed. The shared base key stays open for later
                // calls.
                if (curKey != null && curKey != regKey) curKey.Close();
            }
        }

        public string GetStringVal(string relPath, string key)
        {
            RegistryKey curKey = null;
            if (relPath != "")
            {
                curKey = regKey.OpenSubKey(relPath);
            }
            else
            {
                curKey = regKey;
            }

            try
            {
                // ToString turns any stored value type into text. For example, a DWORD of 5
                // becomes "5".
                return curKey.GetValue(key).ToString();
            }
            finally
            {
                if (curKey != null && curKey != regKey) curKey.Close();
            }
        }
    }
}
