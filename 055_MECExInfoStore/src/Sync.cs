using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using SelraNix.ML.Base;
using SelraNix.ML.MECS;
using MG = MEC.Configuration.Base.ExInfoStore;
using MEC.NotificationServices;
#if DOTNET4
using MailEssentials.Utilities.Identity;
#endif

namespace MEC.ExInfoStore
{
    class Sync
    {
        String productDir = String.Empty;
        String cookieDir = String.Empty;
        String administrator = String.Empty;
        SCAN_MODE scanMode = SCAN_MODE.None;
        AttachmentAVScan attachmentScanning = null;
        SCAN_LOCATION scanLocation = SCAN_LOCATION.None;
        ItemSourceContext itemSourceContext = null;
        ScanConfiguration scanConfiguration = null;
        internal List<FolderSync> FoldersSync { get; set; }
        internal ItemSourceContext ItemSourceContext { get { return itemSourceContext; } }
        internal String CookieDir { get { return cookieDir; } }
        internal String ProductDir { get { return productDir; } }
        internal SCAN_MODE ScanMode { get { return scanMode; } }
        internal SCAN_LOCATION ScanLocation { get { return scanLocation; } }
        internal AttachmentAVScan AttachmentScanning
        {
            get
            {
                if (attachmentScanning == null)
                {
                    attachmentScanning = new AttachmentAVScan(this);
                }
                return attachmentScanning;
            }
        }
        internal ScanConfiguration Configuration { get { return scanConfiguration; } }
        ManualResetEvent mre;
        internal ManualResetEvent MRE
        {
            get
            {
                if (mre == null)
                    mre = new ManualResetEvent(false);
                return mre;
            }
            set
            {
                mre = value;
            }
        }
        SyncUtilities syncUtilities = null;




        internal Sync(String productDir,
                      String cookieDir,
                      SCAN_MODE scanMode,
                      ItemSourceContext itemSourceContext,
                      ScanConfiguration scanConfiguration,
                      SyncUtilities syncUtilities,
                      SCAN_LOCATION scanLocation)
        {
            this.cookieDir = cookieDir;
            this.productDir = productDir;
            this.scanMode = scanMode;
            this.scanLocation = scanLocation;
            this.itemSourceContext = itemSourceContext;
            this.scanConfiguration = scanConfiguration;
            this.syncUtilities = syncUtilities;
        }

