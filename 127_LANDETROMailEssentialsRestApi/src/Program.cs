/*
 * Serves as the process entry point and chooses one of three modes. A first argument of -register
 * or -unregister installs or removes the Windows service and then exits. A process running in an
 * interactive session hosts the API in the console until Ctrl+C is pressed. Any other process
 * hands RestApiService to the service control manager.
 */
using Microsoft.Owin.Hosting;
using System;
using System.Configuration.Install;
using System.ServiceProcess;

namespace LANDETRO.MailEssentials.RestApi
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Command line arguments for service management
            if (args.Length > 0)
            {
                // Only the first argument is read, and the match ignores case. An unrecognized
                // argument falls through and starts the API as if no argument had been given.
                switch (args[0].ToLower())
                {
                    case "-register":
                        try
                        {
                            RestApiService.InstallService();
                            Console.WriteLine("Service installed successfully.");
                        }
                        catch (Exception ex)
                        {
                            // Failures are printed rather than rethrown. Main returns void, so the
                            // process exit code does not show whether installation failed.
                            Console.WriteLine(ex.Message);
                        }
                        // Returning here keeps the management commands from also starting the web
                        // server.
                        return;

                    case "-unregister":
                        try
                        {
                            RestApiService.UninstallService();
                            Console.WriteLine("Service uninstalled successfully.");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                        return;
                }
            }

            // Check if running in a console
            if (Environment.UserInteractive)
            {
                // Running in interactive mode (PowerShell or console)
                var service = new RestApiService();
                // Calls the public wrapper, which runs OnStart with null arguments, because
                // OnStart itself is protected.
                service.Start();

                // Wait for Ctrl+C to stop the service
                using (var exitEvent = new System.Threading.ManualResetEvent(false))
                {
                    Console.CancelKeyPress += (sender, eventArgs) =>
                    {
                        // Cancelling the default Ctrl+C handling keeps the process alive, so the
                        // code after WaitOne gets to run.
                        eventArgs.Cancel = true;
                        exitEvent.Set();
                    };

                    // Blocks the main thread until the Ctrl+C handler signals the event.
                    exitEvent.WaitOne();
                }

                // ServiceBase.Stop runs OnStop, which disposes the OWIN host and releases the
                // listening address.
                service.Stop();
            }
            else
            {
                // Running as a Windows service
                ServiceBase.Run(new RestApiService());
            }
        }
    }
}
