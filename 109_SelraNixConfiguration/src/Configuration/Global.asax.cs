/*
 * Handles the configuration site's application events. They configure remoting from web.config,
 * cache the UserManagement ACL in Application["ACL"], and turn each authenticated request's
 * identity into a GenericPrincipal whose roles come from the remoting helper. Role arrays are
 * cached in Application under the account name and vanish whenever application state is cleared,
 * which Session_Start does when the ACL XML changed or more than ten keys exist. With Active
 * Directory the login name is first mapped through a cache entry to a linked master account, and
 * roles are looked up for that account. Forms logins whose session user differs from the request
 * user are signed out.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Runtime.Remoting;
using System.Web.SessionState;
using System.Security.Principal;
using System.Threading;
using System.Globalization;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.Sid;
using System.Collections.Generic;
using System.Linq;
using System.Web.Security;
using System.Configuration;
using System.Web.Configuration;
using SelraNix.Configuration;
using Roles = MEC.Configuration.Base.Roles;

namespace Configuration
{
    public class Global : System.Web.HttpApplication
    {
        public Global()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the ACL once at start if absent; a failure is only logged, and
        /// Application_AuthenticateRequest tries the load again on later requests.
        /// </summary>
        protected void Application_Start(Object sender, EventArgs e)
        {
            // Configuring remoting is guarded by the list of registered client types, so it runs
            // only while none are registered; the same guard repeats in
            // Application_AuthenticateRequest.
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
            {
                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
            }
                       
            try 
            {
                if (Application["ACL"] == null)
                {
                    LoadUserManagment();
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" in Application_Start: " + ex);
            }
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
            // When the remoting helper reports the ACL XML changed, all application state,
            // including ACL and cached role arrays, is cleared while the reportingDbChanged flag
            // is carried over; the next authenticated request reloads the ACL.
            if (MasterClass.GetRemotingHelperInstance().AclXmlUpdated())
            {
                bool reportingDbChanged = Application["reportingDbChanged"] != null;
                Application.RemoveAll();
                if (reportingDbChanged)
                {
                    Application["reportingDbChanged"] = true;
                }
            }
            // With more than ten keys, all but three fixed keys are removed; since each account
            // that signs in adds one role entry, a few users can pass the limit, and their roles
            // are then looked up again.
            if (Application.AllKeys.Length > 10)
            {
                try
                {
                    foreach (string cnt in Application.AllKeys)
                    {
                        if (cnt != "ACL" && cnt != "removeIsOption" && cnt != "reportingDbChanged")
                        {
                            Application.Remove(cnt);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MasterClass.LogDebug("Error Cleaning Up Application: " + ex);
                }
            }
            
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The installed language is read once and cached under InsLang. Any value other than "en",
        /// compared case-insensitively, sets both the culture and the UI culture of the current
        /// request thread. An invalid culture name makes CultureInfo throw, which the caller's
        /// catch logs.
        /// </summary>
        private void SetLanguage()
        {
            string lang;
            if (Application["InsLang"] != null)
            {
                lang = Application["InsLang"].ToString();
            }
            else
            {
                lang = MasterClass.GetRemotingHelperInstance().GetInstalledLanguage();
                Application["InsLang"] = lang;
            }

            if (lang.ToLowerInvariant() != "en")
            {
                CultureInfo ci = new CultureInfo(lang, false);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
        }

        protected void Application_AcquireRequestState(Object sender, EventArgs e)
        {
            try
            {                
                // The authentication mode is read from web.config on every request. The session
                // check applies only in Forms mode, only to .aspx URLs and not to the login,
                // updating and other listed pages, each matched as a substring anywhere in the
                // lowercased raw URL.
                System.Configuration.Configuration c = WebConfigurationManager.OpenWebConfiguration(HttpRuntime.AppDomainAppVirtualPath);
                AuthenticationSection authentication = (AuthenticationSection)c.GetSection("system.web/authentication");
                if (authentication.Mode == AuthenticationMode.Forms && Request.RawUrl.ToLowerInvariant().Contains(".aspx") && !(Request.RawUrl.ToLowerInvariant().Contains("login.aspx")) && !(Request.RawUrl.ToLowerInvariant().Contains("spamemailview.aspx")) && !(Request.RawUrl.ToLowerInvariant().Contains("approve.aspx"))  && !(Request.RawUrl.ToLowerInvariant().Contains("updating.aspx"))  && !(Request.RawUrl.ToLowerInvariant().Contains("spamitemcontent.aspx")))
                {
                    if (Session != null && Session["Username"] != null)
                    {
                        if (Session["Username"].ToString() != Context.User.Identity.Name)
                        {
                            // Context user identity is different from session user identity. Sign out and redirect to the login page.
                            MasterClass.LogDebug("Context User identity is different from Session User identity. Redirecting to login page");
                            FormsAuthentication.SignOut();
                            FormsAuthentication.RedirectToLoginPage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" Application_AcquireRequestState: " + ex);
                // Any failure here, such as a configuration read error, also signs the user out
                // and sends them to login.
                FormsAuthentication.SignOut();
                FormsAuthentication.RedirectToLoginPage();
            }
        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {
           
        }

        //Helper method to format the account name.
        private string formatAccountName(string  an)
        {
            var settings = MasterClass.GetRemotingHelperInstance().GetADSettings();
            if (settings.IsLocalAD || !settings.RemoteAD.IsLANDETRODirectory)
            {
                if (!an.Contains('\\') && !an.Contains('@'))
                {
                    MasterClass.LogDebug("Adding domain to account name");
                    return an + "@" + GetSId.GetLocalDomain();
                }
            }
            return an;

        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
            bool accessDenied = false;
            try
            {
                // SetLanguage runs before any remoting-based lookup that follows, so the thread
                // culture is set for the rest of the request.
                if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
                {
                    RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
                }
                SetLanguage();
                // When UsingCassini reports true, the request gets the FullConfigAdmin role under
                // its current name with no ACL lookup.
                if (UsingCassini())
                {
                    GenericIdentity id = new GenericIdentity(Context.User.Identity.Name);
                    GenericPrincipal principal = new GenericPrincipal(id, new string[] { "FullConfigAdmin" });
                    Context.User = principal;
                }
                else
                {
                    // Only requests with a named user get roles; anonymous ones fall to the login
                    // redirect branch below.
                    if (Context.User != null && !string.IsNullOrEmpty(Context.User.Identity.Name))
                    {
                        if (Application["ACL"] == null)
                        {
                            LoadUserManagment();
                        }
                        // If loading still failed, the request keeps its original principal and
                        // the method returns early, which also skips the access-denied redirect at
                        // the end.
                        if (Application["ACL"] == null)
                        {
                            MasterClass.LogDebug(" ACL Stayed Empty");
                            return;
                        }                                                
                        UserManagement userManagement = (UserManagement)Application["ACL"];
                        //Check if the user is an alias. If so, set its SID with the real account SID.
                        if (userManagement.UsingActiveDirectory)
                        {
                            // One cache entry per login name holds
                            // linkedTo|linkedToSid|acName|Sid|time. An entry with five parts older
                            // than 20 minutes, or one that does not split into exactly five parts,
                            // is removed so it is rebuilt below.
                            var cacheKey = string.Format("ChildAccountCheck-{0}", Context.User.Identity.Name);
                            if (MasterClass.GetRemotingHelperInstance().GetSpecificCache(cacheKey) != null)
                            {
                                var cachedValue = MasterClass.GetRemotingHelperInstance().GetSpecificCache(cacheKey).ToString().Split('|');
                                if (cachedValue.Count() == 5) // ADD value is 5 items if it has a date value
                                {
                                    // The time was stored as DateTime.Now's string in the thread
                                    // culture and is parsed here in the same culture, which
                                    // SetLanguage set.
                                    DateTime lastUpdated = Convert.ToDateTime(cachedValue[4]);
                                    if ((DateTime.Now - lastUpdated).TotalMinutes > 20) // If it has been 20 minutes renew cache
                                    {
                                        MasterClass.LogDebug("Cache for this user has expired. Being renewed.");
                                        MasterClass.GetRemotingHelperInstance().RemoveSpecificCache(cacheKey);
                                    }
                                }
                                else
                                    MasterClass.GetRemotingHelperInstance().RemoveSpecificCache(cacheKey); // Remove no valid datat.   
                            }
                        if (MasterClass.GetRemotingHelperInstance().GetSpecificCache(cacheKey) == null)
                            {
                                string linkedTo = string.Empty;
                                // IsLinkedChildAccount returns the master account through
                                // linkedTo; both names are then formatted, their SIDs resolved,
                                // and all five parts written to the cache.
                                bool linked = GetSId.IsLinkedChildAccount(Context.User.Identity.Name, out linkedTo);
                                if (linked)
                                {
                                    MasterClass.LogDebug(string.Format("{0} is linked to Master Account {1} ", Context.User.Identity.Name, linkedTo));
                                }
                                var acName = Context.User.Identity.Name;

                                acName = formatAccountName(acName);
                                linkedTo = formatAccountName(linkedTo);
                                var Sid = GetSId.GetSID(acName);
                                var linkedToSid = GetSId.GetSID(linkedTo);
                                //Add to cache after formating.
                                MasterClass.GetRemotingHelperInstance().AddOrUpdateSpecificCache(cacheKey, linkedTo + "|" + linkedToSid + "|" + acName + "|" + Sid + "|" + DateTime.Now);
                                MasterClass.GetRemotingHelperInstance().AddOrUpdateSpecificCache("", ""); //Refresh readpermission
                                MasterClass.LogDebug("Cache created for: " + Context.User.Identity.Name);
                            }

                            // cached[0] is the linkedTo name; the principal is replaced with one
                            // named after it, so the role lookup and the Application role key
                            // below use the linked account's name, and its BasicUser role stays
                            // only when no SID is found.
                            string[] cached = MasterClass.GetRemotingHelperInstance().GetSpecificCache(cacheKey).ToString().Split('|'); // <linkedTo,linkedToSid,acName,Sid,date>
                            string linkedAcName = cached[0];
                            // KeyLogged in Context.Items gives later code in this request the
                            // cache key.
                            Context.Items.Add("KeyLogged", cacheKey);

                            linkedAcName = formatAccountName(linkedAcName);

                            GenericIdentity identity1 = new GenericIdentity(linkedAcName);
                            GenericPrincipal principal1 = new GenericPrincipal(identity1, new string[] { "BasicUser" });
                            Context.User = principal1;
                        }
                        // Roles are cached in Application under the account name, so the SID
                        // lookup and role query run only on an account's first request after each
                        // clearing of application state.
                        if (Application[Context.User.Identity.Name] == null)
                        {
                            MasterClass.LogDebug("Starting Authentication for: " + Context.User.Identity.Name);
                            string sid = GetSId.GetSID(Context.User.Identity.Name);
                            if (!string.IsNullOrWhiteSpace(sid))
                            {
                                GenericIdentity identity = new GenericIdentity(Context.User.Identity.Name);
                                
                                // GetUserRoles returns a flags value, and each enum member whose
                                // bits are set becomes a role name; for example a value combining
                                // QuarAdmin and ReportingAdmin yields those two names.
                                Roles userRoles = MasterClass.GetRemotingHelperInstance().GetUserRoles(sid);
                                var userRolesList = new List<string>();
                                foreach (Roles role in System.Enum.GetValues(typeof(Roles)))
                                {
                                    
                                    if (userRoles.HasFlag(role))
                                    {
                                        userRolesList.Add(role.ToString());
                                    }
                                }
                                // Only a non-empty role list is cached; an account with none gets
                                // the NoRoles principal on this request and is looked up again
                                // next time, and accessDenied is set unless the URL is one of the
                                // three listed pages.
                                if (userRolesList.Count > 0)
                                {
                                    Application[Context.User.Identity.Name] = userRolesList.ToArray();
                                }
                                else
                                 {
                                    userRolesList.Add("NoRoles");

                                    // The error/redirect will fire in this block of code
                                    // this will bypass any "first switchover" redirect issues
                                    if(
                                        !(Request.RawUrl.ToLowerInvariant().Contains("approve.aspx")) 
                                        && !(Request.RawUrl.ToLowerInvariant().Contains("spamemailview.aspx"))
                                        && !(Request.RawUrl.ToLowerInvariant().Contains("spamitemcontent.aspx"))
                                        )
                                    {
                                        accessDenied = true;
                                    }
                                }

                                GenericPrincipal principal = new GenericPrincipal(identity, userRolesList.ToArray());
                                Context.User = principal;
                                MasterClass.LogDebug(Context.User.Identity.Name + " have the following roles:");
                                foreach (string r in userRolesList)
                                {
                                    MasterClass.LogDebug(r);
                                }

                            }
                            else
                            {
                                MasterClass.LogDebug(" No Sid found");
                            }
                        }
                        else
                        {

                            GenericIdentity identity = new GenericIdentity(Context.User.Identity.Name);
                            // Cached roles are reused with a new identity carrying the current
                            // name.
                            GenericPrincipal principal = new GenericPrincipal(identity, (string[])Application[Context.User.Identity.Name]);
                            Context.User = principal;
                        }
                    }
                    else
                    {
                        System.Configuration.Configuration c = WebConfigurationManager.OpenWebConfiguration(HttpRuntime.AppDomainAppVirtualPath);
                        AuthenticationSection authentication = (AuthenticationSection)c.GetSection("system.web/authentication");
                        // Unauthenticated Forms requests for .aspx pages outside the listed
                        // exceptions are signed out and sent to login.
                        if (authentication.Mode == AuthenticationMode.Forms && Request.RawUrl.ToLowerInvariant().Contains(".aspx") && !(Request.RawUrl.ToLowerInvariant().Contains("login.aspx")) && !(Request.RawUrl.ToLowerInvariant().Contains("spamemailview.aspx")) && !(Request.RawUrl.ToLowerInvariant().Contains("approve.aspx")) && !(Request.RawUrl.ToLowerInvariant().Contains("updating.aspx")) && !(Request.RawUrl.ToLowerInvariant().Contains("spamitemcontent.aspx")))
                        {
                            MasterClass.LogDebug("Logged out. Redirecting to login");
                            FormsAuthentication.SignOut();
                            FormsAuthentication.RedirectToLoginPage();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" Application_AuthenticateRequest: " + ex);
            }

            // The redirect runs after the try block; the AccessDenied.aspx test keeps it from
            // redirecting the denied page to itself.
            if (accessDenied && !Request.RawUrl.Contains("AccessDenied.aspx"))
            {
                Response.Redirect("~/AccessDenied.aspx");
            }

        }

        /// <summary>
        /// Fetches the ACL, fills each missing SID from the username and publishes the object to
        /// Application["ACL"] only when the fetch succeeded; on an exception or a null helper the
        /// entry is left as it was, which both callers test.
        /// </summary>
        private void LoadUserManagment()
        {
            try {
                IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
                if (rh != null) {
                    var acls = rh.GetUserManagementObject();
                
                    foreach(var user in acls.UserList) {
                        if (string.IsNullOrEmpty(user.Sid)) {
                            user.Sid = GetSId.GetSID(user.Username);
                        }
                    }
                    Application["ACL"] = acls;
                }
                else
                {
                    MasterClass.LogDebug("IRemotingHelper rh = MasterClass.GetRemotingHelperInstance() is NULL");
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError(" In LoadUserManagment(): " + ex);
            }
        }
        
        /// <summary>
        /// The base exception reaches the error page through Context.Items["unhandledError"];
        /// Server.Transfer keeps the same request, so Context.Items survives.
        /// </summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            Exception exc = Server.GetLastError().GetBaseException();
            Context.Items["unhandledError"] = exc;
            Server.Transfer("~/LANDETROErrorPage.aspx");
        }

        protected void Session_End(Object sender, EventArgs e)
        {
            
        }

        protected void Application_End(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The UI mode is read once from the General rule and cached as UsingCassini, with 0
        /// meaning false and any other number true; a read failure returns false without caching,
        /// so the read is tried again on the next request.
        /// </summary>
        private bool UsingCassini()
        {
            if (Application["UsingCassini"] == null)
            {
                Int32 TypeUI = 0;
                try {
                    ConfigurationService cs = MasterClass.GetConfigurationServiceInstance();
                    IRule r = cs.Read(@"Rule://general/<General>");
                    TypeUI = Convert.ToInt32(r.GetValue("UIMODE"));
                    r.Close();
                    cs.UnInit();
                } catch (Exception ex) {
                    MasterClass.LogError(string.Format(" UsingCassini? from Global.asax: {0}", ex));
                    return false;
                }
                if (TypeUI == 0)
                {
                    MasterClass.LogDebug("Running in IIS");
                    Application["UsingCassini"] = false;
                    return false;
                }
                MasterClass.LogDebug("Running in Cassini");
                Application["UsingCassini"] = true;
                return true;
            }
            return (bool)Application["UsingCassini"];
        }
        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
           
        }
        #endregion
    }
}
