/*
 * Builds, once per process, the map from task name to task metadata that the command-line driver
 * uses to find, create and bind tasks. The static constructor runs the discovery before the first
 * member is used, so the map is complete from then on and nothing here changes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace mesadmin.Core
{
    public static class TaskRegister
    {
        static readonly Dictionary<string, TaskInfo> InternalTaskMap =
            new Dictionary<string, TaskInfo>();

        static TaskRegister()
        {
            DiscoverTasks();
        }

        static void DiscoverTasks()
        {

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Only types that implement ITask and carry a TaskAttribute are registered. An
            // abstract base that implements ITask without the attribute is skipped, which also
            // keeps Create from ever being called on it.
            foreach (var type in assembly.GetTypes())
            {
                var interfaces = type.GetInterfaces();
                bool isTask = false;

                foreach (var iface in interfaces)
                {
                    if (iface == typeof(ITask))
                    {
                        isTask = true;
                        break;
                    }
                }

                if (!isTask)
                {
                    continue;
                }

                // Found task, get the custom attributes
                var attributes = type.GetCustomAttributes(typeof(TaskAttribute), true);

                if (attributes.Length > 0)
                {
                    TaskAttribute taskAttribute = (TaskAttribute)attributes[0];
                    TaskInfo taskInfo = new TaskInfo(type);                    
                    // Keys use the default case-sensitive comparer, so addIISvdir and addiisvdir
                    // are different names. A duplicate name throws here, inside the static
                    // constructor, and that leaves the register unusable.
                    InternalTaskMap.Add(taskAttribute.Name, taskInfo);

                    var descriptionAttributes = type.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true);

                    if( descriptionAttributes.Length > 0 )
                    {
                        System.ComponentModel.DescriptionAttribute descriptionAttribute = (System.ComponentModel.DescriptionAttribute)descriptionAttributes[0];

                        taskInfo.Description = descriptionAttribute.Description;
                    }
                }
            }
        }

        public static Dictionary<string, TaskInfo> TaskMap
        {
            get
            {
                return InternalTaskMap;
            }

        }

        public static bool ContainsTask(string taskName)
        {
            return TaskMap.ContainsKey(taskName);
        }

        internal static TaskInfo GetTaskInfoFor(ITask task)
        {
            Type type = task.GetType();
            
            // Linear search by exact runtime type; a subclass of a registered type does not match
            // its parent's entry.
            foreach (var taskInfo in TaskMap.Values)
            {
                if (taskInfo.TaskType == type)
                {
                    return taskInfo;
                }
            }

            return null;
        }
    }

}
