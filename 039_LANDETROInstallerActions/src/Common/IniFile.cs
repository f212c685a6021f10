using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// Class to read and write INI files
    /// </summary>
    public class IniFile
    {
        private const int MAX_ENTRY = 32768;

        /// <summary>
        /// Create a new instance of the INIFile class.
        /// </summary>
        /// <param name="filePath">Path of the INI file.</param>
        public IniFile(string filePath)
        {
            this.FilePath = filePath;
        }

        /// <summary>
        /// Write a value to the specific section and key.
        /// </summary>
        /// <param name="section">Section the key belongs to.</param>
        /// <param name="key">The key to set the value to.</param>
        /// <param name="value">Value to write to the key.</param>
        public void Write(string section, string key, string value)
        {
            IniFile.WritePrivateProfileString(section, key, value.ToLower(), this.FilePath);
        }

        /// <summary>
        /// Read a value from the specific section using its key.
        /// </summary>
        /// <param name="section">Section the key belongs to.</param>
        /// <param name="key">The key to read from.</param>
        /// <returns>Value of the key.</returns>
        public string Read(string section, string key)
        {
            var returned = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", returned, 255, FilePath);
            return returned.ToString();
        }

        /// <summary>
        /// Location of the INI file.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Relative path to the Agent registry setting file.
        /// </summary>
        public static readonly string REGKEY_INIFILE = "registrykey.ini";

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
                                                string section,
                                                string key,
                                                string def,
                                                StringBuilder retVal,
                                                int size,
                                                string filePath);
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileSectionNames(
                                                Byte[] lpszReturnBuffer,
                                                int size,
                                                string filePath);

        /// <summary>
        /// Read all section names in the INI file
        /// </summary>
        /// <returns></returns>
        public string[] GetSectionNames()
        { 
            string[] result;

            try
            {
                var returnBuffer = new Byte[MAX_ENTRY];
                GetPrivateProfileSectionNames(returnBuffer, MAX_ENTRY, FilePath);
                result = Encoding.ASCII.GetString(returnBuffer).Trim('\0').Split('\0');
            }
            catch
            {
                result = null;
            }
            
            return result;
        }
    }
}
