/*
 * Collects diagnostic data from a Windows machine into one support folder, zips it and, unless the
 * request is local, uploads the zip over FTP. The constructor chooses and empties the destination
 * folder, then builds a list of parameterless collector delegates. GatherLogs runs the
 * product-specific collectors and then the base collectors in order, advancing the controller's
 * progress bar after each one. It then calls Compress, calls Upload for remote requests, and calls
 * Cleanup. Every collector writes into _destinationDirectory, and LogEvent appends problems to
 * GathererLog.txt in that same folder, so the log is zipped too. External tools such as cmd,
 * regedit, wevtutil and msinfo32 run hidden and are polled until they exit, so each step finishes
 * before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Reflection;
using System.Management;
using System.Net;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Xml;
using System.Diagnostics;
using Gatherer.Data;
using Gatherer.Helpers;
using Gatherer.Types;
using Microsoft.Win32;
using System.Threading;
using System.Linq;


namespace Gatherer
{
    public abstract partial class ProductModel
    {
        /// <summary>
        /// ToString returns this value, so it is the text shown wherever the model is rendered as a
        /// string.
        /// </summary>
        public abstract string ProductDisplayName { get; }

        /// <summary>
        /// Shape of every collection step: no arguments and no result. Each step writes its own
        /// output files into _destinationDirectory and reports failures through LogEvent.
        /// </summary>
        public delegate void CollectionDelegate();

        /// <summary>
        /// Upload builds its target address as FTP_SERVER + "/" + the archive file name and logs in
        /// with FTP_USER and FTP_PASS.
        /// </summary>
        private const string FTP_SERVER = "ftp://ftp.loguploads.example";
        private const string FTP_USER = "<ftp-user>";
        private const string FTP_PASS = "<ftp-password>";

        /// <summary>
        /// Collectors that every product gets. The constructor fills this list and appends three
        /// more when PowerShell is registered. In the combined order these run after
        /// collectionEventsDerived.
        /// </summary>
        private List<CollectionDelegate> collectionEventsBase = null;
        /// <summary>
        /// Product-specific collectors. When left null, collectionEventsCombined simply contributes
        /// nothing from this list.
        /// </summary>
        public List<CollectionDelegate> collectionEventsDerived = null;

        // This property allows these two collection to be accessed as one, clean source
        public List<CollectionDelegate> collectionEventsCombined
        {
            // Builds a new list on every read, so adding to or removing from the returned list
            // changes neither source list. Derived steps come first and base steps second, which
            // is the order GatherLogs runs them in.
            get 
            {
                List<CollectionDelegate> combined = new List<CollectionDelegate>();

                if (collectionEventsDerived != null)
                    combined.AddRange(collectionEventsDerived);

                if (collectionEventsBase != null)
                    combined.AddRange(collectionEventsBase);

                return combined;
            }
        }

        // This is used to get the number of steps the progress bar will make while installing the logs, used by the GUI
        public int GetNumberOfSteps()
        {
            // Counts one step per collector plus one for Compress, and remote requests add one for
            // Upload. This matches the UpdateProgressBar calls in GatherLogs when compression
            // succeeds. Example: 20 collectors and a remote request give 20 + 2 = 22 steps.
            if (LocalRequest)
                return this.collectionEventsCombined.Count + 1;
            else
                return this.collectionEventsCombined.Count + 2;
        }

        /// <summary>
        /// Customer details that go into info.xml. Compress reads Info.Email inside its try block,
        /// so a null Info makes compression fail and leaves Succeeded false.
        /// </summary>
        public CustomerInfo Info { get; set; }

        /// <summary>
        /// Written into info.xml as ProductID next to the customer details.
        /// </summary>
        protected abstract int _productID { get; }

        /// <summary>
        /// Only GatherLogs sets this value. It becomes true after a successful compress for local
        /// requests, takes the Upload result for remote ones, and is false when compression fails.
        /// </summary>
        public bool Succeeded { get; private set; }

        /// <summary>
        /// When true, GatherLogs skips Upload, the zip stays at LogPathLocation, and
        /// GetNumberOfSteps counts one step fewer. The constructor resets it to false, so it must
        /// be set after construction.
        /// </summary>
        public bool LocalRequest { get; set; }

        /// <summary>
        /// Receives status identifiers, progress bar updates and the write-permission checks used
        /// while choosing the support folder.
        /// </summary>
        protected IGathererController _controller;
        /// <summary>
        /// Output folder shared by all collectors and LogEvent. GetSupportLocation chooses it, the
        /// constructor deletes and recreates it, and Compress zips its whole contents.
        /// </summary>
        protected string _destinationDirectory;
        /// <summary>
        /// Root of the product install. When it is null, the directory dump and the version table
        /// are skipped, and GenerateFileList logs an error instead of listing files.
        /// </summary>
        protected string _installPath { get; set; }
        /// <summary>
        /// Full path of the zip inside _destinationDirectory, which Upload reads. It stays null
        /// until Compress has run.
        /// </summary>
        private string _archiveFullPath { get; set; }
        /// <summary>
        /// File name part of the zip. Cleanup compares each file's name against it to decide which
        /// single file to keep.
        /// </summary>
        private string _archiveName { get; set; }
        /// <summary>
        /// Exposes the archive path to callers, which matters for local requests where the zip is
        /// left on disk. It returns null before Compress runs.
        /// </summary>
        public string LogPathLocation
        {
            get { return this._archiveFullPath; }
        }

        /// <summary>
        /// Names read by CollectEnvironmentInformation, which writes one "NAME = value" line for
        /// each name in this order.
        /// </summary>
        protected List<string> _environmentVariables = new List<string>() { "USERNAME", "USERPROFILE", "ALLUSERSPROFILE", "OS", "windir", "SystemRoot", "CommonProgramFiles", "TEMP", "PATHEXT", "ComSpec", "APPDATA", "HOMEDRIVE", "ProgramFiles", "Path", "SystemDrive", "COMPUTERNAME", "USERDNSDOMAIN", "LOGONSERVER", "PROCESSOR_IDENTIFIER", "NUMBER_OF_PROCESSORS", "PROCESSOR_ARCHITECTURE" };
        /// <summary>
        /// Each entry pairs a WMI namespace and WQL query with the property names to print for
        /// every returned object. The two Exchange entries target namespaces that exist only where
        /// those providers are installed. A failing query is logged and the remaining queries still
        /// run.
        /// </summary>
        protected List<WindowsSystemQuery> _operatingEnvironmentQueries = new List<WindowsSystemQuery>()
        {
            new WindowsSystemQuery(new List<string>{ "CSName", "Caption", "Name", "Manufacturer", "Version", "BuildNumber", "BuildType", "Debug", "ServicePackMajorVersion", "ServicePackMinorVersion", "RegisteredUser", "Organization", "SerialNumber", "NumberOfLicensedUsers", "NumberOfUsers", "BootDevice", "SystemDevice", "SystemDrive", "WindowsDirectory", "SystemDirectory", "OSProductSuite", "SuiteMask", "OSType", "Primary", "ProductType", "OSLanguage", "CountryCode", "CodeSet", "Locale", "CurrentTimeZone", "Distributed", "EncryptionLevel", "ForegroundApplicationBoost", "LargeSystemCache", "Status", "InstallDate", "LastBootUpTime", "LocalDateTime", "FreePhysicalMemory", "FreeSpaceInPagingFiles", "FreeVirtualMemory", "NumberOfProcesses" }, "OS Name", "root\\cimv2", "SELECT * FROM Win32_OperatingSystem"),
            new WindowsSystemQuery(new List<string>{ "FQDN", "AdministrativeGroup", "AdministrativeNote", "CreationTime", "DN", "ExchangeVersion", "GUID", "IsFrontEndServer", "LastModificationTime", "MessageTrackingEnabled", "MessageTrackingLogFileLifetime", "MessageTrackingLogFilePath", "MonitoringEnabled", "MTADataPath", "Name", "RoutingGroup", "SubjectLoggingEnabled", "Type" }, "Exchange Server", "ROOT\\MicrosoftExchangeV2", "SELECT * FROM Exchange_Server"),
            new WindowsSystemQuery(new List<string>{ "DN", "ClusterState", "ClusterStateString", "CPUState", "CPUStateString", "DisksState", "DisksStateString", "GroupDN", "GroupGUID", "GUID", "MemoryState", "MemoryStateString", "Name", "QueuesState", "QueuesStateString", "ServerMaintenance", "ServerState", "ServerStateString", "ServicesState", "ServicesStateString", "Unreachable", "Version" }, "Exchange Server Status", "ROOT\\cimv2\\applications\\exchange", "SELECT * FROM ExchangeServerState")
        };
        /// <summary>
        /// Column list for CollectRunningProcessInformation; the empty namespace selects the
        /// default WMI scope. Name must stay first because the first column's width is measured
        /// from the data. CommandLine and ExecutablePath are handled outside the table.
        /// </summary>
        protected WindowsSystemQuery _runningProcessQuery = new WindowsSystemQuery(new List<string>{ "Name", "ProcessId", "ParentProcessId", "Priority", "ThreadCount", "HandleCount", "WorkingSetSize", "PeakWorkingSetSize", "PageFileUsage", "PeakPageFileUsage", "PageFaults", "CommandLine", "ExecutablePath" }, "Processes", string.Empty, "SELECT * FROM Win32_Process");
        /// <summary>
        /// Both COM queries select classic COM class registrations whose in-process server path
        /// matches a LIKE pattern, and CollectCOMObjectInformation runs them in this order.
        /// </summary>
        protected WindowsSystemQuery _COMqueryOne = new WindowsSystemQuery(new List<string>{ "Caption", "ProgId", "ThreadingModel", "ComponentId", "TypeLibraryId" }, "COMClassic", string.Empty, "SELECT * FROM Win32_ClassicCOMClassSetting WHERE (InprocServer32 Like \"%LANDETRO\\Common%)\"");
        protected WindowsSystemQuery _COMqueryTwo = new WindowsSystemQuery(new List<string>{ "Caption", "ProgId", "ThreadingModel", "ComponentId", "TypeLibraryId" }, "COMClassic", string.Empty, "SELECT * FROM Win32_ClassicCOMClassSetting WHERE (InprocServer32 Like \"[$suiteRoot$]%)\"");
        protected List<string> _powerShellCommands = new List<string> { 
            "Get-ExchangeServer", // List all exchange servers
            "Get-ExchangeAdministrator" // List all currently defined administrators
        };
        /// <summary>
        /// These three lists start empty. Whatever fills them before GatherLogs decides which
        /// folders are copied, which single files are copied and which registry keys are exported.
        /// IsInstalled probes the same entries.
        /// </summary>
        protected List<ProductFolder> _productFolders = new List<ProductFolder>();
        protected List<string> _productFiles = new List<string>();
        protected List<string> _productRegistryValues = new List<string>();

        public ProductModel(IGathererController controller)
        {
            // A new model defaults to uploading. Switching to local mode has to happen after the
            // constructor returns.
            LocalRequest = false;
            // The controller is stored before GetSupportLocation runs because that method calls
            // ConfirmWritePermissions on it.
            _controller = controller;
            // Resolved first because every collector and LogEvent build their paths from this
            // folder.
            _destinationDirectory = GetSupportLocation();

            // The order is significant. GetUniversalWindowsFileInAllProducts adds the hosts file
            // before GatherProductFiles copies the list. CleanupReportsMDBFile comes after both
            // copy steps so it can see the copied database files.
            collectionEventsBase = new List<CollectionDelegate>()
            {
                 CreateCustomerInfoXML,

                 DumpInstallDirectoryContents,
                 GetUniversalWindowsFileInAllProducts,

                 GatherProductFolders,
                 GatherProductFiles,

                 CleanupReportsMDBFile,

                 DumpRegistry,
                 DumpMSInfo,
                 DumpDrivers,
                 DumpServices,
                 DumpIPConfig,
                 GatherNetStat,
                 DumpLibraryAndExecutableDetails,
                 DumpEventLogs,

                 CollectOperatingSystemInformation,
                 CollectCOMObjectInformation,
                 CollectEnvironmentInformation           
            };

            // Check Powershell reg key - append if it exists
            // Collect powershell information
            // Collect running process information
            // Dump out the file information
            try
            {
                // Opens the 32-bit view of the machine hive. If the subkey or its Install value is
                // missing, the null dereference throws and the empty catch leaves the three
                // PowerShell-dependent collectors out.
                using (RegistryKey keyPowerShell = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    string registryPi = @"SOFTWARE\\Microsoft\\PowerShell\\1";
                    using (RegistryKey regKeyPowerShell = keyPowerShell.OpenSubKey(registryPi))
                    {
                        string install = regKeyPowerShell.GetValue("Install").ToString();
                        // The value is compared as text, so only a value whose string form is
                        // exactly "1" adds the extra steps.
                        if (install == "1")
                        { 
                            // These three collectors are appended after the base steps, so they
                            // run last before compression.
                            collectionEventsBase.Add(CollectPowershellInformation);
                            collectionEventsBase.Add(CollectRunningProcessInformation);
                            collectionEventsBase.Add(GenerateFileList);
                        }
                    }
                }
            }
            catch { }

            try
            {
                // Deleting first removes files from any earlier run, so the archive holds only
                // this run's output. A failure is logged and construction continues with whatever
                // folder state remains.
                if (Directory.Exists(_destinationDirectory))
                    Directory.Delete(_destinationDirectory, true);

                Directory.CreateDirectory(_destinationDirectory);  // Just creates or updates the timestamp
            }
            catch (Exception ex)
            {
                LogEvent("Could not delete and recreate log destination directory. Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Gets the clean directory to place log files
        /// </summary>
        /// <returns></returns>
        private string GetSupportLocation()
        {
            double currentFreeSpace = 0;

            try
            {
                // The default target is a subfolder of the current user's temp path. It is kept
                // unless its drive has less than 2 GB free.
                string originalUserTempDirectory = Path.Combine(Path.GetTempPath(), @"LANDETRO Software\Support");
                string leastUsedDrive = originalUserTempDirectory;
                // GetDriveFreeSpace reports gigabytes rounded to one decimal. For example,
                // 1,610,612,736 free bytes give 1.5, which is below 2 and starts the search across
                // drives.
                currentFreeSpace = GetDriveFreeSpace(Path.GetPathRoot(originalUserTempDirectory));

                if (currentFreeSpace < 2)
                {
                    LogEvent("Default user temp location is less than 2GB in free space. Trying new locations", new object[] { });
                    // Candidates start as every drive and are narrowed to fixed drives that can
                    // report their free space.
                    var drives = new List<DriveInfo>();
                    drives.AddRange(DriveInfo.GetDrives());

                    // Remove any drives that are not Fixed or not ready
                    drives.RemoveAll(x => (x.DriveType != DriveType.Fixed));

                    // Try to get the space. If it fails, it
                    // lets us know that the drive isn't ready
                    for (int i = drives.Count - 1; i >= 0; i--)
                    {
                        // Reading AvailableFreeSpace throws on a drive that is not ready, so such
                        // drives are dropped. Walking the list backwards keeps the RemoveAt
                        // indexes valid.
                        try
                        { var y = drives[i].AvailableFreeSpace; }
                        catch { drives.RemoveAt(i); }
                    }


                    // Sorts by free space, largest first, so the first writable candidate is the
                    // drive with the most room.
                    drives.Sort((x, y) => { return y.AvailableFreeSpace.CompareTo(x.AvailableFreeSpace); });

                    foreach (DriveInfo drive in drives)
                    {
                        string testDir = Path.Combine(drive.RootDirectory.Name, @"LANDETRO Software\Support");
                        // The controller decides whether the folder is writable. If no fixed drive
                        // passes, the temp-based path from above is returned even though it is low
                        // on space.
                        if (_controller.ConfirmWritePermissions(testDir))
                        {
                            leastUsedDrive = testDir;
                            break;
                        }
                    }
                }

                return leastUsedDrive;
            }
            catch (Exception ex)
            {
                // Any unexpected error falls back to the same temp-based default the method starts
                // with.
                LogEvent("Could get the support location. Returning default user temp location. Exception: {0}", ex);
                return Path.Combine(Path.GetTempPath(), @"LANDETRO Software\Support");
            }
        }

        /// <summary>
        /// Gets the free space on a drive (in GB)
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        private double GetDriveFreeSpace(string drive)
        {
            double freeSpace = 0;
            DriveInfo driveInfo = new DriveInfo(drive);
            // TotalFreeSpace counts all free bytes on the volume regardless of user quotas.
            // Dividing by 1024 three times turns bytes into gigabytes before rounding.
            freeSpace = driveInfo.TotalFreeSpace / 1024d / 1024d / 1024d;
            return Math.Round(freeSpace, 1);
        }

        public override string ToString()
        {
            return this.ProductDisplayName;
        }

        /// <summary>
        /// Must be called after construction, because the constructor sets LocalRequest back to
        /// false.
        /// </summary>
        public void SetLocalMode()
        {
            this.LocalRequest = true;
        }

        /// <summary>
        /// Creates an xml file containing the customer information
        /// </summary>
        private void CreateCustomerInfoXML()
        {
            try
            {
                var settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = "\t";
                settings.NewLineOnAttributes = true;

                // Copies the customer fields and the product ID into an InfoXML object, whose XML
                // text becomes info.xml in the destination folder. A null Info throws here and
                // only produces a log entry.
                var customerInfo = new InfoXML
                               {
                                   CaseNumber = Info.CaseNumber,
                                   Company = this.Info.Company,
                                   Email = this.Info.Email,
                                   FirstName = this.Info.FirstName,
                                   LastName = this.Info.LastName,
                                   Phone = this.Info.Phone,
                                   Problem = this.Info.Problem,
                                   ProductID = this._productID,
                                   Language = this.Info.Language,
                                   Country = this.Info.Country
                               };


                File.WriteAllText(Path.Combine(this._destinationDirectory, "info.xml"), customerInfo.ToXmlString());
            }
            catch (Exception ex)
            {
                LogEvent("Could not create customer info. {0}", ex);
            }
        }

        /// <summary>
        /// logs to a text file
        /// </summary>
        /// <param name="msg"></param>
        protected void LogEvent(string msg, params object[] args)
        {
            try
            {
                // The log sits in the destination folder, so it is zipped with the rest of the
                // output and deleted by Cleanup afterwards.
                string logFile = Path.Combine(_destinationDirectory, "GathererLog.txt");

                string message = msg;

                try
                {
                    // When the placeholders in msg do not match args, string.Format throws. The
                    // fallback then records the raw message followed by the arguments.
                    message = string.Format(msg, args);
                }
                catch
                {
                    message = string.Format("Failed to format message msg: {0} args: ", msg);

                    if (args == null)
                        message += "NULL";
                    else
                        foreach (string arg in args)
                            message += arg + " ";
                }

                message += Environment.NewLine;

                // AppendAllText creates the file on first use. The outer empty catch means logging
                // never throws back into a collector, for example when the folder does not exist.
                File.AppendAllText(logFile, message);
            }
            catch { }
        }

        /// <summary>
        /// writes file/directory information for the install path to a text file named "dirfiles.txt"
        /// </summary>
        private void DumpInstallDirectoryContents()
        {
            try
            {
                this._controller.SetStatusText("gatherInstallDirectory");

                if (_installPath != null)
                {
                    // Runs through cmd because the > redirection is a shell feature. Both paths
                    // are quoted so spaces survive, and dir /s lists the whole install tree into
                    // dirfiles.txt.
                    string dumpCommand = @"/c dir /s " + @"""" + _installPath + @"""" + " > " + @"""" + Path.Combine(this._destinationDirectory, "dirfiles.txt") + @"""";

                    using (Process dumpDirectory = new Process())
                    {
                        dumpDirectory.StartInfo.FileName = @"cmd";
                        dumpDirectory.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        dumpDirectory.StartInfo.Arguments = dumpCommand;
                        dumpDirectory.Start();

                        // Polls every 10 ms until cmd exits, so dirfiles.txt is complete before
                        // the next collector starts.
                        do
                        {
                            Thread.Sleep(10);
                        }
                        while (dumpDirectory.HasExited == false);
                    }
                }
                else
                    LogEvent("Skipping Dump Install Contents. The install directory is not defined.", new object[] { });
            }
            catch (Exception ex)
            {
                LogEvent("Failed to create dirfiles. Ex:{0}", ex);
            }
        }

        /// <summary>
        /// Copies all files and sub-directories in the src path into the destination path if it exists
        /// </summary>
        private void GatherProductFolders()
        {
            try
            {
                this._controller.SetStatusText("gatherFolders");

                foreach (ProductFolder path in _productFolders)
                {
                    // Each folder has its own try, so one failing folder is logged and the rest
                    // are still copied.
                    try
                    {
                        // Missing source folders are skipped without a log entry. With no
                        // DestinationPath the copy goes to a folder named after the source's last
                        // segment, so C:\App\Logs lands in <destination>\Logs. Otherwise
                        // DestinationPath is combined with the destination folder.
                        if (Directory.Exists(path.SourcePath))
                            if (path.DestinationPath == null)
                                CopyAll(new DirectoryInfo(path.SourcePath), new DirectoryInfo(Path.Combine(_destinationDirectory, new DirectoryInfo(path.SourcePath).Name)), path.FileExceptions);
                            else
                                CopyAll(new DirectoryInfo(path.SourcePath), new DirectoryInfo(Path.Combine(_destinationDirectory, path.DestinationPath)), path.FileExceptions);
                    }
                    catch (Exception ex)
                    {
                        LogEvent("Failed to copy {0} to {1}. Ex: {2}", path, _destinationDirectory, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error while gathering product folders: {0}", ex);
            }
        }
        

        private void GatherProductFiles()
        {
            try
            {
                this._controller.SetStatusText("gatherFiles");

                foreach (string file in _productFiles)
                {
                    try
                    {
                        // Files that do not exist are skipped silently, so the list can name
                        // optional files.
                        if (File.Exists(file))
                        {
                            // Each file lands in a subfolder named after its immediate parent, so
                            // ...\drivers\etc\hosts becomes <destination>\etc\hosts. Files whose
                            // parent folder names and file names both match map to the same
                            // target, and the overwrite flag lets the later copy replace the
                            // earlier one.
                            string parentDirectory = new DirectoryInfo(file).Parent.Name;
                            string configurableDestinationPath = Path.Combine(Path.Combine(_destinationDirectory, parentDirectory), Path.GetFileName(file));
                            string destinationDirectory = Path.GetDirectoryName(configurableDestinationPath);
                            if (!Directory.Exists(destinationDirectory))
                                Directory.CreateDirectory(destinationDirectory);
                            File.Copy(file, configurableDestinationPath, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogEvent("Failed to copy file {0} to {1}. Ex: {2}", file, _destinationDirectory, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error while gathering product files {0}", ex);
            }
        }

        private void CleanupReportsMDBFile()
        {
            try
            {
                // Searches the whole destination tree, which is why this step follows the copy
                // steps. The wildcard also matches names whose extension only begins with .mdb.
                string[] mdbFiles = Directory.GetFiles(_destinationDirectory, "*.mdb*", SearchOption.AllDirectories);

                foreach (string f in mdbFiles)
                {
                    FileInfo fileToDelete = new FileInfo(f);
                    // 20971520 is 20 × 1024 × 1024, so only database files larger than 20 MB are
                    // deleted and smaller ones stay in the archive.
                    const int size20mb = 20971520;
                    if (fileToDelete.Length > size20mb)
                        fileToDelete.Delete();
                }
            }
            catch (Exception)
            {
                // The first error stops any remaining deletions, and the logged message does not
                // include the exception.
                LogEvent("Error when deleting reports.mdb. It didn't exist.", new object[] { });
            }

        }

        /// <summary>  
        /// Copies a directory and all files/sub-directories from the source to the destination  
        /// </summary>  
        /// <param name="source"></param>  
        /// <param name="target"></param>  
        public void CopyAll(DirectoryInfo source, DirectoryInfo target, List<string> fileExceptions)
        {
            try
            {
                // Creates the target on demand, so callers can pass a folder that does not exist
                // yet.
                if (Directory.Exists(target.FullName) == false)
                {
                    Directory.CreateDirectory(target.FullName);
                }
                // Copy each file into it's new directory.  
                foreach (FileInfo fi in source.GetFiles())
                {
                    // fileExceptions lists extensions to leave out. They are compared against the
                    // lower-cased extension including its dot, so entries must look like ".log". A
                    // null list copies every file, and existing target files are overwritten.
                    if (fileExceptions == null || !fileExceptions.Contains(fi.Extension.ToLowerInvariant()))
                        fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                }

                // Copy each subdirectory using recursion.  
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    // Each recursive call has its own try. A failure deep in one subfolder is
                    // logged there, and the parent carries on with its next subfolder.
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir, fileExceptions);
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to copy all from {0} to {1}. Ex: {2}. Note that this could mean that infoserver.exe did not run.", source, target, ex);
            }
        }

        /// <summary>
        /// Dumps the product related sub-keys from the registry.  This includes all sub-keys found under ProductRegistryValues
        /// </summary>
        private void DumpRegistry()
        {
            try
            {
                this._controller.SetStatusText("gatherRegistry");

                // One Process object is started again for each key. The poll loop makes each
                // export finish before the next Start.
                using (Process gatherRegistryProcess = new Process())
                {
                    foreach (string registryKey in _productRegistryValues)
                    {
                        try
                        {
                            // The file name is the key path with backslashes replaced, so
                            // HKEY_LOCAL_MACHINE\SOFTWARE\Foo is written to
                            // HKEY_LOCAL_MACHINE_SOFTWARE_Foo.txt.
                            string destinationFile = Path.Combine(this._destinationDirectory, registryKey.Replace("\\", "_") + ".txt");
                            // regedit /e exports the named key together with all its subkeys into
                            // the given file.
                            string arguments = String.Format("/c regedit /e \"{0}\" \"{1}\"", destinationFile, registryKey);

                            gatherRegistryProcess.StartInfo.FileName = "cmd";
                            gatherRegistryProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            gatherRegistryProcess.StartInfo.Arguments = arguments;
                            gatherRegistryProcess.Start();

                            do
                            {
                                Thread.Sleep(10);
                            }
                            while (gatherRegistryProcess.HasExited == false);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Could not export registry key {0}, Ex:{1}", registryKey, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error while gathering registry {0}", ex);
            }
        }

        /// <summary>
        /// Compresses all files in this._destinationDirectory into an archive to this._archivePath using an embedded library
        /// </summary>
        private bool Compress()
        {
            bool result = false;

            // The status call sits before the try, so an exception thrown by the controller here
            // reaches GatherLogs instead of being logged.
            this._controller.SetStatusText("compressingFiles");

            try
            {                
                string computerName = Environment.MachineName;
                // The timestamp is the current culture's default text for the UTC time, with
                // slashes, spaces and colons turned into dashes so it fits in a file name.
                string date = DateTime.UtcNow.ToString().Replace("/", "-").Replace(" ", "-").Replace(":", "-");

                if (Info.Email != null)
                {
                    // The address is encoded as UTF-16 and then Base64, which takes two bytes per
                    // character. A 30-character address becomes 60 bytes and 80 Base64 characters.
                    byte[] bytes = Encoding.Unicode.GetBytes(Info.Email);
                    string encodedEmail = Convert.ToBase64String(bytes);

                    //Ensure archiveName is between 4 and 255 characters and ends with a ".zip" extension
                    this._archiveName = String.Format("SupportLog_{0}_{1}_{2}.zip", computerName, date, encodedEmail);
                    // Past 254 characters the email part is dropped and the name falls back to
                    // machine and time only.
                    if (this._archiveName.Length > 254)
                        this._archiveName = String.Format("SupportLog_{0}_{1}.zip", computerName, date);
                }
                else
                    this._archiveName = String.Format("SupportLog_{0}_{1}.zip", computerName, date);

                // The zip is created inside the folder being zipped. Cleanup later removes
                // everything in that folder except this file.
                this._archiveFullPath = Path.Combine(_destinationDirectory, _archiveName);

                byte[] assemblyBytes;
                // The zip library is an embedded resource loaded from a byte array, so it is not
                // looked up on disk. A missing resource gives a null stream, which throws and
                // makes the method return false.
                using (Stream assemblyStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Gatherer.Ionic.Zip.dll"))
                {
                    assemblyBytes = new BinaryReader(assemblyStream).ReadBytes((int)assemblyStream.Length);
                }
                
                Assembly ionicAssembly = System.Reflection.Assembly.Load(assemblyBytes);
                Type[] types = ionicAssembly.GetTypes();
                
                // The types are only known after loading, so members are reached by reflection.
                // result becomes true only when a type named ZipFile is found and both
                // AddDirectory and Save complete.
                foreach (Type t in types)
                {
                    if (t.Name == "ZipFile")
                    {
                        var zipFile = Activator.CreateInstance(t);

                        // disable parallel compress
                        PropertyInfo property = t.GetProperty("ParallelDeflateThreshold");
                        property.SetValue(zipFile, -1, null);

                        // AddDirectory puts the folder's contents at the root of the archive, and
                        // Save writes the zip to _archiveFullPath.
                        t.InvokeMember("AddDirectory", BindingFlags.InvokeMethod, null, zipFile, new object[] { this._destinationDirectory });
                        t.InvokeMember("Save", BindingFlags.InvokeMethod, null, zipFile, new object[] { this._archiveFullPath });
                        result = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to compress files. Ex:{0}", ex);
            }

            return result;
        }

        /// <summary>
        /// Dumps services to a text file named "services.txt"
        /// </summary>
        private void DumpServices()
        {
            this._controller.SetStatusText("gatherServices");

            try
            {
                ServiceController[] services = ServiceController.GetServices();
                // Negative widths left-align each column to a fixed width, so rows line up in a
                // text viewer. Two blank lines separate the header from the rows.
                const string format = "{0,-70} {1,-100} {2,-100} {3,-100} {4,-100}";
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(String.Format(format, "Display Name", "Service Name", "Status", "Type", "Dependencies"));
                builder.AppendLine();
                builder.AppendLine();

                foreach (ServiceController s in services)
                {
                    string service = String.Format(format, s.DisplayName, s.ServiceName, s.Status, s.ServiceType, s.ServicesDependedOn);
                    builder.AppendLine(service);
                }

                string filePath = Path.Combine(this._destinationDirectory, "services.txt");

                using (StreamWriter writer = new StreamWriter(Path.Combine(_destinationDirectory, "services.txt")))
                {
                    writer.Write(builder.ToString());
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to write out services. Ex:{0}", ex);
            }
        }

        /// <summary>
        /// Dumps drivers to a text file named "drivers.txt"
        /// </summary>
        private void DumpDrivers()
        {
            this._controller.SetStatusText("gatherDrivers");

            try
            {
                // Queries WMI Win32_SystemDriver in the default scope. Each driver's name, path,
                // description, state and start mode becomes one row of drivers.txt.
                var searcher = new SelectQuery("Win32_SystemDriver");
                using (var info = new ManagementObjectSearcher(searcher))
                {
                    const string format = "{0,-40} {1,-70} {2,-70} {3,-15} {4,-15}";
                    StringBuilder builder = new StringBuilder();
                    builder.AppendLine(String.Format(format, "Name", "Path", "Description", "State", "Start Mode"));
                    builder.AppendLine();
                    builder.AppendLine();

                    foreach (ManagementObject queryObj in info.Get())
                    {
                        string driver = String.Format(format, queryObj["Name"].ToString(), queryObj["PathName"].ToString(), queryObj["Description"].ToString(), queryObj["State"].ToString(), queryObj["StartMode"].ToString());
                        builder.AppendLine(driver);
                    }

                    using (StreamWriter writer = new StreamWriter(Path.Combine(_destinationDirectory, "drivers.txt")))
                    {
                        writer.Write(builder.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to dump drivers to text file. Ex:{0}", ex);
            }
        }

        /// <summary>
        /// Writes the output of ipconfig /all to a text file named "ipconfig.txt"
        /// </summary>
        private void DumpIPConfig()
        {
            this._controller.SetStatusText("gatherIPConfig");

            try
            {
                // cmd redirects the full ipconfig /all output into ipconfig.txt, and the poll loop
                // waits for cmd to exit.
                string ipconfigArgs = @"/c ipconfig /all > " + @"""" + Path.Combine(this._destinationDirectory, "ipconfig.txt") + @"""";

                using (Process dumpIpConfig = new Process())
                {
                    dumpIpConfig.StartInfo.FileName = @"cmd";
                    dumpIpConfig.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    dumpIpConfig.StartInfo.Arguments = ipconfigArgs;
                    dumpIpConfig.Start();
                    do
                    {
                        Thread.Sleep(10);
                    }
                    while (dumpIpConfig.HasExited == false);
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to dump ipconfig data. Ex:{0}", ex);
            }
        }

        /// <summary>
        /// Writes the output of netstat to a text file named "netstat.txt"
        /// </summary>
        private void GatherNetStat()
        {
            try
            {
                // -b adds the executable that owns each connection and -n keeps addresses and
                // ports numeric. Unlike most steps, this one sends no status text.
                string netStatArgs = @"/c netstat -bn > " + @"""" + Path.Combine(this._destinationDirectory, "netstat.txt") + @"""";

                using (Process getNetStat = new Process())
                {
                    getNetStat.StartInfo.FileName = @"cmd";
                    getNetStat.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    getNetStat.StartInfo.Arguments = netStatArgs;
                    getNetStat.Start();
                    do
                    {
                        Thread.Sleep(10);
                    }
                    while (getNetStat.HasExited == false);
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to dump netstat data. Ex:{0}", ex);
            }
        }

        /// <summary>
        /// Writes the output of wevtutil to a file, and calls dump event logs to write it to a text file named "eventlogs.txt"
        /// </summary>
        private void DumpEventLogs()
        {
            try
            {
                this._controller.SetStatusText("gatherEventLogs");

                // Each named log is exported by wevtutil epl to a binary .evtx file. A failure on
                // one log is logged and the loop moves on to the next.
                string[] eventLogs = { "Application", "Security", "System" };

                foreach (string currentEvent in eventLogs)
                {
                    try
                    {
                        string currentEventFormat = currentEvent + ".evtx";
                        string dumpEvents = @"/c wevtutil epl " + currentEvent + @" " + @"""" + Path.Combine(this._destinationDirectory, currentEventFormat) + @"""";

                        using (Process gatherEventLogs = new Process())
                        {
                            gatherEventLogs.StartInfo.FileName = @"cmd";
                            gatherEventLogs.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            gatherEventLogs.StartInfo.Arguments = dumpEvents;
                            gatherEventLogs.Start();

                            do
                            {
                                Thread.Sleep(10);
                            }
                            while (gatherEventLogs.HasExited == false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogEvent("Failed to dump EventLog {0} data. Ex:{1}", currentEvent, ex);
                    }
                }

                // After the binary exports, readable text copies are produced for Application and
                // System only. Security is exported only as .evtx.
                DumpEventLogsTxt();
            }
            catch (Exception ex)
            {
                LogEvent("Error while gathering registry {0}", ex);
            }
        }

        private void DumpEventLogsTxt()
        {
            try
            {
                gatherApplicationEventLog();
                gatherSystemEventLog();
            }
            catch (Exception ex)
            {
                LogEvent("Error while gathering event logs txt {0}", ex);
            }
        }

        private void gatherApplicationEventLog()
        {
            try
            {
                EventLog appEventLog = new EventLog();
                appEventLog.Log = "Application";
                string destinationFile = Path.Combine(_destinationDirectory, "ApplicationEventLog.txt");

                using (TextWriter tw = new StreamWriter(destinationFile))
                {
                    foreach (EventLogEntry evt in appEventLog.Entries)
                    {
                        // Writes one tab-separated line per entry: sortable "s" timestamp, type
                        // padded to 15, source padded to 20, category, machine and message. Line
                        // breaks inside the message become spaces, so each entry stays on one
                        // line.
                        string line = evt.TimeGenerated.ToString("s") + '\t' +
                            evt.EntryType.ToString().PadRight(15) + '\t' +
                            evt.Source.PadRight(20) + '\t' +
                            evt.Category + '\t' +
                            evt.MachineName + '\t' +
                            evt.Message;
                        tw.WriteLine(line.Replace('\n', ' ').Replace('\r', ' '));
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to get application event log: {0}", ex);
            }
        }

        private void gatherSystemEventLog()
        {
            try
            {
                EventLog sysEventLog = new EventLog();
                sysEventLog.Log = "System";
                string destinationFile = Path.Combine(_destinationDirectory, "SystemEventLog.txt");

                using (TextWriter tw = new StreamWriter(destinationFile))
                {
                    // Same layout as the application text, but read from the System log and
                    // written to SystemEventLog.txt.
                    foreach (EventLogEntry evt in sysEventLog.Entries)
                    {
                        string line = evt.TimeGenerated.ToString("s") + '\t' +
                            evt.EntryType.ToString().PadRight(15) + '\t' +
                            evt.Source.PadRight(20) + '\t' +
                            evt.Category + '\t' +
                            evt.MachineName + '\t' +
                            evt.Message;
                        tw.WriteLine(line.Replace('\n', ' ').Replace('\r', ' '));
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to get system event log: {0}", ex);
            }
        }

        private void DumpMSInfoTxt()
        {
            // https://support.microsoft.com/en-us/kb/189232

            try
            {
                this._controller.SetStatusText("gatherMSINFO");

                string msInfoArgs = @"/report " + @"""" + Path.Combine(this._destinationDirectory, "msinfo32.txt") + @"""" + " /categories +all";

                using (Process dumpMSINFO = new Process())
                {
                    dumpMSINFO.StartInfo.FileName = @"MSINFO32.exe";
                    dumpMSINFO.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    dumpMSINFO.StartInfo.CreateNoWindow = true;
                    dumpMSINFO.StartInfo.Arguments = msInfoArgs;
                    // Because of it launching a second MSINFO with another PID, we have to use an existing msinfo process as a proxy
                    // and then wait until there are no msinfo32 process there to be accessed
                    int numberOfMSINFOProcessesCurrently = Process.GetProcessesByName("msinfo32").Length;

                    dumpMSINFO.Start();

                    do
                    {
                        Thread.Sleep(10);
                    }
                    while (dumpMSINFO.HasExited == false || Process.GetProcessesByName("msinfo32").Length > numberOfMSINFOProcessesCurrently);
                }
            }
            catch (Exception ex)
            {
                LogEvent("Failed to create msinfo txt file. Ex:{0}", ex);
            }
        }


        /// <summary>
        /// Writes the output of msinfo32 to a file named "msinfo32.nfo"
        /// </summary>
        private void DumpMSInfo()
        {
            // https://support.microsoft.com/en-us/kb/189232

            try
            {
                this._controller.SetStatusText("gatherMSINFO");

                // /nfo writes the full report in msinfo32's own file format, and /categories +all
                // includes every category.
                string msInfoArgs = @"/nfo " + @"""" + Path.Combine(this._destinationDirectory, "msinfo32.nfo") + @"""" + " /categories +all";

                Process dumpMSINFO = new Process();
                dumpMSINFO.StartInfo.FileName = @"MSINFO32.exe";
                dumpMSINFO.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                dumpMSINFO.StartInfo.Arguments = msInfoArgs;
                // Because of it launching a second MSINFO with another PID, we have to use an existing msinfo process as a proxy
                // and then wait until there are no msinfo32 process there to be accessed
                int numberOfMSINFOProcessesCurrently = Process.GetProcessesByName("msinfo32").Length;

                dumpMSINFO.Start();

                do
                {
                    Thread.Sleep(10);
                }
                while (dumpMSINFO.HasExited == false || Process.GetProcessesByName("msinfo32").Length > numberOfMSINFOProcessesCurrently);
            }
            catch (Exception ex)
            {
                LogEvent("Failed to create msinfo nfo file. Ex:{0}", ex);
            }
        }

        /// <summary>
        /// Uploads the archive file to ftp
        /// </summary>
        public bool Upload()
        {
            try
            {
                string archive = Path.GetFileName(_archiveFullPath);
                // The remote file keeps the local archive's name.
                FtpWebRequest uploadRequest = (FtpWebRequest)WebRequest.Create(FTP_SERVER + "/" + archive);
                uploadRequest.Method = WebRequestMethods.Ftp.UploadFile;
                uploadRequest.Credentials = new NetworkCredential(FTP_USER, FTP_PASS);

                using (BinaryReader fileReader = new BinaryReader(File.OpenRead(_archiveFullPath)))
                {
                    using (Stream fileStream = uploadRequest.GetRequestStream())
                    {
                        // 1048576 is 1024 × 1024. noOfIterations counts whole megabytes, so a 3.5
                        // MB archive reports a total of 3 while the loop runs four times with
                        // currentIteration 0 to 3.
                        int noOfBytes = 1048576; //1 MB
                        long noOfIterations = fileReader.BaseStream.Length / noOfBytes;
                        long currentIteration = 0;

                        while (fileReader.BaseStream.Position < fileReader.BaseStream.Length)
                        {
                            // Progress is reported before each chunk is sent, so the last report
                            // shows the final chunk starting.
                            this._controller.SetStatusText("uploadFiles", currentIteration, noOfIterations);

                            byte[] buffer = fileReader.ReadBytes(noOfBytes);
                            uploadRequest.ContentLength = buffer.Length;

                            fileStream.Write(buffer, 0, buffer.Length);

                            currentIteration++;
                        }
                    }
                }

                // Returns true once the whole file has been written to the request stream. Any
                // exception, including connection or login failures, is logged and returns false.
                return true;
            }
            catch (Exception ex)
            {
                LogEvent("Failed to upload file to FTP server. Check if FTP server down or FTP server not set correctly. Ex:{0}",
                    ex);

                return false;
            }
        }

        /// <summary>
        /// Dumps the version details of the executables and libraries in the install directory to "DLLs_and_EXEs.txt"
        /// </summary>
        private void DumpLibraryAndExecutableDetails()
        {
            try
            {
                if (!String.IsNullOrEmpty(_installPath))
                {
                    var filePaths = new List<string>();

                    // Only the top level of the install folder is scanned, and executables are
                    // listed before libraries.
                    string[] exePaths = Directory.GetFiles(_installPath, "*.exe");
                    filePaths.AddRange(exePaths);

                    string[] dllPaths = Directory.GetFiles(_installPath, "*.dll");
                    filePaths.AddRange(dllPaths);
                    
                    string destinationFile = Path.Combine(this._destinationDirectory, "DLLs_and_EXEs.txt");
                    StringBuilder writer = new StringBuilder();

                    
                    // Eight left-aligned columns, each 30 characters wide, filled from each file's
                    // version resource.
                    const string format = "{0,-30} {1,-30} {2,-30} {3,-30} {4,-30} {5,-30} {6,-30} {7,-30}";

                    foreach (string path in filePaths)
                    {
                        try
                        {
                            // A file whose version details cannot be read is logged and left out,
                            // and the other files still appear.
                            FileVersionInfo fileVersionInformation = FileVersionInfo.GetVersionInfo(path);

                            using (StreamWriter stream = new StreamWriter(destinationFile))
                            {
                                // Tablize this Information
                                string exes = String.Format(format, fileVersionInformation.OriginalFilename, fileVersionInformation.FileVersion,fileVersionInformation.ProductName, fileVersionInformation.ProductVersion,fileVersionInformation.LegalCopyright,fileVersionInformation.Language,fileVersionInformation.FileDescription, fileVersionInformation.FileBuildPart);
                                writer.AppendLine(exes);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Error getting exe or dll data. {0}", ex);
                        }
                        try
                        {
                            // The table gathered so far is written after every file, so the last
                            // write holds all rows that were read.
                            File.WriteAllText(destinationFile, writer.ToString());
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Error writing file. {0}", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error dumping libary and executables details", ex);
            }
        }

        /// <summary>
        /// Checks for installed by checking for installation keys in the registry or installation files on the server
        /// </summary>
        /// <returns>true if an installation found</returns>
        public virtual bool IsInstalled()
        {
            // Checks registry keys, then files, then folders, and returns on the first hit.
            // OpenSubKey on Registry.LocalMachine expects a path relative to that hive, so the
            // full-path prefix is stripped: HKEY_LOCAL_MACHINE\SOFTWARE\Foo is opened as
            // SOFTWARE\Foo.
            foreach (string registryKey in _productRegistryValues)
            {
                Regex replaceHKLM = new Regex(@"HKEY_LOCAL_MACHINE\\");
                string replacedRegistryKey = replaceHKLM.Replace(registryKey, string.Empty);
                RegistryKey currentRegistryKeyExists = Registry.LocalMachine.OpenSubKey(replacedRegistryKey);
                if (currentRegistryKeyExists != null)
                    return true;
            }

            foreach (string path in _productFiles)
            {
                if (File.Exists(path))
                    return true;
            }

            // Only each folder's SourcePath is tested; its destination and excluded extensions
            // play no part here.
            foreach (string path in _productFolders.Select(n => n.SourcePath))
            {
                if (Directory.Exists(path))
                    return true;
            }

            // False when all three lists are empty or none of their entries exist.
            return false;
        }

        /// <summary>
        /// Gets the universal post installation files
        /// </summary>
        private void GetUniversalWindowsFileInAllProducts()
        {
            // Adds to _productFiles while the collectors run, so the later GatherProductFiles step
            // copies the hosts file into <destination>\etc\hosts. Each call appends the path
            // again.
            _productFiles.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"drivers\etc\hosts"));
        }

        /// <summary>
        /// Cleanup directory after log is uploaded to ftp
        /// </summary>
        private void Cleanup()
        {
            // Need to cleanup the logs on the local machine that were gathered except the compressed archive

            try
            {
                // Runs only after a successful Compress. The archive is recognised by its file
                // name alone.
                var di = new DirectoryInfo(this._destinationDirectory);

                var files = di.GetFiles();
                foreach (var file in files)
                {
                    if (file.Name != this._archiveName)
                    {
                        try
                        {
                            // Attributes are cleared first so that read-only files can be deleted.
                            file.Attributes = FileAttributes.Normal;
                            File.Delete(file.FullName);
                        }
                        catch (Exception ex)
                        {
                            LogEvent("Error deleting file. {0}", ex);
                        }
                    }
                }

                // Every subfolder, such as the copied product folders, is removed with all its
                // contents. Each deletion failure is logged on its own.
                foreach (DirectoryInfo subdi in di.GetDirectories())
                {
                    try
                    {
                        subdi.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        LogEvent("Error deleting directory. {0}", ex);
                    }
                }
            }
            catch(Exception ex)
            {
                LogEvent("General error. {0}", ex);
            }
        }

        /// <summary>
        /// Gets os level environment information
        /// </summary>
        public void CollectEnvironmentInformation()
        {
            try
            {
                StringBuilder envInfoBuilder = new StringBuilder();
                envInfoBuilder.Append(Environment.NewLine);
                envInfoBuilder.Append("==============================================================================\r\n");
                envInfoBuilder.Append("Environment Information\r\n");
                envInfoBuilder.Append("==============================================================================\r\n");
                envInfoBuilder.Append(Environment.NewLine);

                foreach (string environmentVariable in _environmentVariables)
                {
                    // GetEnvironmentVariable returns null for a name that is not set, and
                    // concatenation turns that into an empty value, giving "NAME = ".
                    try { envInfoBuilder.Append(environmentVariable + " = " + Environment.GetEnvironmentVariable(environmentVariable) + Environment.NewLine); }
                    catch (Exception ex) { LogEvent("Error when retrieving an environment variable", ex); }
                }

                File.WriteAllText(Path.Combine(_destinationDirectory, "EnvironmentInformation.txt"),
                    envInfoBuilder.ToString());
            }
            catch (Exception ex)
            {
                LogEvent("Error while gathering environment information {0}", ex);
            }
        }

        /// <summary>
        /// Runs a single query through windows management
        /// </summary>
        /// <param name="Output"></param>
        /// <param name="QueryNamespace"></param>
        /// <param name="Query"></param>
        /// <param name="Properties">List of properties to extract from singular query</param>
        private void RunWindowsQuery(ref StringBuilder Output, ref string QueryNamespace, ref string Query, ref List<string> Properties)
        {
            // Appends one "property = value" line per requested property for each returned object,
            // with no separator between objects. The arguments are passed by ref, so callers must
            // supply WindowsSystemQuery fields rather than properties.
            try
            {
                ManagementScope scope = new ManagementScope();
                // An empty namespace leaves the scope at the default namespace, root\cimv2 unless
                // ManagementPath.DefaultPath has been changed.
                if (QueryNamespace != string.Empty)
                    scope.Path = new ManagementPath(QueryNamespace);
                ObjectQuery query = new ObjectQuery(Query);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                // ReturnImmediately lets Get return before all results arrive; objects are fetched
                // as the foreach enumerates them.
                searcher.Options.ReturnImmediately = true;
                ManagementObjectCollection managementResults = searcher.Get();

                foreach (ManagementObject queryObj in managementResults)
                {
                    foreach (string property in Properties)
                    {
                        // A property the WMI class does not have throws; that error is logged and
                        // the next property still prints. A null value prints as nothing after the
                        // equals sign.
                        try { Output.Append(property + " = " + queryObj[property] + Environment.NewLine); }
                        catch (Exception ex) { LogEvent("Couldn't process individual OS variable", ex); }
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error while running windows query {0}", ex);
            }
        }
        /// <summary>
        /// Returns a header line followed by one row per object as a single string, or null after
        /// logging an error.
        /// </summary>
        private string RunWindowsQueryColumnedOutput(ref StringBuilder Output, ref string QueryNamespace, ref string Query, ref List<string> Properties)
        {
            try
            {
                StringBuilder propertyNames = new StringBuilder();
                StringBuilder propertyOutput = new StringBuilder();
                ManagementScope scope = new ManagementScope();
                if (QueryNamespace != string.Empty)
                    scope.Path = new ManagementPath(QueryNamespace);
                ObjectQuery query = new ObjectQuery(Query);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                searcher.Options.ReturnImmediately = true;
                ManagementObjectCollection managementResults = searcher.Get();

                // The first column is as wide as the longer of its header and its longest value,
                // so Name (4) with svchost.exe (11) gives {0,11]. Other columns use a fixed width
                // of 19. The results are enumerated twice, once to measure and once to print.
                int firstMinimalOutput = _runningProcessQuery.properties[0].Length;
                foreach (ManagementObject queryObj in managementResults)
                {
                    int currentLen = (queryObj[_runningProcessQuery.properties[0]] ?? string.Empty).ToString().Length;
                    if (currentLen > firstMinimalOutput)
                        firstMinimalOutput = currentLen;
                }

                foreach (string property in _runningProcessQuery.properties)
                {
                    if (property == _runningProcessQuery.properties[0])
                        propertyNames.Append(string.Format("{0," + firstMinimalOutput.ToString() + "}", property));
                    else
                        propertyNames.Append(string.Format("{0,19}", property));
                }

                propertyNames.AppendLine();

                foreach (ManagementObject queryObj in managementResults)
                {
                    foreach (string property in _runningProcessQuery.properties)
                    {
                        string propertyValue = queryObj[property].ToString();
                        if (property == _runningProcessQuery.properties[0])
                            propertyOutput.Append(string.Format("{0," + firstMinimalOutput.ToString() + "}", propertyValue));
                        else
                            propertyOutput.Append(string.Format("{0,19}", propertyValue));
                    }
                    propertyOutput.AppendLine();
                }

                propertyOutput.AppendLine();
                return propertyNames.ToString()+propertyOutput.ToString();
            }
            catch (Exception ex)
            {
                LogEvent("Error while running windows query with columned output {0}", ex);
                return null;
            }
        }


        /// <summary>
        /// Gets os level information
        /// </summary>
        public void CollectOperatingSystemInformation()
        {
            try
            {
                StringBuilder osInfoBuilder = new StringBuilder();
                osInfoBuilder.Append(Environment.NewLine);
                osInfoBuilder.Append("==============================================================================\r\n");
                osInfoBuilder.Append("Operating System Information\r\n");
                osInfoBuilder.Append("==============================================================================\r\n");
                osInfoBuilder.Append(Environment.NewLine);

                try
                {
                    foreach (WindowsSystemQuery query in _operatingEnvironmentQueries)
                    {
                        try
                        {
                            // Every query appends to the same builder, so OS-Info.txt holds all
                            // three sections between the banner and the closing separator line.
                            RunWindowsQuery(ref osInfoBuilder, ref query.queryNamespace, ref query.query, ref query.properties);
                        }
                        catch (Exception ex)
                        {
                            osInfoBuilder.Append(string.Format("Error Parsing Query in {0} namespace! " + Environment.NewLine, query.queryNamespace));
                            LogEvent("Error executing Management Object Query. Is Exchange installed?", ex);
                        }
                    }

                }
                catch (Exception ex)
                {
                    osInfoBuilder.Append(string.Format("Error when querying System Management for Operating System information: {0}" + Environment.NewLine, ex));
                    LogEvent("Error when querying System Management for Operating System information.", ex);
                }

                osInfoBuilder.Append("==============================================================================" + Environment.NewLine);

                File.WriteAllText(Path.Combine(_destinationDirectory, "OS-Info.txt"),
                    osInfoBuilder.ToString());
            }
            catch (Exception ex)
            {
                LogEvent("Error while collecting operating system information {0}", ex);
            }
        }

        /// <summary>
        /// Retrieves running process information
        /// </summary>
        public void CollectRunningProcessInformation()
        {
            try
            {
                StringBuilder processInfo = new StringBuilder();
                processInfo.Append(Environment.NewLine);
                processInfo.Append("==============================================================================\r\n");
                processInfo.Append("Running Processes Information\r\n");
                processInfo.Append("==============================================================================\r\n");
                processInfo.Append(Environment.NewLine);

                // Runs _runningProcessQuery in the default scope. The result collection is
                // enumerated twice, first to measure widths and then to print rows.
                ManagementScope scope = new ManagementScope();
                ObjectQuery query = new ObjectQuery(_runningProcessQuery.query);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                searcher.Options.ReturnImmediately = true;
                ManagementObjectCollection managementResults = searcher.Get();


                StringBuilder propertyNames = new StringBuilder();
                StringBuilder processInformation = new StringBuilder();
                StringBuilder commandLines = new StringBuilder("Command Line: " + Environment.NewLine);

                // Column one starts at the header length and grows to the longest process name, so
                // Name (4) becomes 15 when a 15-character name exists. Positive widths
                // right-align, and every other column is 19 wide.
                int firstMinimalOutput = _runningProcessQuery.properties[0].Length;
                foreach (ManagementObject queryObj in managementResults)
                {
                    int currentLen = (queryObj[_runningProcessQuery.properties[0]] ?? string.Empty).ToString().Length;
                    if (currentLen > firstMinimalOutput)
                        firstMinimalOutput = currentLen;
                }

                foreach (string property in _runningProcessQuery.properties)
                {
                    // The header skips CommandLine and ExecutablePath exactly as the row loop
                    // does, which keeps headers and values in the same columns.
                    if (property != "CommandLine" && property != "ExecutablePath")
                        if (property == _runningProcessQuery.properties[0])
                            propertyNames.Append(string.Format("{0," + firstMinimalOutput.ToString()+ "}", property));
                        else
                            propertyNames.Append(string.Format("{0,19}", property));
                }
                propertyNames.AppendLine();

                string processOutput;

                foreach (ManagementObject queryObj in managementResults)
                {
                    foreach (string property in _runningProcessQuery.properties)
                    {
                        try
                        {
                            // A null value prints as "Null value" and a read error as "n/a", so
                            // every row keeps the same number of columns.
                            if (queryObj[property] == null)
                                processOutput = "Null value";
                            else
                                processOutput = queryObj[property].ToString();
                        }
                        catch
                        {
                            processOutput = "n/a";
                        }

                        // Command lines go to a separate block, one line per process in the same
                        // order as the table rows. ExecutablePath is read but not written.
                        if (property == "CommandLine")
                            commandLines.AppendLine(processOutput);
                        else if (property != "ExecutablePath")
                        {
                            if (property == _runningProcessQuery.properties[0])
                                processInformation.Append(string.Format("{0," + firstMinimalOutput.ToString() + "}", processOutput));
                            else
                                processInformation.Append(string.Format("{0,19}", processOutput));
                        }
                    }
                    processInformation.AppendLine();
                }

                processInformation.AppendLine();

                // File layout: header line, table rows, a blank line, then the "Command Line:"
                // block.
                File.WriteAllText(Path.Combine(_destinationDirectory, "RunningProcessInformation.txt"),
                    propertyNames.ToString() + processInformation.ToString() + commandLines.ToString());
            }
            catch (Exception ex)
            {
                LogEvent("Error while collecting running process information {0}", ex);
            }
        }

        /// <summary>
        /// Grabs COM Object Information
        /// </summary>
        public void CollectCOMObjectInformation()
        {
            try
            {
                // Starts with the same banner layout as the other Collect methods.
                StringBuilder COMInfo = new StringBuilder();
                COMInfo.Append(Environment.NewLine);
                COMInfo.Append("==============================================================================\r\n");
                COMInfo.Append("COM Object Information\r\n");
                COMInfo.Append("==============================================================================\r\n");
                COMInfo.Append(Environment.NewLine);

                List<WindowsSystemQuery> queries = new List<WindowsSystemQuery> { _COMqueryOne, _COMqueryTwo };

                foreach (WindowsSystemQuery query in queries)
                {
                    try
                    {
                        RunWindowsQueryColumnedOutput(ref COMInfo, ref query.queryNamespace, ref query.query, ref query.properties);
                    }
                    catch (Exception ex)
                    {
                        COMInfo.Append(string.Format("Error Parsing Query in {0} namespace! " + Environment.NewLine, query.queryNamespace));
                        LogEvent("Error executing Management Object Query. Is Exchange installed?", ex);
                    }
                }

                File.WriteAllText(Path.Combine(_destinationDirectory, "COM.txt"),
                    COMInfo.ToString());
            }
            catch (Exception ex)
            {
                LogEvent("Error while collecting COM Object Information {0}", ex);
            }
        }

        public string GetRemotePowershellURL()
        {
            try
            {
                string ipAddress = string.Empty;
                // 1) Get Current Site
                ActiveDirectorySite site = ActiveDirectorySite.GetComputerSite();
                // The forest name is taken from the site's first domain and used below to bind to
                // that forest's configuration container.
                string adForestName = site.Domains[0].Forest.Name;
                DirectoryEntry deSite = site.GetDirectoryEntry();
                // Keeps the text after the last '/' in the site's ADsPath, which is the
                // distinguished name. The filter below compares msExchServerSite against this
                // value.
                string siteName = deSite.Path.Substring(deSite.Path.LastIndexOf('/') + 1);
                deSite.Dispose();
                site.Dispose();

                // 2) Query AD
                DirectoryEntry de = new DirectoryEntry("LDAP://rootDSE");
                // rootDSE supplies the configuration naming context, the container under which
                // Exchange server objects are searched.
                string configContext = de.Properties["configurationNamingContext"].Value.ToString();
                de.Dispose();
                DirectoryEntry deForest = new DirectoryEntry("LDAP://" + adForestName + "/" + configContext);

                // Matches Exchange server objects in this site whose versionNumber is at or above
                // the given threshold, returning only the three listed attributes.
                string query = @"(&(objectClass=msExchExchangeServer)(versionNumber>=1937801568)(msExchServerSite=" + siteName + "))";

                using (var searcher = new DirectorySearcher(deForest, query, new string[] { "msexchcurrentserverroles", "networkaddress", "serialnumber" }, SearchScope.Subtree))
                {
                    // A non-zero PageSize turns on paged results, so searches larger than the
                    // server's per-query limit still return every object.
                    searcher.PageSize = 1000;
                    using (SearchResultCollection usersFound = searcher.FindAll())
                    foreach (SearchResult result in usersFound)
                    {
                        // msexchcurrentserverroles holds a bit mask; its first value is read as an
                        // int and tested bit by bit.
                        int serverRole = (int)result.Properties["msexchcurrentserverroles"][0];

                        // CAS
                        if ((serverRole & 4) != 0)
                        {
                            foreach (object serverAddress in result.Properties["networkaddress"])
                            {
                                if (serverAddress.ToString().StartsWith("ncacn_ip_tcp"))
                                {
                                    // "ncacn_ip_tcp" is 12 characters, so Substring(13) drops the
                                    // prefix and the one separator character after it, leaving the
                                    // address. Later matching servers overwrite ipAddress, so the
                                    // last match in the results wins.
                                    ipAddress = (serverAddress.ToString()).Substring(13);
                                    break;
                                }
                            }
                        }
                    }
                }

                deForest.Dispose();

                // When no server matches, ipAddress stays empty; the thrown exception is caught
                // below and the method returns null.
                if (string.IsNullOrEmpty(ipAddress))
                    throw new Exception("Failed to Locate CAS Exchange Server");

                // Builds a plain http URL to the /Powershell path on the found address.
                string powerURL = @"http://"+ipAddress+@"/Powershell";
                return powerURL;
            }
            catch(Exception ex)
            {
                LogEvent("Error while getting remote powershell URL {0}", ex);
                return null;
            }
        }

        /// <summary>
        /// Dumps ADSI data
        /// </summary>
        /// <param name="direntry"></param>
        /// <param name="OutputInformation"></param>
        /// <param name="TabLevel"></param>
        /// <param name="Recursive"></param>
        private void DumpADSIData(DirectoryEntry direntry, ref string OutputInformation, int TabLevel, bool Recursive)
        {
            try
            {
                // Allows us to Tab based outputs correctly
                string tabPad = string.Format("{{0,-{0}}}", TabLevel);

                OutputInformation += string.Format(tabPad + "[{1}]\r\n", "", direntry.Name);

                try
                {
                    foreach (string dsaProperty in direntry.Properties.PropertyNames)
                    {
                        OutputInformation += string.Format(tabPad + "     {1,-32}", "", dsaProperty);
                        foreach (object property in direntry.Properties[dsaProperty])
                            OutputInformation += string.Format(" - {0}", property.ToString());
                        OutputInformation += string.Format("\r\n");
                    }
                }
                catch
                {
                    OutputInformation += string.Format(tabPad + "     [n/a]\r\n");
                }

                if (Recursive)
                {
                    foreach (DirectoryEntry subDirEntry in direntry.Children)
                    {
                        OutputInformation += "\r\n";
                        TabLevel += 5;
                        DumpADSIData(subDirEntry, ref OutputInformation, TabLevel, Recursive);
                        TabLevel -= 5;
                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error while dumping ADSI Data {0}", ex);
            }
        }

        /// <summary>
        /// This will generate an extensive listing of binaries inside the product directory
        /// </summary>
        public void GenerateFileList()
        {
            try
            {
                // Remembers the current directory and its file count, so a header opens each
                // directory group and a count footer closes it.
                string lastDirOutput = string.Empty;
                string outputFile = Path.Combine(_destinationDirectory, "Files.txt");
                int totalFilesInDir = 0;

                // Get a basic file listing
                List<string> fileList = new List<string>();
                // Lists every file under _installPath recursively. A null or missing install path
                // throws here and is logged by the outer catch.
                fileList.AddRange(Directory.GetFiles(_installPath, "*.*", SearchOption.AllDirectories));

                using (StreamWriter writeFile = new StreamWriter(outputFile))
                {
                    for (int fileID = 0; fileID < fileList.Count; fileID++)
                    {
                        // An error on any file, such as denied access to its ACL, abandons that
                        // file's remaining lines without a log entry and moves on to the next
                        // file.
                        try
                        {
                            // Get our file info
                            FileInfo currentFileInfo = new FileInfo(fileList[fileID]);

                            // A new header is written whenever a file's directory differs from the
                            // previous file's. The previous group's footer comes first, except for
                            // the very first group, which an empty lastDirOutput signals.
                            if (currentFileInfo.Directory.ToString().CompareTo(lastDirOutput) != 0)
                            {
                                // Finish last dir, if this isn't the first pass
                                if (lastDirOutput.Length > 0)
                                {
                                    string dirResult = string.Format("\t\t{0} Files in directory.", totalFilesInDir.ToString());
                                    writeFile.WriteLine(dirResult);
                                    writeFile.WriteLine(string.Empty);
                                    writeFile.WriteLine(string.Empty);

                                }

                                string dirName = string.Format("Directory of {0}", currentFileInfo.Directory.ToString());
                                lastDirOutput = currentFileInfo.Directory.ToString();
                                totalFilesInDir = 0;
                                writeFile.WriteLine(dirName);
                            }

                            // File Output
                            string pathInformation = string.Format("\tFILE:\t\t{0}\t{1}\t{2}", currentFileInfo.Name, currentFileInfo.CreationTime.ToString(), currentFileInfo.Length);
                            string pathHidden = string.Format("\tAttributes:\t{0}", currentFileInfo.Attributes.ToString());

                            // FileVersion is null for files without a version resource and then
                            // prints as empty.
                            FileVersionInfo fileVersionInformation = FileVersionInfo.GetVersionInfo(currentFileInfo.ToString());
                            string pathVersion = string.Format("\tVersion:\t{0}", fileVersionInformation.FileVersion);

                            writeFile.WriteLine(pathInformation);
                            writeFile.WriteLine(pathVersion);
                            writeFile.WriteLine(pathHidden);
                            totalFilesInDir++;

                            string ACLs = string.Empty;
                            // Includes both explicit and inherited rules, with identities
                            // translated to account names. Each rule adds three lines from
                            // GetAceInformation.
                            foreach (FileSystemAccessRule rule in currentFileInfo.GetAccessControl().GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
                            {
                                ACLs += GetAceInformation(rule);
                            }

                            if (ACLs != string.Empty)
                                writeFile.WriteLine(ACLs);

                            // The last file closes its own group here, because no later directory
                            // change will write its footer.
                            if (fileID == fileList.Count - 1)
                            {
                                string dirResult = string.Format("\t\t{0} Files in directory.", totalFilesInDir.ToString());
                                writeFile.WriteLine(dirResult);
                                writeFile.WriteLine(string.Empty);
                                writeFile.WriteLine(string.Empty);
                            }
                        }
                        catch { }

                    }
                }
            }
            catch (Exception ex)
            {
                LogEvent("Error while processing files list {0}", ex);
            }
        }

        /// <summary>
        /// Gets access control entries for file listings
        /// </summary>
        /// <param name="ace">ACE rule</param>
        /// <returns>Output, formatted</returns>
        private string GetAceInformation(FileSystemAccessRule ace) 
        {
            try
            {
                StringBuilder output = new StringBuilder();

                // Formats one rule as Account, Type and Rights lines. On error it returns an empty
                // string, which GenerateFileList treats as no rules.
                string aceResult = string.Format("\tAccount:\t{0}", ace.IdentityReference.Value);
                output.AppendLine(aceResult);
                aceResult = string.Format("\tType:\t\t{0}", ace.AccessControlType);
                output.AppendLine(aceResult);
                aceResult = string.Format("\tRights:\t\t{0}", ace.FileSystemRights);
                output.AppendLine(aceResult);

                return output.ToString();
            }
            catch (Exception ex)
            {
                LogEvent("Error while getting ace information {0}", ex);
                return string.Empty;
            }
        }

        public virtual void GatherLogs()
        {
            // Runs the collectors in collectionEventsCombined order and advances the progress bar
            // after each one. An exception escaping a collector stops the whole run, but most
            // collectors catch their own errors.
            foreach (CollectionDelegate d in this.collectionEventsCombined)
            {
                d();
                _controller.UpdateProgressBar();
            }

            // When compression fails, upload and Cleanup are both skipped, the gathered files stay
            // in place, and the run is marked failed.
            if (Compress())
            {
                _controller.UpdateProgressBar();

                // Local requests count as succeeded without any upload.
                if (LocalRequest)
                    this.Succeeded = true;
                else
                {
                    this.Succeeded = Upload();
                    _controller.UpdateProgressBar();
                }

                // Cleanup runs whether or not the upload succeeded, leaving only the archive in
                // the folder.
                Cleanup();
            }
            else
                this.Succeeded = false;
        }
    }
}
