/*
 * Reads and writes key values in one INI file through the PrivateProfile helpers, always within
 * the section held in Section, which starts as Settings. Set Section before a call to target
 * another section. The file name is fixed at construction.
 */
using System.Runtime.InteropServices;
using System.Collections;
using static LANDETRO.Common.PrivateProfile;

namespace MEC.ConfigurationServices
{
	class IniFile  
	
	{
		private string iniFileName;
		
		private Hashtable settings= new Hashtable();
		
		private string currentSection="Settings";
		
		
		public string Section
		{
			get{return currentSection;}
			set{currentSection=value;}
		}
		
		public IniFile (string fn)

		{

			iniFileName  = fn;

		}
		
		public int GetIntVal (string key, int dflt)

		{

			return GetPrivateProfileInt ( currentSection, key, dflt, iniFileName );

		}
		
		public string GetStrVal  (string key, string dflt)

		{
			// The buffer's capacity is passed alongside it as the size limit for the returned
			// text.
			System.Text.StringBuilder buf = new System.Text.StringBuilder( 256 );

			GetPrivateProfileString  ( currentSection, key, dflt, buf, buf.Capacity, iniFileName );

			return buf.ToString();
		}
		
		public void  SetVal (string key, string val)

		{

			WritePrivateProfileString ( currentSection, key, val, iniFileName );			

		}
			public void  SetVal (string key, int val)

		{

			// Integers are stored as their ToString text.
			WritePrivateProfileString ( currentSection, key, val.ToString(), iniFileName );			

		}
	}
}
