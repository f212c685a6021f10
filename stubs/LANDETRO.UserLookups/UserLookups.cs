// Stand-in for the user lookups COM library (LANDETROUserDB: a user locator over Active Directory,
// LDAP or Exchange, chosen by its connection string). No directory here: it finds the machine's
// accounts (/etc/passwd), as the back end does without a domain. A user's cn and sAMAccountName are
// the account name, displayName the full name of the account, mail and proxyAddresses
// <name>@<domain>, where the domain is the connection string's "domain=" value or the machine name,
// and distinguishedName CN=<name>,CN=Users,DC=<domain parts>.
using System;
using System.Collections.Generic;
using System.IO;

namespace LANDETRO.UserLookups
{
	public enum SearchTypeEnum
	{
		NT_LOGON_NAME,
		USER_PRINCIPAL_NAME,
		Exchange,
		st_DN,
		st_DN_smtp,
		mailbox,
		searchCN,
		stUSER,
		Email,
		CUSTOM_SEARCH
	}

	public interface IGFIDB
	{
		void Open(int flags, string connectionString);
		void Close();
	}

	public interface IGFIUser
	{
		void Open();
		object GetProp(string name);
	}

	public interface IGFIUserLocator
	{
		/// <summary>The user that the value names in the way the search type says; null when none.</summary>
		IGFIUser FindUser(SearchTypeEnum searchType, string value);
	}

	public class LANDETROUserDBClass : IGFIDB, IGFIUserLocator
	{
		string domain;

		public void Open(int flags, string connectionString)
		{
			domain = Environment.MachineName.ToLowerInvariant();
			foreach (string part in (connectionString ?? "").Split(';'))
			{
				string[] kv = part.Split(new[] { '=' }, 2);
				if (kv.Length == 2 && kv[0].Trim().Equals("domain", StringComparison.OrdinalIgnoreCase) && kv[1].Trim().Length > 0)
					domain = kv[1].Trim();
			}
		}

		public void Close()
		{
			domain = null;
		}

		public IGFIUser FindUser(SearchTypeEnum searchType, string value)
		{
			if (domain == null)
				throw new InvalidOperationException("The user database is not open");
			if (string.IsNullOrEmpty(value))
				return null;
			string name = value.Trim();
			switch (searchType)
			{
				case SearchTypeEnum.NT_LOGON_NAME:
				case SearchTypeEnum.stUSER:
					name = name.Substring(name.LastIndexOf('\\') + 1);
					break;
				case SearchTypeEnum.CUSTOM_SEARCH: // an LDAP filter (attribute=value): machine accounts carry no directory attributes
					return null;
				case SearchTypeEnum.st_DN:
				case SearchTypeEnum.searchCN:
					if (name.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
						name = name.Substring(3).Split(',')[0];
					break;
				default: // by e-mail address: only addresses of this domain
					int at = name.LastIndexOf('@');
					if (at >= 0 && !name.Substring(at + 1).Equals(domain, StringComparison.OrdinalIgnoreCase))
						return null;
					if (at >= 0)
						name = name.Substring(0, at);
					if (name.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase))
						name = name.Substring(5);
					break;
			}
			foreach (string line in File.Exists("/etc/passwd") ? File.ReadAllLines("/etc/passwd") : new string[0])
			{
				string[] f = line.Split(':');
				if (f.Length >= 5 && f[0].Equals(name, StringComparison.OrdinalIgnoreCase))
					return new LANDETROUser(f[0], f[4].Split(',')[0], domain);
			}
			return null;
		}
	}

	public class LANDETROUser : IGFIUser
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		internal LANDETROUser(string name, string fullName, string domain)
		{
			string mail = name + "@" + domain;
			props["cn"] = name;
			props["sAMAccountName"] = name;
			props["displayName"] = fullName.Length > 0 ? fullName : name;
			props["mail"] = mail;
			props["proxyAddresses"] = new object[] { "SMTP:" + mail };
			props["distinguishedName"] = "CN=" + name + ",CN=Users,DC=" + domain.Replace(".", ",DC=");
		}

		public void Open()
		{
		}

		public object GetProp(string name)
		{
			object v;
			if (!props.TryGetValue(name, out v))
				throw new ArgumentException("No such property: " + name, "name");
			return v;
		}
	}
}
