using System.Collections;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Directory harvesting settings (LDAP lookup or native) as the directory harvesting tab edits them.
    /// </summary>
    public class QuarantineInfo
    {
        public ArrayList basedns = new ArrayList();  // base DNs offered in the list
        public string ldapbasedn = "";
        public string ldapserver = "";
        public int ldapport = 389;
        public bool ldapanonymous = false;
        public bool ldapusessl = false;
        public string ldapusername = "";
        public string ldappassword = "";
        public bool ldapenabled = false;             // true: LDAP lookups, false: native (Active Directory)
        public bool dirharvestenabled = false;
        public int dirharvestthreshold = 0;
        public bool log = false;
        public string logfile = "";
    }
}
