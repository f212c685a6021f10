/*
 * WCF contract with one operation reporting the service version as double.
 */
using System.ServiceModel;

namespace MEC.Configuration.Base
{
    [ServiceContract]
    public interface IClientAccessVersionService
    {
        [OperationContract]
        double GetServiceVersion();
    }
}
