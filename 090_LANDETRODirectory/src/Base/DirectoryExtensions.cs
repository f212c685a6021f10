using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using LANDETRO.Directory.Base.Utility;
using LANDETRO.Directory.Data;

namespace LANDETRO.Directory.Base
{
    /// <summary>
    /// Class representing an extensions of DirectoryEntry object
    /// </summary>
    public static class DirectoryExtensions
    {        
        /// <summary>
        /// Default category used for debugging
        /// </summary>
        private const string Category = "LANDETRODirectory";
        //UserAccountControl Attribute
        const int UF_LOCKOUT = 0x0010; 
        const int UF_PASSWORD_EXPIRED = 0x800000;
        const int UF_DONT_EXPIRE_PASSWD = 0x10000;

        /// <summary>
        /// Manage entries inside the usage scope of a DirectoryEntry
        /// </summary>
        /// <param name="de">entry to use</param>
        /// <param name="action">operation to perform</param>
        public static void UsingDirectoryEntry(this DirectoryEntry de, Action action)
        {
            try { action(); }
            finally { de.Dispose(); }
        }

        /// <summary>
        /// Add the proxy addresses to the DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="proxyAddresses">The proxy addresses to add</param>
        public static void AddProxyAddresses(this DirectoryEntry entry, List<string> proxyAddresses)
        {
            if (proxyAddresses != null)
            {
                entry.Properties["proxyAddresses"].AddRange(
                    proxyAddresses.Select(item => { 
                        if (!item.StartsWith("smtp:")) 
                            return String.Format("{0}{1}", "smtp:", item);
                        else return item; 
                    }).ToArray()); 
#if DEBUG
                Diagnostic.Debug("Added proxy addresses of: " + entry.Name, Category);
#endif
            }
        }
        /// <summary>
        /// Adds a string property to the DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The property's value</param>
        public static void AddProperty(this DirectoryEntry entry, string propertyName, string value)
        {
            if (!String.IsNullOrEmpty(propertyName) && !String.IsNullOrEmpty(value))
            {
                entry.Properties[propertyName].Add(value);
#if DEBUG
                Diagnostic.Debug("Set " + propertyName + " to " + value, Category);
#endif
            }
        }
        /// <summary>
        /// Adds a DateTime property to the DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The property's value</param>
        public static void AddProperty(this DirectoryEntry entry, string propertyName, DateTime value)
        {
            if (!String.IsNullOrEmpty(propertyName) && value != default(DateTime))
            {
                entry.Properties[propertyName].Add(value.ToUniversalTime());
#if DEBUG
                Diagnostic.Debug("Set " + propertyName + " to " + value, Category);
#endif
            }
        }
        /// <summary>
        /// Sets a Bool property to the DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The property's value</param>
        public static void SetProperty(this DirectoryEntry entry, string propertyName, bool value)
        {
            if (!String.IsNullOrEmpty(propertyName))
            {
                entry.Properties[propertyName].Value = value;
#if DEBUG
                Diagnostic.Debug("Set " + propertyName + " to " + value, Category);
#endif
            }
        }
        /// <summary>
        /// Sets a string property to the DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The property's value</param>
        /// <param name="optional">If the property is optional then it can be nulled if needed</param>
        public static void SetProperty(this DirectoryEntry entry, string propertyName, string value, bool optional = true)
        {
            if (!String.IsNullOrEmpty(propertyName) && (!String.IsNullOrEmpty(value) || optional))
            {
                if (entry.Properties[propertyName] == null || entry.Properties[propertyName].Value == null) //new property
                    AddProperty(entry, propertyName, value);
                else if (!entry.Properties[propertyName].Value.Equals(value))  //update existing property
                {
                    if (String.IsNullOrEmpty(value)) entry.Properties[propertyName].Clear();
                    else entry.Properties[propertyName].Value = value;

#if DEBUG
                    Diagnostic.Debug("Set " + propertyName + " to " + value, Category);
#endif
                }
            }
        }
        /// <summary>
        /// Sets a DateTime property to the DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="value">The property's value</param>
        /// <param name="optional">If the property is optional then it can be nulled if needed</param>
        public static void SetProperty(this DirectoryEntry entry, string propertyName, DateTime value, bool optional = true)
        {
            if (!String.IsNullOrEmpty(propertyName) && (value != default(DateTime) || optional))
            {
                if (entry.Properties[propertyName] == null || entry.Properties[propertyName].Value == null) //new property
                    AddProperty(entry, propertyName, value.ToUniversalTime());
                else if (!entry.Properties[propertyName].Value.Equals(value))  //update existing property
                {
                    if (value == default(DateTime)) entry.Properties[propertyName].Clear();
                    else entry.Properties[propertyName].Value = value.ToUniversalTime();

#if DEBUG
                    Diagnostic.Debug("Set " + propertyName + " to " + value, Category);
#endif
                }
            }
        }
        /// <summary>
        /// Gets a string property from a SearchResult
        /// </summary>
        /// <param name="entry">The SearchResult object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The string value of the property</returns>
        public static string GetProperty(this SearchResult entry, string propertyName)
        {
            string returnValue = String.Empty;

            if (!String.IsNullOrEmpty(propertyName) && entry.Properties[propertyName].Count > 0)
            {
                var pValue = entry.Properties[propertyName][0].ToString();
                returnValue = pValue == null ? String.Empty : pValue.ToString();
            }

            return returnValue;
        }
        /// <summary>
        /// Gets a string property from a DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The string value of the property</returns>
        public static string GetProperty(this DirectoryEntry entry, string propertyName)
        {
            string returnValue = String.Empty;

            if (!String.IsNullOrEmpty(propertyName))
            {
                var pValue = entry.Properties[propertyName].Value;
                returnValue = pValue == null ? String.Empty : pValue.ToString();
            }

            return returnValue;
        }
        /// <summary>
        /// Gets a generic property from a DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <returns>The generic value of the property</returns>
        public static T GetProperty<T>(this DirectoryEntry entry, string propertyName)
        {
            T returnValue = default(T);

            if (!String.IsNullOrEmpty(propertyName))
            {
                var pValue = entry.Properties[propertyName].Value;
                returnValue = pValue == null ? default(T) : (T)Convert.ChangeType(pValue, Type.GetTypeCode(typeof(T)));
            }

            return returnValue;
        }
        /// <summary>
        /// Updates the proxy addresses from a DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <param name="proxyAddresses">The list of the new proxy addresses</param>
        public static void UpdateProxyAddresses(this DirectoryEntry entry, List<string> proxyAddresses)
        {
            List<string> currentProxyAddresses = null;
            var update = true;

            if (proxyAddresses != null)
            {
                currentProxyAddresses = new List<string>();

                if (entry.Properties["proxyAddresses"] != null)
                    foreach (var item in entry.Properties["proxyAddresses"])
                    {
                        var val = item.ToString().ToLower();
                        if (val.StartsWith("smtp:"))
                            currentProxyAddresses.Add(val.Substring(5));
                    }

                update = !currentProxyAddresses.TrueForAll(item => proxyAddresses.IndexOf(item) != -1)
                    || currentProxyAddresses.Count != proxyAddresses.Count;
            }

            if (update)
            {
                if (currentProxyAddresses != null && currentProxyAddresses.Count > 0)
                    foreach (var item in entry.Properties["proxyAddresses"].Cast<object>().ToList())
                        if (item.ToString().StartsWith("smtp:", StringComparison.Ordinal))
                            entry.Properties["proxyAddresses"].Remove(item); //first remove existing secondary smtp values

                var remaining = entry.Properties["proxyAddresses"].Cast<object>().Select(v => v.ToString().ToLower()).ToList();
                entry.AddProxyAddresses(proxyAddresses == null ? null : proxyAddresses.Where(a => !remaining.Contains(a.StartsWith("smtp:") ? a.ToLower() : "smtp:" + a.ToLower())).ToList()); //add the new addresses
            }
        }
        /// <summary>
        /// Returns the string representation of the guid of the object
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <returns>The string representation of the guid of the object</returns>
        public static string ConvertedGuid(this DirectoryEntry entry)
        {
            var x = (System.Array)entry.Properties["objectGuid"][0];
            var sb = new StringBuilder(x.Length);

            foreach (var b in x)
            {
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Get the passwordLastChange of the DirectoryEntry
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <returns>The DateTime of passwordLastChange</returns>
        public static DateTime GetLastPwdSet(this DirectoryEntry entry)
        {
            var lastPasswordSet = DateTime.MinValue;

            try
            {
                using (var ds = new DirectorySearcher(
                    entry,
                    "(objectClass=*)",
                    new[] { "pwdLastSet" }
                    )
                { SearchScope = SearchScope.Base })
                {
                    SearchResult result = null;

                    using (var collection = ds.FindAll())
                        if (collection.Count > 0)
                            result = collection[0];

                    if (result != null)
                    {
                        var lastPwdSet = 0L;
                        if (result.Properties.Contains("pwdLastSet"))
                        {
                            lastPwdSet = (long)result.Properties["pwdLastSet"][0];
                            if (lastPwdSet > 0) lastPasswordSet = DateTime.FromFileTime(lastPwdSet);
                        }
                    }
                }
            }
            catch (Exception e)
            {
#if DEBUG
                Diagnostic.DebugError(
                    "Error retrieving last pwd set of " + entry.GetProperty("name") + "\r\n" + e.Message,
                    Category);
#endif
            }

            return lastPasswordSet;
        }
        /// <summary>
        /// Converts a DirectoryEntry into a LANDETRO Directory User object
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <returns>The LANDETRO Directory User object</returns>
        /// <exception cref="System.Exception">Throws an exception if the conversion failed</exception>
        public static User ConvertToUser(this DirectoryEntry entry)
        {
            User user = null;

            try
            {
                if (entry != null)
                {
                    user = new User();

                    user.Username = entry.GetProperty("name");
                    user.DisplayName = entry.GetProperty("landetroDisplayName");
                    user.EmailAddress = entry.GetProperty("mail");
                    user.Description = entry.GetProperty("description");
                    user.Department = entry.GetProperty("department");
                    user.Address = entry.GetProperty("postalAddress");
                    user.Office = entry.GetProperty("physicalDeliveryOfficeName");
                    user.Title = entry.GetProperty("title");
                    user.Phone = entry.GetProperty("telephoneNumber");
                    user.Fax = entry.GetProperty("facsimileTelephoneNumber");
                    user.FirstName = entry.GetProperty("givenName");
                    user.LastName = entry.GetProperty("sn");
                    user.Company = entry.GetProperty("company");
                    user.Mobile = entry.GetProperty("mobile");

                    user.PasswordMustBeChanged = entry.GetLastPwdSet().Equals(DateTime.MinValue);

                    var uac = "msDS-User-Account-Control-Computed";
                    entry.RefreshCache(new[] { uac });
                    int UAC = entry.GetProperty<int>(uac);

                    if ((UAC & UF_LOCKOUT) == UF_LOCKOUT)
                        user.IsLocked = true;

                    if((UAC & UF_PASSWORD_EXPIRED) == UF_PASSWORD_EXPIRED)
                        user.IsExpired = true;

                    if (((UAC | entry.GetProperty<int>("userAccountControl")) & UF_DONT_EXPIRE_PASSWD) == UF_DONT_EXPIRE_PASSWD)
                        user.PasswordNeverExpires = true;

                    user.ProxyAddresses = new List<string>();

                    if (entry.Properties["proxyAddresses"] != null)
                        foreach (var item in entry.Properties["proxyAddresses"])
                        {
                            var val = item.ToString().ToLower();
                            if (val.StartsWith("smtp:"))
                                user.ProxyAddresses.Add(val.Substring(5));
                        }

                    user.ObjectGuid = entry.ConvertedGuid();
                }
            }
            catch{ throw; }

            return user;
        }
        /// <summary>
        /// Converts a DirectoryEntry into a LANDETRO Directory Group object
        /// </summary>
        /// <param name="entry">The DirectoryEntry object</param>
        /// <returns>The LANDETRO Directory Group object</returns>
        /// <exception cref="System.Exception">Throws an exception if the conversion failed</exception>
        public static Group ConvertToGroup(this DirectoryEntry entry)
        {
            Group group = null;

            try
            {
                if (entry != null)
                {
                    group = new Group();                 

                    group.Name = entry.GetProperty("name");
                    group.DisplayName = entry.GetProperty("displayName");
                    group.Description = entry.GetProperty("description");
                    group.EmailAddress = entry.GetProperty("mail");

                    group.ObjectGuid = entry.ConvertedGuid();
                    group.ProxyAddresses = new List<string>();

                    if (entry.Properties["proxyAddresses"] != null)
                        foreach (var item in entry.Properties["proxyAddresses"])
                        {
                            var val = item.ToString().ToLower();
                            if (val.StartsWith("smtp:"))
                                group.ProxyAddresses.Add(val.Substring(5));
                        }
                }
            }
            catch { throw; }

            return group;
        }
    }
}
