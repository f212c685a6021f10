/*
 * Detector that treats a Windows service as present when a ServiceController for ServiceName can
 * read its status. Whether that status is running or stopped does not matter.
 */
using System.ServiceProcess;
using System.Xml.Serialization;
using MailEssentials.Installer.Common;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    public class ServiceDetector : ProductDependencyDetector
    {
        [XmlAttribute("Name")]
        public string ServiceName { get; set; }

        public override bool Evaluate(IContainer container)
        {
            try
            {
                using (var sc = new ServiceController(ServiceName))
                {
                    // Reading Status queries the service control manager and throws when no such
                    // service is installed.
                    var status = sc.Status;
                }
            }
            catch
            {
                // Any exception, from construction or from the query, means not present.
                return false;
            }
            return true;
        }
    }
}
