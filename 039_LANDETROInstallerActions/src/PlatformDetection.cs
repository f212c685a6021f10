using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Net.NetworkInformation;
using System.Security.Principal;
using Microsoft.Win32;
using LANDETRO.Installer.Actions.Core;

namespace LANDETRO.Installer.Actions
{
	/// <summary>
	/// This class provides WiX3 managed custom actions to assist with prerequisites and ensure the correct installation files are fetched during the installtion.
	/// </summary>
	public static class PlatformDetection
	{
		[CustomAction("ComputeExchange2025Managed")]
		public static ActionResult ComputeExchange2025Managed(Session session)
		{
			try
			{
				var major = (session["EXCHANGE_MAJOR_VER"] ?? string.Empty).Trim();
                var minor = (session["EXCHANGE_MINOR_VER"] ?? string.Empty).Trim();

                //remove any strange characters that might be at the beginning of the retrieved value... just in case
				if (major.StartsWith("#"))
					major = major.Substring(1);
                if (minor.StartsWith("#"))
                    minor = minor.Substring(1);

				session.Log("[ComputeExchange2025Managed] EXCHANGE_MAJOR_VER={0}, EXCHANGE_MINOR_VER={1}", major, minor);

				//check Major and minor versions
				if (major != "15" || minor != "2")
				{
					session.Log("[ComputeExchange2025Managed] Not Exchange v15.2; skipping");
					return ActionResult.Success;
				}

				// Prefer MSI component properties (published properties from RegistrySearch components)
                var componentCandidates = new[]
				{
					"EXCHANGE_HUBTRANSPORT_VER",
					"EXCHANGE_MAILBOX_VER", 
					"EXCHANGE_EDGEROLE_VER"
				};

				foreach (var prop in componentCandidates)
				{
					var val = (session[prop] ?? string.Empty).Trim();
					
					//check build version to confirm its exchange 2025
					if (IsExchangeSeVersion(val))
					{
						session["EXCHANGE2025"] = "1";
						session.Log("[ComputeExchange2025Managed] Detected SE via property {0}={1}", prop, val);
						return ActionResult.Success;
					}
				}

				// Fallback to registry ConfiguredVersion; avoids AllUsers/elevation issues with RegistrySearch
				using (var hkcr = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
				{
					var roleKeys = new[]
					{
						@"SOFTWARE\Microsoft\ExchangeServer\v15\HubTransportRole",
						@"SOFTWARE\Microsoft\ExchangeServer\v15\MailboxRole",
						@"SOFTWARE\Microsoft\ExchangeServer\v15\EdgeTransportRole",
					};

					foreach (var roleKey in roleKeys)
					{
						using (var rk = hkcr.OpenSubKey(roleKey, writable: false))
						{
							var cfg = rk?.GetValue("ConfiguredVersion") as string;
							if (IsExchangeSeVersion(cfg))
							{
								session["EXCHANGE2025"] = "1";
								session.Log("[ComputeExchange2025Managed] Detected SE via registry {0} ConfiguredVersion={1}", roleKey, cfg);
								return ActionResult.Success;
							}
						}
					}

					session.Log("[ComputeExchange2025Managed] Exchange SE not detected; leaving EXCHANGE2025=0");
					return ActionResult.Success;
				}
			}
			catch (Exception ex)
			{
				session.Log("[ComputeExchange2025Managed] Exception: {0}", ex);
				return ActionResult.Success;
			}

		}

		/// <summary>
		/// Determines if an Exchange version string corresponds to Exchange Server 2025+ (15.2.2562+).
		/// Accepts typical ConfiguredVersion strings (e.g., "15.2.2562.020" or with suffix tokens like "(Build ...)").
		/// </summary>
		private static bool IsExchangeSeVersion(string version)
		{
			if (string.IsNullOrWhiteSpace(version))
				return false;

			// Take the leading numeric version token
			var firstToken = version.Split(' ')[0];
			var parts = firstToken.Split('.');

			int major = parts.Length > 0 && int.TryParse(parts[0], out var m) ? m : 0;
			int minor = parts.Length > 1 && int.TryParse(parts[1], out var n) ? n : 0;
			int build = parts.Length > 2 && int.TryParse(parts[2], out var b) ? b : 0;
			int rev = parts.Length > 3 && int.TryParse(parts[3], out var r) ? r : 0;

			if (major != 15 || minor != 2)
				return false;

			return build > 2562 || (build == 2562 && rev >= 0);
		}

		/// <summary>
		/// Checks for active directory by checking whether the current computer is a member of a domain
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction( "CheckAD" )]
		public static ActionResult CheckForActiveDirectory( Session session )
		{
			if ( Userlookup.IsJoinedToDomain() )
			{
				session.Log( "CheckForActiveDirectory: Machine is JOINED to domain ..." );
				session[ "ADEXISTS" ] = "1";
				session[ "AD" ] = "1";
			}
			else
			{
				session.Log( "CheckForActiveDirectory: Machine is NOT joined to domain ..." );
				session[ "ADEXISTS" ] = "0";
				session[ "AD" ] = "0";
				session[ "USERMODE" ] = "2";

			}
			return ActionResult.Success;
		}

