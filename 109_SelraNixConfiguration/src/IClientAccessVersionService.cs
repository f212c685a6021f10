using System.ServiceModel;

namespace SelraNix.Configuration
{
    [ServiceContract]
    public interface IClientAccessVersionService
    {
        [OperationContract]
        double GetServiceVersion();
    }
}
