/*
 * Exception thrown while binding command-line values to task properties. The constructor is
 * private, so instances come only from the two factory methods, which build the message and record
 * the offending parameter name for the caller's error output.
 */
using System;

namespace mesadmin.Core
{
    public class TaskParameterException : Exception
    {


        string _parameterName;

        public static TaskParameterException MissingParameterException(string parameterName)
        {
            return new TaskParameterException(string.Format("Missing parameter: {0}", parameterName)) { ParameterName = parameterName };
        }


        public static TaskParameterException MissingParameterValueException(string parameterName)
        {
            return new TaskParameterException(string.Format("Parameter [{0}] requires a value which is missing", parameterName)) { ParameterName = parameterName };
        }


        public string ParameterName
        {
            get { return _parameterName; }
            set { _parameterName = value; }
        }

        TaskParameterException(string msg) : base(msg)
        {

        }

    }

}
