/*
 * Wraps the kernel32 private-profile functions for one ini file, whose path is set in the
 * constructor or through FilePath. Read returns a key's value and Write stores a lowercased value.
 * GetSectionNames lists every section by decoding the null-separated buffer that the API fills.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MEC.Outlook.Core
{
    class IniFile
    {
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
        string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);

        [DllImport("KERNEL32.DLL")]
        static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int size, string filePath);

        private string filePath; // the complete path to the INI file

        // the MAX_ENTRY output parameter prevents errors if the actual chars 
        // in the Sections[] exceed 32767. 
        private const int MAX_ENTRY = 32768;

        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }

        // *************************************
        // * read/write methods for the INI file
        // *************************************
        public void Write(string section, string key, string value)
        {
            // Values are stored lowercased, so "Key1" is read back as "key1". A null value throws
            // in ToLower before the API is called.
            WritePrivateProfileString(section, key, value.ToLower(), this.filePath);
        }

        public string Read(string section, string key)
        {
            // The buffer and size allow 254 characters plus the terminator, and the API truncates
            // longer values. A missing file, section or key yields the empty default string.
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(section, key, "", temp, 255, this.filePath);
            return temp.ToString();
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        // GetSectionNames works a little differently: it returns all the section names in the INI file.
        // NOTE: Since GetPrivateProfileSectionNames separates each section out with \0, a StringBuilder is
        // not appropriate for an output parameter because it would show all the null characters as blanks.
        // Therefore, a byte[] is required in this case (which doesn't handle null chars as blanks). 
        public string[] GetSectionNames()
        {
            try
            {
                byte[] sections = new byte[MAX_ENTRY];
                GetPrivateProfileSectionNames(sections, MAX_ENTRY, this.filePath);
                // The API fills the buffer as "a\0b\0\0" followed by zero padding, and trimming
                // then splitting gives ["a","b"]. With no sections the result is one empty string.
                // Bytes are decoded as ASCII, so non-ASCII names do not come back intact.
                string[] tmp = Encoding.ASCII.GetString(sections).Trim('\0').Split('\0');
                return tmp;
            }
            catch { }
            // Any exception is swallowed, and null is returned instead.
            return null;
        }

        
    }
}
