using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using static LANDETRO.Common.PrivateProfile;

namespace MailEssentials.StringsProvider
{
	#region Class IniFile
    /// <summary>
    /// Manage ini files.
    /// </summary>
    class IniFile
    {
        string iniFileName;
        private string currentSection = "Settings";
        #region Win32 Externals

        // The three functions we use from the Win32 api for ini file manipulation
        // There are many more we could use, check out the win32 sdk.
        [DllImport("Kernel32.dll")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filename);
        [DllImport("Kernel32.dll")]
        private static extern int GetPrivateProfileInt(string section, string key, int dflt, string filename);

        #endregion

        /// <summary>
        /// The ini file section.
        /// </summary>
        public string Section
        {
            set { currentSection = value; }
            get
            {
                return currentSection;
            }
        }

        /// <summary>
        /// Construct from a filename.
        /// </summary>
        /// <param name="fn">Filename</param>
        public IniFile(string fn)
        {
            iniFileName = fn;
        }

        /// <summary>
        /// Get a double wrd from the ini file.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="dflt">The default value.</param>
        /// <returns>Returns the DWORD as an int</returns>
        public int GetIntVal(string key, int dflt)
        {
            return GetPrivateProfileInt(currentSection, key, dflt, iniFileName);
        }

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

        public void SetVal(string key, int val)
        {
            WritePrivateProfileString(currentSection, key, val.ToString(), iniFileName);
        }
    }
    #endregion
}
