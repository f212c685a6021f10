using System;
using System.Diagnostics;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    using System.Web.UI.WebControls;

    /// <summary>
    /// Helper class with methods to execute common tasks for the
    /// list grid controls
    /// </summary>
    public class ListGeneralHelper
    {
        /// <summary>
        /// Gets the type's image depending on its type
        /// </summary>
        /// <param name="emailType">type of email entry</param>
        /// <param name="rowIndex">Row Index</param>
        /// <returns>Row image</returns>
        public static Image GetImage(string emailType, int rowIndex)
        {
            // Prepare image
            Image imgType = new Image();
            imgType.ID = string.Format("imgType{0}", rowIndex);

            // Use template, depending on email type
            switch (emailType)
            {
                case "TO": imgType.ImageUrl = "~/img/whitelist_email_recipient.gif"; break;
                case "FROM": imgType.ImageUrl = "~/img/whitelist_email_sender.gif"; break;
                case "MIMETO": imgType.ImageUrl = "~/img/whitelist_mime_recipient.gif"; break;
                case "MIMEFROM": imgType.ImageUrl = "~/img/whitelist_mime_sender.gif"; break;
                case "SMTPTO": imgType.ImageUrl = "~/img/whitelist_smtp_recipient.gif"; break;
                case "SMTPFROM": imgType.ImageUrl = "~/img/whitelist_smtp_sender.gif"; break;
                default:
                    System.Diagnostics.Trace.WriteLine("Unssupported email type " + emailType);
                    break;
            }

            return imgType;
        }

    }
}
