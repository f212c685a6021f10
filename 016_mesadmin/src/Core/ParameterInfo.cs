/*
 * Describes one task parameter: the property to set, its help text, whether it may be left out,
 * and a default value. Only an exact bool property counts as a flag, so a bool? property is
 * treated as a value parameter, not a flag.
 */
using System.Reflection;

namespace mesadmin.Core
{
    public class ParameterInfo
    {

        PropertyInfo _property;
        string _description;

        public PropertyInfo Property
        {
            get { return _property; }
            set { _property = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }



        public ParameterInfo(PropertyInfo property)
        {
            Property = property;
            Description = string.Empty;
        }

        bool _optional;
        public bool Optional
        {
            get { return _optional; }
            set { _optional = value; }
        }

        object _defaultValue;
        public object DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }


        public bool IsBooleanParameter
        {
            get
            {
                return Property.PropertyType == typeof(bool);
            }
        }
    }

}
