/*
 * Discovers the services a remote host publishes and opens typed sessions to them. The constructor
 * builds one of three WCF bindings, a channel factory for the host's discovery endpoint and its
 * credentials, then forces a first refresh. Each refresh asks the host for the service
 * descriptions that match the binding and turns them into k_Service entries, putting the computer
 * address in place of "<host>". Later refreshes run only once mi_NextRefreshTicks has passed, and
 * a communication failure moves that deadline to the error interval instead. Refresh and session
 * lookup share a lock on the channel factory, and results are reported through three events and
 * LastException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Xml;
using e_Binding = Dralevio.Longinus.Common.WcfHost.e_Binding;

namespace Dralevio.Longinus.Common.WcfClient
{
    /// <summary>
    /// Credential setter that copies the user name and password given at construction into every
    /// credential it is handed.
    /// </summary>
    public class SimpleUserNameSetter : IUserNamePasswordSetter
    {
        private string userName;
        private string password;

        public SimpleUserNameSetter(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        public void Set(UserNamePasswordClientCredential clientCredential)
        {
            if (clientCredential == null)
            {
                throw new ArgumentNullException(nameof(clientCredential));
            }

            clientCredential.UserName = userName;
            clientCredential.Password = password;
        }
    }

    public class k_WcfClient : IWcfClient, IDisposable
    {
        // Private members:

        private e_Binding me_Binding;
        /// <summary>
        /// Normal refresh interval in milliseconds, taken from the constructor's TimeSpan; for
        /// example, 20 minutes gives 1,200,000.
        /// </summary>
        private int mi_RefreshTicks;
        /// <summary>
        /// Interval used instead after a communication failure, also in milliseconds.
        /// </summary>
        private int mi_ErrorRefreshTicks;
        private string ms_ComputerAddress;
        private Binding mk_Binding;
        private ChannelFactory<Dralevio.Longinus.Common.WcfHost.IWcfHostService> mk_ChannelFactory;
        /// <summary>
        /// Services from the last refresh. Each attempt replaces the list with an empty one first,
        /// so it is empty after a failed refresh; Dispose sets it to null.
        /// </summary>
        private List<IService> mk_Services;
        private IUserNamePasswordSetter mk_UserNamePasswordSetter;
        private ClientCertificateSettings certificateSettings;
        /// <summary>
        /// Environment.TickCount value after which the next non-forced refresh runs; it is compared
        /// using a wrapping difference.
        /// </summary>
        private int mi_NextRefreshTicks;

        // Construction:

        public k_WcfClient(
            e_Binding ae_Binding,
            string as_ComputerAddress,
            string as_HostBaseAddress,
            TimeSpan ar_RefreshTime,
            TimeSpan ar_ErrorRefreshTime) : this(ae_Binding, as_ComputerAddress, as_HostBaseAddress, ar_RefreshTime, ar_ErrorRefreshTime, null, null)
        {
        }

        public k_WcfClient(
            e_Binding ae_Binding,
            string as_ComputerAddress,
            string as_HostBaseAddress,
            TimeSpan ar_RefreshTime,
            TimeSpan ar_ErrorRefreshTime,
            IUserNamePasswordSetter ak_UserNamePasswordSetter,
            ClientCertificateSettings certificateSettings)
        {
            if (as_HostBaseAddress == null)
            {
                throw new ArgumentNullException("as_HostBaseName");
            }

            me_Binding = ae_Binding;
            mi_RefreshTicks = (int)ar_RefreshTime.TotalMilliseconds;
            mi_ErrorRefreshTicks = (int)ar_ErrorRefreshTime.TotalMilliseconds;
            ms_ComputerAddress = as_ComputerAddress;
            this.certificateSettings = certificateSettings;

            IEndpointBehavior outEndpointBehavior = null;
            switch (me_Binding)
            {
                case e_Binding.Http:
                    // The HTTP binding uses transport security (HTTPS) with Basic authentication,
                    // and the WebHttpBehavior below makes requests and responses JSON with wrapped
                    // request bodies.
                    WebHttpBinding webHttpBinding = new WebHttpBinding(WebHttpSecurityMode.Transport);
                    webHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                    // 256 << 20 is 268,435,456 bytes (256 MiB), the same limit set on all three
                    // bindings.
                    webHttpBinding.MaxReceivedMessageSize = 256 << 20;

                    mk_Binding = webHttpBinding;
                    outEndpointBehavior = new WebHttpBehavior()
                    {
                        DefaultOutgoingRequestFormat = System.ServiceModel.Web.WebMessageFormat.Json,
                        DefaultOutgoingResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json,
                        DefaultBodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.WrappedRequest
                    };
                    break;
                case e_Binding.NetNamedPipe:
                    // Named pipes run without WCF security, and no reader quotas are raised for
                    // this binding.
                    NetNamedPipeBinding namedPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    namedPipeBinding.MaxReceivedMessageSize = 256 << 20;
                    mk_Binding = namedPipeBinding;
                    break;
                case e_Binding.Tcp:
                    // TCP uses message-level security with user name credentials, and its XML
                    // reader quotas are raised to their maximums.
                    NetTcpBinding netTcpBinding = new NetTcpBinding(SecurityMode.Message);
                    netTcpBinding.MaxReceivedMessageSize = 256 << 20;
                    SetXmlReaderQuotas(netTcpBinding.ReaderQuotas);
                    netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
                    netTcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;

                    mk_Binding = netTcpBinding;
                    break;
                default:
                    throw new ArgumentException("Binding \"" + ae_Binding.ToString() + "\" is not supported.", nameof(ae_Binding));
            }

            string fs_Address = string.Format(
                "{0}://{1}/{2}/{3}",
                mk_Binding.Scheme,
                as_ComputerAddress,
                as_HostBaseAddress,
                "WcfHost");

            mk_ChannelFactory = new ChannelFactory<Dralevio.Longinus.Common.WcfHost.IWcfHostService>(mk_Binding, fs_Address);

            // The host certificate checks are applied whenever settings are given; a client
            // certificate is looked up in the store only when SearchValue is set.
            if (this.certificateSettings != null)
            {
                mk_ChannelFactory.Credentials.ServiceCertificate.Authentication.RevocationMode = certificateSettings.HostCertificateRevocationMode;
                mk_ChannelFactory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = certificateSettings.HostCertificateValidationMode;

                if (certificateSettings.SearchValue != null)
                {
                    mk_ChannelFactory.Credentials.ClientCertificate.SetCertificate(
                        certificateSettings.StoreLocation,
                        certificateSettings.StoreName,
                        certificateSettings.FindType,
                        certificateSettings.SearchValue);
                }
            }

            if (outEndpointBehavior != null)
            {
                mk_ChannelFactory.Endpoint.Behaviors.Add(outEndpointBehavior);
            }
            // The same setter is also kept and passed on to each k_Service that a refresh creates.
            if (ak_UserNamePasswordSetter != null)
            {
                ak_UserNamePasswordSetter.Set(mk_ChannelFactory.Credentials.UserName);
            }
            mk_UserNamePasswordSetter = ak_UserNamePasswordSetter;

            // This refresh is forced so that the list is filled at once. A failure does not throw
            // here; it is left in LastException, and no handler can be subscribed to the events
            // yet.
            TryRefreshServicesInternal(true);
        }

        /// <summary>
        /// Raises the TCP reader limits to the library maxima. String content length takes the
        /// larger of that maximum and 1 &lt;&lt; 20 (1,048,576), so it is never below 1 MiB.
        /// </summary>
        private static void SetXmlReaderQuotas(XmlDictionaryReaderQuotas ak_Quotas)
        {
            ak_Quotas.MaxArrayLength = XmlDictionaryReaderQuotas.Max.MaxArrayLength;
            ak_Quotas.MaxBytesPerRead = XmlDictionaryReaderQuotas.Max.MaxBytesPerRead;
            ak_Quotas.MaxDepth = XmlDictionaryReaderQuotas.Max.MaxDepth;
            ak_Quotas.MaxNameTableCharCount = XmlDictionaryReaderQuotas.Max.MaxNameTableCharCount;
            ak_Quotas.MaxStringContentLength = Math.Max(XmlDictionaryReaderQuotas.Max.MaxStringContentLength, 1 << 20);
        }

        // Private methods:

        private void HandleWcfHostException(IChannel ak_Channel, Exception ak_Ex)
        {
            string ls_Message = "Unable to retrieve data from " + nameof(Dralevio.Longinus.Common.WcfHost.IWcfHostService);
            if (ak_Ex != null)
            {
                ls_Message += ": " + ak_Ex.ToString();
            }
            else
            {
                ls_Message += ", stack: " + new StackFrame(true).ToString();
            }

            // Unlike a communication failure, this leaves the refresh deadline at the normal
            // interval.
            OnChannelReceivedException?.Invoke(ak_Channel);
            LastException = ak_Ex;
        }

        private void HandleServiceListRefreshed(IChannel ak_Channel)
        {
            // A successful refresh clears LastException, which allows CreateSession to try a
            // forced refresh again.
            OnServiceListRefreshed?.Invoke(ak_Channel);
            LastException = null;
        }

        private void HandleCommunicationException(IChannel ak_Channel, CommunicationException ak_Ex)
        {
            Trace.TraceWarning("Unable to connect to " + nameof(Dralevio.Longinus.Common.WcfHost.IWcfHostService) + ": " + ak_Ex.ToString());

            OnChannelFailedToConnect?.Invoke(ak_Channel);

            LastException = ak_Ex;
            // This overrides the deadline set at the start of the refresh, so the next attempt
            // comes after the error interval, for example 20,000 ms later.
            mi_NextRefreshTicks = Environment.TickCount + mi_ErrorRefreshTicks;
        }

        /// <summary>
        /// Fault callback given to every service channel. It reports the fault and aborts the
        /// channel, then probes the host with a short-lived discovery channel so that an
        /// unreachable host moves the refresh deadline to the error interval.
        /// </summary>
        private void ChannelFaultedHandler(object ak_Sender, EventArgs ak_EventArgs)
        {
            var lk_Channel = (IChannel)ak_Sender;

            try
            {
                Trace.TraceWarning("ChannelFaultedHandler, stack: " + new StackFrame(true).ToString());
                OnChannelReceivedException?.Invoke(lk_Channel);
                // Errors from handlers or from Abort are swallowed so that the probe still runs.
                lk_Channel?.Abort();
            }
            catch
            {
            }

            // A faulted discovery channel is not probed again.
            if (lk_Channel is Dralevio.Longinus.Common.WcfHost.IWcfHostService)
            {
                return;
            }

            lk_Channel = null;

            try
            {
                // HasServiceInfos serves only as a reachability check. Its result is ignored, and
                // failures other than CommunicationException are dropped.
                lk_Channel = (IChannel)mk_ChannelFactory.CreateChannel();
                ((Dralevio.Longinus.Common.WcfHost.IWcfHostService)lk_Channel).HasServiceInfos();
            }
            catch (CommunicationException ex)
            {
                HandleCommunicationException(lk_Channel, ex);
            }
            catch
            {
            }
            finally
            {
                lk_Channel?.CloseGracefully();
            }
        }

        private bool TryRefreshServicesInternal(bool ab_Force)
        {
            int li_TickNow = Environment.TickCount;

            if (!ab_Force)
            {
                // Skips the refresh while the deadline has not passed. The wrapping difference
                // keeps the comparison valid when TickCount or the deadline wraps around.
                if (unchecked(li_TickNow - mi_NextRefreshTicks) < 0)
                {
                    return true;
                }
            }

            // The deadline is set before the attempt. A communication failure replaces it with the
            // error deadline; any other outcome keeps the normal one.
            mi_NextRefreshTicks = li_TickNow + mi_RefreshTicks;

            IChannel lk_Channel = null;

            // Serializes refreshes with the service lookup in CreateSessionInternal.
            lock (mk_ChannelFactory)
            {
                try
                {
                    // Old services are disposed and an empty list is installed before the host is
                    // contacted, so a failed refresh leaves no services.
                    DisposeServiceList();
                    mk_Services = new List<IService>();

                    lk_Channel = (IChannel)mk_ChannelFactory.CreateChannel();
                    var lk_ServiceInfos = ((Dralevio.Longinus.Common.WcfHost.IWcfHostService)lk_Channel).GetServiceInfos(me_Binding);

                    foreach (Dralevio.Longinus.Common.WcfHost.k_ServiceInfo lk_Info in lk_ServiceInfos)
                    {
                        string ls_Address = lk_Info.Address;
                        ls_Address = ls_Address.Replace("<host>", ms_ComputerAddress);

                        mk_Services.Add(new k_Service(
                            ls_Address,
                            lk_Info.Binding,
                            lk_Info.ContractTypeName,
                            lk_Info.TransferMode,
                            lk_Info.KnownTypes,
                            mk_UserNamePasswordSetter,
                            certificateSettings));
                    }

                    HandleServiceListRefreshed(lk_Channel);

                    return true;
                }
                catch (CommunicationException ex)
                {
                    HandleCommunicationException(lk_Channel, ex);
                    return false;
                }
                catch (Exception ex)
                {
                    HandleWcfHostException(lk_Channel, ex);
                    return false;
                }
                finally
                {
                    // The discovery channel is closed on every path, whether the refresh succeeded
                    // or failed.
                    if (lk_Channel != null)
                    {
                        lk_Channel.CloseGracefully();
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the list before disposing it, so mk_Services never refers to disposed services;
        /// each entry must implement IDisposable.
        /// </summary>
        private void DisposeServiceList()
        {
            List<IService> lk_Svs = mk_Services;
            mk_Services = null;

            if (lk_Svs == null)
            {
                return;
            }

            foreach (IService lk_Sv in lk_Svs)
            {
                ((IDisposable)lk_Sv).Dispose();
            }
        }

        /// <summary>
        /// Refreshes if due (or always when forced), then returns a session over the first service
        /// whose contract type is exactly InterfaceT, or null when none matches.
        /// </summary>
        private IServiceSession<InterfaceT> CreateSessionInternal<InterfaceT>(long? al_MaxReceivedMessageSize, bool ab_ForceRefresh)
            where InterfaceT : class
        {
            TryRefreshServicesInternal(ab_ForceRefresh);

            lock (mk_ChannelFactory)
            {
                foreach (k_Service lk_Sv in mk_Services)
                {
                    if (lk_Sv.ContractType == typeof(InterfaceT))
                    {
                        // ChannelFaultedHandler is passed so that faults on the new channel feed
                        // back into this client's reporting and probing.
                        return new k_WcfSession<InterfaceT>((InterfaceT)lk_Sv.CreateInstance(al_MaxReceivedMessageSize, ChannelFaultedHandler));
                    }
                }
            }

            return null;
        }

        public event Action<IChannel> OnChannelFailedToConnect;
        public event Action<IChannel> OnChannelReceivedException;
        public event Action<IChannel> OnServiceListRefreshed;

        public IServiceSession<InterfaceT> CreateSession<InterfaceT>(long? al_MaxReceivedMessageSize)
            where InterfaceT : class
        {
            return CreateSession<InterfaceT>(al_MaxReceivedMessageSize, true);
        }

        public IServiceSession<InterfaceT> CreateSession<InterfaceT>(long? al_MaxReceivedMessageSize, bool ab_ThrowException)
            where InterfaceT : class
        {
            try
            {
                // The first try uses the current list if it is still fresh. A forced refresh is
                // tried only when that finds nothing and no failure is recorded in LastException,
                // for example for a service the host added after the list was loaded.
                var lk_Session = CreateSessionInternal<InterfaceT>(al_MaxReceivedMessageSize, false);
                if (lk_Session == null && LastException == null)
                {
                    lk_Session = CreateSessionInternal<InterfaceT>(al_MaxReceivedMessageSize, true);
                }
                if (lk_Session != null)
                {
                    return lk_Session;
                }
            }
            catch (CommunicationException ex)
            {
                // Failures outside the refresh itself, such as while creating the service
                // instance, are recorded the same way, with no channel to report.
                HandleCommunicationException(null, ex);

                if (ab_ThrowException)
                {
                    throw new k_WcfClientException(
                        "Communication exception creating session: " + ex.Message,
                        ex);
                }
            }
            catch (Exception lk_Ex)
            {
                HandleWcfHostException(null, lk_Ex);

                if (ab_ThrowException)
                {
                    throw new k_WcfClientException(
                        "Exception creating session: " + lk_Ex.Message,
                        lk_Ex);
                }
            }

            // The count is -1 when the list is null, as after Dispose.
            Trace.TraceWarning("No interface for " + typeof(InterfaceT).Name + " found, the list contains " + (mk_Services != null ? mk_Services.Count : -1) + " items");
            // When throwing, a recorded failure takes precedence over "not found", so callers see
            // why the lookup came up empty.
            if (ab_ThrowException)
            {
                if (LastException != null)
                {
                    throw new k_WcfClientException(
                        "Exception creating session: " + LastException.Message,
                        LastException);
                }
                else
                {
                    throw new k_WcfServiceNotFoundException(typeof(InterfaceT));
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes if due, then returns a copy of the list, so callers can keep the array across
        /// later refreshes.
        /// </summary>
        public IService[] Services
        {
            get
            {
                TryRefreshServicesInternal(false);
                return mk_Services.ToArray();
            }
        }

        /// <summary>
        /// Failure from the last refresh or session attempt; null after a successful refresh.
        /// </summary>
        public Exception LastException { get; private set; }

        public void RefreshServiceList()
        {
            // Forces a refresh and rethrows the recorded failure if the refresh failed.
            if (!TryRefreshServicesInternal(true) && LastException != null)
            {
                throw LastException;
            }
        }

        public void Dispose()
        {
            // Services are disposed before the factory is closed and released.
            DisposeServiceList();
            if (mk_ChannelFactory != null)
            {
                mk_ChannelFactory.CloseGracefully();
            }
            mk_ChannelFactory = null;
        }
    }
}
