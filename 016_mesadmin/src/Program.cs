/*
 * Console entry point: sets up debug logging, then treats the first argument as a task name and
 * the rest as switches. Run builds the switch list from every registered task, parses the
 * arguments, creates the named task through the register, binds the switches to its properties and
 * executes it. Binding and execution failures are traced and reported on the console rather than
 * thrown out of Main.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Runtime.InteropServices;
using mesadmin.Core;


namespace mesadmin
{
    class Program
    {
        [DllImport("kernel32")]
        static extern bool AllocConsole();        

        static void Main(string[] args)
        {


           
            bool bHasDirectoryListener = false;

            // check if we have a directorylistener already; e.g. when Main is called from the Download Updates tool, we don't
            // want to duplicate the log since that's already being taken care of by the DU tool
            foreach (TraceListener listener in Trace.Listeners)
            {
                if (listener is DirectoryListenerWrap)
                {
                    bHasDirectoryListener = true;
                }
                else if (listener is LANDETRO.Common.DirectoryListener)
                {
                    bHasDirectoryListener = true;
                }

                if (bHasDirectoryListener)
                    break;
            }


            DirectoryListenerWrap dl = null;


            // A listener is added only when none was found. It writes under DebugLogs\ next to the
            // executable with the name mesadmin, and AutoFlush makes each trace call flush at
            // once, so the log is complete even if the process ends abruptly.
            if (!bHasDirectoryListener)
            {
                dl = new DirectoryListenerWrap(@"DebugLogs\", "mesadmin");

                Trace.AutoFlush = true;
                Trace.Listeners.Add(dl);
            }


            

            Trace.TraceInformation("============================  Startup");



            Trace.TraceInformation("Process Command Line: {0}", Environment.CommandLine);

            
            Run(args);



            Trace.TraceInformation("============================  End");

           

        }


        static void Run(string[] args)
        {
            // With no arguments the tool prints nothing and does nothing; only the start and end
            // markers reach the log.
            if (args.Length == 0)
            {
                return;
            }



            // The usage switch is recognised only as the first argument.
            if (args[0] == "-?")
            {
                Trace.TraceInformation("Displaying usage (switch) ...");

                DisplayUsage();
                return;
            }



            // The parser gets the union of all tasks' switch names, so which switches count as
            // valid does not depend on the chosen task; binding later reads only the chosen task's
            // own switches.
            var supportedSwitches = GetSupportedSwitches();

            ArgumentParser parser = new ArgumentParser(supportedSwitches);

            

            try
            {
                Trace.TraceInformation("Parsing arguments ...");
                // throws an InvalidSwitchException if the argument list
                // contains invalid switches for the specified task
                parser.Parse(args, 1);
            }
            catch (InvalidSwitchException isException)
            {
                // A parse error is logged, the usage text is shown and the task is not run.
                Trace.TraceError("Failed to parse arguments: {0}", isException.Message);
                DisplayUsage();
                return;
            }


            string firstSwitch = args[0];


            // The lookup is case-sensitive, and an unknown name is only logged, with no usage text
            // on the console.
            if (!TaskRegister.ContainsTask(firstSwitch))
            {
                Trace.TraceError("Task {0} not found", firstSwitch);
             
                return;
            }

            Trace.TraceInformation("Intializing task [{0}]", firstSwitch);

            // Get the task properties for the task name
            TaskInfo taskInfo = TaskRegister.TaskMap[firstSwitch];

            // Create an instance of the task
            ITask task = taskInfo.Create();

            // Apply the arguments to the task properties
            try
            {
                task.ApplyArgs(parser);
            }
            catch (TaskParameterException parameterException)
            {

                Trace.TraceError("Could not apply parameters [{0}][{1}]...", parameterException.ParameterName, parameterException.Message);
                // The exception's full message, such as "Missing parameter: path", is what
                // DisplayUsage prints in its error line.
                DisplayUsage(parameterException.Message);
                return;
            }
            catch (Exception exception)
            {
                // Any other binding failure, such as a value Convert.ChangeType cannot convert or
                // the site check thrown by a property setter, is logged in full and the plain
                // usage text is shown.
                Trace.TraceError("Exception [{0}]", exception.ToString());
                DisplayUsage();
                return;
            }


            try
            {
                Trace.TraceInformation("Invoking task ...");

                Trace.TraceInformation("Task info [{0}][{1}]", firstSwitch, task.GetType().Name);
                
                // Execute the task
                task.Execute();


                Trace.TraceInformation("Invoking task ... complete");
            }
            catch (Exception exception)
            {
                

                // Execution failures are logged at information level with the message, and only
                // the stack trace goes to the console.
                Trace.TraceInformation("Invoking task ... failed [{0}]" , exception.Message);
                Console.WriteLine(exception.StackTrace);
            }


        }


        /// <summary>
        /// Collects each distinct switch name across all tasks in map order; apppool, which both
        /// virtual directory tasks declare, appears once.
        /// </summary>
        static string[] GetSupportedSwitches()
        {
            List<string> switches = new List<string>();

            foreach (TaskInfo taskInfo in TaskRegister.TaskMap.Values)
            {
                if (taskInfo.Parameters.Count > 0)
                {
                    foreach (string parameterName in taskInfo.Parameters.Keys)
                    {
                        if (!switches.Contains(parameterName))
                        {
                            switches.Add(parameterName);
                        }
                    }
                }
            }

            return switches.ToArray();
        }


        static void DisplayUsage()
        {
            DisplayUsage(string.Empty);
        }

        /// <summary>
        /// Lists every registered task in map order with its description and switches; a non-empty
        /// argument adds an error line first.
        /// </summary>
        static void DisplayUsage( string sMissingParameter )
        {
            Console.WriteLine("MailEssentials Console Administration");
            Console.WriteLine("Version 1.xxxxx");
            Console.WriteLine();

            if (!string.IsNullOrEmpty(sMissingParameter))
            {
                Console.WriteLine("Error: Missing parameter [{0}]", sMissingParameter);
                Console.WriteLine();
            }



            Console.WriteLine("Usage:");
            Console.WriteLine("\t{0} <task> <taskparams>", "mesadmin");
            Console.WriteLine();
            Console.WriteLine("Supported Tasks ({0}):", TaskRegister.TaskMap.Count);
            Console.WriteLine();

            foreach (KeyValuePair<string, TaskInfo> de in TaskRegister.TaskMap)
            {
                Console.WriteLine("  Task: {0}", de.Key);
                if (!string.IsNullOrEmpty(de.Value.Description))
                {
                    Console.WriteLine("  Description: {0}", de.Value.Description);
                }
                else
                {
                    Console.WriteLine("  Description: n/a");
                }
                

                Console.WriteLine("  Parameters:");

                if (de.Value.Parameters.Count == 0)
                {
                    Console.WriteLine("    n/a");
                }
                else
                {
                    foreach (var param in de.Value.Parameters)
                    {
                        // Switch names are left-aligned and padded to 18 characters, so path is
                        // followed by 14 spaces before its description; (opt) marks optional
                        // switches.
                        Console.Write("    {0,-18} ", param.Key);

                        if( !string.IsNullOrEmpty(param.Value.Description))
                        {
                            Console.Write( "- {0}", param.Value.Description);
                        }

                        if( param.Value.Optional )
                        {
                            Console.Write("(opt)");
                        }

                        Console.WriteLine();
                        
                    }
                }
                Console.WriteLine();
            }
        }

		


    }

}
