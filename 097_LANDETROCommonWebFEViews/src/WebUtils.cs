/*
 * Static helpers for the current HTTP request and for control trees; the private constructor keeps
 * the class from being instantiated.
 */
using System;
using System.Web;
using System.Web.UI;

namespace LANDETRO.Common.Web.FEViews
{
    public class WebUtils
    {
        private WebUtils(){}
        
		/// <summary>
		/// Ensures a trailing slash, e.g. "/app" becomes "/app/" while "/" stays "/".
		/// </summary>
		public static string AppContextPath
		{
			get
			{
				
				string appContextPath = HttpContext.Current.Request.ApplicationPath;
				if(!appContextPath.EndsWith("/"))
				{
					appContextPath += "/";
				}
				return appContextPath;
			}
		}

		/// <summary>
		/// Searches depth-first and returns the first control whose ID matches, checking each child
		/// before descending into it. Returns null when nothing matches.
		/// </summary>
		public static Control FindControl(Control parentControl, string controlName)
		{
			Control foundControl = null;
			foreach(Control childControl in parentControl.Controls)
			{
				if(childControl.ID == (controlName) )
				{
					foundControl = childControl;
					break;
				}
				foundControl = FindControl(childControl, controlName);
				if(foundControl != null)
				{
					break;
				}
			}
			return foundControl;
		}

		/// <summary>
		/// Strips any query part and keeps the text after the last '/', e.g.
		/// "/app/Pages/Login.aspx" gives "Login.aspx".
		/// </summary>
		public static string CurrentPageName
		{
			get
			{
				string pageName = HttpContext.Current.Request.CurrentExecutionFilePath;
				int index = pageName.IndexOf("?");
				if(index > -1)
				{
					pageName = pageName.Substring(0, index);
				}
				int fullLength = pageName.Length;
				index = pageName.LastIndexOf("/");
				pageName = pageName.Substring(index + 1, fullLength - index - 1);
				return pageName;
			}
		}

    }
}
