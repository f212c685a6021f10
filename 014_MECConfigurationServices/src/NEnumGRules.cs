/*
 * Enumerates a rule list through a cursor that starts at -1, before the first rule. Next and Skip
 * move the cursor forward by celt, and Reset returns it to -1. Clone builds a new instance with
 * its own list copy and the same cursor.
 */
using System;
using System.Collections.Generic;
using MEC.ConfigurationServices;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public class NEnumGRules
    {
        private Int32 ruleIndex = -1;

        private List<NGFIRule> rules = new List<NGFIRule>();

        public List<NGFIRule> Rules
        {
            get { return rules; }
            set { rules = value; }
        }

        #region Methods

        public void Clone(ref NEnumGRules ppenum)
        {
           ppenum = new NEnumGRules();
           ppenum.Rules = new List<NGFIRule>(Rules);
           ppenum.ruleIndex = ruleIndex;
        }

        public void Next(Int32 celt, ref NGFIRule rgelt, ref Int32 pceltFetched)
        {
            ruleIndex += celt;
            // Next yields at most one rule. From -1, Next(1) fetches rules[0]. Past the end it
            // sets pceltFetched to 0 and leaves rgelt unchanged.
            if (Rules.Count >= ruleIndex + 1)
            {
                rgelt = rules[ruleIndex];
                pceltFetched = 1;
            }
            else
                pceltFetched = 0;
        }

        public void Reset()
        {
            ruleIndex = -1;
        }

        public void Skip(Int32 celt)
        {
            ruleIndex += celt;
        }
        #endregion


    }
}
