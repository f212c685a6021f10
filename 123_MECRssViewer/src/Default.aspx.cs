/*
 * Serves a feed as raw XML to users holding the RssAccess or FullConfigAdmin role. Page_Load
 * configures remoting if needed, checks the roles, and validates feedName and uniqueid. It then
 * sends the text Showfeed fetches through the remote plugin as the whole response.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text.RegularExpressions;

namespace MEC.RssViewer
{
    public partial class _default : System.Web.UI.Page
    {
        /// <summary>
        /// Returns the feed text. If the plugin call throws, it returns an empty string with status
        /// 500; the error is traced, not rethrown.
        /// </summary>
        private string Showfeed(string name, string guid)
        {
           string s = "";
            try
            {
                MEC.RSSRemotePlugin.RSSRemotePlugin rssPlugin= new MEC.RSSRemotePlugin.RSSRemotePlugin();

                  s = rssPlugin.getFeed(name, guid);


             
            }
            catch (Exception ex)
            {System.Diagnostics.Trace.WriteLine("Error: Getting RSS Failed. " + ex, "Rss");
             Response.StatusCode = 500;
            }
           
            Label1.Text = HttpUtility.HtmlEncode(s);
            return s;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                //Set up remoting
                if (System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
                {System.Runtime.Remoting.RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
                }
                //send users without Rss access to the access denied page
                  if (!Context.User.IsInRole("RssAccess") && !Context.User.IsInRole("FullConfigAdmin"))
                      {   Response.Redirect("AccessDenied.aspx", true);
                      }
                  // Both values must be present; otherwise only a trace line is written and the
                  // normal page markup renders.
                  if (Request.Params["feedName"] != null && Request.Params["uniqueid"] != null)
                  {
                      string fname = Request.Params["feedName"];
                     string uniqueid = Request.Params["uniqueid"];
                      // Accepts names like 1a2b3c4d-0000-aaaa-bbbb-0123456789ab.xml. \A and \z
                      // anchor the whole string, so no extra characters such as path separators
                      // get through. r2 is the same shape without the extension.
                      Regex r = new Regex(@"\A[0-9A-Za-z]{8}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{12}\.xml\z");
                      Regex r2 = new Regex(@"\A[0-9A-Za-z]{8}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{4}-[0-9A-Za-z]{12}\z");
                      // An empty uniqueid passes, so the fixed feed names can be requested without
                      // an id. A rejected value falls through and the page renders normally.
                      if ((fname == "foldersOPML.xml" || fname == "allitems.xml" || fname == "today.xml" || fname == "yesterday.xml" || fname == "thisweek.xml" || r.IsMatch(fname)) && (uniqueid == "" || r2.IsMatch(uniqueid)))
                      {

                          Response.Clear();
                          if (fname == "foldersOPML.xml")
                          {
                              Response.ContentType = "application/xml";
                          }
                          else
                          {
                              Response.ContentType = "application/rss+xml";
                          }
                          Response.Write( Showfeed(Request.Params["feedName"], Request.Params["uniqueid"]));
                          Response.Flush();
                          // Response.End raises a ThreadAbortException to stop the request, and
                          // the catch below does not trace it.
                          Response.End();

                      }

                  }
                  else
                  {
                      System.Diagnostics.Trace.WriteLine("Getting RSS Failed. feedName and/or uniqueid are null", "Rss");
                  }



            }
            catch(Exception ex)
            {
                // Redirect with true and Response.End both stop the request by throwing
                // ThreadAbortException, so only other exceptions are logged.
                if (!(ex is System.Threading.ThreadAbortException))
                {
                    System.Diagnostics.Trace.WriteLine("Error: Page load failed. " + ex, "Rss");
                }
            }
        }

    }
}
