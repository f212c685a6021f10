/*
 * Carries out anti-spam actions on Outlook messages by combining a Redemption MAPI session with a
 * web service client. The session reads, moves and exports messages, and the client records block
 * lists, white lists and spam or ham submissions. Both connections are created lazily on first use
 * and retried a bounded number of times, then latched into a permanent-failure state that the
 * action methods check before calling the service. Each action takes a MessageItem, fills its
 * sender fields once through PropFillMessage, calls the service and writes the outcome into its
 * Result, which BuildNotification later turns into user-facing text. Synchronization methods
 * compare Outlook's contacts, blocked senders and trusted senders against XML snapshots from the
 * previous run and send only the differences. The host sets mapiObj, clientProps and outlookLCID
 * before the actions that rely on them run; the static registry and version helpers need no
 * instance state.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Net.Security;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Runtime.InteropServices;
using Redemption;
using MEC.Configuration.Base;
using MEC.Outlook.Core.Properties;
using System.Linq;
using Microsoft.Win32;
using System.Xml;
using System.Xml.Serialization;

namespace MEC.Outlook.Core
{
    /// <summary>
    /// Holds one Redemption session and one service client per instance; the action methods return
    /// the MessageItem they were given, updated in place, instead of throwing, so callers read
    /// success or failure from its Result.
    /// </summary>
    class Helpers
    {

#region private_Members

        /// <summary>
        /// Null until MakeSession succeeds, and null again after a failed attempt or SessionLogOff,
        /// which is what makes Session() try to build a new one.
        /// </summary>
        private RDOSession session;
        /// <summary>
        /// Retry limit shared by the session and the client; with a value of 3, failure counts of 1
        /// through 3 still allow another attempt, and the fourth failure exceeds it.
        /// </summary>
        private int maxSessionFailures = 3;
        /// <summary>
        /// Consecutive COM failures while creating or logging on the session; a successful
        /// MakeSession resets it to zero.
        /// </summary>
        private int sessionFailures;
        /// <summary>
        /// Once set, Session() stops calling MakeSession, the only place that clears it, so the
        /// flag stays set for the life of the instance and ThrowIfPermanentFailure throws on every
        /// later action.
        /// </summary>
        private bool sessionPermanentFailure;

        /// <summary>
        /// Current service client; Client() recreates it whenever it is null or its handshake
        /// fails, and DropClient and SessionLogOff set it to null.
        /// </summary>
        private IClientAccessService client;
        /// <summary>
        /// Counts failed client creations; when it passes maxSessionFailures,
        /// clientPermanentFailure is latched and Client() stops trying.
        /// </summary>
        private int clientFailures;
        private bool clientPermanentFailure;

        private ReaderWriterLockSlim padLock;
        /// <summary>
        /// Serializes session creation in MakeSession so that concurrent callers build at most one
        /// RDOSession.
        /// </summary>
        private ReaderWriterLockSlim sessionLock;
        /// <summary>
        /// Serializes construction of a new service client in Client().
        /// </summary>
        private ReaderWriterLockSlim clientLock;

        /// <summary>
        /// Maximum number of characters of HTML body sent per service call in the piecewise spam
        /// and ham submissions.
        /// </summary>
        private int maxString = 8192;
        /// <summary>
        /// Size in bytes of each chunk read from the exported MIME file in ThisIsSpamFull.
        /// </summary>
        private int maxArray = 16384;
        /// <summary>
        /// MakeSession combines these folder and file names with the application base directory to
        /// locate the 32-bit and 64-bit Redemption libraries.
        /// </summary>
        private string redemptionFolder = "Redemption";
        private string redemptionDll = "Redemption.dll";
        private string redemption64Dll = "Redemption64.dll";
        /// <summary>
        /// Snapshot files holding the lists sent to the service by the previous synchronization;
        /// each sync compares the live Outlook list with its snapshot and then overwrites the
        /// snapshot.
        /// </summary>
        private string contactsFile = "Contacts.xml";
        private string blocklistFile = "Blocklist.xml";
        private string whitelistFile = "Whitelist.xml";
        /// <summary>
        /// The two folder levels between the user's roaming application-data folder and the
        /// snapshot files.
        /// </summary>
        private string company = "LANDETRO";
        private string product = "MailEssentials SpamTag";
        /// <summary>
        /// Cache filled by Sid(); while it is empty or whitespace, the next Sid() call resolves it
        /// again from MAPI.
        /// </summary>
        private string sid = string.Empty;

#endregion private_Members

#region internal_Members

        /// <summary>
        /// Settings passed to WCFClient each time a client is built, including the flag that
        /// controls whether SSL certificate errors are ignored.
        /// </summary>
        internal ClientServiceProps clientProps;
        /// <summary>
        /// Windows locale identifier of the Outlook UI, which GetInbox and GetJunk use to pick
        /// localized folder names; it must hold a valid identifier when those run, because the
        /// CultureInfo constructor throws for unknown ones.
        /// </summary>
        internal int outlookLCID = -1;
        /// <summary>
        /// MAPI object handed over by the host and assigned to the new session's MAPIOBJECT, so the
        /// session reuses the host's logged-on profile; it must be set before the first Session()
        /// call.
        /// </summary>
        internal object mapiObj;

#endregion internal_Members

        /// <summary>
        /// Creates the locks and an empty ClientServiceProps; no connection is opened until a
        /// method first calls Session() or Client().
        /// </summary>
        public Helpers()
        {
            padLock = new ReaderWriterLockSlim();
            sessionLock = new ReaderWriterLockSlim();
            clientLock = new ReaderWriterLockSlim();
            clientProps = new ClientServiceProps();
        }

        // Create a Redemption Session
        private RDOSession Session()
        {
            // Retries MakeSession until a session exists, the failure count exceeds the limit or a
            // permanent error is latched. With the limit 3, four failed COM attempts raise the
            // count to 4 and end the loop; a non-COM error ends it after one attempt through
            // sessionPermanentFailure.
            while (sessionFailures <= maxSessionFailures && session == null && !SessionPermanentFailure)
            {
                MakeSession();
            }
            // Only the retry-exhaustion path is logged here; a permanent failure latched inside
            // MakeSession has already been logged there.
            if (sessionFailures > maxSessionFailures && session == null)
            {
                sessionPermanentFailure = true;
                Log.Write(string.Format("Error: Redemption Session failed after {0} retries", maxSessionFailures));
            }

            // Returns null when no session could be made, so callers that dereference the result
            // hit an exception, which their own catch blocks turn into a failed result.
            return session;
        }

        // Detaches a Redemption Session
        internal void SessionLogOff()
        {
            // Releases the session's COM wrapper and drops both connections so the next call
            // rebuilds them; the cached sid and the failure flags are left as they are.
            try
            {
                Log.Write("Entering Session Log Off...");
                if (session != null && Marshal.IsComObject(session))
                {
                    Marshal.ReleaseComObject(session);
                }
                session = null;
                // Clearing the client as well forces a new client and handshake on next use, not
                // only a new session.
                client = null;
                Log.Write("Session Log Off finished.");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Redepemtion Session Log Off failed with error: {0}", ex));
            }
        }

        // Create a Redemption Session
        private void MakeSession()
        {
            // Makes one creation attempt under the session lock: it builds the session if needed,
            // attaches it to the host's MAPI object and makes sure it is logged on. A COM error
            // counts toward a retry, and any other error latches permanent failure.
            Log.Write("Entering Session procedure...");
            try
            {
                // Taking the write lock and only then testing session again means that a caller
                // who waited on the lock reuses the session the first caller created instead of
                // building another.
                sessionLock.EnterWriteLock();
                if (session == null)
                {
                    // Setup runtime location of dlls based on the application base directory
                    string dll32 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, redemptionFolder, redemptionDll);
                    // Pointing RedemptionLoader at these files lets it load the library that
                    // matches the process bitness straight from disk.
                    string dll64 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, redemptionFolder, redemption64Dll);
                    RedemptionLoader.DllLocation32Bit = dll32;
                    RedemptionLoader.DllLocation64Bit = dll64;

                    // MAPIOBJECT is set straight after creation so that the session attaches to
                    // the host's existing MAPI logon rather than opening its own.
                    session = RedemptionLoader.new_RDOSession();
                    session.MAPIOBJECT = mapiObj;
                    Log.Write("RDO Session successfully created using current MS Outlook Profile!");
                }
                // If attaching did not leave the session logged on, Logon() is called, which per
                // the log message falls back to the MAPI default profile rather than the profile
                // Outlook is using.
                if (!session.LoggedOn)
                {
                    session.Logon();
                    Log.Write("Warning: RDO Session successfully created using MAPI Default Profile!");
                }
                Log.Write(string.Format("MAPI Profile used: {0}", session.ProfileName));

                // A successful pass clears both the failure count and the permanent flag.
                sessionPermanentFailure = false;
                sessionFailures = 0;
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // COM errors are treated as transient: the half-built session is discarded, and
                // Session() retries while the count stays within the limit.
                sessionFailures++;
                session = null;
                Log.Write(string.Format("Warning: Failed to Logon to Session with error {0}", comEx.Message));
            }
            catch (Exception ex)
            {
                // Any other error, such as the library failing to load, latches the permanent flag
                // so that no further attempts are made.
                sessionPermanentFailure = true;
                session = null;
                Log.Write(string.Format("Error: Permanent error whilst loading Redemption Session with error {0}", ex));
            }
            finally
            {
                // The held-lock check covers the case where EnterWriteLock itself threw, when
                // there is nothing to release.
                if (sessionLock.IsWriteLockHeld)
                {
                    sessionLock.ExitWriteLock();
                }
            }
        }

        // Create or Recycle Web Service Client
        private IClientAccessService Client()
        {
            // An existing client is verified with a handshake on every call, so each service
            // operation costs one extra round trip; once the client has permanently failed, the
            // current value is returned with no attempt at all.
            if (!clientPermanentFailure && (client == null || !ClientHandShake()))
            {
                try
                {
                    // A new WCFClient is built from the current clientProps each time, so changes
                    // to those settings take effect at the next recreation.
                    clientLock.EnterWriteLock();
                    WCFClient wcfClient = new WCFClient(clientProps.IgnoreSSLErros);
                    client = wcfClient.GetClient(clientProps);
                }
                catch (Exception ex)
                {
                    Log.Write(string.Format("Warning: Web Service Client creation failed with error {0}", ex));
                    clientFailures++;
                    // The fourth failed creation makes the count 4, which exceeds the limit of 3
                    // and latches clientPermanentFailure.
                    if (clientFailures > maxSessionFailures)
                    {
                        clientPermanentFailure = true;
                        Log.Write(string.Format("Error: Web Service Client Session failed after {0} retries", maxSessionFailures));
                    }
                }
                finally
                {
                    if (clientLock.IsWriteLockHeld)
                    {
                        clientLock.ExitWriteLock();
                    }
                }
            }

            // When creation throws, client keeps its previous value, which is either null or the
            // client that just failed its handshake.
            return client;
        }

        // Checks that connection is still superb
        private bool ClientHandShake()
        {
            // Any exception from the service call counts as a failed handshake, which makes
            // Client() rebuild the client.
            bool result = false;
            try
            {
                result = client.HandShake();
            }
            catch (Exception)
            {
                result = false;
            }

            Log.Write(string.Format("Web Service Client handshake is {0}", result));
            return result;
        }

        // Enables recycling of the Web Service Client
        internal void DropClient()
        {
            // Forces Client() to build a new client on its next call without touching the session.
            client = null;
        }

        internal bool SessionPermanentFailure
        {
            get
            {
                return sessionPermanentFailure;
            }
        }

        internal bool ClientPermanentFailure
        {
            get
            {
                return clientPermanentFailure;
            }
        }

        /// <summary>
        /// Gate called by the action methods after sanitizing. The session flag is tested before
        /// the client flag, and if neither is set the global cancel flag is checked, so a
        /// cancellation surfaces as OperationCanceledException.
        /// </summary>
        internal void ThrowIfPermanentFailure()
        {
            if (SessionPermanentFailure)
            {
                throw new SessionPermanentFailureException("Redemption Permanent Failure");
            }
            else if (ClientPermanentFailure)
            {
                throw new ClientPermanentFailureException("WCF Client Permanent Failure");
            }

            ThrowIfCancelOps();
        }

        /// <summary>
        /// Checks only the client flag; unlike ThrowIfPermanentFailure, it ignores the session
        /// state and the cancel flag.
        /// </summary>
        internal void ThrowIfClientPermanentFailure()
        {
            if (ClientPermanentFailure)
            {
                throw new ClientPermanentFailureException("Client Permanent Failure");
            }
        }

        /// <summary>
        /// Turns the shared Manager.CancelOps flag into OperationCanceledException, which the
        /// action methods catch and log as a cancellation while leaving Result untouched.
        /// </summary>
        private void ThrowIfCancelOps()
        {
            if (Manager.CancelOps)
            {
                throw new OperationCanceledException();
            }
        }

        // Extracts the Cache Key or Sid
        private string Sid()
        {
            // Resolves an identifier for the logged-on MAPI user by trying, in order, the NT
            // account SID, the NT account name, the SMTP address and finally the SMTP address of
            // the first POP3 account; the first non-blank value is cached in sid.
            try
            {
                // A cached value skips every MAPI call.
                if (string.IsNullOrWhiteSpace(sid))
                {
                    IRDOAddressEntry currentUser = Session().CurrentUser;
                    sid = currentUser.NTAccountSid;
                    Log.Write(string.Format("MAPI logged on user's NT Account Sid: {0}", sid));
                    if (string.IsNullOrWhiteSpace(sid))
                    {
                        sid = currentUser.NTAccountName;
                        Log.Write(string.Format("MAPI logged on user's NT Account Name: {0}", sid));
                        if (string.IsNullOrWhiteSpace(sid))
                        {
                            sid = currentUser.SMTPAddress;
                            Log.Write(string.Format("MAPI logged on user's SMTP Address: {0}", sid));
                            if (string.IsNullOrWhiteSpace(sid))
                            {
                                // Accounts are scanned in collection order, and the loop stops at
                                // the first POP3 account; if there is none, sid stays blank and
                                // the next call starts the chain again.
                                RDOAccounts accounts = Session().Accounts;
                                foreach (RDOAccount account in accounts)
                                {
                                    if (account.AccountType == rdoAccountType.atPOP3)
                                    {
                                        RDOPOP3Account pop = (RDOPOP3Account)account;
                                        sid = pop.SMTPAddress;
                                        Log.Write(string.Format("Logged on user's SMTP Address from MS Outlook POP3/SMTP Account: {0}", sid));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                return sid;
            }
            catch (Exception ex)
            {
                // Any failure, including a null session from Session(), clears the cache and
                // returns an empty string.
                sid = string.Empty;
                Log.Write(string.Format("Error: Returning Sid failed with error {0}", ex));
                return sid;
            }
        }

        // Sanitize MessageItem Props
        private MessageItem PropFillMessage(MessageItem messageItem, CancellationToken ct)
        {
            // Fills the sender fields of messageItem from the MAPI message named by its EntryID
            // and StoreID and sets a provisional Result: None for a usable SMTP sender, NotSuccess
            // for a blank SMTP address or any error, and Internal for an Exchange sender. Sender
            // types other than SMTP and EX leave the fields and Result untouched.
            RDOMail rdoMail = null;
            try
            {
                ct.ThrowIfCancellationRequested();

                // Items already marked Sanitized are returned unchanged, so repeated calls within
                // one action cost no MAPI lookups.
                if (!messageItem.Sanitized)
                {
                    rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);
                    // The address type is compared case-insensitively, so "smtp" and "SMTP" take
                    // the same branch.
                    if (string.Equals(rdoMail.SenderEmailType, "SMTP", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (string.IsNullOrWhiteSpace(rdoMail.SenderEmailAddress))
                        {
                            // Blanking both the address and the domain makes the later list
                            // methods skip both branches, so no service call is made for this
                            // sender.
                            messageItem.SenderEmailAddress = string.Empty;
                            messageItem.SenderName = string.Empty;
                            messageItem.Subject = string.Empty;
                            messageItem.SenderEmailDomain = string.Empty;
                            messageItem.Result = ClientAccessResult.NotSuccess;
                            Log.Write("Warning: Properties Fill Message detected an empty Sender Email Address");
                        }
                        else
                        {
                            messageItem.SenderEmailAddress = rdoMail.SenderEmailAddress;
                            messageItem.SenderName = rdoMail.SenderName;
                            messageItem.Subject = rdoMail.Subject;
                            // MailAddress throws FormatException for an address it cannot parse,
                            // which sends the item to the catch with NotSuccess.
                            System.Net.Mail.MailAddress address = new System.Net.Mail.MailAddress(rdoMail.SenderEmailAddress);
                            // The domain is stored as a wildcard pattern: an address whose host is
                            // H yields "*@H", which is the form the block and white lists receive
                            // when UseEmailDomain is set.
                            messageItem.SenderEmailDomain = string.Format("*@{0}", address.Host); ;
                            messageItem.Result = ClientAccessResult.None;
                        }
                    }
                    else if (string.Equals(rdoMail.SenderEmailType, "EX", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Exchange senders are flagged Internal without their address fields being
                        // filled here; BuildNotification shows the internal-sender message for
                        // this Result unless a later service call overwrites it.
                        messageItem.Result = ClientAccessResult.Internal;
                    }
                    // prevent future resanitization
                    messageItem.Sanitized = true;
                }
                return messageItem;
            }
            catch (Exception ex)
            {
                // Marking the item sanitized even on failure stops the callers' Sanitized checks
                // from repeating a lookup that already failed.
                messageItem.Sanitized = true;
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: Properties Fill Message failed with error: {0}", ex));
                return messageItem;
            }
            finally
            {
                // The message wrapper is released on every path, so the COM object does not stay
                // alive until garbage collection.
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
            }
        }

        // Add Sender to Personal Blocklist
        internal MessageItem AddToPersonalBlockList(MessageItem messageItem, CancellationToken ct)
        {
            // Sends the sender's domain pattern or address to the personal block list and stores
            // the service result in messageItem.Result. A cancellation leaves Result as it was,
            // and any other exception sets it to NotSuccess.
            try
            {
                Log.Write("Entering Add To Personal BlockList procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    // Sanitizing runs before the permanent-failure check, so a session failure hit
                    // while reading the message is reported by ThrowIfPermanentFailure.
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                // The domain is used only when the caller asked for it and a domain was extracted;
                // otherwise the address is tried. If both are empty, no call is made and Result
                // keeps the value PropFillMessage set.
                if (messageItem.UseEmailDomain && !string.IsNullOrEmpty(messageItem.SenderEmailDomain))
                {
                    messageItem.Result = Client().AddToPersonalBlocklist(messageItem.SenderEmailDomain);
                    Log.Write(string.Format("Email Domain {0} was added to the Personal Block List", messageItem.SenderEmailDomain));
                }
                else if (!string.IsNullOrEmpty(messageItem.SenderEmailAddress))
                {
                    messageItem.Result = Client().AddToPersonalBlocklist(messageItem.SenderEmailAddress);
                    Log.Write(string.Format("Email address {0} was added to the Personal Block List", messageItem.SenderEmailAddress));
                }

            }
            catch (OperationCanceledException)
            {
                // A cancellation is logged as a warning only; the item is returned with whatever
                // Result it already had.
                Log.Write("Warning: Add to Personal Blocklist task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: Add to Personal Blocklist failed with error {0}", ex));
            }
            return messageItem;
        }

        // Add Sender to GLobal Blocklist
        internal MessageItem AddToGlobalBlockList(MessageItem messageItem, CancellationToken ct)
        {
            try
            {
                // Follows the same flow as the personal block list but sends to the global block
                // list, with a second cancellation check just before the service call.
                Log.Write("Entering Add To Global BlockList procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();
                ct.ThrowIfCancellationRequested();

                if (messageItem.UseEmailDomain && !string.IsNullOrEmpty(messageItem.SenderEmailDomain))
                {
                    messageItem.Result = Client().AddToGlobalBlocklist(messageItem.SenderEmailDomain);
                    Log.Write(string.Format("Email Domain {0} was added to the Global Block List", messageItem.SenderEmailDomain));
                }
                else if (!string.IsNullOrEmpty(messageItem.SenderEmailAddress))
                {
                    messageItem.Result = Client().AddToGlobalBlocklist(messageItem.SenderEmailAddress);
                    Log.Write(string.Format("Email address {0} was added to the Global Block List", messageItem.SenderEmailAddress));
                }

            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Add to Global Blocklist task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: Add to Global Blocklist failed with error {0}", ex));
            }
            return messageItem;
        }

        // Add Sender to Personal Whitelist
        internal MessageItem AddToPersonalWhiteList(MessageItem messageItem, CancellationToken ct)
        {
            try
            {
                // Adds the sender's domain pattern or address to the personal white list, with the
                // same order of sanitizing, failure gate and domain-then-address choice as the
                // block-list methods.
                Log.Write("Entering Add To Personal WhiteList procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                if (messageItem.UseEmailDomain && !string.IsNullOrEmpty(messageItem.SenderEmailDomain))
                {
                    messageItem.Result = Client().AddToPersonalWhitelist(messageItem.SenderEmailDomain);
                    Log.Write(string.Format("Email Domain {0} was added to the Personal White List", messageItem.SenderEmailDomain));
                }
                else if (!string.IsNullOrEmpty(messageItem.SenderEmailAddress))
                {
                    messageItem.Result = Client().AddToPersonalWhitelist(messageItem.SenderEmailAddress);
                    Log.Write(string.Format("Email address {0} was added to the Personal White List", messageItem.SenderEmailAddress));
                }

            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Add To Personal Whitelist task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: Add To Personal Whitelist failed with error {0}", ex));
            }
            return messageItem;
        }

        // Add Sender to Global Whitelist
        internal MessageItem AddToGlobalWhiteList(MessageItem messageItem, CancellationToken ct)
        {
            try
            {
                // Global white-list counterpart; a failed or cancelled call is handled exactly as
                // in the other list methods.
                Log.Write("Entering Add To Global WhiteList procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                if (messageItem.UseEmailDomain && !string.IsNullOrEmpty(messageItem.SenderEmailDomain))
                {
                    messageItem.Result = Client().AddToGlobalWhitelist(messageItem.SenderEmailDomain);
                    Log.Write(string.Format("Email Domain {0} was added to the Global White List", messageItem.SenderEmailDomain));
                }
                else if (!string.IsNullOrEmpty(messageItem.SenderEmailAddress))
                {
                    messageItem.Result = Client().AddToGlobalWhitelist(messageItem.SenderEmailAddress);
                    Log.Write(string.Format("Email address {0} was added to the Global White List", messageItem.SenderEmailAddress));
                }

            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Add To Global Whitelist task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: Add To Global Whitelist failed with error {0}", ex));
            }
            return messageItem;
        }

        // Move Email to Inbox
        internal string MoveToInbox(MessageItem messageItem, CancellationToken ct)
        {
            // Moves the message to its store's Inbox, but only after a list action has set Result
            // to Success, and returns the moved item's EntryID. An empty string means nothing was
            // moved, because of an earlier result, a cancellation or an error.
            RDOMail rdoMail = null;
            RDOFolder rdoFolder = null;
            RDOStore rdoStore = null;
            RDOMail movedRdoMail = null;
            string movedMessageId = string.Empty;
            try
            {
                Log.Write("Entering Move To Inbox procedure...");
                ct.ThrowIfCancellationRequested();

                // Any Result other than Success, including Duplicate, skips the move.
                if (messageItem.Result == ClientAccessResult.Success)
                {
                    rdoStore = Session().GetStoreFromID(messageItem.StoreID);
                    // GetDefaultFolder can return null for a store with no default Inbox; in that
                    // case GetInbox finds or creates one.
                    rdoFolder = rdoStore.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);

                    // This is checked after the store is opened, so a failure flag set while
                    // getting the store stops the move.
                    ThrowIfPermanentFailure();

                    if (rdoFolder == null)
                    {
                        rdoFolder = GetInbox(rdoStore);
                    }
                    if (rdoFolder != null)
                    {
                        rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);
                        // The item returned by Move carries the EntryID the message has in its new
                        // folder; that value is returned so the caller can find the message again.
                        movedRdoMail = rdoMail.Move(rdoFolder);
                        movedMessageId = movedRdoMail.EntryID;
                        Log.Write("Email was moved to Inbox");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: MoveToInbox task was cancelled!");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: MoveToInbox failed with error {0}", ex));
            }
            finally
            {
                // All four wrappers are released whether or not the move happened; each is
                // null-checked because the method can fail at any step.
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
                if (movedRdoMail != null && Marshal.IsComObject(movedRdoMail))
                {
                    Marshal.ReleaseComObject(movedRdoMail);
                }
                if (rdoFolder != null && Marshal.IsComObject(rdoFolder))
                {
                    Marshal.ReleaseComObject(rdoFolder);
                }
                if (rdoStore != null && Marshal.IsComObject(rdoStore))
                {
                    Marshal.ReleaseComObject(rdoStore);
                }
            }
            return movedMessageId;
        }

        /// <summary>
        /// Finds the Inbox among the store's top-level folders by its localized name, or creates
        /// one and registers it as the default Inbox.
        /// </summary>
        private RDOFolder GetInbox(RDOStore store)
        {
            CultureInfo outlookCulture = new CultureInfo(outlookLCID);
            // The culture name is lowercased and looked up in the supported-culture list, and the
            // same index picks the matching entry from GetLanguages, so the two lists must stay in
            // the same order.
            int index = SupportedLanguages.GetLanguageCultures().IndexOf(outlookCulture.Name.ToLowerInvariant());
            Language language = index > -1 ? SupportedLanguages.GetLanguages()[index] : null;

            if (index > -1)
            {
                // Redemption folder collections are indexed from 1, so the loop runs from 1 to
                // Count inclusive.
                for (int i = 1; i <= store.IPMRootFolder.Folders.Count; i++)
                {
                    RDOFolder folder = store.IPMRootFolder.Folders[i];
                    for (int c = 0; c < language.InboxFolder.Count; c++)
                    {
                        // Names are compared with ordinal, case-sensitive equality, so a folder
                        // whose name differs only in case does not match and a new folder is
                        // created.
                        if (string.Equals(language.InboxFolder[c], folder.Name))
                        {
                            return folder;
                        }
                    }

                }
            }
            else
            {
                // For an unsupported culture, no existing folder is searched; the first supported
                // language supplies the name of the folder to create.
                language = SupportedLanguages.GetLanguages()[0];
            }

            // The first name in the language's inbox list becomes the name of the new folder.
            RDOFolder inbox = store.IPMRootFolder.Folders.Add(language.InboxFolder[0]);
            RDOFolder2 f2 = (RDOFolder2)inbox;
            // Registering the folder as the default Inbox makes later GetDefaultFolder calls on
            // this store return it, so the search and creation normally happen once per store.
            f2.SetAsDefaultFolder((int)rdoDefaultFolders.olFolderInbox);

            Log.Write("A new Inbox was created and set as the default Inbox Folder");

            return inbox;
        }

        // Move Email to Junk
        internal  string MoveToJunk(MessageItem messageItem, CancellationToken ct)
        {
            // Junk counterpart of MoveToInbox, with the same Success precondition, the same
            // fallback to finding or creating the folder and the same empty-string return when
            // nothing moves.
            RDOMail rdoMail = null;
            RDOFolder rdoFolder = null;
            RDOStore rdoStore = null;
            RDOMail movedRdoMail = null;
            string movedMessageId = string.Empty;
            try
            {
                Log.Write("Entering Move To Junk procedure...");
                ct.ThrowIfCancellationRequested();

                if (messageItem.Result == ClientAccessResult.Success)
                {
                    rdoStore = Session().GetStoreFromID(messageItem.StoreID);
                    rdoFolder = rdoStore.GetDefaultFolder(rdoDefaultFolders.olFolderJunk);

                    ThrowIfPermanentFailure();

                    if (rdoFolder == null)
                    {
                        // A store without a default Junk folder gets one from GetJunk.
                        rdoFolder = GetJunk(rdoStore);
                    }
                    if (rdoFolder != null)
                    {
                        rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);
                        movedRdoMail = rdoMail.Move(rdoFolder);
                        movedMessageId = movedRdoMail.EntryID;
                        Log.Write("Email was moved to Junk Folder");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: MoveToJunk task was cancelled!");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: MoveToJunk failed with error {0}", ex));
            }
            finally
            {
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
                if (movedRdoMail != null && Marshal.IsComObject(movedRdoMail))
                {
                    Marshal.ReleaseComObject(movedRdoMail);
                }
                if (rdoFolder != null && Marshal.IsComObject(rdoFolder))
                {
                    Marshal.ReleaseComObject(rdoFolder);
                }
                if (rdoStore != null && Marshal.IsComObject(rdoStore))
                {
                    Marshal.ReleaseComObject(rdoStore);
                }
            }
            return movedMessageId;
        }

        /// <summary>
        /// Does the same lookup as GetInbox, but against the language's junk-folder names, and
        /// registers a created folder as the default Junk folder.
        /// </summary>
        private RDOFolder GetJunk(RDOStore store)
        {
            CultureInfo outlookCulture = new CultureInfo(outlookLCID);
            int index = SupportedLanguages.GetLanguageCultures().IndexOf(outlookCulture.Name.ToLowerInvariant());
            Language language = index > -1 ? SupportedLanguages.GetLanguages()[index] : null;

            if (index > -1)
            {
                for (int i = 1; i <= store.IPMRootFolder.Folders.Count; i++)
                {
                    RDOFolder folder = store.IPMRootFolder.Folders[i];
                    for (int c = 0; c < language.JunkEmailFolder.Count; c++)
                    {
                        if (string.Equals(language.JunkEmailFolder[c], folder.Name))
                        {
                            return folder;
                        }
                    }

                }
            }
            else
            {
                language = SupportedLanguages.GetLanguages()[0];
            }

            RDOFolder junk = store.IPMRootFolder.Folders.Add(language.JunkEmailFolder[0]);
            RDOFolder2 f2 = (RDOFolder2)junk;
            f2.SetAsDefaultFolder((int)rdoDefaultFolders.olFolderJunk);

            Log.Write("A new Junk Folder was created and set as the default Junk Folder");

            return junk;
        }

        // Submit Spam for Anaylsis
        internal MessageItem ThisIsSpam(MessageItem messageItem, CancellationToken ct)
        {
            // Submits the message for spam analysis, choosing the upload method by the message
            // size that MAPI reports.
            RDOMail rdoMail = null;
            try
            {
                Log.Write("Entering This Is Spam procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                // The message is opened here only to read its size; each sub-method opens it again
                // and releases its own wrapper.
                rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);

                long messageSize = rdoMail.Size;
                // Messages larger than 2,097,152 bytes send only body text and attachment
                // metadata, while messages at or below that size upload the whole RFC 822 file.
                // For example, a 3,000,000-byte message takes the partial path, and a message of
                // exactly 2,097,152 bytes takes the full path.
                if (messageSize > 2097152)
                {
                    // Over 2MB in size, perform partial transfer
                    messageItem = ThisIsSpamPartial(messageItem, ct);
                }
                else
                {
                    // Transfer under 2MB in size
                    messageItem = ThisIsSpamFull(messageItem, ct);
                }
                // The sub-methods catch their own errors and set Result themselves, so the value
                // returned here is already final.
                return messageItem;
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: This Is Spam task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: This Is Spam failed with error {0}", ex));
            }
            finally
            {
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
            }
            return messageItem;
        }

        // Submit Spam Partial
        private MessageItem ThisIsSpamPartial(MessageItem messageItem, CancellationToken ct)
        {
            // Submits spam piecewise: the HTML body is split into pieces of maxString characters,
            // all tagged with one group Guid, and only the last piece carries the subject, the
            // attachment list and the final flag.
            RDOMail rdoMail = null;
            string rdoSubject = string.Empty;
            string rdoBody = string.Empty;
            List<ClientAttachment> attachments = new List<ClientAttachment>();

            try
            {
                Log.Write("Entering This Is Spam Partial transfer procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                // A fresh Guid per submission lets the service join pieces that arrive in separate
                // calls.
                Guid groupMsg = Guid.NewGuid();

                rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);
                rdoSubject = rdoMail.Subject;
                rdoBody = rdoMail.HTMLBody;

                // A null or blank subject and body are normalized to empty strings, so the length
                // checks below never see null.
                if (string.IsNullOrWhiteSpace(rdoSubject))
                {
                    rdoSubject = string.Empty;
                }
                if (string.IsNullOrWhiteSpace(rdoBody))
                {
                    rdoBody = string.Empty;
                }
                attachments.Clear();
                // Attachments are described by file name and size only; their contents are not
                // uploaded.
                if (rdoMail.Attachments != null)
                {
                    for (int x = 1; x <= rdoMail.Attachments.Count; x++)
                    {
                        ClientAttachment clientAttachment = new ClientAttachment();
                        clientAttachment.Name = (string)rdoMail.Attachments[x].FileName;
                        clientAttachment.Size = (long)rdoMail.Attachments[x].FileSize;

                        attachments.Add(clientAttachment);
                    }
                }

                // With an empty body the loop below does not run, no service call is made and
                // Result keeps the value PropFillMessage set; cancellation is also checked again
                // before every non-final piece.
                ThrowIfCancelOps();

                // Transfer partial message
                while (rdoBody.Length > 0)
                {
                    // For a 20,000-character body, this sends 8,192 characters twice as non-final
                    // pieces and then the remaining 3,616 with the final flag; a body of 8,192
                    // characters or fewer goes out in one final call.
                    if (rdoBody.Length > maxString)
                    {
                        string partial = rdoBody.Substring(0, maxString);
                        ThrowIfCancelOps();
                        if (Client().AddToSpam(groupMsg, null, partial, null, false) == ClientAccessResult.NotSuccess)
                        {
                            // A rejected piece stops the rest; the throw lands in the general
                            // catch, which sets Result to NotSuccess.
                            throw new Exception("Add To Spam Partial transfer failed during transfer to service");
                        }
                        rdoBody = rdoBody.Substring(maxString);
                    }
                    else
                    {
                        // Only the final call's result is stored, so Result reflects the whole
                        // submission once every earlier piece has been accepted.
                        messageItem.Result = Client().AddToSpam(groupMsg, rdoSubject, rdoBody, attachments, true);
                        rdoBody = string.Empty;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: This Is Spam Partial transfer task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: This Is Spam Partial transfer failed with error {0}", ex));
            }
            finally
            {
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
            }
            return messageItem;
        }

        // Submit Spam Full
        private MessageItem ThisIsSpamFull(MessageItem messageItem, CancellationToken ct)
        {
            // Exports the message as an RFC 822 MIME file and streams it to the service in
            // maxArray-byte chunks: first a Start chunk, then Continue chunks, then an End call
            // without data.
            RDOMail rdoMail = null;
            string mimeFile = null;
            try
            {
                Log.Write("Entering This Is Spam Full transfer procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);
                // GetTempFileName creates an empty, uniquely named file, SaveAs writes the message
                // into it, and the finally deletes it.
                mimeFile = Path.GetTempFileName();
                rdoMail.SaveAs(mimeFile, rdoSaveAsType.olRFC822);

                // Transfer entire message
                using (FileStream file = new FileStream(mimeFile, FileMode.Open))
                {
                    bool complete = false;
                    // One buffer is reused for every full chunk; only a short last chunk is copied
                    // into an array of the right size.
                    byte[] buffer = new byte[maxArray];
                    int bytesRead = 0;
                    ClientAccessResult result = ClientAccessResult.None;

                    while (!complete)
                    {
                        int realRead = 0;
                        // Read may return fewer bytes than requested even before the end of the
                        // file, so reading repeats until the buffer is full or Read returns 0 at
                        // the end of the file.
                        while (realRead < buffer.Length)
                        {
                            int dataRead = file.Read(buffer, realRead, buffer.Length - realRead);
                            if (dataRead == 0)
                            {
                                break;
                            }
                            realRead += dataRead;
                        }
                        if (realRead != 0)
                        {
                            byte[] chunk = buffer;
                            if (realRead < buffer.Length)
                            {
                                chunk = new byte[realRead];
                                Array.Copy(buffer, chunk, realRead);
                            }
                            // bytesRead is still zero only for the first chunk, which is sent with
                            // the Start marker; every later chunk uses Continue.
                            if (bytesRead == 0)
                            {
                                result = Client().AddToSpam(chunk, ClientAccessChunkStat.AddToSpamStart);
                            }
                            else
                            {
                                result = Client().AddToSpam(chunk, ClientAccessChunkStat.AddToSpamContinue);
                            }
                            bytesRead += realRead;
                            // A rejected chunk ends the loop at once, no End call is made, and
                            // NotSuccess becomes the item's Result.
                            if (result == ClientAccessResult.NotSuccess)
                            {
                                Log.Write("Error: This Is Spam Full transfer failed during transit!");
                                complete = true;
                            }
                        }
                        // A read that did not fill the buffer means the file is used up, so End is
                        // sent. With 40,000 bytes the chunks are 16,384 (Start), then 16,384 and
                        // 7,232 (Continue), then End; with exactly 32,768 bytes a third read
                        // returns nothing and End follows the two full chunks.
                        if (!complete && realRead != buffer.Length)
                        {
                            result = Client().AddToSpam(null, ClientAccessChunkStat.AddToSpamEnd);
                            if (result == ClientAccessResult.NotSuccess)
                            {
                                Log.Write("Error: This Is Spam Full transfer failed during transit!");
                            }
                            else
                            {
                                Log.Write("This Is Spam Full transfer completed successfully!");
                            }
                            complete = true;
                        }
                    }
                    // Result is the outcome of the last call made, which is either End on success
                    // or the failing chunk.
                    messageItem.Result = result;
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: This Is Spam Full transfer task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: This Is Spam Full transfer failed with error {0}", ex));
            }
            finally
            {
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
                // Once created, the temp file is removed on every path; File.Delete does nothing
                // if the file no longer exists.
                if (mimeFile != null)
                {
                    File.Delete(mimeFile);
                }
            }
            return messageItem;
        }

        // Submit Ham for Anaylsis
        internal MessageItem ThisIsHam(MessageItem messageItem, CancellationToken ct)
        {
            // Submits the message as legitimate mail using only the piecewise method, whatever its
            // size, with the same piece size, group Guid and final-flag scheme as
            // ThisIsSpamPartial.
            RDOMail rdoMail = null;
            string rdoSubject = string.Empty;
            string rdoBody = string.Empty;
            List<ClientAttachment> attachments = new List<ClientAttachment>();

            try
            {
                Log.Write("Entering This Is Ham procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                Guid groupMsg = Guid.NewGuid();

                rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);
                rdoSubject = rdoMail.Subject;
                rdoBody = rdoMail.HTMLBody;

                if (string.IsNullOrWhiteSpace(rdoSubject))
                {
                    rdoSubject = string.Empty;
                }
                if (string.IsNullOrWhiteSpace(rdoBody))
                {
                    rdoBody = string.Empty;
                }

                attachments.Clear();
                if (rdoMail.Attachments != null)
                {
                    attachments = new List<ClientAttachment>();
                    for (int x = 1; x <= rdoMail.Attachments.Count; x++)
                    {
                        ClientAttachment clientAttachment = new ClientAttachment();
                        clientAttachment.Name = (string)rdoMail.Attachments[x].FileName;
                        clientAttachment.Size = (long)rdoMail.Attachments[x].FileSize;

                        attachments.Add(clientAttachment);
                    }
                }

                // Partial Transfers Only
                if (string.IsNullOrWhiteSpace(rdoBody))
                {
                    // A blank body is treated as success without contacting the service, whereas
                    // the spam path leaves Result unchanged in that case.
                    Log.Write("Nothing to submit for Bayesian training since body is empty. Setting result to Success.");
                    messageItem.Result = ClientAccessResult.Success;
                }
                else
                {
                    while (rdoBody.Length > 0)
                    {
                        if (rdoBody.Length > maxString)
                        {
                            string partial = rdoBody.Substring(0, maxString);
                            ThrowIfCancelOps();
                            // A rejected piece stops the submission, and the general catch sets
                            // NotSuccess.
                            if (Client().AddToLegit(groupMsg, null, partial, null, false) == ClientAccessResult.NotSuccess)
                            {
                                throw new Exception("Add To Legit failed during transfer to service");
                            }
                            rdoBody = rdoBody.Substring(maxString);
                        }
                        else
                        {
                            // The last piece carries the subject, the attachment list and the
                            // final flag, and its result becomes messageItem.Result.
                            messageItem.Result = Client().AddToLegit(groupMsg, rdoSubject, rdoBody, attachments, true);
                            rdoBody = string.Empty;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: This Is Ham task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: This Is Ham failed with error {0}", ex));
            }
            finally
            {
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
            }
            return messageItem;
        }

        // Add Sender to Personal Whitelist
        internal MessageItem AddDiscussion(MessageItem messageItem, CancellationToken ct)
        {
            // Whitelists a discussion partner. The sender's display name, cut down to the part
            // inside angle brackets when there is one, goes to the personal white list; if the
            // service answers Internal, NotSuccess or None, the name the message was received by
            // is tried instead.
            RDOMail rdoMail = null;
            try
            {
                Log.Write("Entering Add Discussion procedure...");
                ct.ThrowIfCancellationRequested();

                if (!messageItem.Sanitized)
                {
                    messageItem = PropFillMessage(messageItem, ct);
                }
                ThrowIfPermanentFailure();

                rdoMail = Session().GetMessageFromID(messageItem.EntryID, messageItem.StoreID);
                string discussionName = rdoMail.SenderName;
                discussionName = ParseMimeAddress(discussionName);
                messageItem.Result = Client().AddToPersonalWhitelist(discussionName);

                // Only these three results trigger the second attempt, and its result replaces the
                // first.
                if ((messageItem.Result == ClientAccessResult.Internal) ||
                    (messageItem.Result == ClientAccessResult.NotSuccess) ||
                    (messageItem.Result == ClientAccessResult.None))
                {
                    discussionName = rdoMail.ReceivedByName;
                    discussionName = ParseMimeAddress(discussionName);
                    messageItem.Result = Client().AddToPersonalWhitelist(discussionName);
                }
                Log.Write(string.Format("Email address {0} was added as a required Discussion", discussionName));
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Add Discussion task was cancelled!");
            }
            catch (Exception ex)
            {
                messageItem.Result = ClientAccessResult.NotSuccess;
                Log.Write(string.Format("Error: Add Discussion failed with error {0}", ex));
            }
            finally
            {
                if (rdoMail != null && Marshal.IsComObject(rdoMail))
                {
                    Marshal.ReleaseComObject(rdoMail);
                }
            }
            return messageItem;
        }

        /// <summary>
        /// Returns the text between the first '&lt;' and the first '&gt;' when both are present, so
        /// "Display Name &lt;inner&gt;" gives "inner"; a string without both brackets is returned
        /// unchanged.
        /// </summary>
        private string ParseMimeAddress(string mimeAddress)
        {

            try
            {
                Log.Write(string.Format("Entered Parse Mime Address: {0}", mimeAddress));
                int start = -1;
                int end = -1;
                start = mimeAddress.IndexOf('<');
                end = mimeAddress.IndexOf('>');
                if ((start > -1) && (end > -1))
                {
                    // If '>' comes before '<', the computed length is negative, Substring throws
                    // and the catch returns the input unchanged; a null input also ends in the
                    // catch and comes back as null.
                    mimeAddress = mimeAddress.Substring(start + 1, end - start - 1);
                }

                return mimeAddress;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Parse Mime Address {0} failed with error {1}", mimeAddress, ex.Message));
                return mimeAddress;
            }
        }

        /// <summary>
        /// Runs the synchronizations selected in synchTasks: contacts first, then blocked senders,
        /// then trusted senders. Each sync method catches its own errors, so one failing does not
        /// stop the next, and the catches here mainly cover the cancellation checks at the start.
        /// </summary>
        internal void SynchTask(SynchTasks synchTasks, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                ThrowIfCancelOps();

                // Outlook Contacts to MEC Whitelist
                if (synchTasks.OutlookContactsSynch)
                {
                    OutlookContactsSynch(ct);
                }

                // Outlook Junk Options to MEC synch
                if (synchTasks.OutlookToMECSynch)
                {
                    // Blocked senders are synchronized before trusted senders; both read the
                    // session's junk-email options but write separate snapshots.
                    OutlookBlockedSendersToMECsynch(ct);
                    OutlookTrustedSendersToMECsynch(ct);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Outlook Contacts and Junk Options Synchronization tasks were cancelled!");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Outlook Contacts and Junk Options Synchronization tasks failed with error: {0}", ex));
            }
        }

        /// <summary>
        /// Mirrors Outlook's blocked-senders list into the personal block list by comparing it with
        /// the snapshot saved by the previous run. Entries new in Outlook are added, entries gone
        /// from Outlook are removed, and the current Outlook list becomes the new snapshot.
        /// </summary>
        private void OutlookBlockedSendersToMECsynch(CancellationToken ct)
        {
            RDOJunkEmailOptions rdoJunkEmailOptions = null;
            Strings rdoBlockedSenders = null;
            try
            {
                ct.ThrowIfCancellationRequested();

                List<string> emailAddresses = new List<string>();

                Log.Write("Entering Outlook Junk Options to MEC Synchronization procedure...");

                rdoJunkEmailOptions = Session().JunkEmailOptions;

                if (rdoJunkEmailOptions.BlockedSenders != null)
                {
                    rdoBlockedSenders = rdoJunkEmailOptions.BlockedSenders;

                    // Redemption string collections are 1-based; the cancel flag is checked before
                    // each entry so that a long list can be interrupted.
                    for (int i = 1; i <= rdoBlockedSenders.Count; i++)
                    {
                        ThrowIfCancelOps();
                        try
                        {
                            string blockedSender = rdoBlockedSenders[i];
                            if (!string.IsNullOrWhiteSpace(blockedSender))
                            {
                                // cater for wildcard at the beginning as required by Redemption
                                if (blockedSender[0] == '@')
                                {
                                    // For example, "@domain" becomes "*@domain"; entries that
                                    // already start with a wildcard, or that hold a full address,
                                    // are kept as they are.
                                    blockedSender = blockedSender.Insert(0, "*");
                                }
                                // Duplicates are dropped using a case-sensitive comparison, so
                                // entries that differ only in case are both kept.
                                if (!emailAddresses.Contains(blockedSender))
                                {
                                    emailAddresses.Add(blockedSender);
                                    Log.Write(string.Format("Outlook Blocked Senders to LANDETRO ME Personal Blocklist to be added: {0}", blockedSender));
                                }
                            }
                        }
                        catch
                        {
                            // One entry that cannot be read is skipped with a warning instead of
                            // stopping the whole sync.
                            Log.Write("Warning: A Blocked Sender failed to be correctly extracted");
                        }
                    }
                }
                else
                {
                    Log.Write("Outlook Blocked Senders list is empty");
                }

                // The snapshot lives under the user's roaming application-data folder;
                // Directory.Create does nothing if the folder already exists.
                string blocklist = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company, product, blocklistFile);
                FileInfo blocklistFileInfo = new FileInfo(blocklist);
                blocklistFileInfo.Directory.Create();
                // A missing or unreadable snapshot loads as an empty list, so every Outlook entry
                // then counts as new and nothing is removed.
                List<string> currentBlockedSenders = Load(blocklist);
                // The full Outlook list is copied before the comparison below removes matched
                // entries from emailAddresses, because the snapshot must hold every entry, not
                // just the additions.
                List<string> blockedSendersToSave = new List<string>(emailAddresses);

                // remove all email addresses that are already synchronized
                int index = -1;

                ThrowIfCancelOps();
                // Walks the snapshot backwards so that RemoveAt does not shift entries still to be
                // visited. For example, a snapshot {a, b} and an Outlook list {b, c} leave {a} to
                // remove and {c} to add, and {b, c} is saved.
                for (int i = currentBlockedSenders.Count - 1; i >= 0; i--)
                {

                    index = -1;
                    // Matching uses case-sensitive string equality.
                    index = emailAddresses.FindIndex(x => x.Equals(currentBlockedSenders[i]));
                    if (index > -1)
                    {
                        currentBlockedSenders.RemoveAt(i);
                        emailAddresses.RemoveAt(index);
                    }
                }

                // Add to MEC
                if (emailAddresses.Count > 0)
                {
                    // Additions go to the service in batches of at most 20 addresses, while the
                    // removals below go in a single call.
                    var chunks = Chunk(emailAddresses, 20);
                    foreach (List<string> chunk in chunks)
                    {
                        Client().AddToPersonalBlocklist(chunk);
                        Log.Write(string.Format("Outlook Blocked Senders to LANDETRO ME Personal Blocklist added: {0}", emailAddresses.Count));
                    }
                }
                else
                {
                    Log.Write("No valid Outlook Blocked Senders found to Add");
                }

                // Delete from MEC
                if (currentBlockedSenders.Count > 0)
                {
                    Client().DelFromPersonalBlocklist(currentBlockedSenders);
                    Log.Write(string.Format("LANDETRO ME Personal Whitelist removed: {0}", currentBlockedSenders.Count));
                }
                else
                {
                    Log.Write("No valid Outlook Blocked Senders found to Remove");
                }

                // The snapshot is written only if no exception escaped the service calls above; an
                // exception skips Save, so the next run sees the same differences and sends them
                // again.
                if (Save(blockedSendersToSave, blocklist))
                {
                    Log.Write(string.Format("Outlook Blocked Senders saved on disk at: {0}", blocklist));
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Outlook BlockedSenders Synchronization to MEC task was cancelled!");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Outlook BlockedSenders to MEC Synchronization failed with error: {0}", ex));
            }
            finally
            {
                // Both wrappers are released in the finally, whether the sync finished, was
                // cancelled or failed.
                if (rdoJunkEmailOptions != null && Marshal.IsComObject(rdoJunkEmailOptions))
                {
                    Marshal.ReleaseComObject(rdoJunkEmailOptions);
                }
                if (rdoBlockedSenders != null && Marshal.IsComObject(rdoBlockedSenders))
                {
                    Marshal.ReleaseComObject(rdoBlockedSenders);
                }
            }
            Log.Write("Outlook BlockedSenders to MEC Synchronization finished.");
        }

        /// <summary>
        /// Applies the same compare-and-snapshot scheme to Outlook's trusted senders against the
        /// personal white list, except that removals are sent one address at a time and skip any
        /// address also present in the contacts snapshot.
        /// </summary>
        private void OutlookTrustedSendersToMECsynch(CancellationToken ct)
        {
            RDOJunkEmailOptions rdoJunkEmailOptions = null;
            Strings rdoTrustedSenders = null;
            try
            {
                ct.ThrowIfCancellationRequested();

                List<string> emailAddresses = new List<string>();

                Log.Write("Entering Outlook Junk Options to MEC Synchronization procedure...");

                rdoJunkEmailOptions = Session().JunkEmailOptions;

                if (rdoJunkEmailOptions.TrustedSenders != null)
                {
                    rdoTrustedSenders = rdoJunkEmailOptions.TrustedSenders;

                    for (int i = 1; i <= rdoTrustedSenders.Count; i++)
                    {
                        ThrowIfCancelOps();
                        try
                        {
                            string trustedSender = rdoTrustedSenders[i];
                            if (!string.IsNullOrWhiteSpace(trustedSender))
                            {
                                // cater for wildcard at the beginning as required by Redemption
                                if (trustedSender[0] == '@')
                                {
                                    trustedSender = trustedSender.Insert(0, "*");
                                }
                                if (!emailAddresses.Contains(trustedSender))
                                {
                                    emailAddresses.Add(trustedSender);
                                    Log.Write(string.Format("Outlook Trusted Senders to LANDETRO ME Personal Whitelist to be added: {0}", trustedSender));
                                }
                            }
                        }
                        catch
                        {
                            Log.Write("Warning: A Trusted Sender failed to be correctly extracted");
                        }
                    }
                }
                else
                {
                    Log.Write("Outlook Trusted Senders list is empty");
                }

                string whitelist = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company, product, whitelistFile);
                FileInfo whitelistFileInfo = new FileInfo(whitelist);
                whitelistFileInfo.Directory.Create();
                List<string> currentTrustedSenders = Load(whitelist);
                
                // necessary e.g. someone may have a MEC whitelisted email in outlook trusted senders that he intends to keep
                string contacts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company, product, contactsFile);
                // The contacts snapshot is only read here; a missing file gives an empty list,
                // which protects no address from removal.
                List<string> currentContacts = Load(contacts);
                List<string> trustedSendersToSave = new List<string>(emailAddresses);

                // remove all email addresses that are already synchronized
                int index = -1;

                ThrowIfCancelOps();
                // This is the same backward comparison as in the blocked-senders sync, with the
                // same case-sensitive matching.
                for (int i = currentTrustedSenders.Count - 1; i >= 0; i--)
                {

                    index = -1;
                    index = emailAddresses.FindIndex(x => x.Equals(currentTrustedSenders[i]));

                    if (index > -1)
                    {
                        currentTrustedSenders.RemoveAt(i);
                        emailAddresses.RemoveAt(index);
                    }
                   
                }

                // Add to MEC
                if (emailAddresses.Count > 0)
                {
                    var chunks = Chunk(emailAddresses, 20);
                    foreach (List<string> chunk in chunks)
                    {
                        Client().AddToPersonalWhitelist(chunk);
                        Log.Write(string.Format("Outlook Trusted Senders to LANDETRO ME Personal Whitelist added: {0}", emailAddresses.Count));
                    }
                }
                else
                {
                    Log.Write("No valid Outlook Trusted Senders found");
                }

                // Delete from MEC
                for (int i = 0; i < currentTrustedSenders.Count; i++)
                {
                    // An address dropped from the trusted senders but still in the contacts
                    // snapshot is not removed, so it stays whitelisted through the contacts sync.
                    if (!currentContacts.Contains(currentTrustedSenders[i]))
                    {
                        Client().DelFromPersonalWhitelist(currentTrustedSenders[i]);
                        Log.Write(string.Format("LANDETRO ME Personal Whitelist removed: {0}", currentTrustedSenders[i]));
                    }
                }

                if (Save(trustedSendersToSave, whitelist))
                {
                    Log.Write(string.Format("Outlook Trusted Senders saved on disk at: {0}", whitelist));
                }
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Outlook Trusted Senders Synchronization to MEC task was cancelled!");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Outlook Trusted Senders to MEC Synchronization failed with error: {0}", ex));
            }
            finally
            {
                if (rdoJunkEmailOptions != null && Marshal.IsComObject(rdoJunkEmailOptions))
                {
                    Marshal.ReleaseComObject(rdoJunkEmailOptions);
                }
                if (rdoTrustedSenders != null && Marshal.IsComObject(rdoTrustedSenders))
                {
                    Marshal.ReleaseComObject(rdoTrustedSenders);
                }
            }
            Log.Write("Outlook Trusted Senders to MEC Synchronization finished.");
        }

        /// <summary>
        /// Collects SMTP addresses from the default Contacts folder and all of its subfolders, then
        /// compares them with the contacts snapshot and updates the personal white list.
        /// </summary>
        private void OutlookContactsSynch(CancellationToken ct)
        {
            RDOFolder rdoFolderContacts = null;
            try
            {
                Log.Write("Entering Outlook Contacts Synchronization procedure...");
                ct.ThrowIfCancellationRequested();

                // The walk starts only from the session's default Contacts folder; contacts kept
                // in other folders outside that tree are not read.
                rdoFolderContacts = Session().GetDefaultFolder(rdoDefaultFolders.olFolderContacts);

                List<string> emailAddresses = new List<string>();
                // Because OutlookContactsIterate rethrows after logging, a failure or cancellation
                // anywhere in the folder tree skips OutlookContactsProcess, so an incomplete
                // contact list is not sent or saved.
                OutlookContactsIterate(rdoFolderContacts, ref emailAddresses, ct);
                OutlookContactsProcess(emailAddresses, ct);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Outlook Contacts Iterate failed: {0}", ex));
            }
            finally
            {
                if (rdoFolderContacts != null && Marshal.IsComObject(rdoFolderContacts))
                {
                    Marshal.ReleaseComObject(rdoFolderContacts);
                }
            }
            Log.Write("Outlook Contacts Synchronization finished.");
        }

        /// <summary>
        /// Walks the tree depth first. It collects each contact item's Email1Address when its type
        /// is SMTP, it is not blank and it has not already been collected, then recurses into every
        /// subfolder with the same list.
        /// </summary>
        private void OutlookContactsIterate(RDOFolder contactsFolder, ref List<string> emailAddresses, CancellationToken ct)
        {
            RDOContactItem contact = null;
            try
            {
                if (contactsFolder.Items != null)
                {
                    for (int i = 1; i <= contactsFolder.Items.Count; i++)
                    {
                        ct.ThrowIfCancellationRequested();

                        // The previous iteration's contact wrapper is released before the next
                        // item is fetched, so at most one contact object stays alive per folder
                        // level.
                        if (contact != null && Marshal.IsComObject(contact))
                        {
                            Marshal.ReleaseComObject(contact);
                        }
                        contact = null;

                        // Items that are not RDOContactItem fail the type test and leave contact
                        // null, so they are skipped.
                        if (contactsFolder.Items[i] is RDOContactItem)
                        {
                            contact = (RDOContactItem)contactsFolder.Items[i];
                        }

                        // Only Email1 is read; a contact's second and third addresses are not
                        // collected.
                        if (contact != null &&
                            !string.IsNullOrWhiteSpace(contact.Email1Address) &&
                            string.Equals(contact.Email1AddressType, "SMTP", StringComparison.InvariantCultureIgnoreCase) &&
                            !emailAddresses.Contains(contact.Email1Address))
                        {
                            emailAddresses.Add(contact.Email1Address);
                            Log.Write(string.Format("Outlook Contacts to LANDETRO ME Personal Whitelist to be added: {0}", contact.Email1Address));
                        }
                    }
                }
                else
                {
                    Log.Write("An Outlook Contacts folder is empty");
                }

                // Recursively keep finding folders
                for (int i = 1; i <= contactsFolder.Folders.Count; i++)
                {
                    RDOFolder subFolder = contactsFolder.Folders[i];
                    // Subfolders are visited after the folder's own items, and each level releases
                    // its last contact in its own finally.
                    OutlookContactsIterate(subFolder, ref emailAddresses, ct);
                }
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Outlook Contacts Iterate failed: {0}", ex));
                // Rethrowing lets OutlookContactsSynch give up the whole sync instead of
                // processing an incomplete list.
                throw;
            }
            finally
            {
                if (contact != null && Marshal.IsComObject(contact))
                {
                    Marshal.ReleaseComObject(contact);
                }
            }
        }

        /// <summary>
        /// Applies the contacts comparison. New addresses are added to the personal white list in
        /// batches of 20, addresses gone from Outlook are removed in one call, and the full
        /// collected list is saved as the new snapshot.
        /// </summary>
        private void OutlookContactsProcess(List<string> emailAddresses, CancellationToken ct)
        {
            try
            {
                string contacts = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), company, product, contactsFile);
                FileInfo contactsFileInfo = new FileInfo(contacts);
                contactsFileInfo.Directory.Create();
                List<string> currentContacts = Load(contacts);
                // The list is copied before the loop below removes matched entries from
                // emailAddresses, so the snapshot keeps every collected address.
                List<string> contactsToSave = new List<string>(emailAddresses);

                // remove all email addresses that are already synchronized
                int index = -1;

                ThrowIfCancelOps();
                // The backward loop works as in the other syncs; only addresses found with exactly
                // the same spelling and case count as already synchronized.
                for (int i = currentContacts.Count - 1; i >= 0; i--)
                {

                    index = -1;
                    index = emailAddresses.FindIndex(x => x.Equals(currentContacts[i]));
                    if (index > -1)
                    {
                        currentContacts.RemoveAt(i);
                        emailAddresses.RemoveAt(index);
                    }
                }

                // Add to MEC
                if (emailAddresses.Count > 0)
                {
                    var chunks = Chunk(emailAddresses, 20);
                    foreach (List<string> chunk in chunks)
                    {
                        Client().AddToPersonalWhitelist(chunk);
                        Log.Write(string.Format("Outlook Contacts to LANDETRO ME Personal Whitelist added: {0}", emailAddresses.Count));
                    }
                }
                else
                {
                    Log.Write("No valid Outlook Contacts found to Add");
                }

                // Delete from MEC
                if (currentContacts.Count > 0)
                {
                    Client().DelFromPersonalWhitelist(currentContacts);
                    Log.Write(string.Format("LANDETRO ME Personal Whitelist removed: {0}", currentContacts.Count));
                }
                else
                {
                    Log.Write("No valid Outlook Contacts found to Remove");
                }

                if (Save(contactsToSave, contacts))
                {
                    Log.Write(string.Format("Outlook Contacts saved on disk at: {0}", contacts));
                }
            }
            catch (Exception ex)
            {
                // Any error, including a cancellation from ThrowIfCancelOps, is logged here and
                // not rethrown, so SynchTask goes on to the junk-option syncs.
                Log.Write(string.Format("Error: A Contact failed to be correctly extracted or added to Personal Whitelist: {0}", ex));
            }
        }

        /// <summary>
        /// Deserializes a snapshot stored as an XML List&lt;string&gt;. A missing file, a parse
        /// error or any other failure yields an empty list, logged as a warning for a missing file
        /// and as an error otherwise.
        /// </summary>
        private List<string> Load(string filePath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
                {
                    // DTD processing is prohibited and no resolver is set, so a document
                    // containing a DTD fails to load and reaches the catch as an empty list.
                    using (XmlReader reader = XmlReader.Create(fileStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        return (List<string>)serializer.Deserialize(reader);
                    }
                }                
            }
            catch (Exception ex)
            {
                if (ex is FileNotFoundException)
                {
                    Log.Write(string.Format("Warning: File {0} was NOT found", filePath));
                }
                else
                {
                    Log.Write(string.Format("Error: Failure whilst loading {0} with error: {1}", filePath, ex.Message));
                }
                return new List<string>();
            }
        }

        /// <summary>
        /// Serializes the list as XML over any existing file and reports success as a bool instead
        /// of throwing.
        /// </summary>
        private bool Save(List<string> list, string filePath)
        {
            try
            {
                StreamWriter fileStream = null;
                XmlSerializer serializer = new XmlSerializer(typeof(List<string>));
                // A StreamWriter opened on a path creates or truncates the file, so the snapshot
                // is replaced rather than appended to.
                using (fileStream = new StreamWriter(filePath))
                {
                    serializer.Serialize(fileStream, list);                    
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure whilst saving {0} with error: {1}", filePath, ex.Message));
                return false;
            }
        }
        

#region Registry

        /// <summary>
        /// Writes one value under HKEY_CURRENT_USER, creating the key path if needed; when subKey
        /// is given, it is appended to key with a backslash. On any failure it logs and returns
        /// false.
        /// </summary>
        internal bool WriteRegistryEntry(string key, string subKey, string valueName, object value, RegistryValueKind valueKind)
        {
            try
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default))
                {
                    if (!string.IsNullOrEmpty(subKey))
                    {
                        key = key + "\\" + subKey;
                    }

                    // CreateSubKey opens an existing key or creates every missing level of the
                    // path.
                    using (RegistryKey thisKey = root.CreateSubKey(key))
                    {
                        thisKey.SetValue(valueName, value, valueKind);
                    }
                }
                Log.Write(string.Format("Writing regkey: {0}[{1}]={2}", key, valueName, value));
                return true;
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Writing regkey task was cancelled!");
                return false;
            }
            catch (Exception ex)
            {                
                Log.Write(string.Format("Error: Failure whilst writing regkey: {0}{1} with error: {2}", key, valueName, ex));
                return false;
            }
        }

        /// <summary>
        /// Looks a value up in three places in a fixed order and returns the first non-null value
        /// as a string: the per-user key, then a fixed machine policy key, then the machine key in
        /// the 32-bit registry view. An empty string means either that the value was not found or
        /// that a read failed.
        /// </summary>
        internal static string GetRegistryEntry(string key, string subKey, string valueName)
        {
            Log.Write(string.Format("GetRegistryEntry >> {0},{1},{2}", key, subKey, valueName));

            string valueData = string.Empty;

            if (!string.IsNullOrEmpty(subKey))
            {
                key = key + "\\" + subKey;
            }

            // The policy entry ignores the key argument and always reads its fixed path, so a
            // policy value is found under the same valueName whatever key the caller passes.
            List<RegistrySource> sources = new List<RegistrySource>()
            {
                // Preferred Locations
                new RegistrySource(RegistryHive.CurrentUser, key, RegistryView.Default),
                new RegistrySource(RegistryHive.LocalMachine, "SOFTWARE\\Policies\\LANDETRO\\MailEssentials\\SpamTag", RegistryView.Default),
                new RegistrySource(RegistryHive.LocalMachine, key, RegistryView.Registry32)
            };

            foreach (RegistrySource source in sources)
            {
                try
                {
                    using (RegistryKey root = RegistryKey.OpenBaseKey(source.Hive, source.View))
                    {
                        using (RegistryKey oneKey = root.OpenSubKey(source.Path))
                        {
                            // A missing key simply moves the search on to the next source.
                            if (oneKey != null)
                            {
                                object data = oneKey.GetValue(valueName);
                                if (data != null)
                                {
                                    // Convert.ToString turns non-string data into text, so a DWORD
                                    // value comes back in decimal form.
                                    valueData = Convert.ToString(oneKey.GetValue(valueName));
                                    Log.Write(string.Format("Reading regkey: {3}\\{0}@{1}={2}", key, valueName, valueData, source.Hive));
                                    return valueData;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(string.Format("Error: Failure whilst reading regkey: {0}{1} with error: {2}", key, valueName, ex));
                    // An exception from any source stops the search at once, and the later sources
                    // are not tried.
                    return string.Empty;
                }
            }
            Log.Write(string.Format("Error: Cound not find [{0}] in registry", valueName));
            return string.Empty;
        }

        /// <summary>
        /// Immutable triple of hive, path and view that describes one place GetRegistryEntry looks.
        /// </summary>
        private class RegistrySource
        {

            public RegistryHive Hive { get; private set; }
            public string Path { get; private set; }
            public RegistryView View { get; private set; }

            public RegistrySource(RegistryHive hive, string path, RegistryView view)
            {
                Hive = hive;
                Path = path;
                View = view;
            }
        }

        /// <summary>
        /// Returns the lowercased path of the executable registered for the HTTP shell open
        /// command, or an empty string if neither registry location holds it or parsing fails.
        /// </summary>
        internal static string GetDefaultBrowserPath()
        {
            string urlAssociation = string.Empty;
            RegistryKey userChoiceKey = null;
            const string KeyPath = "HTTP\\shell\\open\\command";
            const string KeyPath2 = @"SOFTWARE\Microsoft\Windows\Shell\Associations\UrlAssociations\Http";

            try
            { //try from HKEY_CLASSES_ROOT
                // The using statement captures the key opened here; if that key is null and the
                // per-user key is opened instead, only the finally disposes the second key.
                using (userChoiceKey = Registry.ClassesRoot.OpenSubKey(KeyPath, false))
                {
                    if (userChoiceKey == null)
                    {
                        //try from HKEY_CURRENT_USER
                        userChoiceKey = Registry.CurrentUser.OpenSubKey(KeyPath2, false);
                    }
                    if (userChoiceKey != null)
                    {
                        // Example: "C:\Program Files (x86)\Internet Explorer\iexplore.exe" -- "%1"
                        urlAssociation = (userChoiceKey.GetValue(null) as string).ToLower().Replace("\"", "");
                        // For a value like the example above, the unquoted, lowercased string ends
                        // with parameters, so it is cut just after the last ".exe"; a value that
                        // already ends in "exe" is kept whole.
                        if (!urlAssociation.EndsWith("exe"))
                        {
                            // remove parameters 
                            urlAssociation = urlAssociation.Substring(0, urlAssociation.LastIndexOf(".exe") + 4);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A null default value makes the ToLower call throw, which lands here and yields
                // an empty string.
                Log.Write(string.Format("Error: Failure during Get Default Browser Path {0}", ex));
                return string.Empty;
            }
            finally
            {
                if (userChoiceKey != null)
                {
                    userChoiceKey.Dispose();
                }
            }

            return urlAssociation;
        }
#endregion

        /// <summary>
        /// Fills the notification title and text from Result and Action. Success and Duplicate give
        /// a message containing the sender's domain pattern or address, Internal names the
        /// attempted action, NotSuccess gives a generic error, and any other result leaves
        /// Notification unchanged. It returns null on cancellation or error, so callers must check
        /// for null.
        /// </summary>
        internal MessageItem BuildNotification(MessageItem messageItem, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                messageItem.NotificationTitle = Resources.Addin_Title;
                if ((messageItem.Result == ClientAccessResult.Success) ||
                    (messageItem.Result == ClientAccessResult.Duplicate))
                {
                    if (messageItem.UseEmailDomain)
                    {
                        // The resource string is a format whose {0} receives the domain pattern or
                        // the address; an action with no matching text yields an empty format and
                        // therefore an empty notification.
                        messageItem.Notification = string.Format(GetResultForDomains(messageItem.Action), messageItem.SenderEmailDomain);
                    }
                    else
                    {
                        messageItem.Notification = string.Format(GetResult(messageItem.Action), messageItem.SenderEmailAddress);
                    }
                }
                else if (messageItem.Result == ClientAccessResult.Internal)
                {
                    if (messageItem.UseEmailDomain)
                    {
                        // GetActionName returns an empty string for combined or unlisted actions,
                        // and the action part of the message is then blank.
                        messageItem.Notification = string.Format(Resources.Result_Internal_Domain, GetActionName(messageItem.Action));
                    }
                    else
                    {
                        messageItem.Notification = string.Format(Resources.Result_Internal, GetActionName(messageItem.Action));
                    }
                }
                else if (messageItem.Result == ClientAccessResult.NotSuccess)
                {
                    messageItem.Notification = Resources.Result_Error;
                }
                return messageItem;
            }
            catch (OperationCanceledException)
            {
                Log.Write("Warning: Build Notification task was cancelled!");
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Build Notification task: {0}", ex));
                return null;
            }

        }

        /// <summary>
        /// Picks the notification format for an address-based result by testing flag bits in a
        /// fixed priority: ham, spam, discussion, personal block, personal white, global block,
        /// global white. The first bit found wins, so an action that combines spam with personal
        /// block gives the spam text.
        /// </summary>
        private string GetResult(AntiSpamAction action)
        {
            if ((action & AntiSpamAction.ThisIsHam) == AntiSpamAction.ThisIsHam)
            {
                return Resources.Result_Ham;
            }
            else if ((action & AntiSpamAction.ThisIsSpam) == AntiSpamAction.ThisIsSpam)
            {
                return Resources.Result_Spam;
            }
            else if ((action & AntiSpamAction.AddDiscussion) == AntiSpamAction.AddDiscussion)
            {
                return Resources.Result_Discussion;
            }
            else if ((action & AntiSpamAction.AddToPersonalBlockList) == AntiSpamAction.AddToPersonalBlockList)
            {
                return Resources.Result_Blocklist;
            }
            else if ((action & AntiSpamAction.AddToPersonalWhiteList) == AntiSpamAction.AddToPersonalWhiteList)
            {
                return Resources.Result_Whitelist;
            }
            else if ((action & AntiSpamAction.AddToGlobalBlockList) == AntiSpamAction.AddToGlobalBlockList)
            {
                return Resources.Result_Global_Blocklist;
            }
            else if ((action & AntiSpamAction.AddToGlobalWhiteList) == AntiSpamAction.AddToGlobalWhiteList)
            {
                return Resources.Result_Global_Whitelist;
            }
            return string.Empty;
        }

        /// <summary>
        /// Picks the domain-based formats: the personal lists are matched by flag bit, but the
        /// global lists only when the action equals that single value, so a combined action without
        /// a personal-list bit returns an empty string.
        /// </summary>
        private string GetResultForDomains(AntiSpamAction action)
        {
            if ((action & AntiSpamAction.AddToPersonalBlockList) == AntiSpamAction.AddToPersonalBlockList)
            {
                return Resources.Result_Blocklist_Domain;
            }
            else if ((action & AntiSpamAction.AddToPersonalWhiteList) == AntiSpamAction.AddToPersonalWhiteList)
            {
                return Resources.Result_Whitelist_Domain;
            }
            else if (action == AntiSpamAction.AddToGlobalBlockList)
            {
                return Resources.Result_Global_Blocklist_Domain;
            }
            else if (action == AntiSpamAction.AddToGlobalWhiteList)
            {
                return Resources.Result_Global_Whitelist_Domain;
            }
            return string.Empty;
        }

        /// <summary>
        /// Action names match only single, exact action values; anything else, including combined
        /// flags, returns an empty string.
        /// </summary>
        private string GetActionName(AntiSpamAction action)
        {
            if (action == AntiSpamAction.AddToPersonalBlockList)
            {
                return Resources.Action_Blocklist;
            }
            else if (action == AntiSpamAction.AddToPersonalWhiteList)
            {
                return Resources.Action_Whitelist;
            }
            else if (action == AntiSpamAction.AddToGlobalBlockList)
            {
                return Resources.Action_Global_Blocklist;
            }
            else if (action == AntiSpamAction.AddToGlobalWhiteList)
            {
                return Resources.Action_Global_Whitelist;
            }
            return string.Empty;
        }

        /// <summary>
        /// Reports the Windows version, the Outlook version and the Outlook bitness to the service;
        /// any failure, including a cancellation or a version that cannot be parsed, is logged and
        /// swallowed.
        /// </summary>
        internal void CallHome(string version, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                Log.Write("Entering Call Home...");
                EnvironmentData envData = new EnvironmentData();
                // Only the major and minor parts of the OS version are sent, formatted as
                // "Major.Minor".
                envData.OS = string.Format("{0}.{1}", Environment.OSVersion.Version.Major.ToString(), Environment.OSVersion.Version.Minor.ToString());
                Version outlookVersion = ParseOutlookVersion(version);
                // MajorRevision is the upper 16 bits of the Revision component, so any Revision
                // below 65,536 gives 0 and the string reads "Major.0". If ParseOutlookVersion
                // returned null, this line throws into the catch.
                envData.OutlookVersion = string.Format("{0}.{1}", outlookVersion.Major.ToString(), outlookVersion.MajorRevision.ToString());
                // The same "Major.MajorRevision" string becomes the Office registry key name that
                // GetOutlookBitness reads.
                envData.OutlookBitness = GetOutlookBitness(envData.OutlookVersion);

                ct.ThrowIfCancellationRequested();
                Client().SaveEnvironmentData(envData);
                Log.Write(string.Format("Call Home OS: {0}", envData.OS));
                Log.Write(string.Format("Call Home Outlook Version: {0}", envData.OutlookVersion));
                Log.Write(string.Format("Call Home Outlook Bitness: {0}", envData.OutlookBitness));
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Call Home task: {0}", ex));
            }
        }

        /// <summary>
        /// Parses a version string, first directly and then by taking the first run of one to four
        /// dot-separated numbers found anywhere in it; it returns null if neither works.
        /// </summary>
        internal static Version ParseOutlookVersion(string versionStr)
        {
            try
            {
                Version version;
                //try the normal parsing
                if (!Version.TryParse(versionStr, out version))
                {
                    //do clean the version string using a regex match
                    Log.Write("Warning: Outlook version parsing failed. Trying regex");
                    // For input like "build A.B.C (x)", the match is "A.B.C". A lone number also
                    // matches, but Version.Parse needs at least two components, so it throws and
                    // the method returns null; a failed match gives an empty string, which throws
                    // as well.
                    var match = System.Text.RegularExpressions.Regex.Match(versionStr, @"\d+(\.\d+){0,3}");
                    if (!match.Success)
                        Log.Write("Warning:  Outlook version parsing using regex failed.");
                    version = Version.Parse(match.Value);
                }
                return version;
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Error: Failure during Get Outlook Version task: {0}", ex));
                return null;
            }
        }

        /// <summary>
        /// Reads the Bitness value from the Outlook key of the given Office version, first in the
        /// native registry path and then under Wow6432Node, and falls back to "x86" when neither
        /// holds a value.
        /// </summary>
        private string GetOutlookBitness(string version)
        {
            string x86 = "x86";
            string bitness = "Bitness";
            RegistryKey test = null;
            string x86Key = string.Format(@"SOFTWARE\Microsoft\Office\{0}\Outlook", version);
            string x64Key = string.Format(@"SOFTWARE\Wow6432Node\Microsoft\Office\{0}\Outlook", version);

            try
            {
                string outlookBitness = string.Empty;
                // OpenSubKey returns null for a missing key, so GetValue then throws and the catch
                // returns "x86"; as a result, the Wow6432Node path is tried only when the first
                // key exists but its value is blank.
                using (test = Registry.LocalMachine.OpenSubKey(x86Key, false))
                {
                    outlookBitness = Convert.ToString(test.GetValue(bitness));
                    if (string.IsNullOrWhiteSpace(outlookBitness))
                    {
                        // try the Wow6432Node location
                        using (test = Registry.LocalMachine.OpenSubKey(x64Key, false))
                        {
                            outlookBitness = Convert.ToString(test.GetValue(bitness));                            
                        }
                    }
                }
                if (string.IsNullOrWhiteSpace(outlookBitness))
                {
                    return x86;
                }
                else
                {
                    return outlookBitness;
                }                
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Warning: Returning x86 as default. Failure during Get Outlook Bitness {0}", ex));
                return x86;
            }
        }

        /// <summary>
        /// Splits a list into consecutive groups of at most count items, keeping their order, by
        /// grouping each element's index divided by count. With 45 items and a count of 20, the
        /// groups hold 20, 20 and 5; an empty list gives no groups, and a count of zero throws
        /// DivideByZeroException.
        /// </summary>
        public static List<List<string>> Chunk(List<string> source, int count)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / count)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
