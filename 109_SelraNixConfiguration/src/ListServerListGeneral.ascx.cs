/*
 * Wraps the list server overview in the localized top and bottom frame. OnInit runs the strings
 * provider's BeginInit/EndInit pair before Page_Load reads the header text from it.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SelraNix.Configuration
{
	public partial class ListServerListGeneral : System.Web.UI.UserControl
	{
        #region methods
        protected override void OnInit(EventArgs e)
        {
            
            base.OnInit(e);
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
		protected void Page_Load(object sender, System.EventArgs e)
		{
            // The header reuses the general settings string key but shows the list icon.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/ListServerGeneral_ascx.Header"), "~/Img/list_server_list.gif");

            SuffixContainer.Text = MasterClass.getLowContainerHeader();
		}
		#endregion
	}
}