		[CustomAction( "GetAdminEmailAddress" )]
		public static ActionResult GetAdminEmailAddress( Session session )
		{
			string adminUser = "administrator";
			try
			{
				// Fetch the SID for the local administrator as it is always well-known
				SecurityIdentifier sid = Userlookup.GetAdministratorUser();
				adminUser = sid.Name;
			}
			catch
			{
			}

			var properties = IPGlobalProperties.GetIPGlobalProperties();
			if ( Userlookup.IsJoinedToDomain() )
			{
				session[ "ADMINEMAIL" ] = string.Format( "{0}@{1}", adminUser, properties.DomainName );
			}
			else
			{
				session[ "ADMINEMAIL" ] = string.Format( "{0}@{1}", adminUser, properties.HostName );
			}
			return ActionResult.Success;
		}

		/// <summary>
		/// Detects VSAPI and sets appropriate property
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction( "DetectThirdPartyVSApi" )]
		public static ActionResult DetectThirdPartyVSApi( Session session )
		{
			var log = SetupLogger.CreateForSession( session, "Detect3rdPartyVSAPI" );
			var hkcr = RegistryKey.OpenBaseKey( RegistryHive.LocalMachine, RegistryView.Registry64 );

			//Exchange 2010/2013 VSAPI - value is pathname of VSAPI vendor DLL. This module will add/replace the AntiSpamHook.dll which is our vendor DLL.
			var isVSAPIModuleRequired = false;
			try
			{
				using ( var regkey = hkcr.OpenSubKey( @"SYSTEM\CurrentControlSet\Services\MSExchangeIS\VirusScan" ) )
				if ( regkey != null )
				{
					var virusScannerName = (string)regkey.GetValue( "Library" );
					if ( string.IsNullOrWhiteSpace( virusScannerName ) )
					{
						//Library path will be empty if a VSAPI provider is not installed, e.g. in Exchange 2013.
						log.Info( "Library path not found; no VSAPI installed" );
						isVSAPIModuleRequired = false;
					}
					else
					{
						var providerDescription = (string)regkey.GetValue( "" ) ?? string.Empty;
						var actualVendorDLLName = System.IO.Path.GetFileNameWithoutExtension( virusScannerName ) ?? string.Empty;

						if ( providerDescription.Contains( "LANDETRO AV scanner" ) && actualVendorDLLName.Contains( "vespa" ) ||
							// Upgrading scenario: it's us coming in from a MES installation, or there was ZENVIVIO there, but the admin wasn't using it
							"1".Equals( session[ "VIPREISORWASINSTALLED" ] ) )
						{
							log.Info( "VSAPI detected; ignored module" );
							isVSAPIModuleRequired = false;
						}
						else
						{
							isVSAPIModuleRequired = true;
						}
					}
				}
			}
			catch ( Exception ex )
			{
				log.Error( "Exception while getting VSAPI state [{0}]", ex );
			}
			finally
			{
				hkcr.Dispose();
			}

			session["THIRDPARTY_VSAPI"] = isVSAPIModuleRequired ? "1" : "0";
			return ActionResult.Success;
		}
	}
}
