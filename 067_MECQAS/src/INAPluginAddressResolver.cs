/*
 * Declares the contract for turning a raw recipient or sender string into one address.
 */
namespace MEC.QAS
{
    internal interface INAPluginAddressResolver
    {
        string ExtractAddress(string address);
    }
}
