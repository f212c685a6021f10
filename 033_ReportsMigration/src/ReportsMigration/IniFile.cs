/*
 * Reads and writes integer and string settings in one section of an ini file through the Windows
 * private-profile functions. The Section property picks the section for every later call and
 * starts as "Settings".
 */
using System.Text;
using System.Runtime.InteropServices;
using static LANDETRO.Common.PrivateProfile;


/*
 * A class to wrap around the ini file being use to store setting/
 * configuration information for the application
 */ 
namespace ReportsMigration
{
  class IniFile
  {
    [DllImport("Kernel32.dll")]
    private static extern bool WritePrivateProfileString(string section, string key, string val,
      string filename);
    [DllImport("Kernel32.dll")]
    private static extern int GetPrivateProfileInt(string section, string key, int dflt, string filename);

    private string iniFileName;
    /// <summary>
    /// Every read and write goes to this section until Section is set to another name.
    /// </summary>
    private string currentSection = "Settings";

    public IniFile(string fn)
    {
      iniFileName = fn;
    }

    public string Section
    {
      set { currentSection = value; }
      get { return currentSection; }
    }

    public int GetIntVal(string key, int dflt)
    {
      return GetPrivateProfileInt(currentSection, key, dflt, iniFileName);
    }

    /// <summary>
    /// Reads into a 256-character buffer, so longer values come back truncated; the string reader
    /// is the statically imported PrivateProfile one.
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
    /// Stores the integer as its decimal text, which GetIntVal can read back.
    /// </summary>
    public void SetVal(string key, int val)
    {
      WritePrivateProfileString(currentSection, key, val.ToString(), iniFileName);
    }
  }
}
