/*
 * Page that hosts the ACLUserLookup user control and does no work of its own on load.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using Telerik.Web.AjaxControlToolkitSlider;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Data.SqlClient;
using MEC.Sid;

namespace SelraNix.Configuration
{
	public class AclUserLookup : System.Web.UI.Page
	{
		protected ACLUserLookup ACLUserLookup1;

		protected void Page_Load(object sender, EventArgs e)
		{

		}
	}
}
