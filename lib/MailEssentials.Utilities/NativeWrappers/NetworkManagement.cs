using System;
using System.DirectoryServices.ActiveDirectory;

namespace MailEssentials.Utilities.NativeWrappers
{
	public static class NetworkManagement
	{
		/// <summary>
		/// The machine's domain when it is joined to one; else its workgroup (the machine's own
		/// account domain). Always answers, so it returns true.
		/// </summary>
		public static bool GetLocalDomainOrWorkgroup(out bool isDomain, out string domainOrWorkgroup)
		{
			try
			{
				domainOrWorkgroup = Domain.GetComputerDomain().Name;
				isDomain = true;
			}
			catch (Exception)
			{
				domainOrWorkgroup = System.Environment.UserDomainName;
				isDomain = false;
			}
			return true;
		}

		/// <summary>Whether the machine is joined to a domain.</summary>
		public static bool IsJoinedToDomain()
		{
			bool isDomain;
			string domainOrWorkgroup;
			GetLocalDomainOrWorkgroup(out isDomain, out domainOrWorkgroup);
			return isDomain;
		}
	}
}
