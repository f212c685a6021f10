/*
 * Wraps the Exchange web service calls the mail filter needs, as static helpers that each take a
 * ready ExchangeServiceBinding and share no state. A caller first builds a binding from a host or
 * a full URL plus credentials, optionally splitting a backslash-qualified user name. It then calls
 * SyncFolderItemsWithChange repeatedly, carrying the sync state between calls, and passes the
 * returned items to GetItem or GetItemMinimal for headers and extended properties, or to
 * GetMimeText for the raw message. Folder lookups walk a slash-separated path from the mailbox
 * root one name at a time. UpdateItem and DeleteItems write back or remove individual messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using calsania.EWS;
using System.Configuration;
using System.Net;

namespace calsania {
    /// <summary>
    /// Holds no fields, so every method depends only on its arguments and the binding's credentials
    /// and URL.
    /// </summary>
    class EWSUtil {

        public static void SplitUserDomain(string fullUsername, out string strDomain, out string strUsername) {
            char[] delim = { '\\' };
            string[] userDomainSplit = fullUsername.Split(delim, StringSplitOptions.RemoveEmptyEntries);

            if (userDomainSplit.Length > 1) {
                strDomain = userDomainSplit[0];
                strUsername = userDomainSplit[1];
            } else {
                // With no domain in the name, the domain of the account running this process is
                // used.
                strDomain = Environment.UserDomainName;
                strUsername = userDomainSplit[0];
            }
        }

        public static ExchangeServiceBinding GetExchangeServerBinding(string host, string user, string password, string domain, bool ssl, int port) {
            string httpsString = ssl ? "https" : "http";
            // The virtual directory comes from the EWSDirectory app setting and falls back to
            // "EWS" when that setting is missing or empty.
            string strEWS = System.Configuration.ConfigurationManager.AppSettings["EWSDirectory"];
            if (string.IsNullOrEmpty(strEWS)) {
                strEWS = "EWS";
            }

            string exchange;
            // A zero or negative port leaves the port out, so the scheme's default applies (443
            // for https, 80 for http).
            if (port <= 0) {
                exchange = String.Format(@"{0}://{1}/{2}/Exchange.asmx", httpsString, host, strEWS);
            } else {
                // The format indexes are out of order on purpose: {3} (the port) follows the host
                // and {2} (the directory) follows the port. For example, ssl true, port 8443 and
                // no setting give https, the host, port 8443 and then EWS/Exchange.asmx.
                exchange = String.Format(@"{0}://{1}:{3}/{2}/Exchange.asmx", httpsString, host, strEWS, port);
            }

            ExchangeServiceBinding esb = new ExchangeServiceBinding();
            string bypassProxy = System.Configuration.ConfigurationManager.AppSettings["EWSBypassProxy"];
            // Any value other than exactly "false", including no setting, assigns an empty
            // WebProxy. It has no address, so requests go straight to the server instead of
            // through the system default proxy.
            if (bypassProxy == null || bypassProxy != "false") {
                esb.Proxy = new WebProxy();
            }
            esb.Url = exchange;
            esb.Credentials = new NetworkCredential(user, password, domain);
            esb.CookieContainer = new CookieContainer();
            esb.RequestServerVersionValue = new RequestServerVersion();
            // Every request carries the Exchange 2007 SP1 server version, which limits which
            // schema features the server will accept.
            esb.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
            // Appends a suffix to the user agent the binding already has instead of replacing it.
            esb.UserAgent += " LANDETROEws";
            return esb;
        }


        /// <summary>
        /// Takes the complete service URL as given, with no scheme, port or directory handling; the
        /// rest of the setup repeats the host-based overload, so a change to one must be mirrored
        /// in the other.
        /// </summary>
        public static ExchangeServiceBinding GetExchangeServerBinding(string exchangePath, string user, string password, string domain) {
            ExchangeServiceBinding esb = new ExchangeServiceBinding();
            string bypassProxy = System.Configuration.ConfigurationManager.AppSettings["EWSBypassProxy"];
            if (bypassProxy == null || bypassProxy != "false") {
                esb.Proxy = new WebProxy();
            }
            esb.Url = exchangePath;
            esb.Credentials = new NetworkCredential(user, password, domain);
            esb.CookieContainer = new CookieContainer();
            esb.RequestServerVersionValue = new RequestServerVersion();
            esb.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2007_SP1;
            esb.UserAgent += " LANDETROEws";
            return esb;
        }

        /// <summary>
        /// Fetches one batch of at most numItems changes since syncState and sorts them by kind. It
        /// returns the server's IncludesLastItemInRange flag, so a caller loops until true, passing
        /// the same syncState back each time. With 120 pending changes and numItems 50, the first
        /// two calls return false and the third returns true. Each out list stays null when its
        /// kind has no entries.
        /// </summary>
        public static bool SyncFolderItemsWithChange(ExchangeServiceBinding binding, BaseFolderIdType syncFolderId, ref string syncState, ItemResponseShapeType responseShape, out List<ItemType> createdItems, out List<ItemType> updatedItems, out List<ItemIdType> deletedItems, int numItems) {
            SyncFolderItemsType syncFolderItemsRequest = new SyncFolderItemsType();

            syncFolderItemsRequest.ItemShape = responseShape;

            syncFolderItemsRequest.MaxChangesReturned = numItems; // Number of messages to retrieve
            syncFolderItemsRequest.SyncFolderId = new TargetFolderIdType();
            syncFolderItemsRequest.SyncFolderId.Item = syncFolderId;
            // A null or empty state asks the server for the folder's full contents from the
            // beginning.
            syncFolderItemsRequest.SyncState = syncState;    // Where to resume from

            // Invoke the SyncFolderItems method.
            SyncFolderItemsResponseType syncFolderItemsResponse = binding.SyncFolderItems(syncFolderItemsRequest);

            // Process the response.
            SyncFolderItemsResponseMessageType syncFolderItemsRespMessage = syncFolderItemsResponse.ResponseMessages.Items[0] as SyncFolderItemsResponseMessageType;
            // A failed response throws before the out parameters are assigned, so callers must not
            // read them after an exception.
            if (syncFolderItemsRespMessage.ResponseCode != ResponseCodeType.NoError) {
                throw new Exception("SyncFolderItems failed with response code: " + syncFolderItemsRespMessage.ResponseCode.ToString());
            }

            // Initialize the out parameters.
            createdItems = null;
            updatedItems = null;
            deletedItems = null;

            // Check for changes.
            // If there are no changes, the Items property will be null.
            if (syncFolderItemsRespMessage.Changes.Items == null) {
                // With no changes the method returns true without storing the new sync state, so
                // syncState keeps the value it had on entry.
                return true;
            } else {
                // Go through the list of changes and categorize them into createdItems, 
                // updatedItems and deletedItems.
                for (int i = 0; i < syncFolderItemsRespMessage.Changes.Items.Length; i++) {
                    // Changes.Items and Changes.ItemsElementName are parallel arrays, and the
                    // element name at index i tells how to cast Items[i]. Any other change kind is
                    // skipped.
                    switch (syncFolderItemsRespMessage.Changes.ItemsElementName[i]) {
                        case ItemsChoiceType2.Create:
                            if (createdItems == null) {
                                createdItems = new List<ItemType>();
                            }
                            SyncFolderItemsCreateOrUpdateType createItem = syncFolderItemsRespMessage.Changes.Items[i] as SyncFolderItemsCreateOrUpdateType;
                            createdItems.Add(createItem.Item);
                            break;

                        case ItemsChoiceType2.Update:
                            if (updatedItems == null) {
                                updatedItems = new List<ItemType>();
                            }
                            SyncFolderItemsCreateOrUpdateType updateItem = syncFolderItemsRespMessage.Changes.Items[i] as SyncFolderItemsCreateOrUpdateType;
                            updatedItems.Add(updateItem.Item);
                            break;

                        case ItemsChoiceType2.Delete:
                            if (deletedItems == null) {
                                deletedItems = new List<ItemIdType>();
                            }
                            SyncFolderItemsDeleteType deleteItem = syncFolderItemsRespMessage.Changes.Items[i] as SyncFolderItemsDeleteType;
                            deletedItems.Add(deleteItem.ItemId);
                            break;

                        default:
                            break;
                    }
                }
                // The new state is stored only on this path, so the next call resumes after this
                // batch.
                syncState = syncFolderItemsRespMessage.SyncState;
                return syncFolderItemsRespMessage.IncludesLastItemInRange;
            }
        }

        // This function get message item
        public static Dictionary<string, ItemType> GetItem(ExchangeServiceBinding exBinding, List<ItemType> items) {
            // Fetches full messages for the given items with the default shape plus headers,
            // received time and four extended properties requested by tag. It returns them in a
            // dictionary keyed by item id. Items whose response fails are left out silently, and
            // null is returned only when the server sends no response messages at all.
            GetItemType getReq = new GetItemType();
            getReq.ItemShape = new ItemResponseShapeType();
            getReq.ItemShape.BaseShape = DefaultShapeNamesType.Default;
            PathToUnindexedFieldType pathHeaders = new PathToUnindexedFieldType();
            pathHeaders.FieldURI = UnindexedFieldURIType.itemInternetMessageHeaders;
            PathToUnindexedFieldType pathDateTimeReceived = new PathToUnindexedFieldType();
            pathDateTimeReceived.FieldURI = UnindexedFieldURIType.itemDateTimeReceived;
            PathToExtendedFieldType propSendMethodBlock = new PathToExtendedFieldType();
            propSendMethodBlock.PropertyTag = "0x0E69";
            propSendMethodBlock.PropertyType = MapiPropertyTypeType.Boolean;
            PathToExtendedFieldType propGreylistArmored = new PathToExtendedFieldType();
            propGreylistArmored.PropertyTag = "0x65E0";
            propGreylistArmored.PropertyType = MapiPropertyTypeType.Binary;
            PathToExtendedFieldType toEmailSMTP = new PathToExtendedFieldType();
            toEmailSMTP.PropertyTag = "0x1035";
            toEmailSMTP.PropertyType = MapiPropertyTypeType.String;
            PathToExtendedFieldType toName = new PathToExtendedFieldType();
            toName.PropertyTag = "0x0C1F";
            toName.PropertyType = MapiPropertyTypeType.String;

            // The server returns extended properties in the item's ExtendedProperty array, so a
            // caller must match entries by tag rather than rely on this order.
            getReq.ItemShape.AdditionalProperties = new BasePathToElementType[]{toEmailSMTP, propGreylistArmored, toName, propSendMethodBlock, pathHeaders, pathDateTimeReceived };

            getReq.ItemIds = new BaseItemIdType[items.Count];
            int i = 0;
            // Fresh id objects are built that copy only Id, so no ChangeKey is sent and the
            // current version of each item is fetched.
            foreach (EWS.ItemType item in items) {
                EWS.ItemIdType id = new EWS.ItemIdType();
                id.Id = item.ItemId.Id;
                getReq.ItemIds[i] = id;
                i += 1;
            }

            GetItemResponseType response = exBinding.GetItem(getReq);

            if (response.ResponseMessages.Items.Length > 0) {
                Dictionary<string, ItemType> result = new Dictionary<string, ItemType>();

                foreach (ResponseMessageType responseMessage in response.ResponseMessages.Items) {
                    ItemInfoResponseMessageType itemInfoResponseMessage = (ItemInfoResponseMessageType)responseMessage;
                    if (itemInfoResponseMessage.ResponseCode == ResponseCodeType.NoError) {
                        ItemType item = itemInfoResponseMessage.Items.Items[0];
                        // Each response message carries one item, and Add throws on a repeated
                        // key, so every item should appear only once in the input.
                        result.Add(item.ItemId.Id, item);
                    }
                }
                return result;
            }

            return null;
        }

        // This function get message item
        public static Dictionary<string, ItemType> GetItemMinimal(ExchangeServiceBinding exBinding, List<ItemIdType> items) {
            // Requests only the default shape plus the 0x65E0 binary property and passes the
            // caller's ids unchanged, ChangeKey included. The result follows the same rules as
            // GetItem: failed items are left out, the dictionary is keyed by id, and null is
            // returned when there are no responses.
            GetItemType getReq = new GetItemType();
            getReq.ItemShape = new ItemResponseShapeType();
            getReq.ItemShape.BaseShape = DefaultShapeNamesType.Default;
            PathToExtendedFieldType propGreylistArmored = new PathToExtendedFieldType();
            propGreylistArmored.PropertyTag = "0x65E0";
            propGreylistArmored.PropertyType = MapiPropertyTypeType.Binary;

            getReq.ItemShape.AdditionalProperties = new BasePathToElementType[] { propGreylistArmored };

            getReq.ItemIds = items.ToArray();
            GetItemResponseType response = exBinding.GetItem(getReq);

            if (response.ResponseMessages.Items.Length > 0) {
                Dictionary<string, ItemType> result = new Dictionary<string, ItemType>();

                foreach (ResponseMessageType responseMessage in response.ResponseMessages.Items) {
                    ItemInfoResponseMessageType itemInfoResponseMessage = (ItemInfoResponseMessageType)responseMessage;
                    if (itemInfoResponseMessage.ResponseCode == ResponseCodeType.NoError) {
                        ItemType item = itemInfoResponseMessage.Items.Items[0];
                        result.Add(item.ItemId.Id, item);
                    }
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns the raw MIME text of each message as a list of strings. Failed responses and
        /// items without MimeContent are skipped, so the list may be shorter than itemIds and its
        /// positions need not match the input.
        /// </summary>
        public static List<string> GetMimeText(ExchangeServiceBinding binding, ItemIdType[] itemIds) {
            // Build the GetItem request
            GetItemType getItemRequest = new GetItemType();
            PathToUnindexedFieldType pathMimeMessage = new PathToUnindexedFieldType();
            pathMimeMessage.FieldURI = UnindexedFieldURIType.itemMimeContent;
            getItemRequest.ItemShape = new ItemResponseShapeType();
            // IdOnly keeps the response down to the id and the MIME content requested below.
            getItemRequest.ItemShape.BaseShape = DefaultShapeNamesType.IdOnly;
            getItemRequest.ItemShape.AdditionalProperties = new BasePathToElementType[] { pathMimeMessage };
            getItemRequest.ItemIds = itemIds;

            // Call EWS
            GetItemResponseType getItemResponse = binding.GetItem(getItemRequest);

            List<string> resultItems = new List<string>();

            foreach (ResponseMessageType responseMessage in getItemResponse.ResponseMessages.Items) {
                ItemInfoResponseMessageType itemInfoResponseMessage = (ItemInfoResponseMessageType)responseMessage;
                if (itemInfoResponseMessage.ResponseCode == ResponseCodeType.NoError) {
                    ItemType item = itemInfoResponseMessage.Items.Items[0];
                    if (item.MimeContent != null) {
                        string itemMimeBase64 = item.MimeContent.Value;
                        // MimeContent arrives base64-encoded; after decoding, the bytes are read
                        // as UTF-8, and any bytes that are not valid UTF-8 become replacement
                        // characters.
                        byte[] itemMimeBytes = Convert.FromBase64String(itemMimeBase64);
                        resultItems.Add(Encoding.UTF8.GetString(itemMimeBytes));
                    }
                }
            }
            return resultItems;
        }

        /// <summary>
        /// Removes all given items in one request and returns nothing, without reading the
        /// response.
        /// </summary>
        public static void DeleteItems(ExchangeServiceBinding binding, ItemIdType[] itemIds) {
            DeleteItemType deleteRequest = new DeleteItemType();
            deleteRequest.ItemIds = itemIds;
            // Use hard delete
            deleteRequest.DeleteType = DisposalType.HardDelete;
            binding.DeleteItem(deleteRequest);
        }

        /// <summary>
        /// Resolves a slash-separated display-name path, one segment at a time, starting from the
        /// mailbox root. For "/Inbox/Spam" the leading slash is dropped, Inbox is found under the
        /// root, and then Spam is found under Inbox. A null or empty path returns null.
        /// </summary>
        public static BaseFolderType GetFolderByPath(ExchangeServiceBinding esb, string szFolderPath) {
            if (String.IsNullOrEmpty(szFolderPath)) {
                return null;
            }

            // Make sure item does not start with a / for split to work
            if (szFolderPath.IndexOf("/") != -1 &&
                szFolderPath.Substring(0,1).CompareTo("/") == 0) {
                // Only one leading slash is removed; without this step the first segment would be
                // an empty name.
                szFolderPath = szFolderPath.Substring(1);
            }
            string[] szFolders = szFolderPath.Split('/');
            string szFolderId = null;
            BaseFolderType result = null;

            // Handle complex nested folder paths
            for (int i = 0; i < szFolders.GetLength(0); i++) {
                // If a root folder is needed
                if (szFolderId == null) {
                    // szFolderId is null only on the first pass, so the root id is fetched once
                    // and later segments search under the folder just found.
                    szFolderId = GetRootFolderId(esb);
                }
                // Find the subfolder based on the path array
                result = GetFolder(esb, szFolderId, szFolders[i], FolderQueryTraversalType.Shallow);
                if (result == null) {
                    // A missing segment ends the walk with null instead of searching from the
                    // wrong parent.
                    return null;
                }
                szFolderId = result.FolderId.Id;
            }

            return result;
        }

        // Finds specified folder in mailbox
        public static BaseFolderType GetFolder(ExchangeServiceBinding esb, string szParentFolderId, string szFolderName, FolderQueryTraversalType folderQueryTraversal) {
            // Searches below szParentFolderId for a folder whose display name equals szFolderName,
            // ignoring case, and returns the first folder in the server's results. It returns null
            // when nothing matches, when the search fails, or when the binding or name is null.
            if (esb == null || szFolderName == null) {
                return null;
            }

            // Find folder in mailbox
            // Create request body
            FolderIdType[] siParentFolderIds = new FolderIdType[1];
            siParentFolderIds[0] = new FolderIdType();
            siParentFolderIds[0].Id = szParentFolderId;
            FolderResponseShapeType siFolderShape = new FolderResponseShapeType();
            siFolderShape.BaseShape = DefaultShapeNamesType.AllProperties;

            // Build Restriction
            PathToUnindexedFieldType pathFolderDisplayName = new PathToUnindexedFieldType();
            pathFolderDisplayName.FieldURI = UnindexedFieldURIType.folderDisplayName;

            ConstantValueType constValue = new ConstantValueType();
            constValue.Value = szFolderName;  // Find Folder

            FieldURIOrConstantType fieldOrConst = new FieldURIOrConstantType();
            fieldOrConst.Item = constValue;

            ContainsExpressionType contains = new ContainsExpressionType();
            contains.Constant = constValue;
            contains.Item = pathFolderDisplayName;
            contains.ContainmentComparison = ContainmentComparisonType.IgnoreCase;
            contains.ContainmentComparisonSpecified = true;
            // FullString with IgnoreCase makes this a case-insensitive equality test, so "spam"
            // matches "Spam" but not "Spam Archive".
            contains.ContainmentMode = ContainmentModeType.FullString;
            contains.ContainmentModeSpecified = true;

            RestrictionType resType = new RestrictionType();
            resType.Item = contains;

            // Build the find request
            FindFolderType findFolderRequest = new FindFolderType();
            findFolderRequest.Traversal = folderQueryTraversal;
            findFolderRequest.ParentFolderIds = siParentFolderIds;
            findFolderRequest.FolderShape = siFolderShape;
            findFolderRequest.Restriction = resType;

            // Returns Folder
            FindFolderResponseType findFolderResponse = esb.FindFolder(findFolderRequest);
            ResponseMessageType responseMessage = findFolderResponse.ResponseMessages.Items[0];
            // Only a Success response class is read; warnings and errors both fall through to
            // null.
            if (responseMessage.ResponseClass == ResponseClassType.Success) {
                BaseFolderType[] folders = ((FindFolderResponseMessageType)findFolderResponse.ResponseMessages.Items[0]).RootFolder.Folders;
                if (folders.GetLength(0) > 0) {
                    return folders[0];
                }
                return null;
            }

            // Else return null
            return null;
        }

        public static string GetRootFolderId(ExchangeServiceBinding esb) {
            // Defaults to the top of the mailbox folder tree, the parent of Inbox and the other
            // visible folders.
            return GetRootFolderId(esb, DistinguishedFolderIdNameType.msgfolderroot);
        }

		// Gets the Root folder for all items
		public static string GetRootFolderId(ExchangeServiceBinding esb, DistinguishedFolderIdNameType folderType) {
			// Looks up a well-known folder by its distinguished name and returns its id string, or
			// null when the binding is null or the lookup fails.
			if (esb == null ) {
				return null;
			}

			// Create request body
			DistinguishedFolderIdType[] siParentFolderIds = new DistinguishedFolderIdType[1];
			siParentFolderIds[0] = new DistinguishedFolderIdType();
			siParentFolderIds[0].Id = folderType;
			FolderResponseShapeType siFolderShape = new FolderResponseShapeType();
			siFolderShape.BaseShape = DefaultShapeNamesType.AllProperties;

			// Build the get folder request
			GetFolderType findFolderRequest = new GetFolderType();
			findFolderRequest.FolderIds = siParentFolderIds;
			findFolderRequest.FolderShape = siFolderShape;

			// Returns Folder
			GetFolderResponseType findFolderResponse = esb.GetFolder(findFolderRequest);
			FolderInfoResponseMessageType responseMessage = (FolderInfoResponseMessageType)findFolderResponse.ResponseMessages.Items[0];
			if (responseMessage.ResponseClass == ResponseClassType.Success) {
				// One distinguished id was requested, so the single returned folder is the one
				// wanted.
				return ((FolderInfoResponseMessageType)findFolderResponse.ResponseMessages.Items[0]).Folders[0].FolderId.Id;
			}

			// Else return null
			return null;
		}

        // This method returns the direct subfolders of the passed folderId

        public static BaseFolderType[] FindAllFolder(ExchangeServiceBinding exBinding, string strParentFolderId)
        {

            // Lists only the direct children of the given folder, because the traversal is
            // shallow. It asks for all properties plus the 0x65E0 binary extended property, which
            // appears in each folder's ExtendedProperty array when the folder has it. The method
            // returns null when the response is not Success.
            FolderIdType[] siParentFolderIds = new FolderIdType[1];
            siParentFolderIds[0] = new FolderIdType();
            siParentFolderIds[0].Id = strParentFolderId;

            EWS.PathToExtendedFieldType pathGreylistArmored;

            pathGreylistArmored = new EWS.PathToExtendedFieldType();
            pathGreylistArmored.PropertyTag = "0x65E0";
            pathGreylistArmored.PropertyType = EWS.MapiPropertyTypeType.Binary;

            EWS.FolderResponseShapeType folderShape = new EWS.FolderResponseShapeType();
            folderShape.BaseShape = EWS.DefaultShapeNamesType.AllProperties;
            folderShape.AdditionalProperties = new BasePathToElementType[] {pathGreylistArmored};

            FindFolderType findFolderRequest = new FindFolderType();
            findFolderRequest.Traversal = FolderQueryTraversalType.Shallow;
            findFolderRequest.ParentFolderIds = siParentFolderIds;
            findFolderRequest.FolderShape = folderShape;

            EWS.FindFolderResponseType  findFolderResponse = exBinding.FindFolder(findFolderRequest);
            EWS.ResponseMessageType responseMessage = findFolderResponse.ResponseMessages.Items[0];
            if (responseMessage.ResponseClass == EWS.ResponseClassType.Success) {          
                return ((EWS.FindFolderResponseMessageType)findFolderResponse.ResponseMessages.Items[0]).RootFolder.Folders;
            }

            // else return null
            return null;

        }


        /// <summary>
        /// Writes one string-typed extended property on a message. The property is addressed by a
        /// property-set GUID and numeric id rather than by the tags read above. The method returns
        /// true only when the first response message reports NoError.
        /// </summary>
        public static bool UpdateItem(EWS.ExchangeServiceBinding exBinding, EWS.ItemIdType itemID, string PROP_GUID, int property, string value_str)
        {
            EWS.UpdateItemType updateItemRequest = new EWS.UpdateItemType();
            // AlwaysOverwrite applies the change even if the item changed since it was read, and
            // SaveOnly saves the change without sending anything.
            updateItemRequest.ConflictResolution = EWS.ConflictResolutionType.AlwaysOverwrite;
            updateItemRequest.MessageDisposition = EWS.MessageDispositionType.SaveOnly;
            updateItemRequest.MessageDispositionSpecified = true;
            updateItemRequest.ItemChanges = new EWS.ItemChangeType[1];

            EWS.ItemChangeType change = new EWS.ItemChangeType();
            change.Item = itemID;
            change.Updates = new EWS.ItemChangeDescriptionType[1];


            //setup items
            // Create a SetItemField change description.
            EWS.SetItemFieldType setItemField = new EWS.SetItemFieldType();

            //add properties
            EWS.PathToExtendedFieldType extendedPathGreyListArmored = new EWS.PathToExtendedFieldType();

            // A property-set id and numeric id are used, so PropertyIdSpecified must be true or
            // the serializer omits PropertyId.
            extendedPathGreyListArmored.PropertyId = property;     
            extendedPathGreyListArmored.PropertySetId = PROP_GUID; 
            extendedPathGreyListArmored.PropertyIdSpecified = true;
            extendedPathGreyListArmored.PropertyType = EWS.MapiPropertyTypeType.String;

            EWS.ExtendedPropertyType extendedProp = new EWS.ExtendedPropertyType();     
            extendedProp.ExtendedFieldURI = extendedPathGreyListArmored;
            extendedProp.Item = value_str;
            

            EWS.MessageType greyListInformationMessage = new EWS.MessageType();
            greyListInformationMessage.ExtendedProperty = new EWS.ExtendedPropertyType[1];
            greyListInformationMessage.ExtendedProperty[0] = extendedProp;
            
            // SetItemField needs both the path of the field to set and an item holding that same
            // property with its new value; the two must name the same property or the server
            // rejects the change.
            setItemField.Item = extendedPathGreyListArmored;
            setItemField.Item1 =  greyListInformationMessage;
            change.Updates[0] = setItemField;

            updateItemRequest.ItemChanges[0] = change;

            EWS.UpdateItemResponseType updateItemResponse = exBinding.UpdateItem(updateItemRequest);
            // Only the first message is checked, which covers this request because it holds
            // exactly one change.
            if (updateItemResponse.ResponseMessages.Items[0].ResponseCode == EWS.ResponseCodeType.NoError) {
                return true;
            }
            return false;
        }
    }
}
