using System.Runtime.InteropServices;
using System.Text;

namespace MEC.ReportingActivity
{
    class IniFile
    {
        [DllImport("Kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filename);

        [DllImport("Kernel32.dll")]
        private static extern int GetPrivateProfileInt(string section, string key, int dflt, string filename);

        [DllImport("Kernel32.dll")]
        private static extern int GetPrivateProfileString(string section, string key, string dflt, StringBuilder buf, int nBufLen, string filename);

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
            WritePrivateProfileString(this.Section, key, val.ToString(), this.iniFileName);
        }
    } // class IniFile
}
