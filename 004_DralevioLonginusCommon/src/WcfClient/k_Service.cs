using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;
using System.Xml;
using Dralevio.Longinus.Common.WcfHost;

namespace Dralevio.Longinus.Common.WcfClient
{
    /// <summary>
    /// Hiermee is het mogelijk om eenvoudig een instantie van een WCF service te maken 
    /// (ChannelFactory in te pakken). De user-name en password kunnen via een aparte klasse worden gezet.
    /// </summary>
    public class k_Service : k_ServiceInfo, IService, IDisposable
    {
        /// <summary>
        /// Het type van de ChannelFactory.
        /// </summary>
        private Type mk_ChannelFactoryType;

        /// <summary>
        /// De ChannelFactory.
        /// </summary>
        private ChannelFactory mk_ChannelFactory;

        /// <summary>
        /// De CreateChannel methode.
        /// </summary>
        private MethodInfo mk_ChannelFactoryGetChannel;

        /// <summary>
        /// De maximale ontvangen datagroote.
        /// </summary>
        private Int64 ml_MaxReceivedMessageSize;

        /// <summary>
        /// Instance van IUserNamePasswordSetter
        /// wordt toegekend in de constructor
        /// </summary>
        private IUserNamePasswordSetter mk_UserNamePasswordResolver;

        /// <summary>
        /// Specification about host certificate validation.
        /// </summary>
        private ClientCertificateSettings certificateSettings;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public k_Service()
        {
        }

        /// <summary>
        /// Nieuwe constructor die object met serviceinformatie accepteert
        /// </summary>
        /// <param name="ak_ServiceInfo">the service information</param>
        /// <param name="ak_UserNamePasswordResolver">the user name password resolver</param>
        public k_Service(IServiceInfo ak_ServiceInfo, IUserNamePasswordSetter ak_UserNamePasswordResolver)
            : this(ak_ServiceInfo.Address, ak_ServiceInfo.Binding, ak_ServiceInfo.ContractTypeName,
            ak_ServiceInfo.TransferMode, ak_ServiceInfo.KnownTypes, ak_UserNamePasswordResolver, null)
        {
        }

        /// <summary>
        /// Initializeert een nieuwe instantie van de k_Service klasse 
        /// gebruikmakend van het opgegeven adres, binding-type en contract-type-naam.
        /// </summary>
        /// <param name="as_Address">het adres van de service.</param>
        /// <param name="ae_Binding">het type waarmee aan de service verbonden kan worden.</param>
        /// <param name="as_ContractTypeName">De Assembly gekwalificeerde naam van het contract type dat deze service implementeert.</param>
        /// <param name="ae_TransferMode">De transport mode.</param>
        /// <param name="ak_KnownTypes">De Assembly gekwalificeerde namen van de typen die bekend zijn bij dit contract.</param>
        /// <param name="ak_UserNamePasswordResolver">De aanbieder van gebruikersnaam en/of wachtwoord.</param>
        /// <param name="certificateSettings">De certificaatinstellingen.</param>
        public k_Service(string as_Address, e_Binding ae_Binding, string as_ContractTypeName,
            TransferMode ae_TransferMode, string[] ak_KnownTypes, IUserNamePasswordSetter ak_UserNamePasswordResolver, ClientCertificateSettings certificateSettings)
            : base(as_Address, ae_Binding, as_ContractTypeName, ae_TransferMode, ak_KnownTypes)
        {
            mk_UserNamePasswordResolver = ak_UserNamePasswordResolver;
            this.certificateSettings = certificateSettings;
        }

        /// <summary>
        /// Vertragingsmethode om de ChannelFactory te sluiten.
        /// </summary>
        /// <param name="ak_Factory">De ChannelFactory.</param>
        private void DisposeFactory(object ak_Factory)
        {
            //  Wacht drie minuten om ervoor te zorgen dat alle asynchrone aanroepen voltooid kunnen worden.
            Thread.Sleep(180000);
            ((ChannelFactory)ak_Factory).CloseGracefully();
        }

