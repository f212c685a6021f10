/*
 * Deletes local private message queues whose names contain any of four report-queue markers. A
 * queue that fails to delete is logged with its name, message and full exception, and is then
 * skipped. The action always ends with Success unless enumerating the queues throws.
 */
using Microsoft.Deployment.WindowsInstaller;
using System.Messaging;

namespace LANDETRO.Installer.Actions
{
    public class RemoveME2013SR6ReportQueue
    {
        [CustomAction("RemoveME2013SR6ReportQueues")]
        public static ActionResult RemoveME2013SR6ReportQueues(Session session)
        {
            session.Log(">> RemoveME2013SR6ReportQueues");

            session.Log("RemoveME2013SR6ReportQueues - Getting Private Queues...");
            var messageQueues = MessageQueue.GetPrivateQueuesByMachine(".");

            foreach (var mqueue in messageQueues)
            {
                // The match is case-insensitive through ToLower, and Contains also matches longer
                // names, e.g. "gfireportq@12" contains "gfireportq@1".
                if ((mqueue.QueueName.ToLower().Contains("gfireportq@recovery") ||
                     mqueue.QueueName.ToLower().Contains("gfireportq@0") ||
                     mqueue.QueueName.ToLower().Contains("gfireportq@1") ||
                     mqueue.QueueName.ToLower().Contains("gfireportq@2")))
                {
                    try
                    {
                        session.Log("RemoveME2013SR6ReportQueues - Deleting Queue [.\\" + mqueue.QueueName + "]");
                        // QueueName of a private queue carries its "private$\" prefix, so
                        // prefixing ".\" gives a local path such as ".\private$\name".
                        MessageQueue.Delete(".\\" + mqueue.QueueName);
                    }
                    catch (MessageQueueException mEx)
                    {
                        session.Log("RemoveME2013SR6ReportQueues - Failed Deleting Queue - Queue Name: [.\\" + mqueue.QueueName + "]");
                        session.Log("RemoveME2013SR6ReportQueues - Failed Deleting Queue - Error Message: [" + mEx.Message + "]");
                        session.Log("RemoveME2013SR6ReportQueues - Failed Deleting Queue - Error: [" + mEx + "]");
                    }
                }
            }

            session.Log("<< RemoveME2013SR6ReportQueues");
            return ActionResult.Success;
        }
    }
}
