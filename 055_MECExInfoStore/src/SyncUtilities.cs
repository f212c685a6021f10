/*
 * Persists each folder's sync progress as XML cookie files, one file per mailbox owner and one for
 * public folders. Each file is named from the owner id with the characters that are invalid in
 * file names removed. Load must run before Save is called with CookieFile, because Load sets the
 * path that later saves write to. As a result, an instance tracks only the most recently loaded
 * owner. SaveBookMark writes a separate, timestamped .bkm file that records the owner whose scan
 * was cancelled.
 */
using System; 
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Exchange.WebServices.Data;

namespace MEC.ExInfoStore
{
    class SyncUtilities
    {
        /// <summary>
        /// Set by Load before the file is read, so it holds a path even when the file does not
        /// exist yet.
        /// </summary>
        private String cookieFile = String.Empty;
        internal String CookieFile { get { return cookieFile; } }
        internal List<FolderSync> Load(String impersonatedUserId, String cookieDir)
        {
            List<FolderSync> foldersSync = new List<FolderSync>();
            try
            {
                String tmp = new String(impersonatedUserId.Where(x => !Path.GetInvalidFileNameChars().Contains(x)).ToArray());
                cookieFile = Path.Combine(cookieDir, String.Format("{0}.{1}", tmp, "xml"));
                foldersSync = LoadCookieFile(cookieFile);
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("Sync::LoadCookieFile:: Failure encountered whilst loading Cookie File for Impersonated UserId: {0} with error {1}", impersonatedUserId, e));
            }
            finally
            {
                // LoadCookieFile returns null for a missing or unreadable file, and that case ends
                // here with an empty list, so callers never receive null.
                if (foldersSync == null)
                {
                    foldersSync = new List<FolderSync>();
                    Log.Info(String.Format("New Cookie File loaded for Impersonated UserId: {0}", impersonatedUserId));
                }
                else
                {
                    Log.Info(String.Format("Cookie File loaded for Impersonated UserId: {0}", impersonatedUserId));
                }
            }
            return foldersSync;
        }
        private List<FolderSync> LoadCookieFile(String fileName)
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(List<FolderSync>));
                using (FileStream inputStream = new FileStream(fileName, FileMode.Open))
                {
                    List<FolderSync> impersonatedFolders = (List<FolderSync>)deserializer.Deserialize(inputStream);
                    // Entries without a FolderId are dropped, so lookups by folder id never match
                    // them.
                    impersonatedFolders.RemoveAll(x => String.IsNullOrEmpty(x.FolderId));
                    return impersonatedFolders;
                }
            }
            catch (FileNotFoundException)
            {
                //Ignore - first load
                Log.Info("Utilities::Load:: Cookie File not found!");
                return null;
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("Utilities::Load:: Cookie File load failure: {0}", e));
                return null;
            }
        }
        /// <summary>
        /// The whole file is rewritten on every call, with obj serialized as a
        /// List&lt;FolderSync&gt;; an object of any other type makes the call fail, log the error
        /// and return false rather than throw.
        /// </summary>
        internal Boolean Save(object obj, String fileName)
        {
            try
            {
                StreamWriter outputStream = null;
                XmlSerializer serializer = new XmlSerializer(typeof(List<FolderSync>));
                using (outputStream = new StreamWriter(fileName))
                {
                    serializer.Serialize(outputStream, obj);
                }
                return true;
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("Utilities::Save:: Cookie File save failure: {0}", e));
                Log.InfoFailure(String.Format("Utilities::Save:: Cookie File save failure: {0}", e));
                return false;
            }
        }
        internal Boolean SaveBookMark(Object obj, String bookMarkLocation)
        {
            try
            {
                // The current tick count makes each cancellation write a new file instead of
                // overwriting an earlier one; obj is serialized as a String, so any other type
                // leads to a false return.
                String path = Path.Combine(bookMarkLocation, String.Format("{0}.{1}", DateTime.Now.Ticks.ToString(), "bkm"));
                StreamWriter outputStream = null;
                XmlSerializer serializer = new XmlSerializer(typeof(String));
                using (outputStream = new StreamWriter(path))
                {
                    serializer.Serialize(outputStream, obj);
                }
                return true;
            }
            catch (System.Exception e)
            {
                Log.Error(String.Format("Utilities::SaveBookMark:: Failure encountered when saving BookMark file: {0}", e));
                return false;
            }
        }
    }
}
