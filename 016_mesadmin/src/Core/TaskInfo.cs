/*
 * Holds reflection metadata for one task type: its description, a map from switch name to
 * parameter details filled once in the constructor, and a factory for new instances. The task
 * register builds one of these for each registered type, and argument binding and the usage screen
 * read its map.
 */
using System;
using System.Collections.Generic;

namespace mesadmin.Core
{
    public class TaskInfo
    {

        Type _taskType;
        string _description = string.Empty;

        public Type TaskType
        {
            get { return _taskType; }
            set { _taskType = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        readonly Dictionary<string, ParameterInfo> _parameters = new
            Dictionary<string, ParameterInfo>();

        public TaskInfo(Type type)
        {
            TaskType = type;
            Description = string.Empty;
            
            DiscoverParameters();
        }

        public Dictionary<string, ParameterInfo> Parameters
        {
            get { return _parameters; }
        }
            

        /// <summary>
        /// Scans public properties, including those inherited from base classes, and takes the
        /// first TaskParameterAttribute found on each; two properties with the same switch name
        /// make Dictionary.Add throw.
        /// </summary>
        void DiscoverParameters()
        {
            foreach (var prop in TaskType.GetProperties())
            {
                var attributes = prop.GetCustomAttributes(typeof(TaskParameterAttribute), true);
                if (attributes.Length > 0)
                {
                    TaskParameterAttribute attribute = (TaskParameterAttribute)attributes[0];

                    var paramInfo = new ParameterInfo(prop);
                    paramInfo.Optional = attribute.Optional;
                    paramInfo.DefaultValue = attribute.DefaultValue;
                    _parameters.Add(attribute.Name, paramInfo);

                    var descrAttributes = prop.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true );

                    if( descrAttributes.Length > 0 )
                    {
                        System.ComponentModel.DescriptionAttribute descrAttribute = (System.ComponentModel.DescriptionAttribute)descrAttributes[0];

                        paramInfo.Description = descrAttribute.Description;
                    }
                }
            }
        }

        public ITask Create()
        {
            // Needs a public parameterless constructor; each call returns a fresh instance.
            return (ITask)Activator.CreateInstance(TaskType);
        }

    }

}
