// Stands in for kernel32's GetPrivateProfileString, which IniFile calls through P/Invoke and which
// does not exist off Windows. It really reads the INI file: the value of key in [section], or the
// default when the file, the section or the key is missing; the text is cut to fit the buffer.
using System;
using System.IO;
using System.Text;

namespace MEC.ConfigurationShortcut
{
    partial class IniFile
    {
        private static int GetPrivateProfileString(string section, string key, string dflt, StringBuilder buf, int nBufLen, string filename)
        {
            string value = dflt;
            if (File.Exists(filename))
            {
                string current = null;
                foreach (string raw in File.ReadAllLines(filename))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        current = line.Substring(1, line.Length - 2).Trim();
                    else if (line.Contains("=") && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = line.Substring(line.IndexOf('=') + 1).Trim();
                        break;
                    }
                }
            }
            if (value.Length > nBufLen - 1)
                value = value.Substring(0, nBufLen - 1);
            buf.Length = 0;
            buf.Append(value);
            return value.Length;
        }
    }
}