        /// <summary>
        /// Kopieert waarden van kendmerken van de maximale grote in bytes van de array.
        /// </summary>
        /// <param name="ak_Quotas">De dictionary reader quotas gebruikt om de grenzen te bepalen van prestaties te beningen.</param>
        /// <remarks>
        /// Alle kenmerken worden op de maximale waarden ingesteld.
        /// </remarks>
        private void SetXmlReaderQuotas(XmlDictionaryReaderQuotas ak_Quotas)
        {
            ak_Quotas.MaxArrayLength = XmlDictionaryReaderQuotas.Max.MaxArrayLength;
            ak_Quotas.MaxBytesPerRead = XmlDictionaryReaderQuotas.Max.MaxBytesPerRead;
            ak_Quotas.MaxDepth = XmlDictionaryReaderQuotas.Max.MaxDepth;
            ak_Quotas.MaxNameTableCharCount = XmlDictionaryReaderQuotas.Max.MaxNameTableCharCount;
            ak_Quotas.MaxStringContentLength = XmlDictionaryReaderQuotas.Max.MaxStringContentLength;
        }

        /// <summary>
        /// Creeert een nieuwe instantie van een specifieke service.
        /// (gelijk aan methode Create(TchannelFactory).CreateChannel();)
        /// </summary>
        /// <returns>Een object dat per service gedefinieerd wordt.</returns>
        public object CreateInstance()
        {
            // Null means no particular size is requested, so an existing non-faulted factory is
            // always reused.
            return CreateInstance(null);
        }

