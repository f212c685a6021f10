/*
 * Copies parsed command-line switches onto a task's tagged properties, using the parameter
 * metadata the task register built for the task's type. Each declared parameter is handled once,
 * and its switch name is the lookup key in the parser.
 */
using System;


namespace mesadmin.Core
{
    public static class TaskExtensions
    {

        public static void ApplyArgs(this ITask task, ArgumentParser argumentParser)
        {
            // The task must be an instance of a registered type; for any other type this is null
            // and the loop below cannot run.
            TaskInfo taskInfo = TaskRegister.GetTaskInfoFor(task);

            foreach (var parameter in taskInfo.Parameters)
            {
                bool isSet = argumentParser.IsSwitchSet(parameter.Key);

                if (!isSet)
                {
                    // Boolean parameters act as flags and are never required: absent means false,
                    // present means true, and any value after the switch is ignored.
                    if (parameter.Value.IsBooleanParameter)
                    {
                        parameter.Value.Property.SetValue(task, false, null);
                    }
                    else
                    {
                        if (!parameter.Value.Optional)
                        {
                            throw TaskParameterException.MissingParameterException(parameter.Key);
                        }

                        // An optional parameter with no default keeps whatever its property
                        // already holds; a default of 5 declared on an int property goes through
                        // Convert.ChangeType to become the int 5.
                        if (parameter.Value.DefaultValue != null)
                        {
                            Type propertyType = parameter.Value.Property.PropertyType;
                            var convertedValue = Convert.ChangeType(parameter.Value.DefaultValue, propertyType);
                            parameter.Value.Property.SetValue(task, convertedValue, null);
                        }
                    }
                }
                else if( parameter.Value.IsBooleanParameter )
                {
                    parameter.Value.Property.SetValue(task, true, null);
                }
                else
                {
                    string value = argumentParser[parameter.Key];

                    if (string.IsNullOrEmpty(value))
                    {
                        throw TaskParameterException.MissingParameterValueException(parameter.Key);
                    }

                    Type propertyType = parameter.Value.Property.PropertyType;

                    // Conversion errors, such as "abc" for an int property, and exceptions thrown
                    // by the property setter itself reach the caller unchanged.
                    object convertedValue = Convert.ChangeType(value, Nullable.GetUnderlyingType(propertyType) ?? propertyType);
                    parameter.Value.Property.SetValue(task, convertedValue, null);
                }
            }
        }

        
    }
}
