// Stand-in for the EWS managed API (Microsoft.Exchange.WebServices): no Exchange here. What it
// really does: the mailbox store is a folder (app setting EWSStoreFolder, else "EWSStore" in the
// current folder) holding one folder per mailbox, named by its SMTP address, and "PublicFolders";
// below it, folders are directories and items are .eml files. The service works as the
// impersonated user's folder. Folder and item ids are paths relative to the store. SyncFolderItems
// hands out the items not yet in the sync state (the names already handed out); an item is bound
// by parsing its file with MimeKit, and one that cannot be read fails with ErrorCorruptData.
// Updates rewrite the file, a hard delete removes it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("calsania.EWS")]

namespace Microsoft.Exchange.WebServices.Data
{
	public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013 }
	public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }
	public enum WellKnownFolderName { MsgFolderRoot, PublicFoldersRoot }
	public enum FolderTraversal { Shallow, Deep }
	public enum SyncFolderItemsScope { NormalItems, AssociatedItems }
	public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }
	public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }
	public enum MapiPropertyType { String, SystemTime, Integer, Boolean, Binary }
	public enum ServiceError
	{
		NoError, ErrorAccessDenied, ErrorImpersonateUserDenied, ErrorImpersonationDenied, ErrorImpersonationFailed,
		ErrorInvalidSyncStateData, ErrorItemNotFound, ErrorFolderNotFound, ErrorNonExistentMailbox, ErrorCorruptData, ErrorServerBusy
	}

	public class ServiceResponseException : Exception
	{
		public ServiceResponseException(ServiceError code, string message) : base(message) { ErrorCode = code; }
		public ServiceError ErrorCode { get; private set; }
	}

	public class ServerBusyException : ServiceResponseException
	{
		public ServerBusyException(string message) : base(ServiceError.ErrorServerBusy, message) { }
	}

	public class ImpersonatedUserId
	{
		public ImpersonatedUserId(ConnectingIdType idType, string id) { IdType = idType; Id = id; }
		public ConnectingIdType IdType { get; set; }
		public string Id { get; set; }
		public override string ToString() { return Id; }
	}

	public class ExchangeService
	{
		public ExchangeService(ExchangeVersion version) { RequestedServerVersion = version; }
		public ExchangeVersion RequestedServerVersion { get; private set; }
		public ICredentials Credentials { get; set; }
		public bool TraceEnabled { get; set; }
		public Uri Url { get; set; }
		public IWebProxy WebProxy { get; set; }
		public ImpersonatedUserId ImpersonatedUserId { get; set; }

		/// <summary>The store folder answers for every address.</summary>
		public void AutodiscoverUrl(string emailAddress)
		{
			Url = new Uri(Path.GetFullPath(StoreRoot));
		}

		internal static string StoreRoot
		{
			get { return ConfigurationManager.AppSettings["EWSStoreFolder"] ?? "EWSStore"; }
		}

		internal string PathOf(string id)
		{
			return Path.Combine(StoreRoot, id.Replace('/', Path.DirectorySeparatorChar));
		}

		/// <summary>The id of a well-known folder of the impersonated mailbox, checked to exist.</summary>
		internal FolderId WellKnown(WellKnownFolderName name)
		{
			string id = name == WellKnownFolderName.PublicFoldersRoot ? "PublicFolders" : (ImpersonatedUserId == null ? "" : ImpersonatedUserId.Id);
			if (id.Length == 0 || !Directory.Exists(PathOf(id)))
				throw new ServiceResponseException(ServiceError.ErrorNonExistentMailbox, "The SMTP address has no mailbox associated with it: " + id);
			return new FolderId(id);
		}

		public FindFoldersResults FindFolders(WellKnownFolderName parent, FolderView view)
		{
			return FindFolders(WellKnown(parent), view);
		}

		public FindFoldersResults FindFolders(FolderId parent, FolderView view)
		{
			string dir = PathOf(parent.UniqueId);
			if (!Directory.Exists(dir))
				throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The folder does not exist: " + parent.UniqueId);
			SearchOption depth = view.Traversal == FolderTraversal.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			FindFoldersResults results = new FindFoldersResults();
			foreach (string sub in Directory.GetDirectories(dir, "*", depth).OrderBy(d => d, StringComparer.Ordinal).Take(view.PageSize))
				results.Add(Folder.Bind(this, new FolderId(parent.UniqueId + "/" + sub.Substring(dir.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))));
			return results;
		}

		/// <summary>The items of the folder not named in the sync state, up to maxChanges.</summary>
		public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds,
			int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState)
		{
			string dir = PathOf(syncFolderId.UniqueId);
			if (!Directory.Exists(dir))
				throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The folder does not exist: " + syncFolderId.UniqueId);
			HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
			if (!string.IsNullOrEmpty(syncState))
			{
				try
				{
					foreach (string n in Encoding.UTF8.GetString(Convert.FromBase64String(syncState)).Split('\n'))
						if (n.Length > 0)
							seen.Add(n);
				}
				catch (FormatException)
				{
					throw new ServiceResponseException(ServiceError.ErrorInvalidSyncStateData, "The sync state is not valid");
				}
			}
			List<string> fresh = Directory.GetFiles(dir, "*.eml").Select(Path.GetFileName).Where(n => !seen.Contains(n)).OrderBy(n => n, StringComparer.Ordinal).ToList();
			ChangeCollection<ItemChange> changes = new ChangeCollection<ItemChange>();
			foreach (string n in fresh.Take(maxChangesReturned))
			{
				ItemId id = new ItemId(syncFolderId.UniqueId + "/" + n);
				changes.Add(new ItemChange(id, Item.Headers(this, id)));
				seen.Add(n);
			}
			changes.MoreChangesAvailable = fresh.Count > maxChangesReturned;
			changes.SyncState = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("\n", seen.OrderBy(n => n, StringComparer.Ordinal))));
			return changes;
		}
	}

	public class FolderId
	{
		public FolderId(string uniqueId) { UniqueId = uniqueId; }
		public string UniqueId { get; private set; }
	}

	public class ItemId
	{
		public ItemId(string uniqueId) { UniqueId = uniqueId; }
		public string UniqueId { get; private set; }
	}

	public class FolderView
	{
		public FolderView(int pageSize) { PageSize = pageSize; }
		public int PageSize { get; private set; }
		public FolderTraversal Traversal { get; set; }
	}

	public class FindFoldersResults : List<Folder> { }

	public class ChangeCollection<T> : List<T>
	{
		public string SyncState { get; internal set; }
		public bool MoreChangesAvailable { get; internal set; }
	}

	public class ItemChange
	{
		internal ItemChange(ItemId id, Item item) { ItemId = id; Item = item; }
		public ItemId ItemId { get; private set; }
		public Item Item { get; private set; }
	}

	public class Folder
	{
		readonly ExchangeService service;

		Folder(ExchangeService service, FolderId id)
		{
			this.service = service;
			Id = id;
			int slash = id.UniqueId.LastIndexOf('/');
			DisplayName = slash < 0 ? "" : id.UniqueId.Substring(slash + 1);
			ParentFolderId = slash < 0 ? null : new FolderId(id.UniqueId.Substring(0, slash));
		}

		public FolderId Id { get; private set; }
		public string DisplayName { get; private set; }
		public FolderId ParentFolderId { get; private set; }

		public static Folder Bind(ExchangeService service, WellKnownFolderName name)
		{
			return new Folder(service, service.WellKnown(name));
		}

		public static Folder Bind(ExchangeService service, FolderId id)
		{
			if (!Directory.Exists(service.PathOf(id.UniqueId)))
				throw new ServiceResponseException(ServiceError.ErrorFolderNotFound, "The folder does not exist: " + id.UniqueId);
			return new Folder(service, id);
		}

		public void Load(PropertySet propertySet) { }

		public FindFoldersResults FindFolders(FolderView view)
		{
			return service.FindFolders(Id, view);
		}
	}
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
	public class AutodiscoverRemoteException : Exception
	{
		public AutodiscoverRemoteException(string message) : base(message) { }
	}
}