        /// <summary>
        /// Creeert een nieuwe instantie.
        /// </summary>
        /// <param name="al_MaxReceivedMessageSize">De maximale grootte van de ontvangen berichten.</param>
        /// <returns>instantie van het object</returns>
        public object CreateInstance(Int64? al_MaxReceivedMessageSize)
        {
            //  Maak alleen een nieuwe ChannelFactory wanneer er nog geen is, de huidige faulted is
            //  of een grotere maximale berichtgrootte gevraagd wordt.
            if (mk_ChannelFactory == null || 
                mk_ChannelFactory.State == CommunicationState.Faulted ||
                (al_MaxReceivedMessageSize.HasValue && ml_MaxReceivedMessageSize < al_MaxReceivedMessageSize.Value))
            {
                if (mk_ChannelFactory != null)
                {
                    if (mk_ChannelFactory.State == CommunicationState.Faulted)
                    {
                        // A faulted factory cannot be closed normally, so it is aborted at once
                        // instead of being queued for the delayed close.
                        mk_ChannelFactory.Abort();
                    }
                    else
                    {
                        // The replaced factory is still open and may have channels with calls in
                        // flight, so it is closed on a pool thread after DisposeFactory's
                        // three-minute delay instead of here; closing it now would cut those calls
                        // off.
                        ThreadPool.QueueUserWorkItem(DisposeFactory, mk_ChannelFactory);
                    }

                    // Cleared before the new factory is built, so if the binding switch below
                    // returns null, no stale factory is left behind.
                    mk_ChannelFactory = null;
                }

                Binding lk_Binding;
                IEndpointBehavior webBehavior = null;

                switch (Binding)
                {
                    //  Creeert WebHttp.
                    case WcfHost.e_Binding.Http:
                        var lk_WebHttpBinding =
                    new WebHttpBinding(WebHttpSecurityMode.Transport);
                        // Transport mode means HTTPS only. Basic credentials are sent in the HTTP
                        // header, protected by TLS.
                        lk_WebHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                        // Reader quotas are raised to their maximums for every binding, so large
                        // arrays, strings and deep graphs are not rejected by the XML reader.
                        SetXmlReaderQuotas(lk_WebHttpBinding.ReaderQuotas);

                        lk_WebHttpBinding.TransferMode = TransferMode;
                        if (al_MaxReceivedMessageSize.HasValue)
                        {
                            lk_WebHttpBinding.MaxReceivedMessageSize = al_MaxReceivedMessageSize.Value;
                            lk_WebHttpBinding.MaxBufferPoolSize = al_MaxReceivedMessageSize.Value;
                            // MaxBufferSize is an int while the requested size is an Int64, so it
                            // is clamped. For example, 3000000000 becomes 2147483647.
                            lk_WebHttpBinding.MaxBufferSize =
                                (int)Math.Min(al_MaxReceivedMessageSize.Value, int.MaxValue);
                        }
                        // Stores the size the binding actually uses, which is the binding default
                        // when no size was given. A later call asking for more than this value
                        // rebuilds the factory.
                        ml_MaxReceivedMessageSize = lk_WebHttpBinding.MaxReceivedMessageSize;
                        lk_Binding = lk_WebHttpBinding;

                        WebHttpBehavior lk_WebBehavior = new WebHttpBehavior();
                        lk_WebBehavior.DefaultOutgoingRequestFormat = WebMessageFormat.Json;
                        lk_WebBehavior.DefaultOutgoingResponseFormat = WebMessageFormat.Json;
                        lk_WebBehavior.DefaultBodyStyle = WebMessageBodyStyle.WrappedRequest;
                        webBehavior = lk_WebBehavior;
                        break;
                    //  Creeert een binaire binding op basis van named pipes.
                    case WcfHost.e_Binding.NetNamedPipe:
                        var lk_BinaryMessageEncodingBindingElement =
                            new BinaryMessageEncodingBindingElement();
                        SetXmlReaderQuotas(lk_BinaryMessageEncodingBindingElement.ReaderQuotas);

                        var lk_NamedPipeTransportBindingElement =
                            new NamedPipeTransportBindingElement();
                        lk_NamedPipeTransportBindingElement.TransferMode = TransferMode;
                        if (al_MaxReceivedMessageSize.HasValue)
                        {
                            lk_NamedPipeTransportBindingElement.MaxReceivedMessageSize = al_MaxReceivedMessageSize.Value;
                            lk_NamedPipeTransportBindingElement.MaxBufferPoolSize = al_MaxReceivedMessageSize.Value;
                            // Same int clamp as for WebHttp. For example, 5000000000 becomes
                            // 2147483647.
                            lk_NamedPipeTransportBindingElement.MaxBufferSize = (int)Math.Min(
                                al_MaxReceivedMessageSize.Value, int.MaxValue);
                        }
                        // Recorded for the same rebuild check as in the WebHttp case.
                        ml_MaxReceivedMessageSize = lk_NamedPipeTransportBindingElement.MaxReceivedMessageSize;
                        lk_Binding = new CustomBinding(lk_BinaryMessageEncodingBindingElement,
                            lk_NamedPipeTransportBindingElement);
                        break;

                    //  Creeert basis nettcp binding.
                    case WcfHost.e_Binding.Tcp:
                        var lk_NetTcpBinding = new NetTcpBinding(SecurityMode.Message);
                        // This binding ignores al_MaxReceivedMessageSize and always uses 268435456
                        // bytes, which is 256 × 1024 × 1024, or 256 MiB.
                        lk_NetTcpBinding.MaxReceivedMessageSize = 268435456L;
                        lk_NetTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
                        // Message security is combined with UserName credentials, so the name and
                        // password set by the resolver at the end are sent with each message.
                        lk_NetTcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;

                        SetXmlReaderQuotas(lk_NetTcpBinding.ReaderQuotas);
                        lk_Binding = lk_NetTcpBinding;
                        break;
                    default:
                        // An unrecognised binding yields null rather than a channel; callers must
                        // handle a null result.
                        return null;
                }

                //  Creeert ChannelFactory.
                mk_ChannelFactoryType = typeof(ChannelFactory<>).MakeGenericType(new[] { ContractType });
                // Uses ChannelFactory<T>'s (Binding, string address) constructor. T is only known
                // at runtime from ContractType, so the factory is built through reflection.
                mk_ChannelFactory = (ChannelFactory)Activator.CreateInstance(mk_ChannelFactoryType,
                    new object[] { lk_Binding, Address });

                // Picks the parameterless CreateChannel overload, which uses the endpoint address
                // given to the factory's constructor.
                mk_ChannelFactoryGetChannel = mk_ChannelFactoryType.GetMethod("CreateChannel", new Type[] { });

                if (certificateSettings != null)
                {
                    mk_ChannelFactory.Credentials.ServiceCertificate.Authentication.RevocationMode = 
                        certificateSettings.HostCertificateRevocationMode;
                    mk_ChannelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = 
                        certificateSettings.HostCertificateValidationMode;

                    // A client certificate is loaded from the store only when a search value is
                    // set. Without one, only the host-certificate validation settings above apply.
                    if (certificateSettings.SearchValue != null)
                    {
                        mk_ChannelFactory.Credentials.ClientCertificate.SetCertificate(certificateSettings.StoreLocation, 
                            certificateSettings.StoreName,
                            certificateSettings.FindType, 
                            certificateSettings.SearchValue);
                    }
                }

                if (webBehavior != null)
                {
                    // Only the WebHttp case sets this behavior. It makes requests and responses
                    // JSON and wraps request parameters by name.
                    mk_ChannelFactory.Endpoint.Behaviors.Add(webBehavior);
                }

                //  Verkrijg de knowntypes van het ingesloten contract en voeg deze latere types toe.
                foreach (var lk_OperationDescription in mk_ChannelFactory.Endpoint.Contract.Operations)
                {
                    //  maximale items in grafiek?
                    // Mono adds no DataContractSerializerOperationBehavior to an operation.
                    var lk_SerializerBehavior = lk_OperationDescription.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if (lk_SerializerBehavior != null)
                    {
                        lk_SerializerBehavior.MaxItemsInObjectGraph = 500000000;
                    }
                    // Every known type is added to every operation of the contract, not only to
                    // the operations that use it.
                    foreach (string ls_KnownTypeName in KnownTypes)
                    {
                        try
                        {
                            // throwOnError is true, so an unresolved name goes to the catch
                            // instead of adding null to KnownTypes.
                            lk_OperationDescription.KnownTypes.Add(Type.GetType(ls_KnownTypeName, true));
                        }
                        catch
                        {
                            int li_IndexOf = ls_KnownTypeName.IndexOf(',');
                            // With fewer than two commas there is nothing to strip, so the
                            // original load error is rethrown.
                            if (li_IndexOf == -1)
                                throw;
                            li_IndexOf = ls_KnownTypeName.IndexOf(',', li_IndexOf + 1);
                            if (li_IndexOf == -1)
                                throw;
                            string ls_Name = ls_KnownTypeName.Substring(0, li_IndexOf);
                            // If the shortened name also fails, this exception escapes and no
                            // factory is returned. mk_ChannelFactory has already been assigned at
                            // that point.
                            lk_OperationDescription.KnownTypes.Add(Type.GetType(ls_Name, true));
                        }
                    }
                }

                //  Verkrijg gebruikersnaam en wachtwoord.
                if (mk_UserNamePasswordResolver != null)
                    mk_UserNamePasswordResolver.Set(mk_ChannelFactory.Credentials.UserName);
            }

