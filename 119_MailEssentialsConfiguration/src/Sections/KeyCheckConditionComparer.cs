/*
 * Lets sorting and sorted collections order KeyCheckCondition values by delegating to
 * KeyCheckCondition.CompareTo.
 */
using System.Collections.Generic;

namespace MailEssentials.Configuration.Sections
{
    public class KeyCheckConditionComparer : IComparer<KeyCheckCondition>
    {
        public int Compare(KeyCheckCondition x, KeyCheckCondition y)
        {
            return x.CompareTo(y);
        }
    }
}
