/*
 * Connects to an Exchange server to list folders, item subjects and a message's MIME content, and
 * exposes this to COM callers. Active Directory lookups turn a mailbox alias and a logon name into
 * email addresses. init must run first: it builds the shared exBinding, hooks the certificate
 * check and, when the target mailbox differs from the user's own address, adds impersonation to
 * that binding. The folder and item methods use that binding, run their main request in a try
 * block that logs and returns s_fail, and still fill their out arrays with whatever was gathered.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Text;
using Microsoft.Win32;
using System.Net.Security;

using calsania.EWS;
using MailEssentials.Utilities.NativeWrappers;
using System.Runtime.InteropServices.ComTypes;

namespace calsania {

    /// <summary>
    /// ClassInterfaceType.None exposes no generated class interface to COM, so callers reach the
    /// object only through IEWSHelper, under the fixed CLSID in the Guid attribute.
    /// </summary>
    [
      Guid("A15800C7-9217-4fb0-99FB-2B89B6AC59E9"),
      ClassInterface(ClassInterfaceType.None),
      ComVisible(true)
    ]
    public class EWSHelper : IEWSHelper {
        /// <summary>
        /// HRESULT-style return codes for COM callers: zero is success, and s_fail is the generic
        /// failure code.
        /// </summary>
        const uint s_ok = 0;
        const uint s_fail = 0x80004005;
        /// <summary>
        /// Null until init builds it, and reset to null by uninit; the folder and item methods use
        /// it without a null check.
        /// </summary>
        private ExchangeServiceBinding exBinding = null;

        /// <summary>
        /// An empty domain falls back to the current user's domain, and Active Directory then
        /// returns the domain's full name for use in the LDAP path; GetDomain throws if the domain
        /// cannot be reached.
        /// </summary>
        private string GetFullDomain(string domain) {
            if (string.IsNullOrEmpty(domain)) {
                domain = Environment.UserDomainName;
            }

            DirectoryContext context = new DirectoryContext(DirectoryContextType.Domain, domain);
            Domain ldapDomain = Domain.GetDomain(context);

            string fullDomain = ldapDomain.Name;
            ldapDomain.Dispose();
            return fullDomain;
        }

        /// <summary>
        /// Escapes the LDAP filter special characters as a backslash plus two hex digits, so input
        /// cannot change the filter's structure: "j(o)*" becomes "j\28o\29\2a". Null is returned
        /// unchanged.
        /// </summary>
        private static string EscapeLdapFilter(string value) {
            if (value == null) {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char c in value) {
                switch (c) {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Searches the whole domain tree for a user whose mailNickname equals the alias and
        /// returns the user's mail attribute. Every failure yields an empty string, including a
        /// missing mail value, because Value.ToString() then throws into the catch.
        /// </summary>
        private string MailboxNameToEmail(string mailbox, string domain) {
            // Build the connection to the domain
            try {

                DirectoryEntry adRootEntry = new DirectoryEntry("LDAP://" + GetFullDomain(domain));
                DirectorySearcher searcher = new DirectorySearcher(adRootEntry, "(&(objectCategory=User)(mailNickname=" + EscapeLdapFilter(mailbox) + "))", new string[] { "mail" }, SearchScope.Subtree);

                SearchResult result = searcher.FindOne();
                if (result == null) {
                    searcher.Dispose();
                    adRootEntry.Dispose();
                    return string.Empty;
                }
                DirectoryEntry entry = result.GetDirectoryEntry();

                string email = entry.Properties["mail"].Value.ToString();

                // Close the connection to the domain
                entry.Dispose();
                searcher.Dispose();
                adRootEntry.Dispose();

                return email;
            }
            catch {
                // Ignore errors
                return string.Empty;
            }
        }

        /// <summary>
        /// Matches the logon name against sAMAccountName and returns the first mail value, or ""
        /// when there is no match or no value. There is no catch here, so directory errors
        /// propagate to init.
        /// </summary>
        private string UserToEmail(string user, string domain) {
            DirectoryEntry adRootEntry = new DirectoryEntry("LDAP://" + GetFullDomain(domain));

            // Create a DirectorySearcher ActiveDirectory class instance
            DirectorySearcher searcher = new DirectorySearcher(adRootEntry, "(&(objectclass=User)(sAMAccountName=" + EscapeLdapFilter(user) + "))", new string[] { "mail" });

            // Find the first instance
            SearchResult result = searcher.FindOne();

            // Get the mail property of the search result
            var entry = result == null ? null : result.Properties["mail"];

            // An empty result is what makes init reject the username.
            string email;
            if (entry != null && entry.Count > 0)
                // Return the email address
                email = entry[0].ToString();
            else
                email = "";

            // Close the connection to the domain
            searcher.Dispose();
            adRootEntry.Dispose();

            return email;
        }

        /// <summary>
        /// Every lookup below uses the same defaulted domain, and any resolution failure throws
        /// rather than returning s_fail.
        /// </summary>
        public uint init(string url, string mailbox, string username, string password, string domain) {

            // Removing before adding keeps repeated init calls from registering the handler twice,
            // since the callback is process-wide.
            ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(CheckCert);
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(CheckCert);

            if (string.IsNullOrEmpty(domain)) {
                domain = Environment.UserDomainName;
            }
            debug("calsania init...");

            exBinding = EWSUtil.GetExchangeServerBinding(url, username, password, domain);

            string impMailbox;
            // A name without '@' is treated as an alias and resolved through Active Directory;
            // anything containing '@' is used as the address unchanged.
            if (mailbox.IndexOf('@') == -1) {
                impMailbox = MailboxNameToEmail(mailbox, domain); // check if mailbox name
                if (string.IsNullOrEmpty(impMailbox)) {
                    throw new ApplicationException("Failed to Resolve Mailbox Name - Check Mailbox name");
                }
                debug("Resolved Mailbox: " + impMailbox);
            } else {
                impMailbox = mailbox;
            }

            string userEmail = UserToEmail(username, domain);
            if (string.IsNullOrEmpty(userEmail)) {
                throw new ApplicationException("Failed to Resolve UserName - Check Username");
            }
            debug(userEmail);

            // Check if we need to impersonate
            if (!string.Equals(impMailbox, userEmail, StringComparison.InvariantCultureIgnoreCase)) {
                debug("Impersonating...");
                exBinding.ExchangeImpersonation = new ExchangeImpersonationType();
                exBinding.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
                exBinding.ExchangeImpersonation.ConnectingSID.PrimarySmtpAddress = impMailbox;
            }

            debug("calsania init...OK");

            return s_ok;
        }

        /// <summary>
        /// Only drops the binding; the other methods need init again afterwards.
        /// </summary>
        public uint uninit() {
            exBinding = null;
            debug("uninit..OK");
            return s_ok;
        }

        /// <summary>
        /// An empty parent means the mailbox root, the literal "public" means the public folders
        /// root, and anything else is used as a folder id. The four out arrays are parallel, with
        /// index i describing the same folder in each.
        /// </summary>
        public uint getFolders(string parentFolderId, out string[] folders, out int[] numitems, out bool[] hassubs, out string[] ids) {
            if (string.IsNullOrEmpty(parentFolderId)) {
                parentFolderId = EWSUtil.GetRootFolderId(exBinding);
            }
            else if (parentFolderId == "public") {
                parentFolderId = EWSUtil.GetRootFolderId(exBinding, DistinguishedFolderIdNameType.publicfoldersroot);
            }
            debug("getFolders " + parentFolderId);

            List<bool> folderHassubs = new List<bool>();
            List<int> folderNumitems = new List<int>();
            List<string> folderNames = new List<string>();
            List<string> folderIds = new List<string>();

            uint retval = s_ok;
            try {
                BaseFolderType[] items = EWSUtil.FindAllFolder(exBinding, parentFolderId);
                foreach (BaseFolderType item in items) {
                    // Only subfolder existence is reported, not the count.
                    bool hassub = item.ChildFolderCount > 0 ? true : false;
                    int numitem = item.TotalCount;
                    string folderName = item.DisplayName;
                    string folderId = item.FolderId.Id;

                    folderHassubs.Add(hassub);
                    folderNumitems.Add(numitem);
                    folderNames.Add(folderName);
                    folderIds.Add(folderId);
                }
                debug("getFolders...OK");
            }
            catch (Exception ex) {
                // On failure the arrays still hold the folders read before the exception.
                error("Failed to GetFolder: " + ex.Message);
                retval = s_fail;
            }

            folders = folderNames.ToArray();
            numitems = folderNumitems.ToArray();
            hassubs = folderHassubs.ToArray();
            ids = folderIds.ToArray();

            return retval;
        }

        /// <summary>
        /// Pages through the folder with the sync call until the helper reports done. syncState
        /// carries the position between calls, and each call asks for at most 100 changes. Only the
        /// first list's items are collected; the update and delete lists serve only the stop check.
        /// </summary>
        public uint getFolderContents(string folderId, out string[] ids, out string[] subjects) {

            List<string> itemids = new List<string>();
            List<string> itemsubjs = new List<string>();

            debug("getFolderContents: " + folderId);

            FolderIdType fid = new FolderIdType();
            fid.Id = folderId;

            ItemResponseShapeType ishape = new ItemResponseShapeType();
            ishape.BaseShape = DefaultShapeNamesType.IdOnly;

            PathToUnindexedFieldType sub = new PathToUnindexedFieldType();
            sub.FieldURI = UnindexedFieldURIType.itemSubject;

            // This is the same object as ishape, so the subject path is added to that shape too.
            ItemResponseShapeType itemshape = ishape;
            itemshape.AdditionalProperties = new BasePathToElementType[] { sub };

            List<ItemType> xitems = null;
            List<ItemType> xupitems = null;
            List<ItemIdType> xdelitems = null;
            bool done = false;
            string syncState = string.Empty;
            int maxchanges = 100;
            uint retval = s_ok;

            try {
                while (!done) {
                    done = EWSUtil.SyncFolderItemsWithChange(exBinding, fid, ref syncState, itemshape, out xitems, out xupitems, out xdelitems, maxchanges);

                    // Stops when neither list comes back, even if the helper has not reported
                    // done, so the loop cannot spin on empty pages.
                    if (xitems == null && xupitems == null) {
                        break;
                    }
                    if (xitems != null && xitems.Count > 0) {
                        foreach (ItemType xitem in xitems) {
                            var subj = xitem.Subject;
                            var id = xitem.ItemId.Id;
                            itemsubjs.Add(subj);
                            itemids.Add(id);
                        }
                    }
                }
                debug("getFolderContents...OK");
            }
            catch (Exception ex) {
                error("Failed to GetFolderContents " + ex.Message);
                retval = s_fail;
            }
            subjects = itemsubjs.ToArray();
            ids = itemids.ToArray();
            return retval;
        }

        /// <summary>
        /// Requests only the item id plus its MIME content. strm stays null and s_ok is returned
        /// when no response carries MIME content, so callers must check strm.
        /// </summary>
        public uint getEmailStream(string itemid, out IStream strm) {
            debug("getEmailStream " + itemid);
            strm = null;
            GetItemType oReq = new GetItemType();
            PathToUnindexedFieldType mimePath = new PathToUnindexedFieldType();
            mimePath.FieldURI = UnindexedFieldURIType.itemMimeContent;
            oReq.ItemShape = new ItemResponseShapeType();
            oReq.ItemShape.BaseShape = DefaultShapeNamesType.IdOnly;
            oReq.ItemShape.AdditionalProperties = new BasePathToElementType[] { mimePath };

            ItemIdType xitemid = new ItemIdType();
            xitemid.Id = itemid;
            try {
                oReq.ItemIds = new BaseItemIdType[] { xitemid };
                // A failed response code is skipped silently rather than treated as an error.
                GetItemResponseType oRes = exBinding.GetItem(oReq);

                foreach (var res in oRes.ResponseMessages.Items) {
                    var msg = (ItemInfoResponseMessageType)res;
                    if (msg.ResponseCode == ResponseCodeType.NoError) {
                        var xitem = msg.Items.Items[0];

                        if (xitem.MimeContent != null) {
                            byte[] contents = Convert.FromBase64String(xitem.MimeContent.Value);
                            // GetTempFileName already creates the empty file, which is why
                            // FileMode.Open succeeds below. DeleteOnClose removes the file once
                            // the stream is closed.
                            string fileName = Path.GetTempFileName();
                            // use FileOptions.DeleteOnClose when we are down using the stream

                            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read, 5 * 1024, FileOptions.DeleteOnClose);
                            try {
                                // write the contents of the file
                                fs.Write(contents, 0, contents.Length);
                                contents = null;
                                // seek the stream
                                fs.Seek(0, System.IO.SeekOrigin.Begin);
                            }
                            catch {
                                // Closing here deletes the temp file before the exception reaches
                                // the outer catch and becomes s_fail.
                                fs.Close();
                                throw;
                            }
                            // create an IStream from our stream
                            strm = new ManagedIStream(fs);
                            // Only the first message with MIME content is returned.
                            break;
                        }
                    }
                }
                debug("getEmailStream...OK");
                return s_ok;
            }
            catch (Exception ex) {
                error("getEmailStream " + ex.Message);
                return s_fail;
            }

        }

        /// <summary>
        /// Accepts only streams produced by getEmailStream's wrapper type; any other IStream gets
        /// s_fail without being touched.
        /// </summary>
        public uint closeEmailStream(IStream stream) {
            // get the type of the stream and close it
            if (!(stream is ManagedIStream))
                return s_fail;
            try {
                ManagedIStream mis = (ManagedIStream)(stream);
                // Closes the wrapper's UnderlyingStream, which for streams from getEmailStream is
                // the file opened with DeleteOnClose, so the temp file is removed.
                mis.UnderlyingStream.Close();
            }
            catch (Exception er) {
                error("closeEmailStream " + er);
                return s_fail;
            }

            return s_ok;
        }
        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors at all.
        /// </summary>
        private static bool CheckCert(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Both loggers write through Trace under the "calsania" category; error messages are
        /// marked with an "error:" prefix.
        /// </summary>
        private void debug(string msg) {
            Trace.WriteLine(msg, "calsania");
        }
        private void error(string msg) {
            Trace.WriteLine("error:" + msg, "calsania");
        }
    }
}