            // Every call creates a new channel from the shared, cached factory. The factory is
            // rebuilt only under the three conditions above.
            return mk_ChannelFactoryGetChannel.Invoke(mk_ChannelFactory, null);
        }

        /// <summary>
        /// Creeert een nieuwe instantie met standaard.
        /// </summary>
        /// <param name="al_MaxReceivedMessageSize">op te geven maximale grootte.</param>
        /// <param name="ak_ChannelFaultedHandler">op te geven handler.</param>
        /// <returns>Het object.</returns>
        public object CreateInstance(Int64? al_MaxReceivedMessageSize, EventHandler ak_ChannelFaultedHandler)
        {
            object loh_Object = CreateInstance(al_MaxReceivedMessageSize);
            ((IChannel)loh_Object).Faulted += ak_ChannelFaultedHandler;
            return loh_Object;
        }

        /// <summary>
        /// Geeft een disposed object vrij.
        /// </summary>
        public void Dispose()
        {
            if (mk_ChannelFactory == null) return;
            // Closes the current factory directly. A factory replaced earlier is still waiting for
            // its own delayed close on the pool thread.
            mk_ChannelFactory.CloseGracefully();
            mk_ChannelFactoryType = null;
            mk_ChannelFactoryGetChannel = null;
        }

        /// <summary>
        /// Overschreven; geeft een tekenreekst terug die de huidige instantie vertegenwoordigt.
        /// </summary>
        /// <returns>
        /// Een tekenreeks die de serviceinformatie toont + statusinfo van dit object.
        /// </returns>
        public override string ToString()
        {
            string ls_ToString = base.ToString();

            if (mk_ChannelFactory == null)
                return ls_ToString;

            // Adds the factory's communication state, such as Opened or Faulted, to the service
            // information.
            return ls_ToString + " (" + mk_ChannelFactory.State + ")";
        }
    }
}
