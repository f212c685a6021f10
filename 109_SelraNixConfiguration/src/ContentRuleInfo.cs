/*
 * Holds the settings of one content rule as public fields with no behaviour of its own. The flag
 * fields start false and the string fields start null until something assigns them. The four lists
 * start empty rather than null, so callers can add to them straight away.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MailEssentials.StringsProvider;
using Telerik.Web.UI;
using MailEssentials.Configuration;
using MEC;

namespace SelraNix.Configuration
{
    public class ContentRuleInfo
    {
        public ContentRuleInfo()
        {
        }

        public string displayname;
        public bool checkinbound;
        public bool checkoutbound;
        public bool isCheckInternal;
        public Boolean isAustoSantize;
        public Boolean blockpgp;
        public Boolean blockattachment;
        public Boolean quarantine;
        public Boolean delete;
        public Boolean deleteemail;
        public Boolean notifyuser;
        public Boolean notifymanager;
        public Boolean logoccurrence;
        /// <summary>
        /// logfile and foldername stay null unless they are assigned.
        /// </summary>
        public string logfile;
        public Boolean movetofolder;
        public string foldername;
        public Boolean exclude;
        public bool checkbody;
        public bool checksubject;
        public bool bodywholewords;
        public bool subjectwholewords;
        public bool attchkthislist;
        public bool attchkallexceptthislist;
        public bool attchk;
        public bool isDiplayNameChecked;

        /// <summary>
        /// The lists are untyped ArrayLists, so this class does not fix what they hold. Each
        /// instance gets its own lists.
        /// </summary>
        public ArrayList userlist = new ArrayList();
        public ArrayList extensions = new ArrayList();
        public ArrayList subjectkeywords = new ArrayList();
        public ArrayList bodyconditions = new ArrayList();


    }
}
