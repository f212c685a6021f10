/*
 * A list server (newsletter or discussion list): its address, footers, who may post, where the
 * subscribers are kept (an Access or SQL Server database) and the subscribers themselves.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class ListServerObj
    {
        public ListServerObj()
        {
            DBSetting = new ListServerDBSettings();
            Permissions = new List<ListServerPermission>();
            Subscribers = new List<ListServerSubcriber>();
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string ListName { get; set; }
        public string Domain { get; set; }
        public ListServerType Type { get; set; }
        public bool IsUnsubscribeNDR { get; set; }
        public string NDRFolder { get; set; }
        public ListServerDBSettings DBSetting { get; set; }
        public string HTMLFooter { get; set; }
        public string PlainTextFooter { get; set; }
        public bool IsPermissionPasswordRequired { get; set; }
        public string PermissionPassword { get; set; }
        public bool IsDeleteUserWhenUnsubscribe { get; set; }
        public List<ListServerPermission> Permissions { get; set; }
        public List<ListServerSubcriber> Subscribers { get; set; }
    }

    [Serializable]
    public class ListServerDBSettings
    {
        public ListServerDBSettings()
        {
            AvailableTables = new List<string>();
        }

        public DBType Type { get; set; }
        /// <summary>Access database file.</summary>
        public string Path { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string JetTable { get; set; }
        public string SQLTable { get; set; }
        public List<string> AvailableTables { get; set; }
    }

    /// <summary>An address allowed to post to the list.</summary>
    [Serializable]
    public class ListServerPermission
    {
        public string Id { get; set; }
        public string Email { get; set; }
    }

    [Serializable]
    public class ListServerSubcriber
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public bool IsUnsubscribed { get; set; }
    }
}
