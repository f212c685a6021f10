/*
 * Connects the add-in to the remote client-access web services over WCF. VersionCheck compares the
 * server's service version with AddInVersions.SERVICE_VERSION. GetClient returns an opened and
 * handshaken IClientAccessService channel, trying Windows authentication and falling back to
 * username/password message security. Each method picks the HTTP or HTTPS service file by whether
 * the URL starts with "https". The ignoreSSLErrors flag passed to the constructor is the only
 * instance state and changes certificate handling on the secure paths; failures are logged and
 * returned as a result value or null.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using MEC.Configuration.Base;
using System.Xml;
using System.IO;
using System.Net.Security;
using System.Security.Principal;
using System.Security;
using System.ServiceModel.Channels;
using System.Security.Authentication;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;

namespace MEC.Outlook.Core
{
    public class WCFClient
    {
        const SslProtocols TLS1_1Code = SslProtocols.Tls11;
        const SslProtocols TLS1_2Code = SslProtocols.Tls12;
        const SecurityProtocolType TLS1_1Protocol = SecurityProtocolType.Tls11;
        const SecurityProtocolType TLS1_2Protocol = SecurityProtocolType.Tls12;
        /// <summary>
        /// Set once in the constructor and read by IgnoreSSLErrorsOn and by the metadata request in
        /// FormsAuth.
        /// </summary>
        readonly bool ignoreSSLErrors;

        /// <summary>
        /// ServicePointManager.SecurityProtocol is application-domain wide, so constructing any
        /// WCFClient changes the TLS versions allowed for every later HttpWebRequest-based
        /// connection, not only this instance's.
        /// </summary>
        public WCFClient(bool ignoreSSLErrors)
        {
            // Set ALL Tls protocols, regardles of the security protocol
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | TLS1_2Protocol | TLS1_1Protocol;

            Log.Write(String.Format("WCF Client Ignore SSL Errors being set to: {0}", ignoreSSLErrors));
            this.ignoreSSLErrors = ignoreSSLErrors;
        }

        // When SSL errors are to be ignored, the factory's channels accept any server certificate; other connections keep their checks.
        void IgnoreSSLErrorsOn(ChannelFactory factory)
        {
            if (ignoreSSLErrors)
                factory.Credentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication() { CertificateValidationMode = X509CertificateValidationMode.None };
        }

        #region "Version Check"
        /// <summary>
        /// With SERVICE_VERSION 1.2, a server reporting 1.2 gives Success, 1.3 gives NewerServer,
        /// 1.1 gives NewerClient, and 0 or a negative value gives Fail. A timeout returns Timeout
        /// and any other exception gives Error. The match uses exact double equality.
        /// </summary>
        public WebServiceVersionCheck VersionCheck(string clientUrl)
        {
            Log.Write("WCF Client - Performing Web Service Version Check");
            WebServiceVersionCheck webServiceState = WebServiceVersionCheck.None;
            ChannelFactory<IClientAccessVersionService> webServiceFactory = new ChannelFactory<IClientAccessVersionService>();

            try
            {
                // Both addresses are parsed before the scheme is checked, so a clientUrl that
                // cannot form a valid Uri makes new Uri throw and the outer catch returns Error.
                string uri = String.Format("{0}/{1}", clientUrl, AddInGeneric.CLIENT_VERSION_HTTP_SVC);
                string secureUri = String.Format("{0}/{1}", clientUrl, AddInGeneric.CLIENT_VERSION_HTTPS_SVC);
                Log.Write(String.Format("Uri for Client Version Check: {0}", uri));
                Log.Write(String.Format("Secure Uri for Client Version Check: {0}", secureUri));
                Uri serviceUri = new Uri(uri);
                Uri secureServiceUri = new Uri(secureUri);
                EndpointAddress serviceEndPointAddress = null;

                // The test ignores case, so "HTTPS" also selects transport security with no client
                // credential; plain HTTP uses a default BasicHttpBinding.
                if (clientUrl.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    webServiceFactory.Endpoint.Binding = new BasicHttpBinding() { Security = new BasicHttpSecurity() { Mode = BasicHttpSecurityMode.Transport, Transport = new HttpTransportSecurity() { ClientCredentialType = HttpClientCredentialType.None } } }; ;
                    serviceEndPointAddress = new EndpointAddress(secureServiceUri);
                    IgnoreSSLErrorsOn(webServiceFactory);
                }
                else
                {
                    webServiceFactory.Endpoint.Binding = new BasicHttpBinding();
                    serviceEndPointAddress = new EndpointAddress(serviceUri);
                }
                
                webServiceFactory.Endpoint.Address = serviceEndPointAddress;

                try
                {
                    // CreateChannel opens the factory if it is not open yet; GetServiceVersion is
                    // the only service call made.
                    IClientAccessVersionService channel = webServiceFactory.CreateChannel();
                    double serverVersion = channel.GetServiceVersion();

                    if (serverVersion > 0)
                    {
                        if (serverVersion == AddInVersions.SERVICE_VERSION)
                            webServiceState = WebServiceVersionCheck.Success;
                        else if (serverVersion > AddInVersions.SERVICE_VERSION)
                            webServiceState = WebServiceVersionCheck.NewerServer;
                        else if (serverVersion < AddInVersions.SERVICE_VERSION)
                            webServiceState = WebServiceVersionCheck.NewerClient;
                    }
                    else
                        webServiceState = WebServiceVersionCheck.Fail;
                }
                catch (TimeoutException)
                {
                    Log.Write("Warning: Timeout expired whilst performing Web Service Version Check.");
                    // Returning here still runs the finally block, so the factory is also closed
                    // on the timeout path.
                    return WebServiceVersionCheck.Timeout;
                }
                catch (Exception ex)
                {
                    Log.Write(String.Format("Error: Failure whilst performing Web Service Version with error: {0}", ex));
                    webServiceState = WebServiceVersionCheck.Error;
                }
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("Error: Failed to check Web Service version: {0}", ex));
                webServiceState = WebServiceVersionCheck.Error;
            }
            finally
            {
                // Close on a Faulted factory throws, so that state is skipped, and a Closed
                // factory needs nothing.
                if ((webServiceFactory.State != CommunicationState.Faulted) && (webServiceFactory.State != CommunicationState.Closed))
                    webServiceFactory.Close();
            }

            return webServiceState;
        }
        #endregion

        #region "Authentication Check"
        /// <summary>
        /// Windows authentication is tried when IsWindowsAuth is set or no encrypted username is
        /// stored, with FormsAuth as the fallback if it returns null or throws. Both helpers catch
        /// their own exceptions and return null, so a failed attempt reaches the caller as null;
        /// the outer catch covers errors such as a null clientProps.
        /// </summary>
        public IClientAccessService GetClient(ClientServiceProps clientProps)
        {
            IClientAccessService clientAccess = null;

            try
            {
                if (clientProps.IsWindowsAuth || String.IsNullOrWhiteSpace(clientProps.EncUsername))
                {
                    try
                    {
                        Log.Write("WCF Client - User settings request a Windows Auth.");
                        clientAccess = WindowsAuth(clientProps);

                        if (clientAccess == null)
                        {
                            Log.Write("WCF Client - Windows Auth failed. Switching to Forms Auth.");
                            clientAccess = FormsAuth(clientProps);
                        }
                    }
                    catch
                    {
                        Log.Write("WCF Client - Windows Auth failed. Switching to Forms Auth.");
                        clientAccess = FormsAuth(clientProps);
                    }
                }
                else
                {
                    Log.Write("WCF Client - User settings request a Forms Auth.");
                    clientAccess = FormsAuth(clientProps);
                }
            }
            catch(Exception ex)
            {
                Log.Write(String.Format("WCF Client - Authentication failed: {0}", ex.ToString()));
                return null;
            }

            return clientAccess;
        }

        /// <summary>
        /// Authenticates with the process's current Windows credentials, and the Identification
        /// level lets the server identify that account but not impersonate it. The channel is
        /// returned only after HandShake succeeds; on any failure null is returned, which GetClient
        /// treats as the signal to try FormsAuth.
        /// </summary>
        public IClientAccessService WindowsAuth(ClientServiceProps clientProps)
        {
            Log.Write("WCF Client - Using Windows Auth for user under check");
            try
            {
                string uri = String.Format("{0}/{1}", clientProps.URL, AddInGeneric.WINDOWS_HTTP_SVC);
                string secureUri = String.Format("{0}/{1}", clientProps.URL, AddInGeneric.WINDOWS_HTTPS_SVC);
                Log.Write(String.Format("Uri for Windows Authentication Check: {0}", uri));
                Log.Write(String.Format("Secure Uri for Windows Authentication Check: {0}", secureUri));

                ChannelFactory<IClientAccessService> clientServiceChannelFactory = new ChannelFactory<IClientAccessService>();
                IClientAccessService clientAccess = null;
                BasicHttpBinding binding = GetBasicHttpBinding();

                if (clientProps.URL.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Transport mode keeps the Windows transport credential from
                    // GetBasicHttpBinding but adds TLS; plain HTTP stays in
                    // TransportCredentialOnly, which authenticates without encrypting the channel.
                    binding.Security.Mode = BasicHttpSecurityMode.Transport;
                    clientServiceChannelFactory.Endpoint.Address = new EndpointAddress(secureUri);
                    IgnoreSSLErrorsOn(clientServiceChannelFactory);
                }
                else
                {
                    clientServiceChannelFactory.Endpoint.Address = new EndpointAddress(uri);
                }

                binding.SendTimeout = new TimeSpan(0, 5, 0); //5 minutes of timeout. Minimum.
                clientServiceChannelFactory.Endpoint.Binding = binding;
                clientServiceChannelFactory.Credentials.Windows.AllowedImpersonationLevel = TokenImpersonationLevel.Identification;
                clientServiceChannelFactory.Credentials.Windows.ClientCredential = CredentialCache.DefaultNetworkCredentials;
                clientServiceChannelFactory.Open();
                try
                {
                    clientAccess = clientServiceChannelFactory.CreateChannel();
                    // HandShake is the first call over the channel, so a rejected credential or
                    // unreachable endpoint fails here rather than on the caller's later calls.
                    clientAccess.HandShake();
                }
                catch
                {
                    // Abort releases the factory without a graceful close that could itself fail,
                    // and the rethrow reaches the outer catch, which returns null.
                    clientServiceChannelFactory.Abort();
                    throw;
                }
                Log.Write("WCF Client - Windows Auth successfull!");
                // The factory stays open after return because the channel it created depends on
                // it.
                return clientAccess;
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("WCF Client - Windows Auth failed: {0}", ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// The Message block only applies in Message or TransportWithMessageCredential modes, so
        /// under TransportCredentialOnly, or the Transport mode WindowsAuth may switch to, only the
        /// Windows transport credential is used.
        /// </summary>
        BasicHttpBinding GetBasicHttpBinding()
        {
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();

            basicHttpBinding.Security = new BasicHttpSecurity()
            {
                Mode = BasicHttpSecurityMode.TransportCredentialOnly,
                Message = new BasicHttpMessageSecurity()
                {
                    ClientCredentialType = BasicHttpMessageCredentialType.UserName,
                    AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default
                },
                Transport = new HttpTransportSecurity()
                {
                    ClientCredentialType = HttpClientCredentialType.Windows
                }
            };

            return basicHttpBinding;
        }

        /// <summary>
        /// Authenticates with the stored username and password using message security. It builds a
        /// custom binding from GetWSHttpBinding, decrypts the credentials, downloads the service
        /// WSDL to obtain its certificate, then opens the factory and calls HandShake. Any
        /// exception, from a bad address to missing metadata, is logged and becomes a null return.
        /// </summary>
        public IClientAccessService FormsAuth(ClientServiceProps clientProps)
        {
            Log.Write("WCF Client - Using Forms Auth for user under check");
            try
            {
                string secureMexAddress = string.Empty;

                string uri = String.Format("{0}/{1}", clientProps.URL, AddInGeneric.FORMS_HTTP_SVC);
                Log.Write(String.Format("Uri for Forms Authentication Check: {0}", uri));
                string secureUri = String.Format("{0}/{1}", clientProps.URL, AddInGeneric.FORMS_HTTPS_SVC);
                Log.Write(String.Format("Secure Uri for Forms Authentication Check: {0}", secureUri));
                // DNS identity that WCF checks the service against; it is attached to whichever
                // endpoint address is chosen below.
                EndpointIdentity serviceIdentity = EndpointIdentity.CreateDnsIdentity(AddInGeneric.ENDPOINT_IDENTITY);

                Uri serviceUri = new Uri(uri);
                Uri secureServiceUri = new Uri(secureUri);
                EndpointAddress serviceEndpointAddress = null;

                ChannelFactory<IClientAccessService> clientServiceChannelFactory = new ChannelFactory<IClientAccessService>();
                IClientAccessService clientAccess = null;
                WSHttpBinding binding = GetWSHttpBinding();
                CustomBinding customBinding = null;

                if (clientProps.URL.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Converting to CustomBinding exposes the separate binding elements, so for
                    // HTTPS the HTTP transport element can be swapped for an HTTPS one while the
                    // message-security elements are kept.
                    CustomBinding myHttpsCustomBinding = new CustomBinding(binding);

                    //Fix bad DisposedObjectException for SSL/TLS connections.
                    //The error doesn't seem to affect functionality, rather just some unnecessary exception in the logs.
                    myHttpsCustomBinding.Elements.Remove(myHttpsCustomBinding.Elements.Find<HttpTransportBindingElement>());
                    myHttpsCustomBinding.Elements.Add(new HttpsTransportBindingElement());

                    customBinding = myHttpsCustomBinding;
                    serviceEndpointAddress = new EndpointAddress(secureServiceUri, serviceIdentity);
                    // The metadata address is the chosen service URI plus "?wsdl", so it matches
                    // the endpoint's scheme.
                    secureMexAddress = string.Format("{0}{1}", secureUri, AddInGeneric.WSL_QRY);
                    IgnoreSSLErrorsOn(clientServiceChannelFactory);
                }
                else
                {
                    customBinding = new CustomBinding(binding);
                    serviceEndpointAddress = new EndpointAddress(serviceUri, serviceIdentity);
                    secureMexAddress = string.Format("{0}{1}", uri, AddInGeneric.WSL_QRY);
                }

                customBinding.SendTimeout = new TimeSpan(0, 5, 0); //5 minutes of timeout. Minimum.
                
                //Remove replay detection to avoid Validation Exception.
                TimeSpan maxClockSkew = new TimeSpan(10, 0, 0, 0);
                // Find returns null when no such element exists; the non-negotiating UserName
                // message settings from GetWSHttpBinding produce one, and without it the next line
                // would throw and FormsAuth would return null.
                SymmetricSecurityBindingElement symmetricSecurityElements = customBinding.Elements.Find<SymmetricSecurityBindingElement>();
                symmetricSecurityElements.LocalClientSettings.MaxClockSkew = maxClockSkew;
                symmetricSecurityElements.LocalServiceSettings.MaxClockSkew = maxClockSkew;
                symmetricSecurityElements.LocalServiceSettings.DetectReplays = false;

                clientServiceChannelFactory.Endpoint.Binding = customBinding;
                clientServiceChannelFactory.Endpoint.Address = serviceEndpointAddress;
                Log.Write("WCF Client - Forms Auth Custom Binding performed.");

                if (String.IsNullOrWhiteSpace(clientProps.Domain))
                    clientServiceChannelFactory.Credentials.UserName.UserName = Crypt.ToInsecureString(Crypt.DecryptString(clientProps.EncUsername));
                else
                    clientServiceChannelFactory.Credentials.UserName.UserName = String.Format("{0}\\{1}", clientProps.Domain, Crypt.ToInsecureString(Crypt.DecryptString(clientProps.EncUsername)));

                clientServiceChannelFactory.Credentials.UserName.Password = Crypt.ToInsecureString(Crypt.DecryptString(clientProps.EncPassword));

                //Grab certificate thumbprint.
                WebRequest webRequest = WebRequest.Create(secureMexAddress);
                if (ignoreSSLErrors)
                    ((HttpWebRequest)webRequest).ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(delegate { return true; });
                WebResponse webResponse = webRequest.GetResponse();
                Stream receiveStream = webResponse.GetResponseStream();

                XmlDocument metadataDocument = new XmlDocument();
                // A null XmlResolver stops Load from fetching external DTDs or entities referenced
                // by the downloaded document.
                metadataDocument.XmlResolver = null;
                try
                {
                    metadataDocument.Load(receiveStream);
                }
                finally
                {
                    // The response is released even when the content is not well-formed XML and
                    // Load throws.
                    webResponse.Close();
                }
                // Only the first X509Certificate element is read; if none exists, the indexer
                // returns null and reading InnerText throws, which ends in a null return.
                XmlNode x509Node = metadataDocument.GetElementsByTagName("X509Certificate")[0];
                string certificateThumbprint = x509Node.InnerText;
                
                X509Certificate2Collection primaryCertificateCollection = new X509Certificate2Collection();
                // The element text is Base64-decoded and imported; the first certificate is taken
                // as primary, and RemoveAt(0) leaves only the remaining ones in the collection.
                primaryCertificateCollection.Import(Convert.FromBase64String(certificateThumbprint));
                X509Certificate2 primaryCertificate = primaryCertificateCollection[0];
                primaryCertificateCollection.RemoveAt(0);
                EndpointIdentity identity = EndpointIdentity.CreateX509CertificateIdentity(primaryCertificate, primaryCertificateCollection);
                // GetWSHttpBinding turns off service-credential negotiation, so the client must
                // know the service certificate in advance, and this setting supplies it for
                // securing outgoing messages.
                clientServiceChannelFactory.Credentials.ServiceCertificate.DefaultCertificate = primaryCertificate;
                Log.Write("WCF Client - Forms Auth Certificate imported.");

                clientServiceChannelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.None;
                clientServiceChannelFactory.Open();
                try
                {
                    clientAccess = clientServiceChannelFactory.CreateChannel();
                    // As in WindowsAuth, HandShake confirms that the credentials are accepted
                    // before the channel is returned.
                    clientAccess.HandShake();
                }
                catch
                {
                    clientServiceChannelFactory.Abort();
                    throw;
                }
                Log.Write("WCF Client - Forms Auth successfull!");
                receiveStream.Close();
                return clientAccess;
            }
            catch (Exception ex)
            {
                Log.Write(String.Format("WCF Client - Forms Auth failed: {0}", ex.ToString()));
                return null;
            }
        }

        /// <summary>
        /// NegotiateServiceCredential false means the service certificate is not negotiated, which
        /// is why FormsAuth loads it from the WSDL; EstablishSecurityContext false secures each
        /// message on its own, with no session token set up first.
        /// </summary>
        WSHttpBinding GetWSHttpBinding()
        {
            WSHttpBinding wsHttpBinding = new WSHttpBinding();

            wsHttpBinding.Security = new WSHttpSecurity()
            {
                Mode = SecurityMode.Message,
                Message = new NonDualMessageSecurityOverHttp()
                {
                    NegotiateServiceCredential = false,
                    EstablishSecurityContext = false,
                    ClientCredentialType = MessageCredentialType.UserName
                }
            };

            return wsHttpBinding;
        }
        #endregion
    }
}
