/*
 * On the first load of any page using this master, clears every session entry whose key starts
 * with "tmp", unless the requested URL names one of four list, statistics or content-checking
 * pages, so those pages keep their temporary state. It also exposes the request file path and a
 * localized message string as public properties.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SelraNix.Configuration
{
	public class Master : MasterPage
	{
		protected ContentPlaceHolder head;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Telerik.Web.UI.RadScriptManager RadScriptManagerOne;
		protected ContentPlaceHolder ContentPlaceHolder1;

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				// Lowercasing lets the Contains checks match regardless of the URL's casing.
				string url = Request.RawUrl.ToLowerInvariant();

				if (url.Contains("whitelist.aspx") || url.Contains("blocklist.aspx") || url.Contains("whiteliststats.aspx") || url.Contains("contentchecking.aspx"))
				{
					// user is moving to another page
                    return;
				}

				try
				{
					// Keys are copied into an array before removal, since removing from Session
					// while enumerating its Keys would fail.
					MasterClass.LogDebug(" Removing tmp session current page is " + url);

					// Get the list of keys with that start with our seed 
					var keys = Session.Keys.Cast<String>().Where(key => key.StartsWith("tmp")).ToArray();

					// Remove them 
					foreach (var key in keys)
					{
						MasterClass.LogDebug("Removing Session key: " + key);
						Session.Remove(key);
					}
				}
				catch (Exception exc)
				{
					MasterClass.LogError(" removing tmp sessions" + exc);					
				}
			}
		}

	    public string RequestFilePath
		{
            get { return Request.FilePath; }
        }

        public string GetFileExtensionText
        {
            get
            {
                var strProvider = new MailEssentials.StringsProvider.MEStringsProvider();
                strProvider.BeginInit();
                return strProvider.GetString("jsFileExtensionNotAllowed");
            }
        }
    }
}
