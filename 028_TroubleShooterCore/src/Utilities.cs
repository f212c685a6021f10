using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TroubleShooter.Core
{
    public class RegistryData
    {
        public Microsoft.Win32.RegistryHive Hive { get; set; }
        public string Path {get;set;}
        
    }

    public class Utilities
    {
        #region instance variables
        private TASK_STATUS compressionStatus;
        internal Thread compressionWorker;
        private Process compressionProcess;

        #endregion
       
        #region internal methods
        internal ProductModel LoadModel()
        {
            try
            {
                string assemblyPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                string filePath = Path.Combine(assemblyPath, "tsConfig.xml");
                ProductModel productModel = null;
                XmlSerializer serializer = new XmlSerializer(typeof(ProductModel));

                using (FileStream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    productModel = (ProductModel)serializer.Deserialize(reader);

                // Remove the Action tasks from the list if they are not enabled in the config file
                for (int i = productModel.Actions.Count - 1; i >= 0; i--)
                {
                    if (!productModel.Actions[i].IsEnabled)
                    {
                        productModel.Actions.RemoveAt(i);
                    }
                    else
                    {
                        productModel.Actions[i].Status = TASK_STATUS.Idle;
                    }
                }

                // Remove the Event log tasks from the list if they are not enabled in the config file
                for (int i = productModel.EventLogs.Count - 1; i >= 0; i--)
                {
                    if (!productModel.EventLogs[i].IsEnabled)
                    {
                        productModel.EventLogs.RemoveAt(i);
                    }
                    else
                    {
                        productModel.EventLogs[i].Status = TASK_STATUS.Idle;
                    }
                }

                // Remove the External Process tasks from the list if they are not enabled in the config file
                for (int i = productModel.ExternalProcesses.Count - 1; i >= 0; i--)
                {
                    if (!productModel.ExternalProcesses[i].IsEnabled)
                    {
                        productModel.ExternalProcesses.RemoveAt(i);
                    }
                    else
                    {
                        productModel.ExternalProcesses[i].Status = TASK_STATUS.Idle;
                    }
                }

                // Remove the File Copy tasks from the list if they are not enabled in the config file
                for (int i = productModel.FileCopyProcesses.Count - 1; i >= 0; i--)
                {
                    if (!productModel.FileCopyProcesses[i].IsEnabled)
                    {
                        productModel.FileCopyProcesses.RemoveAt(i);
                    }
                    else
                    {
                        productModel.FileCopyProcesses[i].Status = TASK_STATUS.Idle;
                    }
                }
                return productModel;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Load failed with error: {0}", ex));
                return null;
            }
        }

        internal bool SaveModel(object obj)
        {
            try
            {
                string assemblyPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                string filePath = Path.Combine(assemblyPath, "tsConfig.xml");
                StreamWriter streamWriter = null;
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProductModel));

                using (streamWriter = new StreamWriter(filePath))
                {
                    xmlSerializer.Serialize(streamWriter, obj);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error: Utilities Save Config failed with error: {0}", ex));
                return false;
            }
        }

        public static object Load(Type type, string targetPath, bool useReflectionLocation)
        {
            try
            {
                string fullPath = targetPath;
                if (useReflectionLocation)
                {
                    string assemblyPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                    fullPath = Path.Combine(assemblyPath, targetPath);
                }
                object obj = null;
                XmlSerializer xmlSerializer = new XmlSerializer(type);

                using (FileStream reader = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    obj = xmlSerializer.Deserialize(reader);
                }
                return obj;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Generic Load failed with error: {0}", ex));
                return null;
            }
        }

        public static bool Save(object obj, Type type, string targetPath, bool useReflectionLocation)
        {
            try
            {
                string fullPath = targetPath;
                if (useReflectionLocation)
                {
                    string assemblyPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                    fullPath = Path.Combine(assemblyPath, targetPath);
                }
                StreamWriter streamWriter = null;
                XmlSerializer xmlSerializer = new XmlSerializer(type);

                using (streamWriter = new StreamWriter(fullPath))
                {
                    xmlSerializer.Serialize(streamWriter, obj);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Save failed with error: {0}", ex));
                return false;
            }
        }

        public static RegistryData GetRegistryData(string path)
        {
            RegistryData registryData = new RegistryData() { Hive = Microsoft.Win32.RegistryHive.LocalMachine, Path = path };
            if (path.StartsWith("["))
            {
                //the registry path is preceded by a specific hive
                string hive = path.Substring(0, path.IndexOf(']') + 1);
                //assign the value without the hive string
                registryData.Path = path.Substring(path.IndexOf(']') + 2); //there is a whitespace after the closing bracket
                switch (hive)
                {
                    case "[HKEY_CLASSES_ROOT]":
                        registryData.Hive = Microsoft.Win32.RegistryHive.ClassesRoot;
                        break;
                    case "[HKEY_CURRENT_USER]":
                        registryData.Hive = Microsoft.Win32.RegistryHive.CurrentUser;
                        break;
                    case "[HKEY_USERS]":
                        registryData.Hive = Microsoft.Win32.RegistryHive.Users;
                        break;
                    case "[HKEY_CURRENT_CONFIG]":
                        registryData.Hive = Microsoft.Win32.RegistryHive.CurrentConfig;
                        break;
                    default:
                        registryData.Hive = Microsoft.Win32.RegistryHive.LocalMachine;
                        break;
                }
            }
            return registryData;
        }

        internal bool SaveInfoXml(object obj, Type type, string targetPath)
        {
            try
            {
                string xmlString = string.Empty;
                var ns = new XmlSerializerNamespaces();
                ns.Add(string.Empty, string.Empty);

                //serialize
                using (StringWriter sw = new StringWriter())
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(type);
                    xmlSerializer.Serialize(sw, obj, ns);
                    xmlString = sw.ToString();
                    xmlString = xmlString.Replace("<?xml version=\"1.0\"?>", string.Empty);
                    xmlString = xmlString.Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", string.Empty);
                }

                File.WriteAllText(Path.Combine(new[] { targetPath }), xmlString);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Save Info Xml failed with error: {0}", ex));
                return false;
            }
        }

        internal string GetInstallPath(string registryInstallPath, string registryInstallPathKey)
        {
            Microsoft.Win32.RegistryKey regInstallKey = null;
            try
            {
                //check if we have a hive, if not, default to LocalMachine key.
                RegistryData registryData = GetRegistryData(registryInstallPath);

                // defensive programming to avoid null checks
                regInstallKey = Microsoft.Win32.RegistryKey.OpenBaseKey(registryData.Hive, Microsoft.Win32.RegistryView.Registry32)
                                           .OpenSubKey(registryData.Path);
                if (regInstallKey == null)
                {
                    regInstallKey = Microsoft.Win32.RegistryKey.OpenBaseKey(registryData.Hive, Microsoft.Win32.RegistryView.Registry64)
                                           .OpenSubKey(registryData.Path);
                }
                if (regInstallKey == null) // couldn't find anything
                {
                    return string.Empty;
                }
                return regInstallKey.GetValue(registryInstallPathKey).ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (regInstallKey != null)
                    regInstallKey.Dispose();
            }
        }
        #endregion

        #region public methods
        public static string GetLanguage()
        {
            Microsoft.Win32.RegistryKey regInstallKey = null;
            try
            {
                string assemblyPath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
                string filePath = Path.Combine(assemblyPath, "tsConfig.xml");
                ProductModel productModel = null;
                XmlSerializer serializer = new XmlSerializer(typeof(ProductModel));

                using (FileStream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    productModel = (ProductModel)serializer.Deserialize(reader);

                //check if we have a hive, if not, default to LocalMachine key.
                RegistryData registryData = GetRegistryData(productModel.RegistryInstallLanguage);

                // defensive programming to avoid null checks
                regInstallKey = Microsoft.Win32.RegistryKey.OpenBaseKey(registryData.Hive, Microsoft.Win32.RegistryView.Registry32)
                                           .OpenSubKey(registryData.Path);
                if (regInstallKey == null)
                {
                    regInstallKey = Microsoft.Win32.RegistryKey.OpenBaseKey(registryData.Hive, Microsoft.Win32.RegistryView.Registry64)
                                           .OpenSubKey(registryData.Path);
                }

                string language = "en";

                string localizationValue = "EN";

                if (regInstallKey != null)
                {
                    //determine what language we are using
                    language = regInstallKey.GetValue(productModel.RegistryInstallLanguageKey).ToString();
                }

                switch (language)
                {
                    case "english":
                    case "1033":
                    case "en":
                    default:
                        localizationValue = "EN";
                        break;
                    case "spanish":
                    case "1034":
                    case "es":
                        localizationValue = "ES";
                        break;
                    case "german":
                    case "1031":
                    case "de":
                        localizationValue = "DE";
                        break;
                    case "italian":
                    case "1040":
                    case "it":
                        localizationValue = "IT";
                        break;
                    case "polish":
                    case "1045":
                    case "pl":
                        localizationValue = "PL";
                        break;
                    case "russian":
                    case "1049":
                    case "ru":
                        localizationValue = "RU";
                        break;
                }
                return localizationValue;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Get Language failed. Returning default [en-US]. Error encountered: {0}", ex));
                // defaults to english to avoid null value. Should never fail on user computer
                return "EN";
            }
            finally
            {
                if (regInstallKey != null)
                    regInstallKey.Dispose();
            }
        }

        internal string GetSupportLocation()
        {
            try
            {
                double supportFolderFreeSpace = 0;
                string initialSupportFolderPath = Path.Combine(Path.GetTempPath(), @"LANDETRO Software\Support");
                supportFolderFreeSpace = GetDriveFreeSpace(Path.GetPathRoot(initialSupportFolderPath));

                // Test that the free space on this drive is enough to use as a temp folder for the tool
                // Also the user might not have access to the folder. (Terminal server conflict)
                if (supportFolderFreeSpace < 2 || !ConfirmWritePermissions(initialSupportFolderPath))
                {
                    // Check the drives available to see if they are of type 'fixed'
                    // Cannot support dynamic network drives or removable media drives
                    var fixedDrives = new List<DriveInfo>();

                    fixedDrives.AddRange(DriveInfo.GetDrives());

                    // This removes drives that are not type local, like remote or removable media
                    fixedDrives.RemoveAll(x => x.DriveType != DriveType.Fixed);

                    // Validate the current fixed drives and try to read the properties for it.
                    // Remove it from the list if a exception occurs - deals with unformatted drives
                    for (int i = fixedDrives.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            long freeSpace = fixedDrives[i].AvailableFreeSpace;
                        }
                        catch
                        {
                            fixedDrives.RemoveAt(i);
                        }
                    }

                    // It is an array of DriveInfo so we can sort the values to have the drive with the highest free space at index 0
                    fixedDrives.Sort((x, y) => y.AvailableFreeSpace.CompareTo(x.AvailableFreeSpace));

                    // Now we need to validate write permissions, and assign a new path, otherwise we will get exceptions - resulting in weird support locations
                    foreach (var drive in fixedDrives)
                    {
                        //set the new support location
                        string newSupportFolderPath = Path.Combine(drive.RootDirectory.Name, @"LANDETRO Software\Support");
                        // check if we can write to the new support location.
                        if (ConfirmWritePermissions(newSupportFolderPath))
                        {
                            initialSupportFolderPath = newSupportFolderPath;
                            break;
                        }
                    }
                }
                return initialSupportFolderPath;
            }
            catch (Exception)
            {
                // This defaults to the windows temp folder - might be problematic but should work in most cases
                return Path.Combine(Path.GetTempPath(), @"LANDETRO Software\Support");
            }
        }

        private double GetDriveFreeSpace(string drive)
        {
            double garbageCollect = 0;
            DriveInfo info = new DriveInfo(drive);
            garbageCollect = info.TotalFreeSpace / 1024d / 1024d / 1024d;
            return Math.Round(garbageCollect, 1);
        }

        private bool ConfirmWritePermissions(string path)
        {
            try
            {
                string text = "I am a test file.";
                string testFilePath = Path.Combine(path, "testfile.txt");
                try
                {
                    // The folder may already exist and we will not have access to delete it.
                    Directory.Delete(path, true);
                }
                catch (Exception)
                {
                }
                Directory.CreateDirectory(path);
                File.WriteAllText(testFilePath, text);
                File.Delete(testFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        internal TASK_STATUS Compress(string zipArchivePath, string sourcePath, CancellationToken ct)
        {
            try
            {
                //if the file exists, remove it. This is needed if we executed the tool
                //more than once
                if (File.Exists(zipArchivePath))
                {
                    File.Delete(zipArchivePath);
                }

                //check if we are to cancel this Task at this point.
                ct.ThrowIfCancellationRequested();

                //instead of doing a Task and wait for a result; we'll use a thread to be able to cancel the process
                compressionWorker = new Thread(() => CompressTask(zipArchivePath, sourcePath));
                compressionWorker.Start();

                //check if we are to cancel this Task at this point.
                ct.ThrowIfCancellationRequested();

                //Wait for the process to exit and return a status
                compressionWorker.Join();
                return compressionStatus;
            }
            catch (OperationCanceledException)
            {
                return TASK_STATUS.Cancelled;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Compress failed with error: {0}", ex));
                return TASK_STATUS.Failed;
            }
        }

        private void CompressTask(string zipArchivePath, string sourcePath)
        {
            try
            {
                Process process = new Process();
                compressionProcess = process;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = "Compressor.exe";
                process.StartInfo.Arguments = string.Format(@"""{0}"" ""{1}""", sourcePath, zipArchivePath);
                process.Start();
                process.WaitForExit();
                compressionStatus = process.ExitCode == 0 ? TASK_STATUS.Done : TASK_STATUS.Failed;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Utilities Compress failed with error: {0}", ex));
                if (compressionStatus != TASK_STATUS.Cancelled)
                {
                    //because there is a delay for the thread abort and
                    //but the call with the ThreadAbortException will fail before setting the
                    //correct value for the status, we need to check this case
                    compressionStatus = TASK_STATUS.Failed;
                }
            }
        }

        internal void CompressCancel()
        {
            if (compressionWorker != null && compressionWorker.IsAlive)
            {
                compressionStatus = TASK_STATUS.Cancelled;
                compressionWorker.Abort();
                try
                {
                    if (compressionProcess != null)
                        compressionProcess.Kill();
                }
                catch (Exception)
                {
                }
            }
        }

        internal int GetProgressIncrement(ProductModel model)
        {
            try
            {
                int count = 0;

                if (model.Actions != null)
                    count += model.Actions.Count(x => x.IsEnabled);
                if (model.EventLogs != null)
                    count += model.EventLogs.Count(x => x.IsEnabled);
                if (model.ExternalProcesses != null)
                    count += model.ExternalProcesses.Count(x => x.IsEnabled);
                if (model.FileCopyProcesses != null)
                    count += model.FileCopyProcesses.Count(x => x.IsEnabled);

                return 100 / count;
            }
            catch (Exception)
            {
                return 10;
            }
        }

        internal void DeleteDirectory(string path)
        {
            try
            {
                string[] files = Directory.GetFiles(path);
                string[] directories = Directory.GetDirectories(path);

                foreach (string file in files)
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                foreach (string directory in directories)
                {
                    DeleteDirectory(directory);
                }

                Directory.Delete(path, false);
            }
            catch
            {

            }
        }
        #endregion

    }
}
