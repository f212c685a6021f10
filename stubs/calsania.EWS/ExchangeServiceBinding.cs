// Stand-in for the generated EWS SOAP proxy's ExchangeServiceBinding: no Exchange here, so no SOAP is
// sent. What it really does: each call is answered from the mailbox store of the EWS stand-in
// (stubs/Microsoft.Exchange.WebServices, Store.cs: app setting EWSStoreFolder, one folder per mailbox
// address, folders as directories, items as .eml files), as the impersonated mailbox (the
// PrimarySmtpAddress of ExchangeImpersonation) or else the mailbox named by the credentials' user.
// Folder and item ids are the store's paths. A sync hands out the items not yet in its state, as
// creations. An extended property set by id is kept as a header of the item's file
// ("X-Ext-<set id>-<id>"); one asked for by tag comes from the store's item (message id, sender,
// recipient, time) or else the header "X-Ext-<tag>". FindFolder restricts on the display name only.
// A failing request answers with the store's error code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Exchange.WebServices.Data;

namespace calsania.EWS
{
	public class ExchangeServiceBinding
	{
		public string Url { get; set; }
		public ICredentials Credentials { get; set; }
		public IWebProxy Proxy { get; set; }
		public CookieContainer CookieContainer { get; set; }
		public string UserAgent { get; set; }
		public RequestServerVersion RequestServerVersionValue { get; set; }
		public ExchangeImpersonationType ExchangeImpersonation { get; set; }

		ExchangeService Service()
		{
			string mailbox = ExchangeImpersonation != null ? ExchangeImpersonation.ConnectingSID.PrimarySmtpAddress : ((NetworkCredential)Credentials).UserName;
			return new ExchangeService(ExchangeVersion.Exchange2007_SP1) { ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, mailbox) };
		}

		public FindFolderResponseType FindFolder(FindFolderType request)
		{
			ExchangeService service = Service();
			ContainsExpressionType contains = request.Restriction == null ? null : (ContainsExpressionType)request.Restriction.Item;
			FolderView view = new FolderView(int.MaxValue) { Traversal = request.Traversal == FolderQueryTraversalType.Deep ? FolderTraversal.Deep : FolderTraversal.Shallow };
			return new FindFolderResponseType { ResponseMessages = Answers(request.ParentFolderIds, parent => Answer(() => new FindFolderResponseMessageType {
				RootFolder = new FindFolderParentType { Folders = service.FindFolders(FolderIdOf(service, parent), view)
					.Where(f => contains == null || Matches(contains, f.DisplayName)).Select(f => FolderOf(service, f)).ToArray() } })) };
		}

		public GetFolderResponseType GetFolder(GetFolderType request)
		{
			ExchangeService service = Service();
			return new GetFolderResponseType { ResponseMessages = Answers(request.FolderIds, id => Answer(() => new FolderInfoResponseMessageType {
				Folders = new[] { FolderOf(service, Folder.Bind(service, FolderIdOf(service, id))) } })) };
		}

		public SyncFolderItemsResponseType SyncFolderItems(SyncFolderItemsType request)
		{
			ExchangeService service = Service();
			return new SyncFolderItemsResponseType { ResponseMessages = Answers(new[] { request }, r => Answer(() =>
			{
				ChangeCollection<ItemChange> changes = service.SyncFolderItems(FolderIdOf(service, r.SyncFolderId.Item), null, null, r.MaxChangesReturned, SyncFolderItemsScope.NormalItems, r.SyncState);
				return new SyncFolderItemsResponseMessageType {
					SyncState = changes.SyncState,
					IncludesLastItemInRange = !changes.MoreChangesAvailable,
					Changes = new SyncFolderItemsChangesType {
						Items = changes.Count == 0 ? null : changes.Select(c => (object)new SyncFolderItemsCreateOrUpdateType { Item = ItemOf(service, c.ItemId, r.ItemShape) }).ToArray(),
						ItemsElementName = changes.Select(c => ItemsChoiceType2.Create).ToArray() } };
			})) };
		}

		public GetItemResponseType GetItem(GetItemType request)
		{
			ExchangeService service = Service();
			return new GetItemResponseType { ResponseMessages = Answers(request.ItemIds, id => Answer(() => new ItemInfoResponseMessageType {
				Items = new ArrayOfRealItemsType { Items = new[] { ItemOf(service, new ItemId(((ItemIdType)id).Id), request.ItemShape) } } })) };
		}

		/// <summary>Sets the extended properties the changes carry and writes the item back.</summary>
		public UpdateItemResponseType UpdateItem(UpdateItemType request)
		{
			ExchangeService service = Service();
			return new UpdateItemResponseType { ResponseMessages = Answers(request.ItemChanges, change => Answer(() =>
			{
				Item item = Item.Bind(service, new ItemId(((ItemIdType)change.Item).Id), null);
				foreach (SetItemFieldType set in change.Updates)
					foreach (ExtendedPropertyType p in set.Item1.ExtendedProperty)
						item.Message.Headers[HeaderOf(p.ExtendedFieldURI)] = Convert.ToString(p.Item);
				item.Update(ConflictResolutionMode.AlwaysOverwrite);
				return new ItemInfoResponseMessageType();
			})) };
		}

