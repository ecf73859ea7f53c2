/*
 * Keeps a table of WCF hosts, guarded by a lock, and turns it into opened ServiceHost objects.
 * Each host is keyed by the base name plus a host name and holds named service configurations.
 * Construction stores the arguments and registers an internal host whose IWcfHostService disables
 * every binding except named pipes; a host must exist before AddService can attach a service to
 * it. Every AddService or RemoveService closes the whole host, changes its service table and
 * rebuilds it in BuildAndOpenHost, which creates pipe, TCP and HTTP endpoints from the default
 * bindings and each service's disabled bindings. Services reads the live endpoints back as
 * k_Service descriptions.
 */
namespace Dralevio.Longinus.Common.WcfHost
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IdentityModel.Selectors;
    using System.IdentityModel.Tokens;
    using System.Linq;
    using System.Xml;
    using NLog;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Security;
    using System.ServiceModel.Web;

    #region Using Directives

    using Authentication;

    #endregion

    /// <summary>
    /// Hosts WCF Services and manages them.
    /// </summary>
    public class k_WcfHost : IWcfHost, IDisposable
    {
        #region CustomUserNamePasswordValidator

        /// <summary>
        /// <see cref="UserNamePasswordValidator"/>.
        /// </summary>
        class CustomUserNamePasswordValidator : UserNamePasswordValidator
        {
            #region CustomUserNamePasswordValidator()

            /// <summary>
            /// Initializes a new instance of the <see cref="CustomUserNamePasswordValidator"/> class.
            /// </summary>
            public CustomUserNamePasswordValidator(string userName, string password)
            {
                this.userName = userName;
                this.password = password;
            }

            #endregion

            #region Interface UserNamePasswordValidator

            /// <summary>
            /// Accepts only the one pair given to the constructor, compared with ordinal,
            /// case-sensitive string equality. Any other pair fails with SecurityTokenException,
            /// and a null user name or password fails earlier with ArgumentNullException.
            /// </summary>
            public override void Validate(string userName, string password)
            {
                if (userName == null || password == null)
                {
                    throw new ArgumentNullException();
                }

                if (this.userName != userName || this.password != password)
                {
                    throw new SecurityTokenException("Unknown Username or Password");
                }
            }

            #endregion

            #region Private Fields

            readonly string userName;
            readonly string password;

            #endregion
        }

        #endregion

        #region Constants

        /// <summary>
        /// Cap on received message size and buffer pool for every binding built here: 10485760
        /// bytes, that is 10 × 1024 × 1024, small enough to fit an Int32 for MaxBufferSize.
        /// </summary>
        const long MaxMessageSize = 10485760L;

        #endregion

        #region Constants: Static

        /// <summary>
        /// Host name of the internal IWcfHostService, so its addresses end in HostBaseName/WcfHost.
        /// </summary>
        public const string ms_InternalHostName = "WcfHost";

        #endregion

        #region Constructor: To pass in wcfHostName only

        /// <summary>
        /// Initializes a new instance of the <see cref="T:k_WcfHost"/> class.
        /// </summary>
        /// <param name="as_HostBaseName"></param>
        /// <exception cref="T:System.ArgumentException"></exception>
        public k_WcfHost(String as_HostBaseName)
        {
            // Checked here as well as in Initialize so that the message names this constructor's
            // parameter.
            if (String.IsNullOrEmpty(as_HostBaseName))
            {
                throw new ArgumentException("Argument \"as_HostBaseName\" is null or empty.");
            }

            var lk_Arguments = new k_WcfHostArguments
            {
                HostBaseName = as_HostBaseName
            };
            this.Initialize(lk_Arguments);
        }

        #endregion

        #region Constructor: To pass in arguments

        /// <summary>
        /// Initializes a new instance of the <see cref="k_WcfHost"/> class.
        /// </summary>
        /// <param name="ak_Arguments"></param>
        /// <exception cref="ArgumentException"></exception>
        public k_WcfHost(k_WcfHostArguments ak_Arguments)
        {
            // The arguments object is kept as given rather than copied, and Initialize may set its
            // NetNamedPipeBinding.
            this.Initialize(ak_Arguments);
        }

        private void Initialize(k_WcfHostArguments ak_Arguments)
        {
            if (String.IsNullOrEmpty(ak_Arguments.HostBaseName))
            {
                throw new ArgumentException("Argument \"HostBaseName\" is null or empty.");
            }

            this.mk_Arguments = ak_Arguments;

            // With neither HTTP nor pipe configured, DefaultBindings would be empty and not even
            // the internal service would get an endpoint. An empty string is enough because only
            // null is tested.
            if (this.mk_Arguments.HttpBinding == null && this.mk_Arguments.NetNamedPipeBinding == null)
            {
                this.mk_Arguments.NetNamedPipeBinding = "";
            }

            // One table per instance, which also serves as the lock object for every member that
            // reads or changes hosts.
            this.mk_HostInfos = new Dictionary<String, k_HostInfo>();
            this.mk_WcfHostService = new k_WcfHostService(this);
            // The internal service is registered through the same AddHost and AddService path as
            // other services, so it is opened right here. ~NetNamedPipe disables every other
            // binding flag, and Advertise false keeps it out of GetServiceInfos results.
            this.AddHost(this.mk_WcfHostService, ms_InternalHostName);
            this.AddService(ms_InternalHostName, typeof(IWcfHostService).Name, new k_ServiceConfig
            {
                InterfaceType = typeof(IWcfHostService),
                DisabledBindings = ~e_Binding.NetNamedPipe,
                AuthorizationRequired = false,
                Advertise = false
            });
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Binding flags every service starts from: Http when HttpBinding is set, and NetNamedPipe
        /// when NetNamedPipeBinding is not null, an empty string included. Tcp is never in this
        /// set; BuildAndOpenHost adds it per service only by mirroring.
        /// </summary>
        private e_Binding DefaultBindings
        {
            get
            {
                e_Binding le_Bindings = 0;
                if (this.mk_Arguments.HttpBinding != null)
                {
                    le_Bindings |= e_Binding.Http;
                }

                if (this.mk_Arguments.NetNamedPipeBinding != null)
                {
                    le_Bindings |= e_Binding.NetNamedPipe;
                }

                return le_Bindings;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a new ServiceHost for one host entry from all of its service configurations and
        /// opens it. Callers hold the table lock, close the previous host first with CloseHost,
        /// which sets ServiceHost to null, and pass the current DefaultBindings. A host with no
        /// services, or whose services end up with no active binding, keeps ServiceHost null.
        /// </summary>
        static void BuildAndOpenHost(String as_HostBaseName,
                                     String as_HostName,
                                     k_HostInfo ak_ServiceHost,
                                     e_Binding ae_DefaultBindings,
                                     k_WcfHostArguments ak_Arguments)
        {
            // With no services registered nothing is built, and ServiceHost stays as CloseHost
            // left it.
            if (ak_ServiceHost.EndpointInfos.Count < 1)
            {
                return;
            }

            // Create ServiceHost
            if (ak_ServiceHost.Type != null)
            {
                // A host registered by type lets WCF create service objects of that type, while
                // the Instance branch hosts the single object passed to AddHost. Type and
                // ConstructorParameters are also handed to k_ContractBehavior below.
                ak_ServiceHost.ServiceHost = new ServiceHost(ak_ServiceHost.Type);
            }
            else
            {
                ak_ServiceHost.ServiceHost = new ServiceHost(ak_ServiceHost.Instance);
            }

            // PrincipalPermissionMode.None keeps WCF from assigning a principal itself. A single
            // authorization manager instance then serves every endpoint of this host.
            ak_ServiceHost.ServiceHost.Description.Behaviors.Find<ServiceAuthorizationBehavior>().PrincipalPermissionMode = PrincipalPermissionMode.None;
            var lk_AuthorizationManager = new Authentication.WcfServiceAuthorizationManager();
            ak_ServiceHost.ServiceHost.Authorization.ServiceAuthorizationManager = lk_AuthorizationManager;

            // Becomes true once any TCP endpoint is added; the certificate and user-name
            // credentials below are configured only in that case.
            var lb_IsAnyNetTcpService = false;

            // Create endpoints
            foreach (var lk_EndpointInfo in ak_ServiceHost.EndpointInfos)
            {
                ServiceEndpoint lk_ServiceEndpoint = null;

                var lk_ServiceConfig = lk_EndpointInfo.Value.ServiceConfig;

                // Starts from the host-wide bindings and removes the ones this service disables.
                // Example: defaults Http|NetNamedPipe with DisabledBindings ~NetNamedPipe leave
                // only NetNamedPipe.
                var le_ActiveBindings = ae_DefaultBindings & ~lk_ServiceConfig.DisabledBindings;

                // Mirroring gives a service with a pipe endpoint a TCP endpoint too when the TCP
                // arguments ask for it. This is applied after the DisabledBindings mask and is the
                // only way Tcp enters le_ActiveBindings, so NetTcpBinding is never null when a TCP
                // endpoint is built below.
                if ((le_ActiveBindings & e_Binding.NetNamedPipe) == e_Binding.NetNamedPipe &&
                    ak_Arguments.NetTcpBinding != null &&
                    ak_Arguments.NetTcpBinding.MirroringNetPipeInNetTcp)
                {
                    le_ActiveBindings |= e_Binding.Tcp;
                }

                if (!lk_ServiceConfig.AuthorizationRequired)
                {
                    // Marks the path HostBaseName/HostName as public for the authorization
                    // manager. The service name is not part of that path, so the entry covers the
                    // host whatever UseNameInPath says.
                    lk_AuthorizationManager.AddPublicResource(as_HostBaseName + "/" + as_HostName);
                }

                #region NetPipe Endpoint

                if ((le_ActiveBindings & e_Binding.NetNamedPipe) == e_Binding.NetNamedPipe)
                {
                    // Named pipe endpoint: binary encoding over the pipe transport, using the
                    // service's transfer mode.
                    var lk_MessageEncodingBindingElement = new BinaryMessageEncodingBindingElement();

                    var lk_TransportBindingElement = new NamedPipeTransportBindingElement
                    {
                        TransferMode = lk_ServiceConfig.TransferMode
                    };

                    var lk_Binding = new CustomBinding(lk_MessageEncodingBindingElement, lk_TransportBindingElement);
                    SetXmlReaderQuotas(lk_MessageEncodingBindingElement.ReaderQuotas);

                    const long lm_MaxPayloadSize = MaxMessageSize;

                    lk_TransportBindingElement.MaxReceivedMessageSize = lm_MaxPayloadSize;
                    lk_TransportBindingElement.MaxBufferPoolSize = lm_MaxPayloadSize;
                    // MaxBufferSize is an int, hence the clamp; with MaxMessageSize at 10485760
                    // the cast keeps that value unchanged.
                    lk_TransportBindingElement.MaxBufferSize = (int)Math.Min(lm_MaxPayloadSize, Int32.MaxValue);

                    var ls_Address = lk_Binding.Scheme + "://localhost/" + as_HostBaseName + "/" + as_HostName;
                    if (lk_ServiceConfig.UseNameInPath)
                    {
                        ls_Address += "/" + lk_EndpointInfo.Key;
                    }

                    lk_ServiceEndpoint = ak_ServiceHost.ServiceHost.AddServiceEndpoint(lk_ServiceConfig.InterfaceType,
                                                                                       lk_Binding,
                                                                                       ls_Address);
                    // Recorded so the Services property can report this endpoint; CloseHost
                    // empties these lists.
                    lk_EndpointInfo.Value.ServiceEndpoints.Add(lk_ServiceEndpoint);
                    k_WcfHost.Log.Debug("WcfHost - Added NetPipe service {0}: {1}", lk_ServiceConfig.InterfaceType.Name, ls_Address);
                }

                #endregion

                #region NetTcp Endpoint

                if ((le_ActiveBindings & e_Binding.Tcp) == e_Binding.Tcp)
                {
                    // Message-level security with no transport credential. Clients send a user
                    // name only when the TCP arguments define one; otherwise no client credential
                    // is asked for.
                    var lk_Binding = new NetTcpBinding(SecurityMode.Message);

                    lk_Binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                    lk_Binding.Security.Message.ClientCredentialType = ak_Arguments.NetTcpBinding.UserName != null
                                                                           ? MessageCredentialType.UserName
                                                                           : MessageCredentialType.None;

                    SetXmlReaderQuotas(lk_Binding.ReaderQuotas);

                    const long lm_MaxPayloadSize = MaxMessageSize;

                    lk_Binding.MaxReceivedMessageSize = lm_MaxPayloadSize;
                    lk_Binding.MaxBufferPoolSize = lm_MaxPayloadSize;
                    lk_Binding.MaxBufferSize = (int)Math.Min(lm_MaxPayloadSize, Int32.MaxValue);

                    var ls_HostName = ak_Arguments.NetTcpBinding.Address;
                    ls_HostName = String.IsNullOrEmpty(ls_HostName)
                                      ? "localhost"
                                      : ls_HostName;

                    var ls_Address = lk_Binding.Scheme + "://" + ls_HostName + ":" + ak_Arguments.NetTcpBinding.Port +
                                     "/" + as_HostBaseName + "/" + as_HostName;
                    if (lk_ServiceConfig.UseNameInPath)
                    {
                        ls_Address += "/" + lk_EndpointInfo.Key;
                    }

                    lk_ServiceEndpoint = ak_ServiceHost.ServiceHost.AddServiceEndpoint(lk_ServiceConfig.InterfaceType,
                                                                                       lk_Binding,
                                                                                       ls_Address);
                    lk_EndpointInfo.Value.ServiceEndpoints.Add(lk_ServiceEndpoint);
                    lb_IsAnyNetTcpService = true;
                    k_WcfHost.Log.Debug("WcfHost - Added NetTcp service {0}: {1}", lk_ServiceConfig.InterfaceType.Name, ls_Address);
                }

                #endregion

                #region Http Endpoint

                if ((le_ActiveBindings & e_Binding.Http) == e_Binding.Http)
                {
                    var lk_Binding = new WebHttpBinding(lk_ServiceConfig.HttpSecurityMode);

                    lk_Binding.TransferMode = lk_ServiceConfig.TransferMode;
                    // The service's own HttpListenerPort, when set, overrides the port from the
                    // HTTP arguments.
                    var li_HttpPort = lk_ServiceConfig.HttpListenerPort.HasValue
                                          ? lk_ServiceConfig.HttpListenerPort.Value
                                          : ak_Arguments.HttpBinding.Port;

                    var ls_HostName = ak_Arguments.HttpBinding.Address;
                    // An empty or missing HTTP address falls back to localhost.
                    ls_HostName = String.IsNullOrEmpty(ls_HostName) ? "localhost" : ls_HostName;

                    lk_Binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

                    SetXmlReaderQuotas(lk_Binding.ReaderQuotas);

                    const long lm_MaxPayloadSize = MaxMessageSize;

                    lk_Binding.MaxReceivedMessageSize = lm_MaxPayloadSize;
                    lk_Binding.MaxBufferPoolSize = lm_MaxPayloadSize;
                    lk_Binding.MaxBufferSize = (int)Math.Min(lm_MaxPayloadSize, Int32.MaxValue);

                    var ls_Address = lk_Binding.Scheme + "://" + ls_HostName + ":" + li_HttpPort + "/" +
                                     as_HostBaseName + "/" + as_HostName;
                    if (lk_ServiceConfig.UseNameInPath)
                    {
                        ls_Address += "/" + lk_EndpointInfo.Key;
                    }

                    lk_ServiceEndpoint = ak_ServiceHost.ServiceHost.AddServiceEndpoint(lk_ServiceConfig.InterfaceType,
                                                                                       lk_Binding,
                                                                                       ls_Address);
                    // JSON is the default for both directions. WrappedRequest expects request
                    // bodies wrapped by parameter name and returns responses unwrapped.
                    var lk_WebHttpBehavior = new JsonExceptionWebHttpBehavior
                        {
                            DefaultOutgoingRequestFormat = WebMessageFormat.Json,
                            DefaultOutgoingResponseFormat = WebMessageFormat.Json,
                            DefaultBodyStyle = WebMessageBodyStyle.WrappedRequest
                        };
                    lk_ServiceEndpoint.Behaviors.Add(lk_WebHttpBehavior);

                    lk_EndpointInfo.Value.ServiceEndpoints.Add(lk_ServiceEndpoint);
                    k_WcfHost.Log.Debug("WcfHost - Added WebHttp service {0}: {1}", lk_ServiceConfig.InterfaceType.Name, ls_Address);
                }

                #endregion

                // Stored even when no endpoint was built, so it shows the binding mask after
                // mirroring.
                lk_EndpointInfo.Value.ActiveBindings = le_ActiveBindings;

                if (lk_ServiceEndpoint == null) continue; // no active binding for this service

                // lk_ServiceEndpoint holds the last endpoint added in this pass: Http if active,
                // else Tcp, else pipe. The contract behavior and the operation settings below are
                // applied through its contract description.
                lk_ServiceEndpoint.Contract.Behaviors.Add(new k_ContractBehavior(ak_ServiceHost.Type, ak_ServiceHost.ConstructorParameters));

                foreach (var lk_Operation in lk_ServiceEndpoint.Contract.Operations)
                {
                    //Set the max items in the object graph and the known types. A fix to "The maximum items allowed in a graph has been reached"
                    // Mono adds no DataContractSerializerOperationBehavior to an operation.
                    var lk_SerializerBehavior = lk_Operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if (lk_SerializerBehavior != null)
                    {
                        lk_SerializerBehavior.MaxItemsInObjectGraph = 500000000;
                    }

                    // Each known type of the service is added to every operation, so the
                    // serializer accepts it where a declared parameter or return type is expected.
                    foreach (var lk_KnownType in lk_EndpointInfo.Value.ServiceConfig.KnownTypes)
                    {
                        lk_Operation.KnownTypes.Add(lk_KnownType);
                    }
                }
            }


            // Configure certificates and user names and passwords if any net features are used.
            if (lb_IsAnyNetTcpService)
            {
                // The server certificate is taken from the configured store by find type and
                // search value.
                if (ak_Arguments.NetTcpBinding.ServerCertificate != null)
                {
                    ak_ServiceHost.ServiceHost.Credentials.ServiceCertificate.SetCertificate(
                        ak_Arguments.NetTcpBinding.ServerCertificate.StoreLocation,
                        ak_Arguments.NetTcpBinding.ServerCertificate.StoreName,
                        ak_Arguments.NetTcpBinding.ServerCertificate.FindType,
                        ak_Arguments.NetTcpBinding.ServerCertificate.SearchValue);
                }

                // The service-side client certificate credential is set the same way when
                // configured.
                if (ak_Arguments.NetTcpBinding.ClientCertificate != null)
                {
                    ak_ServiceHost.ServiceHost.Credentials.ClientCertificate.SetCertificate(
                        ak_Arguments.NetTcpBinding.ClientCertificate.StoreLocation,
                        ak_Arguments.NetTcpBinding.ClientCertificate.StoreName,
                        ak_Arguments.NetTcpBinding.ClientCertificate.FindType,
                        ak_Arguments.NetTcpBinding.ClientCertificate.SearchValue);
                }

                // With a configured user name, TCP callers are checked against that single pair by
                // CustomUserNamePasswordValidator. This matches the UserName message credential
                // type chosen for the TCP binding above.
                if (ak_Arguments.NetTcpBinding.UserName != null)
                {
                    ak_ServiceHost.ServiceHost.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
                    ak_ServiceHost.ServiceHost.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = new CustomUserNamePasswordValidator(ak_Arguments.NetTcpBinding.UserName,
                                                                                                                                                       ak_Arguments.NetTcpBinding.Password);
                }
            }

            // Services without an active binding leave the host with no endpoint: it stays closed.
            if (ak_ServiceHost.ServiceHost.Description.Endpoints.Count == 0)
            {
                // Set to null so a later CloseHost skips this host.
                ak_ServiceHost.ServiceHost = null;
                return;
            }

            // Open the host
            ak_ServiceHost.ServiceHost.Open();
        }

        /// <summary>
        /// Forgets the recorded endpoints, then closes the host with a one-second timeout. A host
        /// ending Closed or Faulted is accepted. Any other state after the attempt throws
        /// CommunicationException and leaves ServiceHost set.
        /// </summary>
        static void CloseHost(k_HostInfo lk_ServiceHostInfo)
        {
            foreach (var lk_EndpointInfo in lk_ServiceHostInfo.EndpointInfos.Values)
            {
                // Emptied first, so Services stops reporting these endpoints even if closing
                // throws.
                lk_EndpointInfo.ServiceEndpoints = new List<ServiceEndpoint>();
            }

            if (lk_ServiceHostInfo.ServiceHost != null)
            {
                if (lk_ServiceHostInfo.ServiceHost.State == CommunicationState.Opened || lk_ServiceHostInfo.ServiceHost.State == CommunicationState.Created)
                {
                    lk_ServiceHostInfo.ServiceHost.Close(TimeSpan.FromSeconds(1));
                }

                if (lk_ServiceHostInfo.ServiceHost.State != CommunicationState.Closed && lk_ServiceHostInfo.ServiceHost.State != CommunicationState.Faulted)
                {
                    throw new CommunicationException("Could not close host.");
                }

                lk_ServiceHostInfo.ServiceHost = null;
            }
        }

        #region XmlReaderQuotas

        /// <summary>
        /// Raises every reader quota to the XmlDictionaryReaderQuotas.Max value. For
        /// MaxStringContentLength, Max is already above 1048576, so Math.Max returns the Max value.
        /// </summary>
        static void SetXmlReaderQuotas(XmlDictionaryReaderQuotas ak_Quotas)
        {
            ak_Quotas.MaxArrayLength = XmlDictionaryReaderQuotas.Max.MaxArrayLength;
            ak_Quotas.MaxBytesPerRead = XmlDictionaryReaderQuotas.Max.MaxBytesPerRead;
            ak_Quotas.MaxDepth = XmlDictionaryReaderQuotas.Max.MaxDepth;
            ak_Quotas.MaxNameTableCharCount = XmlDictionaryReaderQuotas.Max.MaxNameTableCharCount;
            ak_Quotas.MaxStringContentLength = Math.Max(XmlDictionaryReaderQuotas.Max.MaxStringContentLength,
                                                        1048576);
        }

        #endregion

        #endregion

        #region IWcfHost Members

        /// <summary>
        /// Takes a snapshot under the lock with one k_Service per live endpoint, not per configured
        /// service. A service with pipe and HTTP endpoints therefore appears twice.
        /// </summary>
        public IService[] Services
        {
            get
            {
                var lk_Services = new List<IService>();
                lock (this.mk_HostInfos)
                {
                    foreach (var lk_WcfHostInfo in this.mk_HostInfos.Values)
                    {
                        foreach (var lk_EndpointInfo in lk_WcfHostInfo.EndpointInfos.Values)
                        {
                            foreach (var lk_ServiceEndpoint in lk_EndpointInfo.ServiceEndpoints)
                            {
                                // The binding flag is read back from the address scheme; an
                                // unrecognized scheme leaves it 0.
                                e_Binding le_Binding = 0;
                                if (lk_ServiceEndpoint.Address.ToString().StartsWith("https://") || lk_ServiceEndpoint.Address.ToString().StartsWith("http://"))
                                {
                                    le_Binding = e_Binding.Http;
                                }
                                else if (lk_ServiceEndpoint.Address.ToString().StartsWith("net.pipe://"))
                                {
                                    le_Binding = e_Binding.NetNamedPipe;
                                }
                                else if (lk_ServiceEndpoint.Address.ToString().StartsWith("net.tcp://"))
                                {
                                    le_Binding = e_Binding.Tcp;
                                }

                                var lk_ServiceUri = lk_ServiceEndpoint.Address.Uri;

                                var lk_ContractAssemblyName = new System.Reflection.AssemblyName(lk_ServiceEndpoint.Contract.ContractType.Assembly.FullName);

                                var lk_Service = new k_Service(lk_ServiceUri.Scheme + "://<host>" + lk_ServiceUri.PathAndQuery,
                                                               le_Binding,
                                                               System.Reflection.Assembly.CreateQualifiedName(lk_ContractAssemblyName.Name, lk_ServiceEndpoint.Contract.ContractType.FullName),
                                                               lk_EndpointInfo.ServiceConfig.TransferMode,
                                                               lk_EndpointInfo.ServiceConfig.KnownTypes.Select(t => t.AssemblyQualifiedName).ToArray(),
                                                               lk_EndpointInfo.ServiceConfig.Advertise);

                                lk_Services.Add(lk_Service);
                            }
                        }
                    }
                }

                return lk_Services.ToArray();
            }
        }

        /// <summary>
        /// Counts registered hosts, not services or endpoints. Initialize adds the internal host,
        /// so this stays true unless that host is removed.
        /// </summary>
        public bool HasServices
        {
            get
            {
                return this.mk_HostInfos.Count > 0;
            }
        }

        /// <summary>
        /// Adds an instance of a host.
        /// </summary>
        /// <param name="ak_Instance"></param>
        /// <param name="as_Name"></param>
        public void AddHost(Object ak_Instance, String as_Name)
        {
            // Hosts are keyed by HostBaseName/Name, and Dictionary.Add throws ArgumentException
            // for a name already used. Nothing is opened until AddService gives the host a
            // service.
            var ls_Name = this.mk_Arguments.HostBaseName + "/" + as_Name;
            var lk_HostInfo = new k_HostInfo
            {
                Instance = ak_Instance
            };
            lock (this.mk_HostInfos)
            {
                this.mk_HostInfos.Add(ls_Name, lk_HostInfo);
            }
        }

        /// <summary>
        /// Like the instance overload, except that WCF creates service objects of ak_Type and the
        /// constructor parameters are kept for k_ContractBehavior.
        /// </summary>
        public void AddHost(Type ak_Type, Object[] ak_ConstructorParameters, String as_Name)
        {
            var ls_Name = this.mk_Arguments.HostBaseName + "/" + as_Name;
            var lk_HostInfo = new k_HostInfo
                {
                    Type = ak_Type,
                    ConstructorParameters = ak_ConstructorParameters
                };
            lock (this.mk_HostInfos)
            {
                this.mk_HostInfos.Add(ls_Name, lk_HostInfo);
            }
        }

        /// <exception cref="ArgumentException"></exception>
        public void AddService(String as_HostName,
                               String as_Name,
                               k_ServiceConfig ak_ServiceConfig)
        {
            // Checks run in this order: interface type, known host, then a service name unique
            // within that host. A failed check leaves the host untouched.
            if (ak_ServiceConfig.InterfaceType == null)
            {
                throw new ArgumentException("Service configuration does not define an interface type.",
                                            "ak_ServiceConfig");
            }

            var ls_HostName = this.mk_Arguments.HostBaseName + "/" + as_HostName;

            lock (this.mk_HostInfos)
            {
                k_HostInfo lk_HostInfo;
                if (!this.mk_HostInfos.TryGetValue(ls_HostName, out lk_HostInfo))
                {
                    throw new ArgumentException("Unknown host name \"" + as_HostName + "\".", "as_HostName");
                }

                k_EndpointInfo lk_EndpointInfo;
                if (lk_HostInfo.EndpointInfos.TryGetValue(as_Name, out lk_EndpointInfo))
                {
                    throw new ArgumentException("Service with same name is already registered.");
                }

                // Adding a service restarts the whole host: every endpoint is closed, then all of
                // them are rebuilt together with the new entry.
                CloseHost(lk_HostInfo);
                lk_HostInfo.EndpointInfos.Add(as_Name,
                                              new k_EndpointInfo(ak_ServiceConfig));
                BuildAndOpenHost(this.mk_Arguments.HostBaseName,
                                 as_HostName,
                                 lk_HostInfo,
                                 this.DefaultBindings,
                                 this.mk_Arguments);
            }
        }

        /// <summary>
        /// True only when both the host and the service name inside it are registered. It does not
        /// tell whether an endpoint was actually built for that service.
        /// </summary>
        public bool ContainsService(String as_HostName, String as_Name)
        {
            var ls_HostName = this.mk_Arguments.HostBaseName + "/" + as_HostName;
            lock (this.mk_HostInfos)
            {
                k_HostInfo lk_HostInfo;
                if (!this.mk_HostInfos.TryGetValue(ls_HostName, out lk_HostInfo))
                {
                    return false;
                }

                k_EndpointInfo lk_EndpointInfo;
                if (!lk_HostInfo.EndpointInfos.TryGetValue(as_Name, out lk_EndpointInfo))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The host is closed before its entry is removed, so if closing throws, the entry stays in
        /// the table.
        /// </summary>
        public bool RemoveHost(String as_Name)
        {
            var ls_HostName = this.mk_Arguments.HostBaseName + "/" + as_Name;

            lock (this.mk_HostInfos)
            {
                k_HostInfo lk_HostInfo;
                if (!this.mk_HostInfos.TryGetValue(ls_HostName, out lk_HostInfo))
                {
                    return false;
                }

                CloseHost(lk_HostInfo);
                this.mk_HostInfos.Remove(ls_HostName);
            }

            return true;
        }

        public bool RemoveService(String as_HostName, String as_Name)
        {
            var ls_HostName = this.mk_Arguments.HostBaseName + "/" + as_HostName;

            lock (this.mk_HostInfos)
            {
                k_HostInfo lk_HostInfo;
                if (!this.mk_HostInfos.TryGetValue(ls_HostName, out lk_HostInfo))
                {
                    return false;
                }

                k_EndpointInfo lk_EndpointInfo;
                if (!lk_HostInfo.EndpointInfos.TryGetValue(as_Name, out lk_EndpointInfo))
                {
                    return false;
                }

                // Rebuilds the remaining services. When none remain, BuildAndOpenHost returns
                // early and the host entry stays registered without a ServiceHost.
                CloseHost(lk_HostInfo);
                lk_HostInfo.EndpointInfos.Remove(as_Name);
                BuildAndOpenHost(this.mk_Arguments.HostBaseName,
                                 as_HostName,
                                 lk_HostInfo,
                                 this.DefaultBindings,
                                 this.mk_Arguments);
            }

            return true;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes every host with the default timeout and swallows any exception, so one failing
        /// host does not stop the rest. The table itself is kept.
        /// </summary>
        public void Dispose()
        {
            lock (this.mk_HostInfos)
            {
                foreach (var lk_ServiceHost in this.mk_HostInfos.Values)
                {
                    try
                    {
                        lk_ServiceHost.ServiceHost.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region Private Static Fields

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private Fields

        k_WcfHostArguments mk_Arguments;

        IWcfHostService mk_WcfHostService;

        /// <summary>
        /// Keyed by HostBaseName/HostName; each value holds one host's service configurations and
        /// its current ServiceHost.
        /// </summary>
        IDictionary<String, k_HostInfo> mk_HostInfos;

        #endregion
    }
}
