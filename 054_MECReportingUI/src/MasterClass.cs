/*
 * Builds HTML fragments for page layout and message bubbles, checks email addresses and
 * drive-letter paths, and caches a remoting helper proxy. The top container methods open nested
 * tables and a div that the low container methods close, so a page must emit getTopContainer
 * output before its content and getLowContainer output after it. getLowContainer closes the header
 * part first and the tab part second, the reverse of the order getTopContainer opens them. Each
 * bubble start likewise needs GetBubbleEnd to close its div.
 */
using System;
using System.IO;

using MEC.Configuration.Base;
using System.Runtime.Remoting;

using System.Web.UI;
namespace MEC.Reporting.UI
{
    public class MasterClass
    {
        /// <summary>
        /// Shared compiled pattern: a local part of dot-separated runs of letters, digits and
        /// listed symbols, then @ and either a bracketed start of three numeric octets or
        /// dot-separated word labels, with an optional closing bracket.
        /// </summary>
        private static System.Text.RegularExpressions.Regex EmailValRegex = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9!$'*+/\\-_#%?^`&=~}{|]+(\\.[a-zA-Z0-9!$'*+/\\-_#%?^`&=~}{|]+)*@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w\\--['&_\\]]]+)(\\.[\\w\\--['&_\\]]]+)*))(\\]?)$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
        static private IRemotingHelper remoteHelper = null;
        public static string getTopContainer(Page mp, string smallTitle, string Title, string Icon, string leftImage, string middleImage, string rightImage, string rightbackImage, string Width, string Height)
        {
            return getTopContainerTab(mp, smallTitle, leftImage, middleImage, rightImage, rightbackImage, Width, Height)
                + getTopContainerHeader(mp, Title, Icon);
        }
        public static string getTopContainerTab(Page mp, string smallTitle, string leftImage, string middleImage, string rightImage, string rightbackImage, string Width, string Height)
        {
            string str = "";
            str = "<TABLE id=\"mainTopTbl\" style=\"TABLE-LAYOUT: fixed\" cellSpacing=\"0\" cellPadding=\"0\" width=\"" + Width + "\">" +
                 "<TBODY>" + "<TR>" + "<TD width=\"" + Width + "\">" +
                     "<TABLE class=\"TabStripLabelsStyle\" cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" border=\"0\">" + "<TBODY>" +
                         "<TR>" + "<TD>" +
                             "<TABLE class=\"TabLabelSelectedStyle\" cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" border=\"0\">" + "<TBODY>" +
                                 "<TR>";
            // Placeholders such as <%leftimage%> are filled by the Replace calls below; image
            // paths go through ResolveUrl, so app-relative paths such as ~/img/x.gif become usable
            // URLs.
            str += "<TD><img border=0 src=\"<%leftimage%>\"></TD>";
            str += "<TD class=\"TabLabelSelectedInnerStyle\" noWrap align=\"center\" width=\"140px\" background=\"<%middleimage%>\"><%smallTitle%></TD>";
            str += "<TD><img border=0 src=\"<%rightimage%>\"/></TD>";
            str += "<TD background = \"<%rightbackimage%>\" width=\"100%\" align=right></TD>";
            // Ends inside the content cell, leaving that cell, its row, the TBODY and the outer
            // table open; getLowContainerTab closes exactly these four.
            str += "</TR>" + "</TBODY>" + "</TABLE>" + "</TD>" +
                        "</TR>" + "</TBODY>" + "</TABLE>" +
                      "</TD>" + "</TR>" +
                      "<TR>" + "<TD class=\"TabStripContentStyle\" id=\"tab1\" vAlign=\"top\" width=\"100%\">";
            str = str.Replace("<%smallTitle%>", smallTitle);
            str = str.Replace("<%leftimage%>", mp.ResolveUrl(leftImage));
            str = str.Replace("<%middleimage%>", mp.ResolveUrl(middleImage));
            str = str.Replace("<%rightimage%>", mp.ResolveUrl(rightImage));
            str = str.Replace("<%rightbackimage%>", mp.ResolveUrl(rightbackImage));
            str = str.Replace("<%width%>", Width);
            str = str.Replace("<%height%>", Height);
            return str;
        }
        public static string getTopContainerHeader(Page mp, string Title, string Icon)
        {
            string str = "";
            // Opens a div, a panel table, its row and its cell, which stay open for
            // getLowContainerHeader to close; only the inner header table is closed here.
            str += "<DIV id=\"contentDIV\" style=\"WIDTH: 100%;\">";
            str += "<table class=\"paneltable\">";
            str += "<tr>";
            str += "<td class=\"paneltable_cell_item\">";
            str += "<table class=\"headertable\">";
            str += "<tr>";
            str += "<td class=\"headertable_cell_icon\">";
            str += "<IMG src=\"<%icon%>\">";
            str += "</td>";
            str += "<td class=\"headertable_cell_description\">";
            str += "<%Title%>";
            str += "</td>";
            str += "</tr>";
            str += "</table>";
            str += "<br>";
            str = str.Replace("<%Title%>", Title);
            str = str.Replace("<%icon%>", mp.ResolveUrl(Icon));
            return str;
        }
        public static string getLowContainer()
        {
            return getLowContainerHeader() + getLowContainerTab();
        }
        public static string getLowContainerTab()
        {
            return "</TD>" + "</TR>" + "</TBODY>" + "</TABLE>";
        }
        public static string getLowContainerHeader()
        {
            return "</TD></TR></TABLE></DIV>";
        }
        public static bool ContainsInvalidFileNameChars(string name)
        {
            char[] InvalidPathChars = Path.GetInvalidFileNameChars();
            bool containsInvalidFileNameChars = false;
            // Compares each character against the platform's invalid file-name set and stops at
            // the first hit; an empty name returns false, and on Windows "a:b" returns true
            // because of ':'.
            foreach (char c in name)
            {
                foreach (char c2 in InvalidPathChars)
                    if (c == c2)
                    {
                        containsInvalidFileNameChars = true;
                        break;
                    }
                if (containsInvalidFileNameChars)
                    break;
            }
            return containsInvalidFileNameChars;
        }

