/*
 * In-memory rule: an ID plus a dictionary of settings. Settings are read and written only in that
 * dictionary, while user operations and list values go through NGFIRuleDB using the rule ID.
 */
using System;
using System.Collections.Generic;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public class NGFIRule
        {
        public string RuleID { get; set; }

        /// <summary>
        /// Default dictionary, so keys here are case-sensitive, unlike the field names in
        /// NGFIListIndex.
        /// </summary>
        private Dictionary<string, object> cachedSettings = new Dictionary<string, object>();

        public NGFIRule(string ruleID)
            {
            RuleID = ruleID;
            // Seeds "RECORDID" with the rule ID, so a new rule reports its ID through
            // GetValue("RECORDID").
            if (cachedSettings.ContainsKey("RECORDID"))
                cachedSettings["RECORDID"] = ruleID;
            else
                cachedSettings.Add("RECORDID", ruleID);
            }

        public Dictionary<string, object> CachedSettings
            {
            get { return cachedSettings; }
            set { cachedSettings = value; }
            }

        public void AddUser(String bstrUserid)
            {
            NGFIRuleDB.AddUsers(RuleID, bstrUserid);
            }

        public void DeleteUser(String bstrUserid)
            {
            NGFIRuleDB.DeleteUser(RuleID, bstrUserid);
            }

        public NEnumGUsers EnumUsers()
            {
            return NGFIRuleDB.GetUsersFromRuleId(RuleID);
            }

        public object GetValue(String bstrValueID)
            {
            // A missing key and a stored null both come back as null.
            if (CachedSettings.ContainsKey(bstrValueID))
                return CachedSettings[bstrValueID];
            return null;
            }

        public object GetValueEx(String bstrValueID)
            {
            return NGFIRuleDB.GetValueEx(bstrValueID, RuleID);
            }

        public void SetValue(String bstrValueID, object value)
            {
            // Adds or overwrites, so setting a key twice keeps only the last value.
            if (CachedSettings.ContainsKey(bstrValueID))
                CachedSettings[bstrValueID] = value;
            else
                CachedSettings.Add(bstrValueID, value);
            }



        }
}
