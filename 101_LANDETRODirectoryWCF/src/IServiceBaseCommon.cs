/*
 * Declares a one-way Alive operation that WCFClient<T> calls on new channels to open the
 * connection.
 */
using System.ServiceModel;
namespace LANDETRO.Directory.WCF
{
    /// <summary>
    /// This Interface should be implemented by all services. This provides ability to verify if instance still exists
    /// </summary>
    [ServiceContract]
    public interface IServiceBaseCommon
    {
        [OperationContract(IsOneWay = true)]
        void Alive();
    }
}
