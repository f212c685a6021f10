using System;

namespace MailEssentials.Configuration.Sections
{
    public class KeyCheckConditionBuilder
    {
        private readonly Action<KeyCheckCondition> _saveAction;
        private readonly KeyCheckCondition _condition;

        /// <summary>
        /// Creates a new builder with the required first keyword
        /// </summary>
        public KeyCheckConditionBuilder(string firstKeyword, Action<KeyCheckCondition> saveAction)
        {
            _saveAction = saveAction;
            _condition = new KeyCheckCondition();
            _condition.AddKeyword(firstKeyword);
        }

        /// <summary>
        /// Adds a new keyword to the condition, use AND <paramref name="keyword"/> pattern
        /// </summary>  
        public KeyCheckConditionBuilder And(string keyword)
        {
            _condition.AddKeyword(ExpressionOperator.And, keyword);
            return this;
        }

        /// <summary>
        /// Adds a new keyword to the condition, use OR <paramref name="keyword"/> pattern
        /// </summary>  
        public KeyCheckConditionBuilder Or(string keyword)
        {
            _condition.AddKeyword(ExpressionOperator.Or, keyword);
            return this;
        }

        public void Save()
        {
            _saveAction(_condition);
        }
    }
}
