/*
 * Code-behind for a page whose only logic runs the strings provider's BeginInit/EndInit pair
 * before the base page initializes.
 */
using System;

namespace LANDETRO.Common.Web.FEViews
{
	public partial class AccessDenied : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
		}

        protected override void OnInit(EventArgs e)
        {
            stringsProvider.BeginInit();
            stringsProvider.EndInit();
            base.OnInit(e);
        }
	}
}
