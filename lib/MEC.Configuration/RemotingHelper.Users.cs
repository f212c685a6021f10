using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Web interface access: the users and groups with their roles (Usermanagement.xml in the
	/// settings folder, as the installer writes it), directory look-ups of users and groups, and
	/// checking a user's credentials.
	/// </summary>
	public partial class RemotingHelper
	{
		private const string UserManagementFile = "Usermanagement.xml";

		private static readonly object _aclLock = new object();
		private static DateTime _aclLastSeenUtc = DateTime.MinValue;

		private static string UserManagementPath
		{
			get { return Path.Combine(ConfigDir, UserManagementFile); }
		}

		/// <summary>The saved access list; a new one (directory mode) when none was saved.</summary>
		public UserManagement GetUserManagementObject()
		{
			lock (_aclLock)
			{
				string path = UserManagementPath;
				if (!File.Exists(path))
					return new UserManagement();
				using (FileStream fs = File.OpenRead(path))
				{
					return (UserManagement)new XmlSerializer(typeof(UserManagement)).Deserialize(fs);
				}
			}
		}

		public void SaveUserManagementObject(UserManagement u, bool synchronizeIfRequired = false)
		{
			if (u == null)
				throw new ArgumentNullException("u");
			lock (_aclLock)
			{
				string path = UserManagementPath;
				string tmp = path + ".tmp";
				using (FileStream fs = File.Create(tmp))
				{
					new XmlSerializer(typeof(UserManagement)).Serialize(fs, u);
				}
				if (File.Exists(path))
					File.Delete(path);
				File.Move(tmp, path);
			}
			Log.Info("SaveUserManagementObject: {0} entries saved", u.UserList == null ? 0 : u.UserList.Count);
		}

		/// <summary>True when the access list file changed since the previous call.</summary>
		public bool AclXmlUpdated()
		{
			lock (_aclLock)
			{
				string path = UserManagementPath;
				if (!File.Exists(path))
					return false;
				DateTime written = File.GetLastWriteTimeUtc(path);
				if (written == _aclLastSeenUtc)
					return false;
				_aclLastSeenUtc = written;
				return true;
			}
		}

		/// <summary>
		/// Users and groups whose name, display name or account name contains the text, from the
		/// directory (LDAP, default naming context) when the access list uses it, else from the
		/// machine's accounts (WinNT provider).
		/// </summary>
		public List<SidInfo> SearchByName(string name)
		{
			List<SidInfo> found = new List<SidInfo>();
			if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
				return found;
			string text = name.Trim();
			try
			{
				if (GetUserManagementObject().UsingActiveDirectory)
					SearchDirectory(text, found);
				else
					SearchMachine(text, found);
			}
			catch (Exception ex)
			{
				Log.Error("SearchByName({0}): {1}", name, ex.Message);
			}
			return found;
		}

		private static void SearchDirectory(string text, List<SidInfo> found)
		{
			string pattern = "*" + LdapEscape(text) + "*";
			string namingContext;
			using (DirectoryEntry rootDse = new DirectoryEntry("LDAP://RootDSE"))
				namingContext = Convert.ToString(rootDse.Properties["defaultNamingContext"].Value);
			using (DirectoryEntry root = new DirectoryEntry("LDAP://" + namingContext))
			using (DirectorySearcher searcher = new DirectorySearcher(root))
			{
				searcher.Filter = string.Format("(&(|(objectCategory=person)(objectCategory=group))(|(cn={0})(displayName={0})(sAMAccountName={0})))", pattern);
				foreach (string property in new[] { "objectSid", "displayName", "cn", "sAMAccountName", "userPrincipalName", "mail", "objectClass" })
					searcher.PropertiesToLoad.Add(property);
				using (SearchResultCollection results = searcher.FindAll())
				{
					foreach (SearchResult result in results)
					{
						byte[] sid = FirstValue(result, "objectSid") as byte[];
						if (sid == null)
							continue;
						SidInfo info = new SidInfo();
						info.Sid = new SecurityIdentifier(sid, 0).Value;
						info.DisplayName = Convert.ToString(FirstValue(result, "displayName") ?? FirstValue(result, "cn"));
						info.IsGroup = result.Properties["objectClass"].Cast<object>().Any(c => "group".Equals(Convert.ToString(c), StringComparison.OrdinalIgnoreCase));
						info.Username = Convert.ToString(FirstValue(result, "userPrincipalName") ?? FirstValue(result, "sAMAccountName"));
						info.Email = Convert.ToString(FirstValue(result, "mail"));
						info.Alias = Convert.ToString(FirstValue(result, "sAMAccountName"));
						found.Add(info);
					}
				}
			}
		}

		private static void SearchMachine(string text, List<SidInfo> found)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix) // no WinNT directory provider: the Unix accounts
			{
				foreach (Tuple<string, string, bool> account in MEC.Sid.GetSId.FindLocalAccounts(text))
					found.Add(new SidInfo { Sid = account.Item1, DisplayName = account.Item2, IsGroup = account.Item3,
						Username = Environment.MachineName + "\\" + account.Item2, Alias = account.Item2 });
				return;
			}
			using (DirectoryEntry machine = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer"))
			{
				foreach (DirectoryEntry child in machine.Children)
				{
					using (child)
					{
						bool isGroup = child.SchemaClassName == "Group";
						if ((!isGroup && child.SchemaClassName != "User") || child.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
							continue;
						byte[] sid = child.Properties["objectSid"].Value as byte[];
						if (sid == null)
							continue;
						SidInfo info = new SidInfo();
						info.Sid = new SecurityIdentifier(sid, 0).Value;
						info.DisplayName = child.Name;
						info.IsGroup = isGroup;
						info.Username = Environment.MachineName + "\\" + child.Name;
						info.Alias = child.Name;
						found.Add(info);
					}
				}
			}
		}

		private static object FirstValue(SearchResult result, string property)
		{
			ResultPropertyValueCollection values = result.Properties[property];
			return values != null && values.Count > 0 ? values[0] : null;
		}

		/// <summary>Escapes the characters an LDAP filter gives a meaning to (RFC 4515).</summary>
		private static string LdapEscape(string value)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in value)
			{
				if (c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0')
					sb.AppendFormat("\\{0:x2}", (int)c);
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>Checks the credentials by binding to the domain given, else to the machine's accounts.</summary>
		public bool IsAuthenticate(string userName, string password, string domain)
		{
			if (string.IsNullOrEmpty(userName) || password == null)
				return false;
			// Unix has no WinNT provider: there the machine's accounts are those of the shadow password file
			if (string.IsNullOrEmpty(domain) && Environment.OSVersion.Platform == PlatformID.Unix)
				return IsUnixPassword(userName, password);
			string path = string.IsNullOrEmpty(domain) ? "WinNT://" + Environment.MachineName + ",computer" : "LDAP://" + domain;
			string account = string.IsNullOrEmpty(domain) || userName.Contains("\\") || userName.Contains("@") ? userName : domain + "\\" + userName;
			try
			{
				using (DirectoryEntry entry = new DirectoryEntry(path, account, password, AuthenticationTypes.Secure))
				{
					return entry.NativeObject != null;
				}
			}
			catch (Exception ex)
			{
				Log.Error("IsAuthenticate({0}): {1}", userName, ex.Message);
				return false;
			}
		}

		private static readonly object _cryptLock = new object();

		/// <summary>The machine's shadow password file (app setting ShadowFile), else /etc/shadow.</summary>
		private static string ShadowFile
		{
			get { return ConfigurationManager.AppSettings["ShadowFile"] ?? "/etc/shadow"; }
		}

		// crypt(3) hashes the password with the method and salt of the stored hash; its result is a static buffer
		[DllImport("libcrypt.so.1", EntryPoint = "crypt")]
		private static extern IntPtr Crypt(string key, string setting);

		/// <summary>
		/// True when the password hashes to the hash the shadow password file holds for the machine
		/// account (user or MACHINE\user); locked ("!", "*") and empty hashes never match.
		/// </summary>
		private static bool IsUnixPassword(string userName, string password)
		{
			string prefix = Environment.MachineName + "\\";
			string name = userName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? userName.Substring(prefix.Length) : userName;
			try
			{
				foreach (string line in File.ReadLines(ShadowFile))
				{
					string[] f = line.Split(':');
					if (f.Length < 2 || !string.Equals(f[0], name, StringComparison.OrdinalIgnoreCase))
						continue;
					string hash = f[1];
					if (hash.Length == 0 || hash[0] == '!' || hash[0] == '*')
						return false;
					lock (_cryptLock)
						return Marshal.PtrToStringAnsi(Crypt(password, hash)) == hash;
				}
			}
			catch (Exception ex)
			{
				Log.Error("IsAuthenticate({0}): {1}", userName, ex.Message);
			}
			return false;
		}
	}
}
