/*
 * A WCF client channel made from a channel factory for one call sequence: GetClientChannel opens a
 * channel to the given address (through "via" when one is given); disposing it closes the channel,
 * or aborts it when it is faulted or closing fails.
 */
using System;
using System.ServiceModel;

namespace MailEssentials.Utilities.WCF
{
    public sealed class ClientChannel<T> : IDisposable
    {
        internal ClientChannel(T channel)
        {
            Channel = channel;
        }

        public T Channel { get; private set; }

        public void Dispose()
        {
            var comm = Channel as ICommunicationObject;
            if (comm == null)
                return;
            try
            {
                if (comm.State == CommunicationState.Faulted)
                    comm.Abort();
                else
                    comm.Close();
            }
            catch (Exception)
            {
                comm.Abort();
            }
        }
    }

    public static class ChannelFactoryExtensions
    {
        public static ClientChannel<T> GetClientChannel<T>(this ChannelFactory<T> factory, EndpointAddress address, Uri via)
        {
            T channel = via == null ? factory.CreateChannel(address) : factory.CreateChannel(address, via);
            ((ICommunicationObject)channel).Open();
            return new ClientChannel<T>(channel);
        }
    }
}
