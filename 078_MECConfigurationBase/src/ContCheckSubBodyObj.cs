/*
 * One keyword condition of a keyword-filtering rule's subject or body list: the words and the
 * operand joining them, under the rule (ParentId) it belongs to.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class ContCheckSubBodyObj
    {
        public ContCheckSubBodyObj(string parentId, string word, string operand)
        {
            ParentId = parentId;
            Word = word;
            Operand = operand;
        }

        public string ParentId { get; set; }
        public string Word { get; set; }
        public string Operand { get; set; }
    }
}
