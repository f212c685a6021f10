/*
 * Replaces each request's user with a GenericPrincipal whose roles come from a remote
 * user-management object. Application_AuthenticateRequest configures remoting under a lock and
 * gives built-in administrators both roles directly. For other users it gathers their group SIDs,
 * through Active Directory or a local lookup, and maps them to roles with UserManagement.GetRoles.
 * Pages such as the feed page then test those roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Runtime.Remoting; 
using MEC.Configuration.Base;
using MEC.Sid;

namespace MEC.RssViewer
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Shared by all request threads, so only one of them at a time checks and runs the
        /// remoting setup.
        /// </summary>
        private static readonly object remotingConfigLock = new object();

        protected void Application_Start(object sender, EventArgs e)
        {

        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {   //Set up remoting
            lock (remotingConfigLock)
            {
                // Configure runs only while no well-known client types are registered, so later
                // requests skip it once registration exists.
                if (System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
                {
                    System.Runtime.Remoting.RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
                }
            }
            //Get the users permissions, put them in a generic Identity with the users data, store in User property
            System.Diagnostics.Trace.WriteLine("Getting Permissions for: " + ((HttpApplication)sender).Request.FilePath, "Rss");
            System.Diagnostics.Trace.WriteLine("Is Build in Admin? " + Context.User.IsInRole(@"BUILTIN\Administrators"), "Rss");

            //check for admin first

            if (Context.User.IsInRole(@"BUILTIN\Administrators"))
            {
                // Administrators get both roles and skip the user-management lookup entirely.
                GenericIdentity myNewIdentity = new GenericIdentity(Context.User.Identity.Name);
                string[] myNewRoles = new string[2] { "FullConfigAdmin", "RssAccess" };
                GenericPrincipal myNewPrincipal = new GenericPrincipal(myNewIdentity, myNewRoles);
                Context.User = myNewPrincipal;
                return;
            }
            string[] censidarray;

            UserManagement um = LoadUserManagment();
            // When the remote object can't be loaded, Context.User keeps the principal set by the
            // host's authentication.
            if (um == null)
                return;
            if (um.UsingActiveDirectory)
            {
                // Collects the SIDs of every group entry in the configured user list, which are
                // passed to the directory lookup.
                List<MEC.Configuration.Base.User> SareaAD = um.UserList.FindAll(grp => grp.IsGroup);
                List<string> ADSids = new List<string>(SareaAD.Count);
                ADSids.AddRange(SareaAD.Select(us => us.Sid));
                SareaAD = null;
                censidarray = GetSId.GetGroupSid(Context.User.Identity.Name, ADSids);
                // A null result, or one with at most one SID, is treated as a failed directory
                // query and rebuilt from the configured groups.
                if (censidarray == null || censidarray.Length <= 1)
                {//AD probably down
                    // With exactly one SID S, the result is the GetListOfMembersInGroups list
                    // followed by S. With none or null, it is that list alone.
                    if (censidarray != null && censidarray.Length > 0)
                    {
                        ADSids = GetSId.GetListOfMembersInGroups(ADSids, Context.User.Identity.Name);
                        ADSids.AddRange(censidarray);
                        censidarray = ADSids.ToArray();
                    }
                    else
                    {
                        censidarray = GetSId.GetListOfMembersInGroups(ADSids, Context.User.Identity.Name).ToArray();
                    }

                }



            }
            else
            { censidarray = GetSId.GetGroupSidWithoutActiveDirectory(Context.User.Identity.Name);
                //check for admin
                if (Context.User.IsInRole(@"BUILTIN\Administrators"))
                {
                    // Builds an array one longer, with a fixed SID at index 0 and the found SIDs
                    // shifted up by one; for example, 3 SIDs become 4 entries.
                    string[] blidarray = new string[censidarray.Length + 1];
                    blidarray[0] = "S-1-5-32-544";
                    for (int i = 0; i < censidarray.Length; i++)
                        blidarray[i + 1] = censidarray[i];

                    censidarray = blidarray;
                }
            }

            // An empty SID array leaves the current principal unchanged.
            if (censidarray.Length > 0)
            {
                GenericIdentity myNewIdentity = new GenericIdentity(Context.User.Identity.Name);
                // The new principal carries only the mapped roles, and those are what later
                // IsInRole checks, such as the feed page's, see.
                string[] myNewRoles = um.GetRoles(censidarray);
                GenericPrincipal myNewPrincipal = new GenericPrincipal(myNewIdentity, myNewRoles);
                Context.User = myNewPrincipal;

            }

        }

        /// <summary>
        /// Returns null, after tracing, when no helper is obtained or any exception occurs.
        /// </summary>
        private UserManagement LoadUserManagment()
        {
            try
            {IRemotingHelper irh = GetRemotingHelperInstance();
                if (irh != null)//remote access
                return irh.GetUserManagementObject();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error:  In LoadUserManagment(): " + ex, "Rss");

            }

            return null;
        }

        private static IRemotingHelper GetRemotingHelperInstance()
        {
            //Use remoting to get object
            RemotingActivator ra = new RemotingActivator();
            // Obtains the helper through RemotingActivator, which relies on the remoting setup
            // done at the start of AuthenticateRequest.
            IRemotingHelper remoteHelper = (IRemotingHelper)ra.GetObject(typeof(IRemotingHelper));

            return remoteHelper;

        }
        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
