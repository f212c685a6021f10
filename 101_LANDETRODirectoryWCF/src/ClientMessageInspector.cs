/*
 * Acts as both a WCF endpoint behavior and a client message inspector. When it is added to an
 * endpoint's behaviors, ApplyClientBehavior registers the same object as an inspector on that
 * client runtime. It also derives from BehaviorExtensionElement, so it can be declared in
 * configuration, where CreateBehavior hands back this very instance. AuthenticationMode is the
 * setting that WCFClient<T> reads and writes through its own property.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace LANDETRO.Directory.WCF
{
    public partial class ClientMessageInspector : BehaviorExtensionElement, IClientMessageInspector, System.ServiceModel.Description.IEndpointBehavior
    {
        public ClientMessageInspector()
        {
            // The parameterless constructor, which configuration also uses, defaults to Trusted.
            AuthenticationMode = AuthenticationType.Trusted; 
        }

        public ClientMessageInspector(AuthenticationType authenticationMode)
        {
            AuthenticationMode = authenticationMode;
        }

        public override Type BehaviorType
        {
            // Reports the runtime type, so a derived class is registered as itself.
            get { return GetType(); }
        }

        protected override object CreateBehavior()
        {
            return this;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The same object becomes the inspector, so the value held in AuthenticationMode is
            // the one in effect for every channel built from this endpoint.
            clientRuntime.MessageInspectors.Add(this);
           
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
        }

        public AuthenticationType AuthenticationMode { get; set; }
    }
}
