// The multi-node (centralisation) service contract that every node publishes for enrolment: the operations its two
// service classes implement. The configuration back end asks the master for GetCentralizationHost under this name.
namespace MailEssentialsClientService
{
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;
    using MEC.Configuration.Base;

    [ServiceContract(Name = "IMultiNodeConfigurationService")]
    public interface IMultiNodeConfigurationService
    {
        [OperationContract]
        Stream GetServerCertificate();
        [OperationContract]
        Stream CheckForNewCertificates(List<string> certificatesSerials);
        [OperationContract]
        void InstallClientCertificate(Stream certificateStream);
        [OperationContract]
        InstallType GetMasterInstallType();
        [OperationContract]
        CentralizationObj Enroll(CentralizationHost host);
        [OperationContract]
        CentralizationObj UpdateHost(CentralizationHost host, out bool isHostExist);
        [OperationContract]
        CentralizationObj GetCentralizationHost();
        [OperationContract]
        void TestConnection();
        [OperationContract]
        bool TestPort(int port);
        [OperationContract]
        bool IsControllerNode();
        [OperationContract]
        void RegisterAsQuarantineHostNode(string websiteURL, string port);
        [OperationContract]
        void UnRegisterAsQuarantineHostNode(string name);
        [OperationContract]
        bool IsQuarantineHostPopulated();
        [OperationContract]
        void RegisterAsReportingHostNode(string websiteURL, string port);
        [OperationContract]
        void UnRegisterAsReportingHostNode(string name);
        [OperationContract]
        bool IsReportingHostPopulated();
        [OperationContract]
        void Leave(string name);
    }
}
