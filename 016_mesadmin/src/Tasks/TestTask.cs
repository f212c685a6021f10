/*
 * Prints its parameters to the console to exercise parameter binding. It takes a string, an int,
 * an optional string, and an optional string declared with "hello" as its default. Execute prints
 * each property's value on its own line.
 */
using System;
using mesadmin.Core;

namespace mesadmin.Tasks
{
    [Core.Task("test")]
    public class TestTask : ITask
    {
        private string _stringVal;
        private int _intVal;
        private string _optional;
        private string _withDefault;

        [TaskParameter("str")]
        public string StringVal
        {
            get { return _stringVal; }
            set { _stringVal = value; }
        }

        [TaskParameter("int")]
        public int IntVal
        {
            get { return _intVal; }
            set { _intVal = value; }
        }

        [TaskParameter("opt", Optional = true)]
        public string Optional
        {
            get { return _optional; }
            set { _optional = value; }
        }

        [TaskParameter("default", Optional = true, DefaultValue = "hello")]
        public string WithDefault
        {
            get { return _withDefault; }
            set { _withDefault = value; }
        }

        public void Execute()
        {
            // Values that were never set print as blank (null strings) or 0 (the int).
            Console.WriteLine("StringVal: {0}", StringVal);
            Console.WriteLine("IntVal: {0}", IntVal);
            Console.WriteLine("Optional: {0}", Optional);
            Console.WriteLine("WithDefault: {0}", WithDefault);
        }
    }
}
