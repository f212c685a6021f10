namespace SelraNix.ML.AST.WdPFolders.Core
{
	using System;
	using System.Collections;

	public abstract class PFTSettingsBase
	{
		// Public folder server URL
		public string host;
		
		// Credentials for access to the server
		public string username;
		
		public string password;

		/// <summary>
		/// Trainer domain name
		/// </summary>
		public string domain;
		
		// Determines if PF Training is enabled or not
		public bool enabled;
		
		// Specifies the time in millisecond for the thread to wait before
		// Training of Public Folders
		public int timeout;
		
		// Specifies which Folder to use for Training
		// -1 for default folders, otherwise an index into the folder names
		public int select_pf;
		
		// Local domains to strip
		public ArrayList localdomains;


		public PFTSettingsBase()
		{}


		public PFTSettingsBase( string host, string user, string pass, string domain )
		{
			this.host        = host;
			this.username    = user;
			this.password    = pass;
			this.domain      = domain;
			this.localdomains = new ArrayList();
			this.select_pf   = -1;
			this.timeout     = 1000;
			this.enabled     = false;
		}


		public override bool Equals( object obj )
		{
			if( obj == null )
			{
				return false;
			}
			else if( obj is PFTSettingsBase )
			{
				PFTSettingsBase pftSettings = (PFTSettingsBase) obj;
				if ( 
					pftSettings.domain		!= domain ||
					pftSettings.username	!= username ||
					pftSettings.password	!= password ||
					pftSettings.host		!= host ||
					pftSettings.enabled		!= enabled ||
					pftSettings.timeout		!= timeout ||
					pftSettings.select_pf	!= select_pf ||
					pftSettings.localdomains.Count != localdomains.Count )
				{
					return false;
				}

				for( int i = 0; i < pftSettings.localdomains.Count; i++ )
				{
					string localdomain = (string) pftSettings.localdomains[i];
					if( !localdomains.Contains( localdomain ) )
						return false;
				}

				return true;
			}
				
			return false;
		}

	}
}
