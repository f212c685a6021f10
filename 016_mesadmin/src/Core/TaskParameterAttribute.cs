/*
 * Tags a task property with the switch name that sets it. Optional defaults to false, so
 * parameters are required unless marked. DefaultValue, when given, is converted to the property's
 * type at binding time.
 */
using System;

namespace mesadmin.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class TaskParameterAttribute : Attribute
    {


        string _name;
        bool _optional;
        object _defaultValue;
        
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool Optional
        {
            get { return _optional; }
            set { _optional = value; }
        }

        public object DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        public TaskParameterAttribute( string name)
        {
            Name = name;
        }
    }

}
