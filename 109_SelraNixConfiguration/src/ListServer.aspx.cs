/*
 * Code-behind for a web page that edits one list server's settings: general fields, subscriber
 * database, footers, send permissions and subscribers. Page_Load checks the license, sets the tab
 * captions and stores the list server id from the query string in session state. The static web
 * methods then read that session id to load or save the list server, and to probe, create and test
 * its Access or SQL database through the remoting helper. Subscriber edits stay on the client as
 * encoded insert and delete strings. Both LoadSubscribersPaging and Save apply those strings to
 * the rows read from the database, one for display and one for storing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MEC.Configuration.Base;
using System.IO;
using System.Net.NetworkInformation;
using Telerik.Web.UI;
using MailEssentials.StringsProvider;
using System.Web.Services;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;


namespace SelraNix.Configuration
{
    /// <summary>
    /// Hosts the five tab views and the static page methods the client calls; the methods share
    /// state only through the two session-backed properties below.
    /// </summary>
    public class ListServer : System.Web.UI.Page
    {
        /// <summary>
        /// Shows the license message that GetPageLicenseInfo returns, when it is not empty.
        /// </summary>
        protected System.Web.UI.WebControls.Label expiry_label;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadTab tbGen;
        protected Telerik.Web.UI.RadTab tbDB;
        protected Telerik.Web.UI.RadTab tbFoot;
        protected Telerik.Web.UI.RadTab tbPerm;
        protected Telerik.Web.UI.RadTab tbSub;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        /// <summary>
        /// Pv1 to Pv5 are the controls inside the five page views, in tab order: General, Database,
        /// Footer, Permissions, Subscribers.
        /// </summary>
        protected ListServerGeneral Pv1;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected ListServerDatabase Pv2;
        protected Telerik.Web.UI.RadPageView Pageview3;
        protected ListServerFooter Pv3;
        protected Telerik.Web.UI.RadPageView Pageview4;
        protected ListServerPermissions Pv4;
        protected Telerik.Web.UI.RadPageView Pageview5;
        protected ListServerSubscribers Pv5;
        protected MEStringsProvider StringsProvider1;

        /// <summary>
        /// Kept in session rather than on the instance because the static web methods have no page
        /// object; Page_Load writes it from the "Id" query value, and the literal "new" means a
        /// list server that does not exist yet.
        /// </summary>
        public static string ID
        {
            get { return HttpContext.Current.Session["ListServerId"] as string; }
            set { HttpContext.Current.Session["ListServerId"] = value; }
        }
        /// <summary>
        /// Localized default name for a new list server; Page_Load sets it so that Load, which
        /// cannot reach StringsProvider1, can use it.
        /// </summary>
        public static string NewListServer
        {
            get { return HttpContext.Current.Session["NewListServer"] as string; }
            set { HttpContext.Current.Session["NewListServer"] = value; }
        }
        
        #region Loading of controls

        /// <summary>
        /// Runs the strings provider's BeginInit/EndInit pair during init, which comes before
        /// Page_Load in the page lifecycle, so the provider is initialized before any GetString
        /// call.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }

        protected void Page_Load(object sender,EventArgs e)
        {
            string message = "";
            // A failed license check disables the whole multi-page so no tab can be edited; the
            // message is filled separately and may be non-empty even when the check passes.
            if (!MasterClass.GetPageLicenseInfo(ref message, FeatureType.Any, StringsProvider1))
            {
                this.RadMultiPage1.Enabled = false;
            }
            if (message.Length > 0)
            {
                this.expiry_label.Text = message;
                this.expiry_label.Visible = true;
            }
            
            // Tabs are found by their Value, which stays fixed, and only their visible Text is
            // localized.
            RadTabStrip1.Tabs.FindTabByValue("General").Text = StringsProvider1.GetString("/ListServer_aspx.GeneralTab");
            RadTabStrip1.Tabs.FindTabByValue("Database").Text = StringsProvider1.GetString("/ListServer_aspx.DatabaseTab");
            RadTabStrip1.Tabs.FindTabByValue("Footer").Text = StringsProvider1.GetString("/ListServer_aspx.FooterTab");
            RadTabStrip1.Tabs.FindTabByValue("Permissions").Text = StringsProvider1.GetString("/ListServer_aspx.PermissionsTab");
            RadTabStrip1.Tabs.FindTabByValue("Subscribers").Text = StringsProvider1.GetString("/ListServer_aspx.SubscribersTab");

            // Overwritten on every load, including postbacks, so the session always names the list
            // server from the current URL.
            ID = Request.QueryString["Id"];
            NewListServer = StringsProvider1.GetString("/ListServer_aspx.NewListSever");
        }


        /// <summary>
        /// Returns the list server to edit: defaults when the session id is "new", otherwise the
        /// stored one. Subscribers are cleared so this reply stays small; the grid pages them
        /// through LoadSubscribersPaging. Any exception, including one thrown when the session id
        /// is missing, is logged and the default-constructed object is returned.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ListServerObj Load()
        {
            ListServerObj server = new ListServerObj();
            try
            {
                if (ID.ToLowerInvariant() == "new")
                {
                    server.DBSetting.Database = string.Empty;
                    server.DBSetting.JetTable = string.Empty;
                    server.DBSetting.Password = string.Empty;
                    // Path.Combine with one argument returns it unchanged, so a new list server's
                    // Access path defaults to the data folder the remoting helper reports.
                    server.DBSetting.Path = Path.Combine(MasterClass.GetRemotingHelperInstance().GetAntispamDataPath());
                    server.DBSetting.Server = string.Empty;
                    server.DBSetting.SQLTable = string.Empty;
                    server.DBSetting.Type = DBType.Access;
                    server.DBSetting.User = string.Empty;

                    server.Domain = string.Empty;
                    server.HTMLFooter = string.Empty;
                    server.IsDeleteUserWhenUnsubscribe = false;
                    server.IsUnsubscribeNDR = false;
                    server.IsPermissionPasswordRequired = false;
                    server.PermissionPassword = string.Empty;
                    server.ListName = string.Empty;
                    // Uses the name Page_Load put in session, so Page_Load must have run in this
                    // session first.
                    server.Name = NewListServer;
                    server.NDRFolder = string.Empty;
                    server.PlainTextFooter = string.Empty;
                    server.Type = ListServerType.ListServerMemberAndSubscriber;
                }
                else
                {
                    server = MasterClass.GetRemotingHelperInstance().GetListServerInfo(ID);
                    server.Subscribers.Clear();
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Load: " + ex.ToString());
            }
            return server;
        }
        
        /// <summary>
        /// Builds a complete list server from the posted fields and stores it, creating it when the
        /// session id is "new". Text arguments arrive URL-encoded and are decoded first. Unlike
        /// Load, failures are logged and rethrown, so the client call fails instead of reporting
        /// success.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static void Save(int type, string name, string listName, string domain, bool isUnsubscribeNDRAndMove, string NDRFolder, int dbType, string dbPath, string dbServer, string dbDatabase, string table, string dbUsername, string dbPassword, string htmlFooter, string textFooter, string permissions, 
            bool isPermissionPasswordRequired, string permissionPassword, bool isDeleteUsersOnUnsubscribe, string insertArray, string deleteArray)
        {
            try
            {
                name = HttpUtility.UrlDecode(name);
                listName = HttpUtility.UrlDecode(listName);
                domain = HttpUtility.UrlDecode(domain);
                NDRFolder = HttpUtility.UrlDecode(NDRFolder);
                dbPath = HttpUtility.UrlDecode(dbPath);
                dbServer = HttpUtility.UrlDecode(dbServer);
                dbDatabase = HttpUtility.UrlDecode(dbDatabase);
                table = HttpUtility.UrlDecode(table);
                dbUsername = HttpUtility.UrlDecode(dbUsername);
                dbPassword = HttpUtility.UrlDecode(dbPassword);
                htmlFooter = HttpUtility.UrlDecode(htmlFooter);
                textFooter = HttpUtility.UrlDecode(textFooter);
                permissions = HttpUtility.UrlDecode(permissions);
                permissionPassword = HttpUtility.UrlDecode(permissionPassword);

                // A blank table name becomes "<listName>_subscribers", e.g. list name "news" gives
                // "news_subscribers"; the same value then goes to both the SQL and Jet table
                // settings.
                if (string.IsNullOrWhiteSpace(table))
                    table = string.Format("{0}_subscribers", listName);

                ListServerObj server = new ListServerObj();
                bool create = true;
                // The comparison ignores case, so "NEW" or "New" also creates; only an existing
                // list server gets its Id copied, which SetListServerInfo can use to find the
                // record to update.
                if (!String.Equals(ID, "new", StringComparison.OrdinalIgnoreCase))
                {
                    server.Id = ID;
                    create = false;
                }
                server.Type = (ListServerType)type;
                server.Name = name;
                server.ListName = listName;
                server.Domain = domain;
                server.IsUnsubscribeNDR = isUnsubscribeNDRAndMove;
                server.NDRFolder = NDRFolder;
                server.DBSetting.Type = (DBType)dbType;
                server.DBSetting.Path = dbPath;
                server.DBSetting.Server = dbServer;
                server.DBSetting.Database = dbDatabase;
                server.DBSetting.User = dbUsername;
                server.DBSetting.Password = dbPassword;
                server.DBSetting.SQLTable = server.DBSetting.JetTable = table;
                server.HTMLFooter = htmlFooter;
                server.PlainTextFooter = textFooter;
                server.IsPermissionPasswordRequired = isPermissionPasswordRequired;
                server.PermissionPassword = permissionPassword;
                server.IsDeleteUserWhenUnsubscribe = isDeleteUsersOnUnsubscribe;
                server.Permissions.Clear();
                string[] arr = permissions.Split(new char[] { ',' });
                foreach (string str in arr)
                {
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        string[] per = str.Split(new char[] { '|' });
                        ListServerPermission permission = new ListServerPermission();
                        permission.Id = per[0];
                        permission.Email = per[1];
                        server.Permissions.Add(permission);
                    }
                }

                // The current rows are read from the database described by the posted settings,
                // not from the saved list server, so the client edits are applied to whatever that
                // database holds now.
                server.Subscribers = MasterClass.GetRemotingHelperInstance().GetListServerSubscribers(server.DBSetting);

                List<string> charSeperator = new List<string>();
                charSeperator.Add("~seperator~");

                insertArray = HttpUtility.UrlDecode(insertArray);
                deleteArray = HttpUtility.UrlDecode(deleteArray);

                // Each insert entry is "email|first|last|company|bool", and entries are joined by
                // "~seperator~". An email that matches an existing row, ignoring case, updates
                // every such row; otherwise a new row with Id "0" is added. Fewer than five
                // fields, or a non-boolean fifth field, throws.
                string[] insertList = insertArray.Split(charSeperator.ToArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string insertValue in insertList)
                {
                    string[] insertMem = insertValue.Split(new char[] { '|' });
                    string email = insertMem[0].ToString();
                    string firstname = insertMem[1].ToString();
                    string lastname = insertMem[2].ToString();
                    string company = insertMem[3].ToString();
                    bool isUnsubscribed = System.Convert.ToBoolean(insertMem[4]);

                    List<ListServerSubcriber> tbodyReturnList = server.Subscribers.Where(subscriber => subscriber.Email.ToLowerInvariant() == email.ToLowerInvariant()).ToList<ListServerSubcriber>();
                    foreach (ListServerSubcriber lsub in tbodyReturnList)
                    {
                        lsub.FirstName = firstname;
                        lsub.LastName = lastname;
                        lsub.Company = company;
                        lsub.IsUnsubscribed = isUnsubscribed;
                    }
                    if (tbodyReturnList.Count == 0)
                    {
                        ListServerSubcriber insertLss = new ListServerSubcriber();
                        insertLss.Email = email;
                        insertLss.FirstName = firstname;
                        insertLss.LastName = lastname;
                        insertLss.Company = company;
                        insertLss.IsUnsubscribed = isUnsubscribed;
                        insertLss.Id = "0";
                        server.Subscribers.Add(insertLss);
                    }
                }

                // Deletes run after inserts, so an email present in both lists is removed. Only
                // the first field, the email, decides which rows go; the other four are still
                // parsed and must be well formed.
                string[] delList = deleteArray.Split(charSeperator.ToArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string delValue in delList)
                {
                    string[] delMem = delValue.Split(new char[] { '|' });
                    string email = delMem[0].ToString();
                    string firstname = delMem[1].ToString();
                    string lastname = delMem[2].ToString();
                    string company = delMem[3].ToString();
                    bool isUnsubscribed = System.Convert.ToBoolean(delMem[4]);
                    List<ListServerSubcriber> tbodyReturnList = server.Subscribers.Where(subscriber => subscriber.Email.ToLowerInvariant() == email.ToLowerInvariant()).ToList<ListServerSubcriber>();
                    foreach (ListServerSubcriber lsub in tbodyReturnList)
                    {
                        server.Subscribers.Remove(lsub);
                    }
                }

                // The second argument tells the helper whether to create a new list server or
                // update the one named by server.Id.
                MasterClass.GetRemotingHelperInstance().SetListServerInfo(server, create);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Save - " + ex.ToString());
                throw;
            }
        }
        
        /// <summary>
        /// Returns the SQL server names the remoting helper finds, dropping entries whose text is
        /// empty.
        /// </summary>
        [WebMethod]
        public static List<string> LoadSQLServers()
        {
            List<string> sqlConnectionList = new List<string>();
            ArrayList sqlList = MasterClass.GetRemotingHelperInstance().GetSqlServers();
            foreach (object thisSQLServer in sqlList)
            {
                if (!string.IsNullOrEmpty(thisSQLServer.ToString()))
                    sqlConnectionList.Add(thisSQLServer.ToString());
            }

            return sqlConnectionList;
        }

        [WebMethod]
        public static List<string> LoadSQLServerDBs(string server, string user, string password)
        {
            server = HttpUtility.UrlDecode(server);
            user = HttpUtility.UrlDecode(user);
            password = HttpUtility.UrlDecode(password);

            List<string> sqlConnectionDBList = new List<string>();
            ArrayList dblist = MasterClass.GetRemotingHelperInstance().GetDatabases(user, password, server);
            foreach (object dbName in dblist)
            {
                if (!string.IsNullOrEmpty(dbName.ToString()))
                    sqlConnectionDBList.Add(dbName.ToString());
            }

            return sqlConnectionDBList;
        }

        /// <summary>
        /// For Access, true only when the path has an allowed database extension and the file
        /// exists; every other database type returns true without a check.
        /// </summary>
        [WebMethod]
        public static bool IsDBExist(int type, string path, string server, string database, string username, string password)
        {
            path = HttpUtility.UrlDecode(path);
            server = HttpUtility.UrlDecode(server);
            database = HttpUtility.UrlDecode(database);
            username = HttpUtility.UrlDecode(username);
            password = HttpUtility.UrlDecode(password);

            DBType DBType = (DBType)type;
            if (DBType == DBType.Access)
            {
                if (!IsAllowedDatabaseFilePath(path))
                {
                    return false;
                }
                if (File.Exists(path))
                {
                    return true;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Allows a path that is not blank, has no invalid path characters and ends in .mdb,
        /// .accdb, .db or .sdb, ignoring case; e.g. "C:\data\list.MDB" passes, "C:\data\list"
        /// fails. Where the path points is not checked, and any exception counts as not allowed.
        /// </summary>
        private static bool IsAllowedDatabaseFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            try
            {
                if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return false;
                }

                string extension = Path.GetExtension(path);
                if (string.IsNullOrEmpty(extension))
                {
                    return false;
                }

                string normalizedExtension = extension.ToLowerInvariant();
                return normalizedExtension == ".mdb"
                    || normalizedExtension == ".accdb"
                    || normalizedExtension == ".db"
                    || normalizedExtension == ".sdb";
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Only the Access type creates anything: a database file at the checked path with the
        /// given Jet table. Other types return true and create nothing, so the SQL table and
        /// connection arguments are decoded but not passed on.
        /// </summary>
        [WebMethod]
        public static bool CreateDB(int type, string path, string jetTable, string sqlTable, string server, string database, string username, string password)
        {
            path = HttpUtility.UrlDecode(path);
            jetTable = HttpUtility.UrlDecode(jetTable);
            sqlTable = HttpUtility.UrlDecode(sqlTable);
            server = HttpUtility.UrlDecode(server);
            database = HttpUtility.UrlDecode(database);
            username = HttpUtility.UrlDecode(username);
            password = HttpUtility.UrlDecode(password);

            DBType DBType = (DBType)type;
            ListServerObj server_info = new ListServerObj();
            if (DBType == DBType.Access)
            {
                if (!IsAllowedDatabaseFilePath(path))
                {
                    return false;
                }
                server_info.DBSetting.Path = path;
                server_info.DBSetting.JetTable = jetTable;
                return MasterClass.GetRemotingHelperInstance().CreateListServerAccessDatabase(server_info);
            }
            return true;
        }

        /// <summary>
        /// Unlike IsDBExist and CreateDB, the Access path here goes to the helper without the
        /// extension check; any non-Access type is tested as SQL.
        /// </summary>
        [WebMethod]
        public static bool TestDB(int type, string path, string server, string database, string username, string password)
        {
            path = HttpUtility.UrlDecode(path);
            server = HttpUtility.UrlDecode(server);
            database = HttpUtility.UrlDecode(database);
            username = HttpUtility.UrlDecode(username);
            password = HttpUtility.UrlDecode(password);

            DBType DBType = (DBType)type;
            if (DBType == DBType.Access)
            {
                return MasterClass.GetRemotingHelperInstance().IsTestAccessDatabaseSuccessful(path);
            }
            return MasterClass.GetRemotingHelperInstance().IsTestSQLDatabaseSuccessful(server, database, username, password);
        }

        /// <summary>
        /// True only when the path resolves inside one of the allowed roots and that directory
        /// exists; a path outside the roots returns false without touching the disk, and filesystem
        /// errors are logged and read as false.
        /// </summary>
        [WebMethod]
        public static bool IsPathExist(string path)
        {
            path = HttpUtility.UrlDecode(path);

            string normalizedPath;
            if (!IsAllowedListServerDirectoryPath(path, out normalizedPath))
            {
                return false;
            }

            try
            {
                return Directory.Exists(normalizedPath);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("IsPathExist - " + ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Normalizes with GetFullPath, which resolves "." and ".." segments, then requires the
        /// result to start with an allowed root. Both sides get exactly one trailing separator, so
        /// root "C:\Data" accepts "C:\Data" and "C:\Data\Lists" but not "C:\DataX". The comparison
        /// ignores case, blank roots are skipped, and any exception clears normalizedPath and
        /// returns false.
        /// </summary>
        private static bool IsAllowedListServerDirectoryPath(string path, out string normalizedPath)
        {
            normalizedPath = null;
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            try
            {
                if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                {
                    return false;
                }

                normalizedPath = Path.GetFullPath(path);
                IEnumerable<string> allowedRoots = GetAllowedListServerDirectoryRoots();
                foreach (string allowedRoot in allowedRoots)
                {
                    if (string.IsNullOrWhiteSpace(allowedRoot))
                    {
                        continue;
                    }

                    string normalizedRoot = Path.GetFullPath(allowedRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    string normalizedRootWithSeparator = normalizedRoot + Path.DirectorySeparatorChar;
                    string normalizedPathWithSeparator = normalizedPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (normalizedPathWithSeparator.StartsWith(normalizedRootWithSeparator, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                normalizedPath = null;
                return false;
            }
        }

        /// <summary>
        /// The reported data folder, when the helper returns one, plus two fixed install folders
        /// under Program Files. A failure to reach the helper is swallowed so that the fixed roots
        /// still apply.
        /// </summary>
        private static IEnumerable<string> GetAllowedListServerDirectoryRoots()
        {
            List<string> roots = new List<string>();

            try
            {
                string antispamDataPath = MasterClass.GetRemotingHelperInstance().GetAntispamDataPath();
                if (!string.IsNullOrWhiteSpace(antispamDataPath))
                {
                    roots.Add(antispamDataPath);
                }
            }
            catch
            {
            }

            roots.Add(@"C:\Program Files (x86)\LANDETRO\MailEssentials\");
            roots.Add(@"C:\Program Files\LANDETRO\MailEssentials\");

            return roots;
        }

        /// <summary>
        /// Checks the new name against each stored list server's ListName, not its display Name,
        /// ignoring case; true when any match.
        /// </summary>
        [WebMethod]
        public static bool IsNameAlreadyExist(string name)
        {
            List<ListServerObj> controlList = new List<ListServerObj>();
            controlList = MasterClass.GetRemotingHelperInstance().GetListServerList();
            IEnumerable<ListServerObj> listControlList = controlList.Where(server => server.ListName.ToLower() == name.ToLower());
            if (listControlList.Count<ListServerObj>() > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Tests an existing database and proposes its first table as the list table. The result
        /// holds no subscribers, since both branches clear them. A failed connection test returns
        /// null; any other exception is logged and the partly filled object is returned.
        /// </summary>
        [WebMethod]
        public static ListServerObj LoadExistingDB(int type, string path, string server, string database, string username, string password)
        {
            ListServerObj server_info = new ListServerObj();
            try
            {
                server_info.DBSetting.Type = (DBType)type;
                switch (server_info.DBSetting.Type)
                {
                    case DBType.Access:
                        server_info.DBSetting.Path = HttpUtility.UrlDecode(path);
                        string accessExtension = Path.GetExtension(server_info.DBSetting.Path);
                        // Only .mdb and .accdb files are tested; other extensions fall through
                        // with just the type and path set, and no test or table lookup is done.
                        if (string.Equals(accessExtension, ".mdb", StringComparison.OrdinalIgnoreCase) || string.Equals(accessExtension, ".accdb", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!MasterClass.GetRemotingHelperInstance().IsTestAccessDatabaseSuccessful(server_info.DBSetting.Path))
                                throw new Exception("DB Test Failed");

                            server_info.DBSetting.AvailableTables = MasterClass.GetRemotingHelperInstance().LoadTablesInListServerDB(server_info.DBSetting);
                            // With no tables found, the table name keeps the object's default
                            // value.
                            if (server_info.DBSetting.AvailableTables.Count > 0)
                                server_info.DBSetting.JetTable = server_info.DBSetting.AvailableTables[0];
                            server_info.Subscribers.Clear();
                        }
                        break;
                    case DBType.SQL:
                        server_info.DBSetting.Server = HttpUtility.UrlDecode(server);
                        server_info.DBSetting.Database = HttpUtility.UrlDecode(database);
                        server_info.DBSetting.User = HttpUtility.UrlDecode(username);
                        server_info.DBSetting.Password = HttpUtility.UrlDecode(password);

                        if (!MasterClass.GetRemotingHelperInstance().IsTestSQLDatabaseSuccessful(server_info.DBSetting.Server, server_info.DBSetting.Database, server_info.DBSetting.User, server_info.DBSetting.Password))
                            throw new Exception("DB Test Failed");

                        server_info.DBSetting.AvailableTables = MasterClass.GetRemotingHelperInstance().LoadTablesInListServerDB(server_info.DBSetting);
                        if (server_info.DBSetting.AvailableTables.Count > 0)
                            server_info.DBSetting.SQLTable = server_info.DBSetting.AvailableTables[0];
                        // Subscribers are read and then emptied straight away, so the caller gets
                        // the SQL settings and table names but no rows.
                        server_info.Subscribers = MasterClass.GetRemotingHelperInstance().GetListServerSubscribers(server_info.DBSetting);
                        server_info.Subscribers.Clear();
                        break;
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("LoadExistingDB - " + ex.ToString());
                // String match on the message text; any other exception leaves the method
                // returning the partial object.
                if (ex.Message == "DB Test Failed")
                    return null;
            }
            return server_info;
        }

        /// <summary>
        /// Reads the subscriber rows from a database described by raw, URL-encoded arguments;
        /// LoadSubscribersPaging calls it directly. A type other than Access or SQL reads nothing,
        /// and exceptions are logged and swallowed, so callers get the object's default subscriber
        /// list.
        /// </summary>
        public static ListServerObj LoadSubscribers(int type, string path, string server, string database, string username, string password, string table)
        {
            ListServerObj server_info = new ListServerObj();
            try
            {
                ListServerDBSettings dbSetting = new ListServerDBSettings();
                dbSetting.Type = (DBType)type;
                switch (dbSetting.Type)
                {
                    case DBType.Access:
                        dbSetting.Path = HttpUtility.UrlDecode(path);
                        dbSetting.JetTable = HttpUtility.UrlDecode(table);

                        server_info.Subscribers = MasterClass.GetRemotingHelperInstance().GetListServerSubscribers(dbSetting);
                        break;
                    case DBType.SQL:
                        dbSetting.Server = HttpUtility.UrlDecode(server);
                        dbSetting.Database = HttpUtility.UrlDecode(database);
                        dbSetting.User = HttpUtility.UrlDecode(username);
                        dbSetting.Password = HttpUtility.UrlDecode(password);

                        dbSetting.SQLTable = HttpUtility.UrlDecode(table);

                        server_info.Subscribers = MasterClass.GetRemotingHelperInstance().GetListServerSubscribers(dbSetting);
                        break;
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("LoadExistingDB - " + ex.ToString());
            }
            return server_info;
        }

        /// <summary>
        /// Feeds the subscriber grid one page at a time. Rows are read fresh from the database, the
        /// client's pending insert and delete strings are applied with the same rules as Save, and
        /// then the rows are sorted and cut to one page. Any parse or paging error is logged and an
        /// empty result is returned.
        /// </summary>
        [WebMethod]
        public static ListServerFormatedList LoadSubscribersPaging(string sEcho, string iColumns, string sColumns, string iDisplayStart, string iDisplayLength, string mDataProp_0, string mDataProp_1, string mDataProp_2, string mDataProp_3, string mDataProp_4, string mDataProp_5, string iSortCol_0, string sSortDir_0, string iSortingCols, string bSortable_0, string bSortable_1, string bSortable_2, string bSortable_3, string bSortable_4, string bSortable_5,
            int type, string path, string server, string database, string username, string password, string table, string insertArray, string deleteArray)
        {
            insertArray = HttpUtility.UrlDecode(insertArray);
            deleteArray = HttpUtility.UrlDecode(deleteArray);

            List<ListServerSubcriber> subscribers = LoadSubscribers(type, path, server, database, username, password, table).Subscribers;
            ListServerFormatedList list = new ListServerFormatedList();
            try
            {
                List<string> charSeperator = new List<string>();
                charSeperator.Add("~seperator~");

                string[] insertList = insertArray.Split(charSeperator.ToArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string insertValue in insertList)
                {
                    if (!string.IsNullOrEmpty(insertValue))
                    {
                        string[] insertMem = insertValue.Split(new char[] { '|' });
                        string email = insertMem[0].ToString();
                        string firstname = insertMem[1].ToString();
                        string lastname = insertMem[2].ToString();
                        string company = insertMem[3].ToString();
                        bool isUnsubscribed = System.Convert.ToBoolean(insertMem[4]);

                        List<ListServerSubcriber> tbodyReturnList = subscribers.Where(subscriber => subscriber.Email.ToLowerInvariant() == email.ToLowerInvariant()).ToList<ListServerSubcriber>();
                        foreach (ListServerSubcriber lsub in tbodyReturnList)
                        {
                            lsub.FirstName = firstname;
                            lsub.LastName = lastname;
                            lsub.Company = company;
                            lsub.IsUnsubscribed = isUnsubscribed;
                        }
                        if (tbodyReturnList.Count == 0)
                        {
                            ListServerSubcriber insertLss = new ListServerSubcriber();
                            insertLss.Email = email;
                            insertLss.FirstName = firstname;
                            insertLss.LastName = lastname;
                            insertLss.Company = company;
                            insertLss.IsUnsubscribed = isUnsubscribed;
                            insertLss.Id = "0";
                            subscribers.Add(insertLss);
                        }
                    }
                }

                string[] delList = deleteArray.Split(charSeperator.ToArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string delValue in delList)
                {
                    if (!string.IsNullOrEmpty(delValue))
                    {
                        string[] delMem = delValue.Split(new char[] { '|' });
                        string email = delMem[0].ToString();
                        string firstname = delMem[1].ToString();
                        string lastname = delMem[2].ToString();
                        string company = delMem[3].ToString();
                        bool isUnsubscribed = System.Convert.ToBoolean(delMem[4]);
                        List<ListServerSubcriber> tbodyReturnList = subscribers.Where(subscriber => subscriber.Email.ToLowerInvariant() == email.ToLowerInvariant()).ToList<ListServerSubcriber>();
                        foreach (ListServerSubcriber lsub in tbodyReturnList)
                        {
                            subscribers.Remove(lsub);
                        }
                    }
                }
                var NoOfRecordsPerPage = System.Convert.ToInt32(iDisplayLength);
                var displayStart = System.Convert.ToInt32(iDisplayStart);
                // The start is rounded down to a page boundary: start 25 with length 10 gives skip
                // 2, so rows 20 to 29 are returned. A length of 0 throws DivideByZeroException,
                // which the catch turns into an empty result.
                var skip = displayStart / NoOfRecordsPerPage;
                // The total is counted after the pending edits and before paging, so the grid's
                // page count includes rows that exist only on the client.
                int totalRecords = subscribers.Count();
                // Order is always by email, ordinal and ascending, whatever sort the grid asks
                // for, so page boundaries stay stable between calls.
                subscribers = subscribers.OrderBy(x => x.Email).ToList();
                subscribers = subscribers.Skip(NoOfRecordsPerPage * skip).Take(NoOfRecordsPerPage).ToList();

                // The counter sent by the grid is echoed back so the grid can pair each reply with
                // its request.
                list.sEcho = System.Convert.ToInt32(sEcho);
                list.SetData(subscribers);
                // No filtering is done, so the filtered and unfiltered totals are the same number.
                list.iTotalDisplayRecords = totalRecords;
                list.iTotalRecords = totalRecords;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("LoadExistingDBPaging - " + ex.ToString());
            }

            return list;
        }
        #endregion
    }

    /// <summary>
    /// Reply shape for the paged grid: request echo, totals, and one six-string row per subscriber.
    /// </summary>
    public class ListServerFormatedList
    {
        public ListServerFormatedList()
        {
            aaData = new List<List<string>>();
        }
        public int sEcho { get; set; }
        public int iTotalRecords { get; set; }
        public int iTotalDisplayRecords { get; set; }
        public List<List<string>> aaData { get; set; }
        /// <summary>
        /// Names the aaData columns in the order SetData fills each row.
        /// </summary>
        public string sColumns { get { return "email,firstname,lastname,company,isunsubscribed,id"; } }

        /// <summary>
        /// Appends one row per subscriber in sColumns order; the flag becomes "True" or "False"
        /// through bool.ToString. A null or empty list leaves aaData empty, and repeated calls add
        /// to the rows already there.
        /// </summary>
        public void SetData(List<ListServerSubcriber> ds)
        {
            if (ds != null && ds.Count > 0)
            {
                foreach (ListServerSubcriber dr in ds)
                {
                    List<string> rtr = new List<string>();
                    rtr.Add(dr.Email);
                    rtr.Add(dr.FirstName);
                    rtr.Add(dr.LastName);
                    rtr.Add(dr.Company);
                    rtr.Add(dr.IsUnsubscribed.ToString());
                    rtr.Add(dr.Id);
                    aaData.Add(rtr);
                }
            }
        }
    }
}
