using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.RegCountRemoting
{
	/// <summary>
	/// IniFile wraps reading and writing to standard Windows INI files
	/// </summary>
	internal class IniFile {

		// Trusted code - uses P/Invoke

		private string iniFileName;

		// .INI file Dll API function declarations
		[DllImport("Kernel32.dll")]
		private static extern bool WritePrivateProfileString(string section,string key, string val, string filename);

		[DllImport("Kernel32.dll")]
		private static extern int GetPrivateProfileInt(string section,string key, int dflt, string filename); 


		/// <summary>
		/// The Section to operate on. Default is [Settings]
		/// </summary>
		public string Section
		{
			get { return currentSection; } 
			set { currentSection = value; }
		}

		// Hash table for settings, if used
		private Hashtable settings = new Hashtable();

		// Default ini section is [Settings]
		private string currentSection = "Settings";

		/// <summary>
		/// Create an IniFile object, passing the filename of an INI file
		/// </summary>
		/// <param name="fn">The filename of the INI file to use</param>
		public IniFile(string fn) 
		{ 
			iniFileName = fn;
		}
		
		/// <summary>
		/// Get an integer value from the .INI file
		/// </summary>
		/// <param name="key">The key in the file to retrieve</param>
		/// <param name="dflt">The default value to return if key not found</param>
		/// <returns>The integer value of key, or dflt on error</returns>
		public int GetIntVal(string key,int dflt) 
		{ 
			return GetPrivateProfileInt(currentSection,key,dflt,iniFileName); 
		}

		/// <summary>
		/// Get a string value from the .INI file
		/// </summary>
		/// <param name="key">The key in the file to retrieve</param>
		/// <param name="dflt">The default value to return if key not found</param>
		/// <returns>The string value of key, or dflt on error</returns>
		public string GetStrVal(string key,string dflt) 
		{
			StringBuilder temp = new StringBuilder(256);
			GetPrivateProfileString(currentSection,key,dflt,temp,temp.Capacity,iniFileName);
			return temp.ToString(); 
		}

		/// <summary>
		/// Assign a string value to the key in section
		/// </summary>
		/// <param name="key">The key to write to</param>
		/// <param name="val">The string value to write</param>
		public void SetVal(string key,string val) 
		{ 
			WritePrivateProfileString(currentSection,key,val,iniFileName); 
		}
		
		/// <summary>
		/// Assign a string value to the key in section
		/// </summary>
		/// <param name="key">The key to write to</param>
		/// <param name="val">The integer value to write</param>
		public void SetVal(string key,int val) 
		{ 
			WritePrivateProfileString(currentSection,key,val.ToString(),iniFileName); 
		}
	}
}
