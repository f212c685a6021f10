/*
 * Marks a class as a runnable task and gives the name that the first command-line argument must
 * match exactly for the registry to pick it.
 */
using System;

namespace mesadmin.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TaskAttribute : Attribute
    {

        private string _name;

        
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public TaskAttribute(string name)
        {
            this._name = name;
        }

    }

}
