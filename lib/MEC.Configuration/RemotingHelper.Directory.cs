using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Cryptography;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Directory look-ups for directory harvesting and rule users: an e-mail address looked up in
	/// Active Directory (native) or an LDAP server, the base DNs a server offers, and a user's
	/// name from its object GUID.
	/// </summary>
	public partial class RemotingHelper
	{
		/// <summary>Looks an address up with the saved directory harvesting settings.</summary>
		public bool LookupEmail(string email, bool ldap)
		{
			DirectoryHarvestingObj settings = GetDirectoryHarvestingInfo();
			string password = DecryptMEPassword(MEEncryptKeys.LDAPLookups, settings.Password);
			return LdapLookupEmail(settings.Server, Convert.ToString(settings.Port), settings.IsAnonymouseBind, settings.IsSLL,
				settings.UserName, password, settings.BaseDN, email, ldap);
		}

		/// <summary>
		/// Looks an address up with the given settings (the page's test button). The password
		/// comes encrypted with EncryptMSECString, or as typed.
		/// </summary>
		public bool LookupEmail(string server, string port, bool anon, bool ssl, string uname, string pw, string bdn, string email, int version, bool ldap)
		{
			return LdapLookupEmail(server, port, anon, ssl, uname, PagePassword(pw), bdn, email, ldap);
		}

		private string PagePassword(string pw)
		{
			if (string.IsNullOrEmpty(pw))
				return pw;
			try
			{
				return DecryptMSECString(pw);
			}
			catch (FormatException)
			{
				return pw;
			}
			catch (CryptographicException)
			{
				return pw;
			}
		}

		private static bool LdapLookupEmail(string server, string port, bool anon, bool ssl, string user, string password, string baseDn, string email, bool ldap)
		{
			if (string.IsNullOrWhiteSpace(email))
				return false;
			string escaped = LdapEscape(email.Trim());
			string filter = string.Format("(|(mail={0})(proxyAddresses=smtp:{0}))", escaped);
			DirectoryEntry root = ldap
				? LdapEntry(server, port, anon, ssl, user, password, baseDn)
				: new DirectoryEntry("LDAP://" + DefaultNamingContext());
			using (root)
			using (DirectorySearcher searcher = new DirectorySearcher(root, filter, new[] { "distinguishedName" }))
			{
				searcher.SizeLimit = 1;
				SearchResult found = searcher.FindOne();
				Log.Info("LookupEmail {0} ({1}): {2}", email, ldap ? server : "native", found != null);
				return found != null;
			}
		}

		private static DirectoryEntry LdapEntry(string server, string port, bool anon, bool ssl, string user, string password, string baseDn)
		{
			string path = "LDAP://" + server + (string.IsNullOrEmpty(port) ? string.Empty : ":" + port)
				+ (string.IsNullOrEmpty(baseDn) ? string.Empty : "/" + baseDn);
			AuthenticationTypes auth = anon ? AuthenticationTypes.Anonymous : AuthenticationTypes.Secure;
			if (ssl)
				auth |= AuthenticationTypes.SecureSocketsLayer;
			return anon ? new DirectoryEntry(path, null, null, auth) : new DirectoryEntry(path, user, password, auth);
		}

		private static string DefaultNamingContext()
		{
			using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
			{
				return Convert.ToString(rootDse.Properties["defaultNamingContext"].Value);
			}
		}

		/// <summary>Base DNs of the saved directory harvesting server.</summary>
		public string[] RetrieveBaseDNs()
		{
			DirectoryHarvestingObj settings = GetDirectoryHarvestingInfo();
			return NamingContexts(settings.Server, Convert.ToString(settings.Port), settings.IsAnonymouseBind, settings.IsSLL,
				settings.UserName, DecryptMEPassword(MEEncryptKeys.LDAPLookups, settings.Password));
		}

		/// <summary>Base DNs (naming contexts) a server offers; the password comes encrypted with EncryptMSECString.</summary>
		public string[] RetrieveBaseDNs(string server, string port, bool anon, bool ssl, string user, string pw)
		{
			return NamingContexts(server, port, anon, ssl, user, PagePassword(pw));
		}

		private static string[] NamingContexts(string server, string port, bool anon, bool ssl, string user, string password)
		{
			if (string.IsNullOrWhiteSpace(server))
				return new string[0];
			List<string> contexts = new List<string>();
			using (DirectoryEntry rootDse = LdapEntry(server, port, anon, ssl, user, password, "RootDSE"))
			{
				foreach (object context in rootDse.Properties["namingContexts"])
					contexts.Add(Convert.ToString(context));
			}
			return contexts.ToArray();
		}

		/// <summary>The account (DOMAIN\name) of the directory object with the given GUID.</summary>
		public string ResolveUser(string objectguid)
		{
			Guid guid;
			if (!Guid.TryParse(objectguid, out guid))
				throw new UserNotFoundException("Not a user id: " + objectguid);
			using (DirectoryEntry entry = new DirectoryEntry("LDAP://<GUID=" + guid.ToString("D") + ">"))
			{
				string account;
				try
				{
					account = Convert.ToString(entry.Properties["sAMAccountName"].Value);
				}
				catch (DirectoryServicesCOMException ex)
				{
					throw new UserNotFoundException("User " + objectguid + " not found: " + ex.Message);
				}
				if (string.IsNullOrEmpty(account))
					throw new UserNotFoundException("User " + objectguid + " not found");
				return Environment.UserDomainName + "\\" + account;
			}
		}
	}
}
