/*
 * Models one report filter condition (a column, a comparison name and a value) and renders it as
 * SQL text in two ways. GetExpression returns only the operator plus an @column parameter
 * placeholder, so the caller prepends the column and binds FilterValue. FullFilterExpression
 * inlines the value as a literal, with single quotes doubled. For the LIKE cases GetExpression
 * wraps FilterValue in % wildcards itself, so calling it twice, or reading FullFilterExpression
 * afterwards, wraps the value again. Ucr carries the report bytes and a result code chosen from
 * whether the report is still in progress.
 */
using System;

namespace MEC.Reporting.Base
{
    #region Classes

    [Serializable]
    public class UserCommunicationReportFilter
    {
        #region Private Members

        private string expression;
        private string columnName;
        private object filterValue;
        private REPORTDB reportDB = REPORTDB.FIREBIRD;

        #endregion

        #region Constructor

        public UserCommunicationReportFilter()
        {
            //Nothing to do
        }

        /// <summary>
        /// Because value is typed string here, FilterValue is always a string after this
        /// constructor, so NotEqualTo and EqualTo take their string branches.
        /// </summary>
        public UserCommunicationReportFilter(string columnName, string filterFunction, string value)
        {
            this.ColumnName = columnName;
            this.columnName = columnName;
            this.Expression = filterFunction;
            this.FilterValue = value;
        }

        #endregion

        #region Properties

        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }
        
        public string Expression
        {
            get { return expression; }
            set { expression = value; }
        }

        public string GetExpression()
        {
            string parameter = String.Empty;
            switch (expression)
            {
                case "GreaterThan":
                    parameter = String.Concat(" > @", this.ColumnName);
                    break;
                case "LessThan":
                    parameter = String.Concat(" < @", this.ColumnName);
                    break;
                case "NotEqualTo":
                    // FilterValue must be non-null here, because GetType on null throws; a string
                    // selects NOT LIKE and any other type selects !=.
                    if (this.FilterValue.GetType() == typeof(string))
                    {
                        parameter = String.Concat(" NOT LIKE @", this.ColumnName);
                    }
                    else
                    {
                        parameter = String.Concat(" != @", this.ColumnName);
                    }
                    break;
                case "EqualTo":
                    parameter = String.Concat(" = @", this.ColumnName);
                    break;
                case "GreaterThanOrEqualTo":
                    parameter = String.Concat(" >= @", this.ColumnName);
                    break;
                case "LessThanOrEqualTo":
                    parameter = String.Concat(" <= @", this.ColumnName);
                    break;
                case "Contains":
                    parameter = String.Concat(" LIKE @", this.ColumnName);
                    // The wildcards are stored back into FilterValue, so the value later bound to
                    // the parameter matches the LIKE pattern. A null value concatenates as empty,
                    // which gives "%%".
                    this.FilterValue = String.Concat("%", this.FilterValue, "%");
                    break;
                case "DoesNotContain":
                    parameter = String.Concat(" NOT LIKE @", this.ColumnName);
                    this.FilterValue = String.Concat("%", this.FilterValue, "%");
                    break;
                case "StartsWith":
                    parameter = String.Concat(" LIKE @", this.ColumnName);
                    this.FilterValue = String.Concat(this.FilterValue, "%");
                    break;
                case "EndsWith":
                    parameter = String.Concat(" LIKE @", this.ColumnName);
                    this.FilterValue = String.Concat("%", this.FilterValue);
                    break;
            }
            return parameter;
        }

        /// <summary>
        /// Builds the whole condition with the value inlined rather than parameterised. Only the
        /// equality and LIKE cases quote strings; the range comparisons concatenate the raw value.
        /// An unrecognised expression is returned unchanged as the condition text. Example:
        /// ColumnName "Name", EqualTo, value "O'Neil" gives "Name = 'O''Neil'".
        /// </summary>
        public string FullFilterExpression
        {
            get
            {
                switch (expression)
                {
                    case "GreaterThan":
                        return String.Concat(this.ColumnName, " > ", this.FilterValue);
                    case "LessThan":
                        return String.Concat(this.ColumnName, " < ", this.FilterValue);
                    case "NotEqualTo":
                        if (this.FilterValue is string)
                            return String.Concat(this.ColumnName, " NOT LIKE '", this.QuotedFilterValue, "'");
                        else
                            return String.Concat(this.ColumnName, " != ", this.FilterValue);
                    case "EqualTo":
                        if (this.FilterValue is string)
                            return String.Concat(this.ColumnName, " = '", this.QuotedFilterValue, "'");
                        else
                            return String.Concat(this.ColumnName, " = ", this.FilterValue);
                    case "GreaterThanOrEqualTo":
                        return String.Concat(this.ColumnName, " >= ", this.FilterValue);
                    case "LessThanOrEqualTo":
                        return String.Concat(this.ColumnName, " <= ", this.FilterValue);
                    case "Contains":
                        return String.Concat(this.ColumnName, " LIKE '%", this.QuotedFilterValue, "%'");
                    case "DoesNotContain":
                        return String.Concat(this.ColumnName, " NOT LIKE '%", this.QuotedFilterValue, "%'");
                    case "StartsWith":
                        return String.Concat(this.ColumnName, " LIKE '", this.QuotedFilterValue, "%'");
                    case "EndsWith":
                        return String.Concat(this.ColumnName, " LIKE '%", this.QuotedFilterValue, "'");
                    default:
                        return expression;
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so a string value stays inside its SQL quotes; non-string
        /// values, including null, pass through unchanged.
        /// </summary>
        private object QuotedFilterValue
        {
            get
            {
                string text = filterValue as string;
                return text != null ? text.Replace("'", "''") : filterValue;
            }
        }
        
        public object FilterValue
        {
            get { return filterValue; }
            set { filterValue = value; }
        }
 
        public REPORTDB ReportDB
        {
            get { return reportDB; }
            set { reportDB = value; }
        }

        #endregion
    }

    /// <summary>
    /// Holds the outcome of a report request: the rendered bytes and a status code.
    /// </summary>
    [Serializable]
    public class Ucr
    {
        #region Properties

        public byte[] ReportData { get; set; }
        public UcrResult ReturnCode { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// A request still in progress is marked Scheduled, otherwise UCR_OK; ReportData stays null
        /// until a caller assigns it.
        /// </summary>
        public Ucr(bool inProgress)
        {
            this.ReturnCode = inProgress ? UcrResult.Scheduled : UcrResult.UCR_OK;
        }

        #endregion
    }

    #endregion
}
