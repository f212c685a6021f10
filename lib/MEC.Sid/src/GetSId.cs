using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace MEC.Sid
{
	/// <summary>
	/// User, group and e-mail look-ups by SID. When the machine is in an Active Directory domain the
	/// look-ups go to the domain (LDAP); a machine without a domain has only its own accounts: those the
	/// system maps (Windows accounts, well-known SIDs), else the Unix accounts of /etc/passwd and
	/// /etc/group, with the SIDs given to Unix users and groups (S-1-22-1-uid, S-1-22-2-gid).
	/// Names are "DOMAIN\user", "user@domain" or "user"; a look-up that finds nothing returns null.
	/// </summary>
	public static partial class GetSId
	{
		const string UnixUserSidPrefix = "S-1-22-1-";
		const string UnixGroupSidPrefix = "S-1-22-2-";

		public enum ADOperator { AND, OR }

		public enum ADFilters { AccountDisabled, Alias_ProxyAddress_Mail_DisplayName }

		public enum ObjectClassType { User_nonComputer_ADAM_Mailbox }

		public enum SelectProperties { Display_Name, Primary_SMTP_Email }

		/// <summary>Conditions joined by one operator, e.g. (&amp;(cond1)(cond2)).</summary>
		public class FilterLogic
		{
			readonly ADOperator op;
			readonly KeyValuePair<ADFilters, string>[] filters;

			public FilterLogic(ADOperator op, params KeyValuePair<ADFilters, string>[] filters)
			{
				this.op = op;
				this.filters = filters;
			}

			internal string ToLdap()
			{
				StringBuilder sb = new StringBuilder(op == ADOperator.AND ? "(&" : "(|");
				foreach (KeyValuePair<ADFilters, string> f in filters)
				{
					switch (f.Key)
					{
						case ADFilters.AccountDisabled:
							// "*": either state; "true"/"false": the ACCOUNTDISABLE bit of userAccountControl
							if (f.Value == "*")
								sb.Append("(userAccountControl=*)");
							else if (Convert.ToBoolean(f.Value))
								sb.Append("(userAccountControl:1.2.840.113556.1.4.803:=2)");
							else
								sb.Append("(!(userAccountControl:1.2.840.113556.1.4.803:=2))");
							break;
						case ADFilters.Alias_ProxyAddress_Mail_DisplayName:
							sb.AppendFormat("(|(mailNickname={0})(proxyAddresses=smtp:{0})(mail={0})(displayName={0}))", f.Value);
							break;
					}
				}
				return sb.Append(")").ToString();
			}

			/// <summary>Whether a mailbox outside a directory meets the conditions: the name condition's pattern ("*" any text,
			/// \XX an escaped character) matches its alias, address or display name; it has no account state to test.</summary>
			internal bool Matches(params string[] names)
			{
				IEnumerable<bool> met = filters.Select(f =>
				{
					if (f.Key != ADFilters.Alias_ProxyAddress_Mail_DisplayName)
						return true;
					Regex pattern = new Regex("^" + string.Join(".*", f.Value.Split('*').Select(p => Regex.Escape(Regex.Replace(p, @"\\([0-9a-fA-F]{2})",
						m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString())))) + "$", RegexOptions.IgnoreCase);
					return names.Any(n => pattern.IsMatch(n ?? ""));
				});
				return op == ADOperator.AND ? met.All(m => m) : met.Any(m => m);
			}
		}

		public class ObjectClassLogic
		{
			readonly ObjectClassType type;

			public ObjectClassLogic(ObjectClassType type)
			{
				this.type = type;
			}

			internal string ToLdap()
			{
				// users (also ADAM users) that are no computers and have a mailbox
				return "(&(|(&(objectCategory=person)(objectClass=user))(objectClass=user))(!(objectClass=computer))(|(msExchMailboxGuid=*)(mail=*)))";
			}
		}

		public class SelectPopertiesCollection
		{
			internal readonly SelectProperties[] Properties;

			public SelectPopertiesCollection(params SelectProperties[] properties)
			{
				Properties = properties;
			}
		}

		#region names and domains
		/// <summary>The machine's Active Directory domain (DNS name), else the machine name.</summary>
		public static string GetLocalDomain()
		{
			string domain = DomainName();
			return domain ?? Environment.MachineName;
		}

		/// <summary>The domain part of the account name of a SID.</summary>
		public static string GetDomain(string sid)
		{
			string name = GetDomainAndUserNameFromSid(sid);
			if (name == null)
				return null;
			int i = name.IndexOf('\\');
			return i < 0 ? "" : name.Substring(0, i);
		}

		/// <summary>"DOMAIN\user" of a SID, or null.</summary>
		public static string GetDomainAndUserNameFromSid(string sid)
		{
			if (string.IsNullOrEmpty(sid))
				return null;
			string name = TranslateSid(sid);
			if (name != null)
				return name;
			name = LocalNameFromSid(sid);
			if (name != null)
				return name;
			SearchResult r = FindInDomain("(objectSid=" + sid + ")", "sAMAccountName");
			if (r != null)
				return DomainNetbiosName() + "\\" + Property(r, "sAMAccountName");
			return null;
		}

		/// <summary>The account name of a SID looked up in the domain (usingAD) or on this machine.</summary>
		public static string GetNameFromSid(string sid, bool usingAD)
		{
			if (usingAD)
				return GetDomainAndUserNameFromSid(sid);
			if (string.IsNullOrEmpty(sid))
				return null;
			return TranslateSid(sid) ?? LocalNameFromSid(sid);
		}

		/// <summary>The display name of a SID (domain displayName, local full name), else its account name.</summary>
		public static string GetDisplayNameFromSid(string sid)
		{
			if (string.IsNullOrEmpty(sid))
				return null;
			SearchResult r = FindInDomain("(objectSid=" + sid + ")", "displayName", "sAMAccountName");
			if (r != null)
				return Property(r, "displayName") ?? Property(r, "sAMAccountName");
			UnixAccount acc = UnixAccounts().FirstOrDefault(a => a.Sid == sid);
			if (acc != null)
				return string.IsNullOrEmpty(acc.FullName) ? acc.Name : acc.FullName;
			return GetDomainAndUserNameFromSid(sid);
		}
		#endregion

		#region SIDs of accounts
		public static string GetSID(string account)
		{
			string sam;
			return GetSID(account, out sam);
		}

		/// <summary>The SID of an account; samAccountName is the name of the local (machine) account
		/// when the account is one, else empty.</summary>
		public static string GetSID(string account, out string samAccountName)
		{
			samAccountName = string.Empty;
			if (string.IsNullOrEmpty(account))
				return null;
			string domain, user;
			Split(account, out domain, out user);
			if (IsLocal(domain))
			{
				string sid = LocalSid(user);
				if (sid != null)
				{
					samAccountName = user;
					return sid;
				}
			}
			SearchResult r = FindAccount(account, "objectSid");
			if (r != null)
				return SidOf(r);
			return null;
		}

		/// <summary>The SID of the account that has the e-mail address, or null.</summary>
		public static string GetSIDFromEmail(string email)
		{
			if (string.IsNullOrEmpty(email))
				return null;
			string e = Escape(email);
			SearchResult r = FindInDomain("(|(mail=" + e + ")(proxyAddresses=smtp:" + e + "))", "objectSid");
			return r == null ? null : SidOf(r);
		}

		/// <summary>Whether the account is linked to a master account in another forest
		/// (msExchMasterAccountSid); linkedTo is that master account, else the account itself.</summary>
		public static bool IsLinkedChildAccount(string account, out string linkedTo)
		{
			linkedTo = account;
			SearchResult r = FindAccount(account, "msExchMasterAccountSid");
			if (r == null || r.Properties["msExchMasterAccountSid"].Count == 0)
				return false;
			string master = new SecurityIdentifier((byte[])r.Properties["msExchMasterAccountSid"][0], 0).Value;
			if (master == "S-1-5-10") // SELF: a normal mailbox
				return false;
			string name = GetDomainAndUserNameFromSid(master);
			if (string.IsNullOrEmpty(name))
				return false;
			linkedTo = name;
			return true;
		}
		#endregion

		#region e-mail addresses
		/// <summary>The SMTP addresses of an account (mail and smtp: proxy addresses); none without a domain.</summary>
		public static List<string> GetUserEmails(string account)
		{
			return Emails(FindAccount(account, "mail", "proxyAddresses"));
		}

		public static List<string> GetUserEmailsBySid(string sid)
		{
			if (string.IsNullOrEmpty(sid))
				return new List<string>();
			return Emails(FindInDomain("(objectSid=" + sid + ")", "mail", "proxyAddresses"));
		}
		#endregion

		#region mailboxes
		/// <summary>
		/// The primary SMTP addresses of the mailboxes (users with a mailbox database), at most maxResults
		/// (-1: all). A machine without a domain has no directory of mailboxes: there they are the mailbox
		/// folders (named by address) of the Exchange stand-in's store, app setting EWSStoreFolder.
		/// </summary>
		public static List<string> GetAllNonTrustedMailboxes(int maxResults, string searchRoot)
		{
			List<string> mailboxes = new List<string>();
			string domain = DomainName();
			if (domain == null)
			{
				string store = System.Configuration.ConfigurationManager.AppSettings["EWSStoreFolder"] ?? "EWSStore";
				if (Directory.Exists(store))
					mailboxes.AddRange(Directory.GetDirectories(store).Select(Path.GetFileName).Where(n => n.Contains("@")).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
			}
			else
			{
				using (DirectoryEntry root = new DirectoryEntry(string.IsNullOrEmpty(searchRoot) ? "LDAP://" + domain : searchRoot))
				using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectCategory=person)(objectClass=user)(homeMDB=*)(mail=*))", new[] { "mail" }))
				using (SearchResultCollection results = searcher.FindAll())
					foreach (SearchResult r in results)
						mailboxes.Add(Property(r, "mail"));
			}
			return maxResults < 0 ? mailboxes : mailboxes.Take(maxResults).ToList();
		}
		#endregion

		#region groups
		/// <summary>The user's SID followed by the SIDs of the given groups that the user belongs to
		/// (token groups, nested ones included); null when the domain cannot be asked.</summary>
		public static string[] GetGroupSid(string account, List<string> groupSids)
		{
			try
			{
				SearchResult r = FindAccount(account, "objectSid");
				if (r == null)
					return null;
				List<string> sids = new List<string> { SidOf(r) };
				using (DirectoryEntry user = r.GetDirectoryEntry())
				{
					user.RefreshCache(new[] { "tokenGroups" });
					foreach (byte[] g in user.Properties["tokenGroups"])
					{
						string sid = new SecurityIdentifier(g, 0).Value;
						if (groupSids == null || groupSids.Contains(sid))
							sids.Add(sid);
					}
				}
				return sids.ToArray();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("GetGroupSid: " + ex.Message, "MEC.Sid");
				return null;
			}
		}

		/// <summary>The given groups that have the user as a (nested) member.</summary>
		public static List<string> GetListOfMembersInGroups(List<string> groupSids, string account)
		{
			List<string> result = new List<string>();
			if (groupSids == null || groupSids.Count == 0)
				return result;
			string domain, user;
			Split(account, out domain, out user);
			if (DomainName() == null)
			{
				string[] local = GetGroupSidWithoutActiveDirectory(account);
				result.AddRange(groupSids.Where(g => local.Contains(g)));
				return result;
			}
			SearchResult u = FindAccount(account, "objectSid");
			if (u == null)
				return result;
			string userSid = SidOf(u);
			foreach (string groupSid in groupSids)
			{
				SearchResult g = FindInDomain("(objectSid=" + groupSid + ")", "distinguishedName");
				if (g == null)
					continue;
				string dn = Escape(Property(g, "distinguishedName"));
				if (FindInDomain("(&(objectSid=" + userSid + ")(memberOf:1.2.840.113556.1.4.1941:=" + dn + "))", "objectSid") != null)
					result.Add(groupSid);
			}
			return result;
		}

		/// <summary>The user's SID and the SIDs of its groups on this machine.</summary>
		public static string[] GetGroupSidWithoutActiveDirectory(string account)
		{
			List<string> sids = new List<string>();
			string domain, user;
			Split(account, out domain, out user);
			string sid = LocalSid(user);
			if (sid == null)
				return sids.ToArray();
			sids.Add(sid);
			// Windows machine accounts: the groups of the WinNT provider
			try
			{
				using (DirectoryEntry entry = new DirectoryEntry("WinNT://" + Environment.MachineName + "/" + user + ",user"))
				{
					foreach (object g in (System.Collections.IEnumerable)entry.Invoke("Groups"))
						using (DirectoryEntry group = new DirectoryEntry(g))
							sids.Add(new SecurityIdentifier((byte[])group.Properties["objectSid"].Value, 0).Value);
				}
				return sids.ToArray();
			}
			catch (Exception)
			{
			}
			// Unix accounts: the primary group and the groups that list the user
			UnixAccount acc = UnixAccounts().FirstOrDefault(a => !a.IsGroup && string.Equals(a.Name, user, StringComparison.OrdinalIgnoreCase));
			if (acc != null)
			{
				foreach (UnixAccount g in UnixAccounts().Where(a => a.IsGroup && (a.Id == acc.GroupId || a.Members.Contains(acc.Name))))
					if (!sids.Contains(g.Sid))
						sids.Add(g.Sid);
			}
			return sids.ToArray();
		}
		#endregion

		#region directory search
		/// <summary>Mailbox users that match the filter, with the selected properties; without a domain the mailboxes that
		/// GetAllNonTrustedMailboxes finds (the EWS store's), each named by the machine's account of its alias where there is one.</summary>
		public static List<ADItem> GetADItems(FilterLogic filter, ObjectClassLogic objectClass, SelectPopertiesCollection properties, int maxResults, string searchRoot)
		{
			List<ADItem> items = new List<ADItem>();
			string domain = DomainName();
			if (domain == null)
			{
				List<UnixAccount> accounts = UnixAccounts();
				foreach (string mail in GetAllNonTrustedMailboxes(-1, searchRoot))
				{
					string alias = mail.Substring(0, mail.IndexOf('@'));
					UnixAccount account = accounts.FirstOrDefault(a => !a.IsGroup && string.Equals(a.Name, alias, StringComparison.OrdinalIgnoreCase));
					string name = account != null && account.FullName != "" ? account.FullName : alias;
					if (filter.Matches(alias, mail, name))
						items.Add(new ADItem { DisplayName = name, PrimarySmtpEmail = mail });
				}
				return maxResults > 0 ? items.Take(maxResults).ToList() : items;
			}
			string[] ldapProps = properties.Properties.Select(p => p == SelectProperties.Display_Name ? "displayName" : "mail").ToArray();
			using (DirectoryEntry root = new DirectoryEntry(string.IsNullOrEmpty(searchRoot) ? "LDAP://" + domain : searchRoot))
			using (DirectorySearcher searcher = new DirectorySearcher(root, "(&" + objectClass.ToLdap() + filter.ToLdap() + ")", ldapProps))
			{
				if (maxResults > 0)
					searcher.SizeLimit = maxResults;
				using (SearchResultCollection results = searcher.FindAll())
				{
					foreach (SearchResult r in results)
						items.Add(new ADItem { DisplayName = Property(r, "displayName"), PrimarySmtpEmail = Property(r, "mail") });
				}
			}
			return items;
		}
		#endregion

		#region helpers
		/// <summary>The DNS name of the machine's domain, or null on a machine without one.</summary>
		static string DomainName()
		{
			try
			{
				return Domain.GetComputerDomain().Name;
			}
			catch (Exception)
			{
				return null;
			}
		}

		static string DomainNetbiosName()
		{
			string dns = DomainName() ?? "";
			int i = dns.IndexOf('.');
			return (i < 0 ? dns : dns.Substring(0, i)).ToUpperInvariant();
		}

		static void Split(string account, out string domain, out string user)
		{
			domain = "";
			user = account ?? "";
			int i = user.IndexOf('\\');
			if (i >= 0)
			{
				domain = user.Substring(0, i);
				user = user.Substring(i + 1);
				return;
			}
			i = user.LastIndexOf('@');
			if (i >= 0)
			{
				domain = user.Substring(i + 1);
				user = user.Substring(0, i);
			}
		}

		static bool IsLocal(string domain)
		{
			return domain == "" || domain == "." ||
				string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
				string.Equals(domain, "BUILTIN", StringComparison.OrdinalIgnoreCase) ||
				(DomainName() == null && string.Equals(domain, GetLocalDomain(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>SID of a machine account: the system's mapping, else the Unix account.</summary>
		static string LocalSid(string user)
		{
			try
			{
				return ((SecurityIdentifier)new NTAccount(Environment.MachineName, user).Translate(typeof(SecurityIdentifier))).Value;
			}
			catch (Exception)
			{
			}
			try
			{
				return ((SecurityIdentifier)new NTAccount(user).Translate(typeof(SecurityIdentifier))).Value;
			}
			catch (Exception)
			{
			}
			UnixAccount acc = UnixAccounts().FirstOrDefault(a => !a.IsGroup && string.Equals(a.Name, user, StringComparison.OrdinalIgnoreCase))
				?? UnixAccounts().FirstOrDefault(a => a.IsGroup && string.Equals(a.Name, user, StringComparison.OrdinalIgnoreCase));
			return acc == null ? null : acc.Sid;
		}

		static string TranslateSid(string sid)
		{
			try
			{
				return ((NTAccount)new SecurityIdentifier(sid).Translate(typeof(NTAccount))).Value;
			}
			catch (Exception)
			{
				return null;
			}
		}

		static string LocalNameFromSid(string sid)
		{
			UnixAccount acc = UnixAccounts().FirstOrDefault(a => a.Sid == sid);
			return acc == null ? null : Environment.MachineName + "\\" + acc.Name;
		}

		/// <summary>An account of the domain by sAMAccountName or user principal name; null without a domain.</summary>
		static SearchResult FindAccount(string account, params string[] props)
		{
			if (string.IsNullOrEmpty(account) || DomainName() == null)
				return null;
			string domain, user;
			Split(account, out domain, out user);
			string filter = account.Contains("@")
				? "(|(userPrincipalName=" + Escape(account) + ")(sAMAccountName=" + Escape(user) + "))"
				: "(sAMAccountName=" + Escape(user) + ")";
			return FindInDomain(filter, props);
		}

		static SearchResult FindInDomain(string filter, params string[] props)
		{
			string domain = DomainName();
			if (domain == null)
				return null;
			try
			{
				using (DirectoryEntry root = new DirectoryEntry("LDAP://" + domain))
				using (DirectorySearcher searcher = new DirectorySearcher(root, filter, props))
					return searcher.FindOne();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Directory search " + filter + ": " + ex.Message, "MEC.Sid");
				return null;
			}
		}

		static string Property(SearchResult r, string name)
		{
			return r.Properties[name].Count > 0 ? Convert.ToString(r.Properties[name][0]) : null;
		}

		static string SidOf(SearchResult r)
		{
			return new SecurityIdentifier((byte[])r.Properties["objectSid"][0], 0).Value;
		}

		static List<string> Emails(SearchResult r)
		{
			List<string> emails = new List<string>();
			if (r == null)
				return emails;
			string mail = Property(r, "mail");
			if (!string.IsNullOrEmpty(mail))
				emails.Add(mail);
			foreach (object p in r.Properties["proxyAddresses"])
			{
				string s = Convert.ToString(p);
				if (s.StartsWith("smtp:", StringComparison.OrdinalIgnoreCase) && !emails.Contains(s.Substring(5), StringComparer.OrdinalIgnoreCase))
					emails.Add(s.Substring(5));
			}
			return emails;
		}

		/// <summary>LDAP filter value escaping (RFC 4515), keeping '*' for wildcards.</summary>
		static string Escape(string value)
		{
			return value.Replace("\\", "\\5c").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}

		/// <summary>Accounts of this machine (Unix users and groups) whose name holds the text: SID, name, whether a group.</summary>
		public static List<Tuple<string, string, bool>> FindLocalAccounts(string text)
		{
			return UnixAccounts().Where(a => a.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
				.Select(a => Tuple.Create(a.Sid, a.Name, a.IsGroup)).ToList();
		}

		class UnixAccount
		{
			public string Name, FullName, Sid;
			public int Id, GroupId;
			public bool IsGroup;
			public string[] Members = new string[0];
		}

		/// <summary>Users of /etc/passwd and groups of /etc/group (none where the files are absent).</summary>
		static List<UnixAccount> UnixAccounts()
		{
			List<UnixAccount> list = new List<UnixAccount>();
			foreach (string line in ReadLines("/etc/passwd"))
			{
				string[] f = line.Split(':');
				int uid, gid;
				if (f.Length >= 5 && int.TryParse(f[2], out uid) && int.TryParse(f[3], out gid))
					list.Add(new UnixAccount { Name = f[0], Id = uid, GroupId = gid, FullName = f[4].Split(',')[0], Sid = UnixUserSidPrefix + uid });
			}
			foreach (string line in ReadLines("/etc/group"))
			{
				string[] f = line.Split(':');
				int gid;
				if (f.Length >= 4 && int.TryParse(f[2], out gid))
					list.Add(new UnixAccount { Name = f[0], Id = gid, GroupId = gid, IsGroup = true, Sid = UnixGroupSidPrefix + gid,
						Members = f[3].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) });
			}
			return list;
		}

		static string[] ReadLines(string file)
		{
			try
			{
				return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
			}
			catch (IOException)
			{
				return new string[0];
			}
		}
		#endregion
	}
}
