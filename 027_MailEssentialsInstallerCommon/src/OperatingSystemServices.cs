/*
 * Puts two OS checks behind an interface so Exchange detection can take an injected
 * implementation: service presence through ServiceController and OS bitness through a utility
 * helper.
 */
using System.ServiceProcess;
using MailEssentials.Utilities;

namespace MailEssentials.Installer.Common
{
    public interface IOperatingSystemServices
    {
        bool IsServiceInstalled(string servicename);
        bool Is64BitEnvironment();
    }

    public class OperatingSystemServices : IOperatingSystemServices
    {
        public bool IsServiceInstalled(string servicename)
        {
            try
            {
                using (var sc = new ServiceController(servicename))
                {
                    // Reading Status forces the service lookup. A missing service raises
                    // InvalidOperationException and an invalid name raises ArgumentException, and
                    // both are reported as not installed.
                    var status = sc.Status;
                    return true;
                }
            }
            catch (System.ArgumentException)
            {
                return false;
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
        }

        public bool Is64BitEnvironment()
        {
            return Utilities.Environment.Is64BitOperatingSystem();
        }
    }
}
