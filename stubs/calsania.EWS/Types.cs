// Stand-in for the request, response and item types of the generated EWS SOAP proxy (namespace
// calsania.EWS): plain data holders with only the members calsania (060) sets or reads; the
// binding (ExchangeServiceBinding.cs) fills them from the mailbox store.
namespace calsania.EWS
{
	public enum ExchangeVersionType { Exchange2007_SP1 }
	public enum DistinguishedFolderIdNameType { msgfolderroot, publicfoldersroot }
	public enum DefaultShapeNamesType { IdOnly, Default, AllProperties }
	public enum UnindexedFieldURIType { folderDisplayName, itemSubject, itemMimeContent, itemInternetMessageHeaders, itemDateTimeReceived }
	public enum MapiPropertyTypeType { Binary, Boolean, String }
	public enum FolderQueryTraversalType { Shallow, Deep }
	public enum ContainmentComparisonType { Exact, IgnoreCase }
	public enum ContainmentModeType { Substring, FullString }
	public enum DisposalType { HardDelete }
	public enum ConflictResolutionType { AlwaysOverwrite }
	public enum MessageDispositionType { SaveOnly }
	public enum ResponseClassType { Success, Error }
	public enum ItemsChoiceType2 { Create, Update, Delete }
	public enum ResponseCodeType
	{
		NoError, ErrorAccessDenied, ErrorImpersonateUserDenied, ErrorImpersonationDenied, ErrorImpersonationFailed,
		ErrorInvalidSyncStateData, ErrorItemNotFound, ErrorFolderNotFound, ErrorNonExistentMailbox, ErrorCorruptData, ErrorServerBusy
	}

	public class RequestServerVersion { public ExchangeVersionType Version; }
	public class ExchangeImpersonationType { public ConnectingSIDType ConnectingSID; }
	public class ConnectingSIDType { public string PrimarySmtpAddress; }

	public abstract class BaseFolderIdType { }
	public class FolderIdType : BaseFolderIdType { public string Id; }
	public class DistinguishedFolderIdType : BaseFolderIdType { public DistinguishedFolderIdNameType Id; }
	public class TargetFolderIdType { public BaseFolderIdType Item; }
	public abstract class BaseItemIdType { }
	public class ItemIdType : BaseItemIdType { public string Id; }

	public abstract class BasePathToElementType { }
	public class PathToUnindexedFieldType : BasePathToElementType { public UnindexedFieldURIType FieldURI; }
	public class PathToExtendedFieldType : BasePathToElementType
	{
		public string PropertyTag;
		public string PropertySetId;
		public int PropertyId;
		public bool PropertyIdSpecified;
		public MapiPropertyTypeType PropertyType;
	}

	public class ItemResponseShapeType { public DefaultShapeNamesType BaseShape; public BasePathToElementType[] AdditionalProperties; }
	public class FolderResponseShapeType { public DefaultShapeNamesType BaseShape; public BasePathToElementType[] AdditionalProperties; }

	public class BaseFolderType
	{
		public FolderIdType FolderId;
		public string DisplayName;
		public int TotalCount;
		public int ChildFolderCount;
	}

	public class MimeContentType { public string Value; }
	public class ExtendedPropertyType { public PathToExtendedFieldType ExtendedFieldURI; public object Item; }
	public class ItemType
	{
		public ItemIdType ItemId;
		public string Subject;
		public MimeContentType MimeContent;
		public ExtendedPropertyType[] ExtendedProperty;
	}
	public class MessageType : ItemType { }

	public abstract class SearchExpressionType { }
	public class ConstantValueType { public string Value; }
	public class FieldURIOrConstantType { public object Item; }
	public class ContainsExpressionType : SearchExpressionType
	{
		public BasePathToElementType Item;
		public ConstantValueType Constant;
		public ContainmentModeType ContainmentMode;
		public bool ContainmentModeSpecified;
		public ContainmentComparisonType ContainmentComparison;
		public bool ContainmentComparisonSpecified;
	}
	public class RestrictionType { public SearchExpressionType Item; }

	public class FindFolderType
	{
		public FolderResponseShapeType FolderShape;
		public RestrictionType Restriction;
		public BaseFolderIdType[] ParentFolderIds;
		public FolderQueryTraversalType Traversal;
	}
	public class GetFolderType { public FolderResponseShapeType FolderShape; public BaseFolderIdType[] FolderIds; }
	public class GetItemType { public ItemResponseShapeType ItemShape; public BaseItemIdType[] ItemIds; }
	public class DeleteItemType { public BaseItemIdType[] ItemIds; public DisposalType DeleteType; }
	public class SyncFolderItemsType
	{
		public ItemResponseShapeType ItemShape;
		public TargetFolderIdType SyncFolderId;
		public string SyncState;
		public int MaxChangesReturned;
	}
	public class UpdateItemType
	{
		public ItemChangeType[] ItemChanges;
		public ConflictResolutionType ConflictResolution;
		public MessageDispositionType MessageDisposition;
		public bool MessageDispositionSpecified;
	}
	public class ItemChangeType { public BaseItemIdType Item; public ItemChangeDescriptionType[] Updates; }
	public abstract class ItemChangeDescriptionType { public BasePathToElementType Item; }
	public class SetItemFieldType : ItemChangeDescriptionType { public ItemType Item1; }

	public class ResponseMessageType { public ResponseClassType ResponseClass; public ResponseCodeType ResponseCode; }
	public class ArrayOfResponseMessagesType { public ResponseMessageType[] Items; }
	public abstract class BaseResponseMessageType { public ArrayOfResponseMessagesType ResponseMessages; }
	public class FindFolderResponseType : BaseResponseMessageType { }
	public class GetFolderResponseType : BaseResponseMessageType { }
	public class GetItemResponseType : BaseResponseMessageType { }
	public class DeleteItemResponseType : BaseResponseMessageType { }
	public class SyncFolderItemsResponseType : BaseResponseMessageType { }
	public class UpdateItemResponseType : BaseResponseMessageType { }

	public class FindFolderParentType { public BaseFolderType[] Folders; }
	public class FindFolderResponseMessageType : ResponseMessageType { public FindFolderParentType RootFolder; }
	public class FolderInfoResponseMessageType : ResponseMessageType { public BaseFolderType[] Folders; }
	public class ArrayOfRealItemsType { public ItemType[] Items; }
	public class ItemInfoResponseMessageType : ResponseMessageType { public ArrayOfRealItemsType Items; }
	public class SyncFolderItemsCreateOrUpdateType { public ItemType Item; }
	public class SyncFolderItemsDeleteType { public ItemIdType ItemId; }
	public class SyncFolderItemsChangesType { public object[] Items; public ItemsChoiceType2[] ItemsElementName; }
	public class SyncFolderItemsResponseMessageType : ResponseMessageType
	{
		public string SyncState;
		public bool IncludesLastItemInRange;
		public SyncFolderItemsChangesType Changes;
	}
}
