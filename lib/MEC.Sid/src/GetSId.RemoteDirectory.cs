using System;
using System.DirectoryServices;

namespace MEC.Sid
{
	/// <summary>
	/// Connection tests of a remote directory the installer is given (a remote Active Directory or a
	/// LANDETRO Directory): bind to it over LDAP with the given account and look for users.
	/// </summary>
	public static partial class GetSId
	{
		/// <summary>The AD settings the installer describes (local AD, or a remote directory).</summary>
		public class ADSettings : MEC.Configuration.Base.ADSettings
		{
		}

		/// <summary>
		/// Binds to the remote directory and looks for users; true when it answers with some.
		/// isLandetroDirectory tells whether its entries carry the LANDETRO Directory's attribute.
		/// </summary>
		public static bool IsRemoteADTestSuccessful(string server, string userName, string password, int port, bool useSsl, ref bool isLandetroDirectory)
		{
			using (DirectoryEntry root = OpenRemote(server, userName, password, port, useSsl))
			using (var searcher = new DirectorySearcher(root, "(&(objectClass=user)(objectCategory=person))"))
			{
				searcher.SizeLimit = 1;
				SearchResultCollection users = searcher.FindAll();
				isLandetroDirectory = HasLandetroEntries(root);
				return users != null && users.Count > 0;
			}
		}

		/// <summary>Binds to the directory and sets isLandetroDirectory when it is a LANDETRO Directory; true when the bind worked.</summary>
		public static bool IsLandetroDirectoryTestSuccessful(string server, string userName, string password, int port, bool useSsl, ref bool isLandetroDirectory)
		{
			using (DirectoryEntry root = OpenRemote(server, userName, password, port, useSsl))
			{
				isLandetroDirectory = HasLandetroEntries(root);
				return true;
			}
		}

		static DirectoryEntry OpenRemote(string server, string userName, string password, int port, bool useSsl)
		{
			var root = new DirectoryEntry("LDAP://" + server + ":" + port, userName, password,
				useSsl ? AuthenticationTypes.Secure | AuthenticationTypes.SecureSocketsLayer : AuthenticationTypes.Secure);
			// binds now: a wrong server or account throws here
			object native = root.NativeObject;
			return root;
		}

		static bool HasLandetroEntries(DirectoryEntry root)
		{
			using (var searcher = new DirectorySearcher(root, "(landetroDisplayName=*)"))
			{
				searcher.SizeLimit = 1;
				try
				{
					return searcher.FindOne() != null;
				}
				catch (DirectoryServicesCOMException)
				{
					// the attribute is not in this directory's schema
					return false;
				}
			}
		}
	}
}
