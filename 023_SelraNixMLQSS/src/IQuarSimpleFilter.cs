/*
 * Declares a one-condition filter that compares a named property against a value using a
 * comparison operator, where several operator names alias the same numeric values.
 */
namespace SelraNix.ML.QSS {
    public enum FILTEROPERATORS {
        EQUAL = 0,
        SMALLER = 1,
        SMALLEREQUAL = 2,
        GREATER = 3,
        GREATEREQUAL = 4,
        CONTAINS = 5,
        UNIQUE = 6,
        FILTER_LESSEQUAL = SMALLEREQUAL, // the name the store server (121) uses
        /// <summary>
        /// Because aliases share values, converting such an operator back to its name may give
        /// either name.
        /// </summary>
        GREATERTHAN = GREATER, GREATERTHANOREQUAL = GREATEREQUAL, LESSTHAN = SMALLER, LESSTHANOREQUAL = SMALLEREQUAL // the names of the OleDb data-access layer (008)
    }

    public interface IQuarSimpleFilter : IQuarFilterBase {

        string FilterProp {
            get; 
            set;
        }

        FILTEROPERATORS FilterOperator {
            get; 
            set;
        }

        string FilterPropValue {
            get;
            set;
        }
    }
}
