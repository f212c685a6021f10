using System.Data.OleDb;
namespace SelraNix.ML.AST.WdPFolders.Core
{
	using System;
	using System.Configuration;
	using System.IO;

	/// <summary>
	/// This class provides public methods to perform various operations on Public Folders
	/// needed to train antispam2 using contents of public folders.
	/// </summary>
	public class PublicFolderTrainingUtilities
	{
		/// <summary>
		/// Get custom Folder names defined in configuration file
		/// </summary>
		/// <returns>array of custom folder names</returns>
		public static string[] GetFolderNames()
		{
			string [] foldernames = null;

			String customfolders = ConfigurationManager.AppSettings[ "WebDAVCustomFol" ];

			if( customfolders != null )
			{
				customfolders = customfolders.Trim( new char[] { ';' } );
				foldernames = customfolders.Split( new char[] { ';' } );

				// These characters are Ilegal to appear in custom folder name
				// { '/', '\\', ':', '?', '%', '|', '<', '>', '"', '*' }
				char[] illegal = new char[] { '/', '\\', ':', '?', '%', '|', '<', '>', '"', '*' };

				for( int count = 0; count < foldernames.Length; count++ )
				{
					string foldername = foldernames[ count ];

					if( foldername.Trim() == string.Empty )
						throw new Exception( "Empty Folder Name" );

					if( foldername.IndexOfAny( illegal ) > -1 )
						throw new Exception( "Illegal Character in Folder Name" );
				}
			}

			return foldernames;
		}


		/// <summary>
		/// Initializes public folder training with the dbpath, productpath, and controllistsdbpath
		/// </summary>
		/// <param name="dbpath">Path where the antispam/config.mdb file resides</param>
		/// <param name="controlListsDBPath">Path to controllist's databases</param>
		/// <returns>always returns true</returns>
		public static bool InitializePublicFolders( ref string dbpath, ref string temppath, ref string controlListsDBPath )
		{
			// For public folders, the database is not initialized
			// so we call the three members manually
			dbpath = ConfigurationManager.AppSettings[ "AntispamConfigDbPath" ];
			string productpath = ConfigurationManager.AppSettings[ "ProductPath" ];
			string suitepath = ConfigurationManager.AppSettings[ "SuitePath" ];

            if (String.IsNullOrEmpty(dbpath))
            {
                dbpath = Path.Combine(suitepath, @"Antispam\config.mdb");
            }
			temppath = Path.Combine( productpath, "temp" );
			controlListsDBPath = Path.Combine( suitepath, @"Antispam\data" );

			return true;
		}
	}
}
