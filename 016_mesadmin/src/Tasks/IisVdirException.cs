/*
 * Builds the errors that the virtual directory tasks throw, and each message names the directory
 * and the site taken from the task. The constructor is private, so every instance comes from these
 * factories, and those typed as Exception still always return an IisVdirException.
 */
using System;
using IISVirtualDirectory;

namespace mesadmin.Tasks
{
    public class IisVdirException : Exception
    {
        private IisVdirException(string message) : base(message)
        {
            
        }
        
        public static IisVdirException VirtualDirectoryAlreadyExists(IisVirtualDirectoryTask iisTask)
        {
            return new IisVdirException(string.Format("Virtual directory <{0}> already exists in site <{1}>",
                                                      iisTask.VirtualDirectory, iisTask.SiteName));
        }

        public static IisVdirException FailedToCreateVirtualDirectory(IisVirtualDirectoryTask iisTask, string exceptionMessage)
        {
            // exceptionMessage is the error text the create call reported, and it is appended
            // after the colon.
            return new IisVdirException(string.Format("Failed to create virtual directory <{0}> on site <{1}>: {2}",
                                                      iisTask.VirtualDirectory, iisTask.SiteName, exceptionMessage));
        }

        public static Exception VirtualDirectoryDoesNotExists(IisVirtualDirectoryTask iisVirtualDirectoryTask)
        {
            return new IisVdirException(string.Format("Virtual directory <{0}> does not exists in site <{1}>",
                                                      iisVirtualDirectoryTask.VirtualDirectory, iisVirtualDirectoryTask.SiteName));
        }


        public static Exception FailedToRemoveVirtualDirectory(IisVirtualDirectoryTask iisVirtualDirectoryTask, string exceptionMessage)
        {
            return new IisVdirException(string.Format("Failed to remove virtual directory <{0}> on site <{1}>: {2}",
                                                      iisVirtualDirectoryTask.VirtualDirectory, iisVirtualDirectoryTask.SiteName, exceptionMessage));
        }


        public static Exception FailedToRemoveAppPool(IisVirtualDirectoryTask iisVirtualDirectoryTask, Exception exception)
        {
            // Only the inner exception's message is kept; neither the task nor the original
            // exception object ends up in the result.
            return new IisVdirException(string.Format("Failed to delete application pool: {0}", exception.Message));
        }
    }
}