        internal static MG.EWS_TEST_STATUS TestTraverseMailBox(ExchangeService service)
        {
            try
            {
                Log.Info(String.Format("Test Traversing Mailbox for Impersonated UserId: {0} <<<", service.ImpersonatedUserId.Id));
                Folder rootFolder = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);
                rootFolder.Load(new PropertySet(FolderSchema.Id));
                //SyncFolderItems will throw an exception when the impersonated account exists but the mailbox is not accessible or yet do not exist
                ChangeCollection<ItemChange> itemChanges = service.SyncFolderItems(rootFolder.Id, //root folder
                                                                                   PropertySet.FirstClassProperties,
                                                                                   null,
                                                                                   5, //number of mails
                                                                                   SyncFolderItemsScope.NormalItems,
                                                                                   String.Empty);
                Log.Info(String.Format("Test Traversing Mailbox for Impersonated UserId: {0} >>>", service.ImpersonatedUserId.Id));
                Log.Info("Sync::Test Traverse >> Result is Success");
                return MG.EWS_TEST_STATUS.SUCCESS;
            }
            catch (ServiceResponseException e)
            {
                Log.Warn(String.Format("Sync::Test Traverse >> Result is Service Response Exception {0}", e));
                if (e.ErrorCode == ServiceError.ErrorImpersonateUserDenied ||
                    e.ErrorCode == ServiceError.ErrorImpersonationDenied ||
                    e.ErrorCode == ServiceError.ErrorImpersonationFailed ||
                    e.ErrorCode == ServiceError.ErrorAccessDenied)
                {
                    Log.Warn("Sync::Test Traverse >> Result is Impersonation Fail");
                    return MG.EWS_TEST_STATUS.EWS_FAIL_IMPERSONATION;
                }
                else
                {
                    Log.Warn("Sync::Test Traverse >> Result is Generic Fail");
                    return MG.EWS_TEST_STATUS.EWS_FAIL_GENERIC;
                }
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("Sync::Test Traverse >> Failure encountered for Impersonated UserId: {0} with error {1}", service.ImpersonatedUserId.Id, e));
                return MG.EWS_TEST_STATUS.EWS_FAIL_GENERIC;
            }
        }
        internal void TraverseMailBox(ExchangeService service, CancellationToken ct)
        {
            try
            {
                Log.Info("Entering sleep interval for mailbox scan <<<");
                MRE.WaitOne(this.Configuration.MailboxInterval * 1000);
                Log.Info("Exiting sleep interval for mailbox scan >>>");

                Log.Info(String.Format("Traversing Mailbox for Impersonated UserId: {0} <<<", service.ImpersonatedUserId.Id));
                Folder rootFolder = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);
                rootFolder.Load(new PropertySet(FolderSchema.Id));
                FoldersSync = syncUtilities.Load(service.ImpersonatedUserId.Id, CookieDir);
                FindFoldersResults folderResults = rootFolder.FindFolders(new FolderView(int.MaxValue) { Traversal = FolderTraversal.Deep });

                foreach (var folder in folderResults)
                {
                    ct.ThrowIfCancellationRequested();
                    FolderSync folderSync = GetSyncState(folder.Id.UniqueId);
                    ItemSync(service, folder.Id, folderSync, ct);
                    folderSync.ScanTime = DateTime.Now;
                    syncUtilities.Save(FoldersSync, syncUtilities.CookieFile);
                }
                Log.Info(String.Format("Finished traversing Mailbox for Impersonated UserId: {0} >>>", service.ImpersonatedUserId.Id));
            }
            catch (ServerBusyException e)
            {
                Log.Error(String.Format("Sync::TraverseMailBox:: Server Busy Exception encountered for Impersonated UserId: {0} with error {1}", service.ImpersonatedUserId.Id, e));
                Utilities.NotifyMailboxFail(service.ImpersonatedUserId.Id, e.Message);
                Log.Info("Entering sleep interval for server response <<<");
                MRE.WaitOne(this.Configuration.ServerResponseInterval * 1000);
                Log.Info("Exiting sleep interval for server response >>>");
            }
            catch (OperationCanceledException)
            {
                try
                {
                    Log.Warn(String.Format("Sync::TraverseMailBox:: Cancel operation for Impersonated UserId: {0}", service.ImpersonatedUserId.Id));
                    //We are cancelling the scanning process, update the bookmark
                    syncUtilities.SaveBookMark(service.ImpersonatedUserId.Id, CookieDir);
                }
                catch (System.Exception e)
                {
                    Log.Error(String.Format("Sync::TraverseMailBox:: Failure saving bookmark for Impersonated UserId: {0} with error {1}", service.ImpersonatedUserId.Id, e));
                }
            }
            catch (System.Exception e)
            {
                Utilities.NotifyMailboxFail(service.ImpersonatedUserId.Id, e.Message);
                Log.Error(String.Format("Sync::TraverseMailBox:: Failure encountered for Impersonated UserId: {0} with error {1}", service.ImpersonatedUserId.Id, e));
            }
        }

        internal void TraversePublicFolder(ExchangeService service, CancellationToken ct)
        {
            try
            {
                Log.Info("Entering sleep interval for mailbox scan <<<");
                MRE.WaitOne(this.Configuration.MailboxInterval * 1000);
                Log.Info("Exiting sleep interval for mailbox scan >>>");

                Log.Info("Traversing Public Folder <<<");

                FoldersSync = syncUtilities.Load("PublicFolders", CookieDir);

                FolderView view = new FolderView(Int32.MaxValue);
                FindFoldersResults publicFolderResults = service.FindFolders(WellKnownFolderName.PublicFoldersRoot, view);
                List<Folder> foldersIDs = new List<Folder>();
                foreach (Folder publicFolder in publicFolderResults)
                {
                    foldersIDs.Add(publicFolder);
                    FindAllSubFolders(service, publicFolder.Id, foldersIDs);
                }

                foreach (Folder folder in foldersIDs)
                {
                    ct.ThrowIfCancellationRequested();
                    FolderSync folderSync = GetSyncState(folder.Id.UniqueId);
                    ItemSync(service, folder.Id, folderSync, ct);

                    folderSync.ScanTime = DateTime.Now;
                    syncUtilities.Save(FoldersSync, syncUtilities.CookieFile);
                }
                Log.Info("Finished traversing Public Folder >>>");
            }
            catch (ServerBusyException e)
            {
                Log.Error(String.Format("Sync::TraversePublicFolder:: Server Busy Exception encountered for Impersonated UserId: {0} with error {1}", service.ImpersonatedUserId.Id, e));
                Utilities.NotifyMailboxFail(service.ImpersonatedUserId.Id, e.Message);
                Log.Info("Entering sleep interval for server response <<<");
                MRE.WaitOne(this.Configuration.ServerResponseInterval * 1000);
                Log.Info("Exiting sleep interval for server response >>>");
            }
            catch (OperationCanceledException)
            {
                Log.Warn(String.Format("Sync::TraversePublicFolder:: Cancel operation during Traverse Public Folder"));
                //We are cancelling the scanning process, update the bookmark
                syncUtilities.SaveBookMark("PublicFolders", CookieDir);
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("Sync::TraversePublicFolder:: Failure encountered during Traverse Public Folder with error {0}", e));
            }
        }

        private void FindAllSubFolders(ExchangeService service, FolderId parentFolderId, List<Folder> foldersIDs)
        {
            FolderView view = new FolderView(Int32.MaxValue);
            FindFoldersResults subFolders = service.FindFolders(parentFolderId, view);
            foldersIDs.AddRange(subFolders);
            foreach (Folder subFolder in subFolders)
            {
                FindAllSubFolders(service, subFolder.Id, foldersIDs);
            }
        }
        
        private void ItemSync(ExchangeService service, FolderId folderId, FolderSync folderSync, CancellationToken ct)
        {
            Boolean fLoop = false;
            if (folderSync.IsFaulted)
            {
                folderSync.SyncState = folderSync.FaultSafeSyncState;
                folderSync.IsFaulted = false;
            }
            do
            {

                MRE.WaitOne(this.Configuration.ItemInterval * 1000);

                ct.ThrowIfCancellationRequested();
                ChangeCollection<ItemChange> items = null;
                try
                {
                    //SyncFolderItems retrieves the updates since the last call and returns up to the specified maximum number of item changes, in an order determined by the Traversal property.
                    items = service.SyncFolderItems(folderId, PropertySet.FirstClassProperties, null, Configuration.ItemChangeCount, SyncFolderItemsScope.NormalItems, folderSync.SyncState);
                }
                catch (ServiceResponseException e)
                {
                    if (e.ErrorCode == ServiceError.ErrorInvalidSyncStateData)
                    {
                        //The initial state provided is invalid. This could be because ... the syncState value has been corrupted.
                        Log.Warn(String.Format("ItemSync::Service Response Exception InvalidSyncStateData caught. Continuing with empty SyncState"));
                        folderSync.SyncState = String.Empty;
                    }
                    else
                    {
                        throw;
                    }
                }

                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        foreach (ItemChange item in items)
                        {
                            if (item.Item != null)
                            {
                                if (ScanMode == SCAN_MODE.Direct_Quarantine && item.Item.HasAttachments)
                                {
                                    MRE.WaitOne(this.Configuration.ItemInterval * 1000);
                                    Boolean fFault = AttachmentScanning.Scan(service, item.ItemId, folderId);
                                    if (!folderSync.IsFaulted)
                                    {
                                        folderSync.IsFaulted = fFault;
                                    }
                                }
                            }
                        }
                    }

                    if (!folderSync.IsFaulted)
                    {
                        folderSync.FaultSafeSyncState = items.SyncState;
                    }
                    folderSync.SyncState = items.SyncState;
                    if (!items.MoreChangesAvailable)
                        fLoop = true;
                    if (items.Count < this.Configuration.ItemChangeCount)
                        fLoop = true;
                }
            } while (!fLoop);
        }
        private FolderSync GetSyncState(String folderId)
        {
            FolderSync folderSync = FoldersSync.Find(x => String.Equals(x.FolderId, folderId, StringComparison.InvariantCultureIgnoreCase));
            if (folderSync == null)
            {
                folderSync = new FolderSync();
                folderSync.FolderId = folderId;
                folderSync.SyncState = String.Empty;
                FoldersSync.Add(folderSync);
            }
            return folderSync;
        }
    }
}
