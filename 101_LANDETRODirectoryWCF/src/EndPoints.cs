/*
 * Pairs a service address with the binding family that WCFClient<T> picks from its URI prefix.
 */
using System.ServiceModel;

namespace LANDETRO.Directory.WCF
{    
    internal enum WCFProtocol
    {
        TCP,
        Pipe,
        HTTP
    }

    internal class EndPointConfig
    {
        public EndpointAddress EndPoint { get; set; }
        public WCFProtocol Protocol { get; set; }
    }
}