        /// <summary>
        /// Chechks whether email is valid
        /// </summary>
        /// <param name="inputEmail">email string, null will return false</param>
        /// <param name="includesDomainWildCard">if email contains a wildcard for the domain are</param>
        /// <returns></returns>
        public static bool IsEmailValid(string inputEmail, bool includesDomainWildCard)
        {
            if (inputEmail == null)
                return false;
            if (includesDomainWildCard)
                inputEmail = inputEmail.Replace("*", "a"); //remove the wildcard
            return EmailValRegex.IsMatch(inputEmail);
        }
        /// <summary>
        /// Chechs the validity of the Path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsPathValid(string path)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^(?:[a-zA-Z]\:)(\\.+)*\\?$", System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
            // Requires a drive letter and colon, then any number of backslash-led segments and an
            // optional trailing backslash: "C:", "C:\Reports\" and "C:\a\b" match, while
            // "Reports\a" and "\\server\share" do not.
            return regex.IsMatch(path);
        }
        /// <summary>
        /// Get the remoting helper object, create it if it has not been created before.
        /// </summary>
        /// <returns>the remoting helper object</returns>
        public static IRemotingHelper GetRemotingHelperInstance()
        {
            // Created on the first call and reused afterwards; this cache is separate from
            // RemotingHelper's, so the two hold separate proxy objects.
            if (remoteHelper == null)
            {
                RemotingActivator remotObj = new RemotingActivator();
                remoteHelper = (IRemotingHelper)(remotObj.GetObject(typeof(IRemotingHelper)));
            }

            return remoteHelper;
        }

        public static string GetErrorBubbleStart()
        {
            // All three bubble starts use the same div id 'bubble' and differ only in colours;
            // each must be followed by GetBubbleEnd.
            return "<div id='bubble' style='border:2px solid #b20000;padding:10px 40px;background:#ff0000;border-radius:5px;color:white;'>";
        }

        public static string GetWarningBubbleStart()
        {
            return "<div id='bubble' style='border:2px solid #b56300;padding:10px 40px;background:#ff8c00;border-radius:5px;color:black'>";
        }

        public static string GetInfoBubbleStart()
        {
            return "<div id='bubble' style='border:2px solid #75AAFF;padding:10px 40px;background:#99DBFF;border-radius:5px;color:black'>"; 
        }

        public static string GetBubbleEnd()
        {
            return "</div>";
        }

    }
}
