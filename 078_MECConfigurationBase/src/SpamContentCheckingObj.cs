/*
 * Holds keyword content checking settings: body and subject condition lists, each with its own
 * block flag, whole-word and sender display name options, and the actions to apply. Each condition
 * is a selectable string whose quoted form puts double quotes around the operands of AND, OR, AND
 * NOT and OR NOT.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable()]
    public class SpamContentCheckingObj
    {
        private List<SpamContentCheckingConditionObj> bodyItems = new List<SpamContentCheckingConditionObj>();
        private List<SpamContentCheckingConditionObj> subjectItems = new List<SpamContentCheckingConditionObj>();
        private GenericActionsObj actions = new GenericActionsObj();

        public bool IsBlockBody { get; set; }
        public List<SpamContentCheckingConditionObj> BodyItems { get { return bodyItems; } set { bodyItems = value; } }

        public bool IsMatchWholeWords { get; set; }
        public bool IsBlockSubject { get; set; }
        public List<SpamContentCheckingConditionObj> SubjectItems { get { return subjectItems; } set { subjectItems = value; } }
        public bool IsScanSendersDisplayNames { get; set; }
        public GenericActionsObj Actions { get { return actions; } set { actions = value; } }
    }

    [Serializable()]
    public class SpamContentCheckingConditionObj
    {
        public SpamContentCheckingConditionObj(bool isSelected, string condition)
        {
            IsSelected = isSelected;
            Condition = condition;
        }

        public bool IsSelected { get; set; }
        public string Condition { get; set; }

        public string ConditionWithQuotes
        {
            get
            { // AND, AND NOT, OR, OR NOT
                // Example: spam OR cheap AND NOT free becomes "spam" OR "cheap" AND "NOT free"
                // after the first two replaces, and the last replace moves NOT outside, giving
                // "spam" OR "cheap" AND NOT "free". Operators match only in upper case with single
                // spaces.
                string quoted = "\"" + Condition + "\"";
                quoted = quoted.Replace(" OR ", "\" OR \"")
                    .Replace(" AND ", "\" AND \"")
                    .Replace(" OR \"NOT ", " OR NOT \"")
                    .Replace(" AND \"NOT ", " AND NOT \"");
                return quoted;
            }
        }
    }
}
