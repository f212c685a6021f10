/*
 * Reads the address from GetBuyWebAddress, calls callHome(5) on the same remoting helper, then
 * redirects; false lets the request finish instead of aborting it.
 */
using MEC.Configuration.Base;
using System;
using System.Web.UI;

namespace SelraNix.Configuration
{
    public partial class CallHome : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            IRemotingHelper remoting = MasterClass.GetRemotingHelperInstance();
            string webAddress = remoting.GetBuyWebAddress(); //needed for redirection
            remoting.callHome(5);
            Response.Redirect(webAddress, false);
        }
    }
}
