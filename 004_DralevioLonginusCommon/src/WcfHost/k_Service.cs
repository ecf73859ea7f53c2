namespace Dralevio.Longinus.Common.WcfHost
{
    /// <summary>
    /// Service description plus an advertised flag. k_WcfHostService returns only services whose
    /// IsAdvertised is true.
    /// </summary>
    public class k_Service : k_ServiceInfo, IService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="k_Service"/> class.
        /// </summary>
        public k_Service()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="k_Service"/> class.
        /// </summary>
        public k_Service(k_ServiceInfo ak_ServiceInfo, bool ab_Advertised)
            : this(ak_ServiceInfo.Address, ak_ServiceInfo.Binding, ak_ServiceInfo.ContractTypeName, ak_ServiceInfo.TransferMode, ak_ServiceInfo.KnownTypes, ab_Advertised)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="k_Service"/> class.
        /// </summary>
        /// <param name="as_Address"></param>
        /// <param name="ae_BindingName"></param>
        /// <param name="as_ContractTypeName"></param>
        /// <param name="ae_TransferMode"></param>
        /// <param name="ab_Advertised"></param>
        public k_Service(string as_Address, e_Binding ae_BindingName, string as_ContractTypeName, System.ServiceModel.TransferMode ae_TransferMode, string[] ak_KnownTypes, bool ab_Advertised)
            : base(as_Address, ae_BindingName, as_ContractTypeName, ae_TransferMode, ak_KnownTypes)
        {
            // The flag stays settable later through IsAdvertised; the other values come from the
            // base class.
            this.mb_Advertised = ab_Advertised;
        }

        #region Interface IService

        public bool IsAdvertised
        {
            get
            {
                return this.mb_Advertised;
            }
            set
            {
                this.mb_Advertised = value;
            }
        }

        #endregion
        private bool mb_Advertised;
    }
}
