/*
 * Defines a logged-out page whose load handler does nothing, so the page shows only its markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Security.Principal;
namespace LANDETRO.Common.Web.FEViews.Pages
{
	public class LoggedOut : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		
		protected void Page_Load(object sender, System.EventArgs e)
		{
        }
	}
}
