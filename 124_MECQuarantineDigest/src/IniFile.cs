/*
 * Reads values of one section of an INI file (registrykey.ini).
 */
using System.Text;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.QuarantineDigest
{
	class IniFile
	{
		readonly string iniFileName;

		public string Section { get; set; } = "Settings";

		public IniFile(string fn)
		{
			iniFileName = fn;
		}

		public string GetStrVal(string key, string dflt)
		{
			StringBuilder buf = new StringBuilder(256);
			GetPrivateProfileString(Section, key, dflt, buf, buf.Capacity, iniFileName);
			return buf.ToString();
		}
	}
}
