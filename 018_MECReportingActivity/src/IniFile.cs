/*
 * Reads and writes key values in one section of an INI file through the private-profile functions;
 * the section defaults to "Settings" and can be changed before each call.
 */
using System.Runtime.InteropServices;
using System.Text;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.ReportingActivity
{
    class IniFile
    {
        readonly string iniFileName;

        private string _section = "Settings";
        public string Section
        {
            get { return this._section; }
            set { this._section = value; }
        }

        public IniFile(string fn)
        {
            this.iniFileName = fn;
        }

        public int GetIntVal(string key, int dflt)
        {
            return GetPrivateProfileInt(this.Section, key, dflt, this.iniFileName);
        }

        public string GetStrVal(string key, string dflt)
        {
            // The value is read into a buffer of 256 characters, and that capacity is the limit
            // passed to the read.
            StringBuilder buf = new StringBuilder(256);
            GetPrivateProfileString(this.Section, key, dflt, buf, buf.Capacity, this.iniFileName);
            return buf.ToString();
        }

        public void SetVal(string key, string val)
        {
            WritePrivateProfileString(this.Section, key, val, this.iniFileName);
        }

        public void SetVal(string key, int val)
        {
            // Integers are written as their ToString text, which is what GetIntVal reads back.
            WritePrivateProfileString(this.Section, key, val.ToString(), this.iniFileName);
        }
    } // class IniFile
}
