using System.Text;
using LANDETRO.Common;

namespace MEC.Reporting.Generator
{
    /// <summary>Reads a value of an INI file (registrykey.ini) through the managed private-profile reader.</summary>
    internal class IniFile
    {
        readonly string path;

        public IniFile(string path)
        {
            this.path = path;
        }

        public string Read(string section, string key)
        {
            StringBuilder value = new StringBuilder(255);
            PrivateProfile.GetPrivateProfileString(section, key, "", value, 255, path);
            return value.ToString();
        }
    }
}
