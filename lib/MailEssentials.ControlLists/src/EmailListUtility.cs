using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using MailEssentials.ControlLists.GBL;
using MailEssentials.ControlLists.GWL;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ControlLists;

namespace MailEssentials.ControlLists
{
	/// <summary>
	/// Adds entries to and removes them from the global whitelist or blocklist of the product's
	/// Data folder, as the list pages and the dashboard do, and records each change for the other
	/// nodes. An entry is an address or a domain, either may hold * wildcards
	/// ("*@*.example.com", "*@example.com", ".example.com"); its type is the header it is checked
	/// against.
	/// </summary>
	public class EmailListUtility
	{
		// local part @ domain, or a domain alone (with an optional leading dot); labels may be *
		private static readonly Regex EntryPattern = new Regex(
			@"^(?:[A-Za-z0-9!#$%&'*+/=?^_`{|}~.-]+@)?\.?(?:\*|[A-Za-z0-9_-]+|\*?[A-Za-z0-9_-]+\*?)(?:\.(?:\*|[A-Za-z0-9_-]+))*$",
			RegexOptions.CultureInvariant);

		/// <summary>
		/// The type of the list pages' drop-down values: the number the lists store for the header
		/// an entry is checked against (0 MIME recipient, 1 MIME sender, 2 SMTP recipient, 3 SMTP
		/// sender, 4 recipient, 5 sender).
		/// </summary>
		public static EmailType ParseEmailType(string value)
		{
			switch (value)
			{
				case "Check MIME recipient only": return (EmailType)0;
				case "Check MIME sender only": return (EmailType)1;
				case "Check SMTP recipient only": return (EmailType)2;
				case "Check SMTP sender only": return (EmailType)3;
				case "Check recipient": return (EmailType)4;
				case "Check sender": return (EmailType)5;
				default: throw new ArgumentException("Unknown e-mail type: " + value);
			}
		}

		public void AddEmailOrDomainToList(string emailOrDomain, string description, EmailType type, bool isWhitelist)
		{
			string entry = (emailOrDomain ?? string.Empty).Trim();
			if (entry.Length == 0 || entry.Length > 255 || !EntryPattern.IsMatch(entry))
			{
				throw new EmailOrDomainInvalidException(string.Format("Invalid e-mail address or domain: {0}", emailOrDomain));
			}

			string dataDir = CHelper.GetDefaultDataFolder();
			if (isWhitelist)
			{
				GlobalWhitelist row = new GlobalWhitelist(entry, type, description);
				using (CGWL_DBHandler db = new CGWL_DBHandler())
				{
					if (!db.Init(dataDir) || !db.AddOrUpdate(row))
						throw new EmailListUtilityException("The whitelist could not be saved", EmailListUtilityException.EmailListUtilityExceptionCode.UnknownError);
				}
				CMultiNodeHandler.AddEntry(row, Module.GlobalWhiteList, MultiNodeAction.Add);
			}
			else
			{
				GlobalBlacklist row = new GlobalBlacklist(entry, type, description);
				using (CGBL_DBHandler db = new CGBL_DBHandler())
				{
					if (!db.Init(dataDir) || !db.AddOrUpdate(row))
						throw new EmailListUtilityException("The blocklist could not be saved", EmailListUtilityException.EmailListUtilityExceptionCode.UnknownError);
				}
				CMultiNodeHandler.AddEntry(row, Module.GlobalBlacklist, MultiNodeAction.Add);
			}
		}

		public void RemoveEmailOrDomainFromList(List<WhitelistBlocklistDomainObj> entries, bool isWhitelist)
		{
			string dataDir = CHelper.GetDefaultDataFolder();
			if (isWhitelist)
			{
				List<GlobalWhitelist> rows = entries.ConvertAll(e => new GlobalWhitelist(e.Email, e.EmailType, e.Description));
				using (CGWL_DBHandler db = new CGWL_DBHandler())
				{
					if (!db.Init(dataDir) || !db.Delete(rows))
						throw new EmailListUtilityException("The whitelist could not be saved", EmailListUtilityException.EmailListUtilityExceptionCode.UnknownError);
				}
				foreach (GlobalWhitelist row in rows)
					CMultiNodeHandler.AddEntry(row, Module.GlobalWhiteList, MultiNodeAction.Delete);
			}
			else
			{
				List<GlobalBlacklist> rows = entries.ConvertAll(e => new GlobalBlacklist(e.Email, e.EmailType, e.Description));
				using (CGBL_DBHandler db = new CGBL_DBHandler())
				{
					if (!db.Init(dataDir) || !db.Delete(rows))
						throw new EmailListUtilityException("The blocklist could not be saved", EmailListUtilityException.EmailListUtilityExceptionCode.UnknownError);
				}
				foreach (GlobalBlacklist row in rows)
					CMultiNodeHandler.AddEntry(row, Module.GlobalBlacklist, MultiNodeAction.Delete);
			}
		}
	}
}
