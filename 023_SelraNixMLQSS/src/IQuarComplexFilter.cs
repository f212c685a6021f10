/*
 * Declares a filter built from child conditions joined by one AND or OR operator; since conditions
 * are filter bases themselves, complex filters can nest.
 */
using System.Collections; /// IEnumerator

namespace SelraNix.ML.QSS {
    public enum EXPRESSIONOPERATORS {
        AND = 0,
        OR = 1,
        EXPRESSION_AND = AND // the name the store server (121) uses
    }

    public interface IQuarComplexFilter : IQuarFilterBase {
        EXPRESSIONOPERATORS ExpressionOperator { get; set; }

        void addCondition(IQuarFilterBase condition);

        IEnumerator getConditions();

        void clearConditions();
    }
}
