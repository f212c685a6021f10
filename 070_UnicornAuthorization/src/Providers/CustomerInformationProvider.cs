/*
 * Keeps the customer store, meaning the client ids and the authorization result, in an XML file
 * and loads it once during construction. The file lives in a folder built from a machine-level
 * environment variable plus the branding data subfolder. AuthorizationResult is encrypted on set
 * and decrypted on get, so the model holds only the encrypted form, and nothing reaches disk until
 * Save runs. ClearInformation deletes the file but does not touch any store already loaded in
 * memory.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Branding;
using UnicornAuthorization.Helpers;
using UnicornAuthorization.Models;
using MEC.UnicornLicSvc.Base;

namespace UnicornAuthorization.Providers
{
    public class CustomerInformationProvider : ICustomerInformationProvider
    {
        const string UNICORNACCOUNTSCONFIG = "UNICORNACCOUNTSAPICONFIGBASEPATH";
        const string STOREFILENAME = "toolcfg_customerinfo.xml";
        private readonly IAuthorizationResultProtector authorizationResultProtector;

        private CustomerInformationStoreModel StoreModel { get; set; }
        public bool InitializedFromFile { get; private set; }

        public IClientIdProvider ClientIdProvider 
        {
            get { return StoreModel.ClientIdProvider; }
        }
        public AuthorizationResult AuthorizationResult
        {
            // Every get decrypts again; with AuthorizationResultProtector it returns a fresh copy,
            // so edits to that copy are lost unless they are assigned back and Save is called.
            get { return authorizationResultProtector.Unprotect(StoreModel.AuthorizationResult); }
            set { StoreModel.AuthorizationResult = authorizationResultProtector.Protect(value); }
        }

        public CustomerInformationProvider(IAuthorizationResultProtector authorizationResultProtector)
        {
            this.authorizationResultProtector = authorizationResultProtector;

            Initialize();
        }

        public CustomerInformationProvider() : this(new AuthorizationResultProtector())
        {
        }

        /// <summary>
        /// Read and deserialization errors inside the try are logged and swallowed, so a corrupt
        /// file does not make construction throw.
        /// </summary>
        private void Initialize()
        {
            string filePath = GetFilePath();
            if (File.Exists(filePath))
            {
                try
                {
                    var deserializer = new XmlSerializer(typeof(CustomerInformationStoreModel));

                    using (var fs = new FileStream(filePath, FileMode.Open))
                    {
                        StoreModel = deserializer.Deserialize(fs) as CustomerInformationStoreModel;
                    }
                    InitializedFromFile = true;
                }
                catch (Exception e)
                {
                    UnicornLicSvcBase.LOG("CustomerInformnationProvider exception: " + e.ToString(), "UnicornLicSvc");
                }
            }
            else
            {
                UnicornLicSvcBase.LOG("CustomerInformnationProvider config file does not exits.", "UnicornLicSvc");
            }

            // Covers a missing file, a caught exception, and a deserialization that yielded no
            // store model; in the last case this line also resets the InitializedFromFile flag
            // that had already been set true.
            if (StoreModel == null)
            {
                StoreModel = new CustomerInformationStoreModel();
                InitializedFromFile = false;
            }
        }

        public void Save()
        {
            string filePath = GetFilePath();

            var serializer = new XmlSerializer(typeof(CustomerInformationStoreModel));

            Directory.CreateDirectory(GetFileFolder());
            using (var fs = new FileStream(filePath, FileMode.OpenOrCreate))
            {
                // OpenOrCreate keeps an existing file's bytes, so the file is truncated first;
                // otherwise a shorter new XML would leave old content after it.
                fs.SetLength(0);
                fs.Flush();
                serializer.Serialize(fs, StoreModel);
            }
        }

        private static string GetFileFolder()
        {
            // Joined by plain concatenation, so the variable's value must end in a separator or
            // DATA_SUBDIR must begin with one; if the variable is unset, its null value leaves
            // DATA_SUBDIR alone as the folder.
            return Environment.GetEnvironmentVariable(UNICORNACCOUNTSCONFIG, EnvironmentVariableTarget.Machine)
                + LanssHardcodedBranding.DATA_SUBDIR;
        }

        private static string GetFilePath()
        {
            return Path.Combine(GetFileFolder(), STOREFILENAME);
        }

        public static void ClearInformation()
        {
            UnicornLicSvcBase.LOG("Removing " + GetFilePath(), "UnicornLicSvc");
            // Failures of the delete are logged and swallowed, so callers get no exception;
            // File.Delete does not throw for a missing file, but it does for a missing folder or a
            // file that is in use.
            try
            {
                System.IO.File.Delete(GetFilePath());
            }
            catch (IOException ex)
            {
                UnicornLicSvcBase.LOG("File doesn't exist, not critical, skipping. More info: " + ex, "UnicornLicSvc");
            }
            catch (Exception ex)
            {
                UnicornLicSvcBase.LOG("An unexpected error occurred: " + ex, "UnicornLicSvc");
            }
        }
    }
}