		public DeleteItemResponseType DeleteItem(DeleteItemType request)
		{
			ExchangeService service = Service();
			return new DeleteItemResponseType { ResponseMessages = Answers(request.ItemIds, id => Answer(() =>
			{
				Item.Bind(service, new ItemId(((ItemIdType)id).Id), null).Delete(DeleteMode.HardDelete);
				return new ResponseMessageType();
			})) };
		}

		static ArrayOfResponseMessagesType Answers<T>(IEnumerable<T> requests, Func<T, ResponseMessageType> answer)
		{
			return new ArrayOfResponseMessagesType { Items = requests.Select(answer).ToArray() };
		}

		/// <summary>The work's message (Success, NoError), or one of its kind carrying the store's error.</summary>
		static ResponseMessageType Answer<T>(Func<T> work) where T : ResponseMessageType, new()
		{
			try
			{
				return work();
			}
			catch (ServiceResponseException e)
			{
				return new T { ResponseClass = ResponseClassType.Error, ResponseCode = (ResponseCodeType)Enum.Parse(typeof(ResponseCodeType), e.ErrorCode.ToString()) };
			}
		}

		static FolderId FolderIdOf(ExchangeService service, BaseFolderIdType id)
		{
			DistinguishedFolderIdType known = id as DistinguishedFolderIdType;
			if (known == null)
				return new FolderId(((FolderIdType)id).Id);
			return Folder.Bind(service, known.Id == DistinguishedFolderIdNameType.publicfoldersroot ? WellKnownFolderName.PublicFoldersRoot : WellKnownFolderName.MsgFolderRoot).Id;
		}

		static BaseFolderType FolderOf(ExchangeService service, Folder folder)
		{
			string dir = service.PathOf(folder.Id.UniqueId);
			return new BaseFolderType {
				FolderId = new FolderIdType { Id = folder.Id.UniqueId },
				DisplayName = folder.DisplayName,
				TotalCount = Directory.GetFiles(dir, "*.eml").Length,
				ChildFolderCount = Directory.GetDirectories(dir).Length };
		}

		static bool Matches(ContainsExpressionType contains, string name)
		{
			StringComparison comparison = contains.ContainmentComparisonSpecified && contains.ContainmentComparison == ContainmentComparisonType.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			if (contains.ContainmentModeSpecified && contains.ContainmentMode == ContainmentModeType.FullString)
				return string.Equals(name, contains.Constant.Value, comparison);
			return name.IndexOf(contains.Constant.Value, comparison) >= 0;
		}

		/// <summary>The item in the shape asked for: its id, its subject unless IdOnly, and the additional properties.</summary>
		static ItemType ItemOf(ExchangeService service, ItemId id, ItemResponseShapeType shape)
		{
			Item item = Item.Bind(service, id, null);
			MessageType result = new MessageType { ItemId = new ItemIdType { Id = id.UniqueId } };
			if (shape.BaseShape != DefaultShapeNamesType.IdOnly)
				result.Subject = item.Subject;
			List<ExtendedPropertyType> extended = new List<ExtendedPropertyType>();
			foreach (BasePathToElementType path in shape.AdditionalProperties ?? new BasePathToElementType[0])
			{
				PathToUnindexedFieldType field = path as PathToUnindexedFieldType;
				PathToExtendedFieldType ext = path as PathToExtendedFieldType;
				if (field != null && field.FieldURI == UnindexedFieldURIType.itemSubject)
					result.Subject = item.Subject;
				else if (field != null && field.FieldURI == UnindexedFieldURIType.itemMimeContent)
					result.MimeContent = new MimeContentType { Value = Convert.ToBase64String(item.MimeContent.Content) };
				else if (ext != null)
				{
					object value;
					if (ext.PropertyTag == null || !item.TryGetProperty(new ExtendedPropertyDefinition(Convert.ToInt32(ext.PropertyTag, 16), MapiPropertyType.String), out value))
						value = item.Message.Headers[HeaderOf(ext)];
					if (value != null)
						extended.Add(new ExtendedPropertyType { ExtendedFieldURI = ext, Item = Convert.ToString(value) });
				}
			}
			if (extended.Count > 0)
				result.ExtendedProperty = extended.ToArray();
			return result;
		}

		static string HeaderOf(PathToExtendedFieldType path)
		{
			return path.PropertySetId != null ? "X-Ext-" + path.PropertySetId + "-" + path.PropertyId : "X-Ext-" + path.PropertyTag;
		}
	}
}
