/*
 * Service the host exposes on its internal endpoint so callers can list the advertised services.
 * It runs as one instance for all calls and returns exception details in faults. GetServiceInfos
 * reads the host's live endpoint snapshot and keeps the advertised entries whose binding overlaps
 * the requested mask.
 */
namespace Dralevio.Longinus.Common.WcfHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Description;

    /// <summary>
    /// WCF Host Service is a WCF Service that allows metadata-exchange
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    internal class k_WcfHostService : IWcfHostService
    {
        #region Constructor

        public k_WcfHostService(IWcfHost ak_WcfHost)
        {
            if (ak_WcfHost == null)
            {
                throw new ArgumentNullException("ak_WcfHost");
            }

            this.mk_WcfHost = ak_WcfHost;
        }

        #endregion

        #region Interface IWcfHostService

        public k_ServiceInfo[] GetServiceInfos(e_Binding ae_BindingMask)
        {
            var lk_Services = new List<k_ServiceInfo>();
            foreach (k_Service lk_Service in this.mk_WcfHost.Services)
            {
                // Example: an HTTP entry under mask Http|NetNamedPipe is kept with Binding Http,
                // and under mask Tcp it is dropped. Services gives each entry a single binding
                // flag, so the intersection is that flag.
                if (lk_Service.IsAdvertised && (lk_Service.Binding & ae_BindingMask) != 0)
                {
                    lk_Services.Add(new k_ServiceInfo(lk_Service.Address,
                                                      lk_Service.Binding & ae_BindingMask,
                                                      lk_Service.ContractTypeName,
                                                      lk_Service.TransferMode,
                                                      lk_Service.KnownTypes));
                }
            }

            return lk_Services.ToArray();
        }

        public bool HasServiceInfos()
        {
            // Reports whether any host is registered, the internal one included, not whether any
            // advertised service exists.
            return this.mk_WcfHost.HasServices;
        }

        #endregion

        #region Private Fields

        readonly IWcfHost mk_WcfHost;

        #endregion
    }
}
