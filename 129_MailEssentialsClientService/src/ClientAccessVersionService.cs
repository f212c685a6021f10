/*
 * Two WCF service classes answer version queries by passing each call straight to
 * MasterClass.SharedService and returning its double unchanged. AddressFilterMode.Any lets a
 * message be dispatched whatever To address it carries. The classes differ only in type name, so a
 * change to one must be copied to the other.
 */
namespace MailEssentialsClientService
{
    using System.Linq;
    using MEC.Configuration.Base;
    using SelraNix.Configuration;
    using System.ServiceModel;

    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    public class ClientAccessVersionService : IClientAccessVersionService
    {
        public double GetServiceVersion()
        {
            return MasterClass.SharedService.GetServiceVersion();
        }
        public double GetMultiNodeVersion()
        {
            return MasterClass.SharedService.GetMultiNodeVersion();
        }
    }

    /// <summary>
    /// Same bodies as the class above; it is a separate service type so it can be hosted and
    /// configured on its own.
    /// </summary>
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any)]
    public class ClientAccessVersionServiceHttps : IClientAccessVersionService
    {
        public double GetServiceVersion()
        {
            return MasterClass.SharedService.GetServiceVersion();
        }
        public double GetMultiNodeVersion()
        {
            return MasterClass.SharedService.GetMultiNodeVersion();
        }
    }
}
