/*
 * The sending half of ClientMessageInspector: with SendUserIdentity, every request carries the
 * caller's Windows account ("DOMAIN\user") in the WindowsIdentity header that the service's
 * authentication manager reads; with Trusted, no identity is sent and the service treats the
 * caller as its guest.
 */
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace LANDETRO.Directory.WCF
{
    public partial class ClientMessageInspector
    {
        /// <summary>
        /// Header name and namespace that the service's authentication manager looks for
        /// </summary>
        public const string WindowsIdentityHeader = "WindowsIdentity";
        public const string HeaderNamespace = "http://www.vendor.example";

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            if (AuthenticationMode == AuthenticationType.SendUserIdentity)
            {
                request.Headers.Add(MessageHeader.CreateHeader(WindowsIdentityHeader, HeaderNamespace, WindowsIdentity.GetCurrent().Name));
            }
            return null;
        }
    }
}
