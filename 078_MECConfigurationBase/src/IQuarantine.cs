/*
 * WCF contract of the central quarantine host: a client node stores a quarantined message on
 * the host and asks it who gets the quarantine notifications.
 */
using System.ServiceModel;

namespace MEC.Configuration.Base
{
    [ServiceContract]
    public interface IQuarantine
    {
        [OperationContract]
        void Add(QuarantineItem item);

        [OperationContract]
        string GetNotificationRecipient();
    }
}
