using System;
using System.Collections.Generic;
using System.ServiceModel.Description;

namespace Dralevio.Longinus.Common.WcfHost
{
    /// <summary>
    /// Класс описывает endpoint'ы связанные с контрактом
    /// </summary>
    internal class k_EndpointInfo
    {
        /// <summary>
        /// A config is required. The object starts with no active bindings and an empty endpoint
        /// list, so callers can add endpoints without null checks.
        /// </summary>
        public k_EndpointInfo(k_ServiceConfig ak_ServiceConfig)
        {
            if (ak_ServiceConfig == null)
                throw new ArgumentNullException("ak_ServiceConfig");

            ServiceConfig = ak_ServiceConfig;
            ActiveBindings = e_Binding.None;
            ServiceEndpoints = new List<ServiceEndpoint>();
        }

        /// <summary>
        /// Свойство указывает, кокой endpoint является активным.
        /// </summary>
        public e_Binding ActiveBindings { get; set; }

        /// <summary>
        /// Конфигурация сервиса
        /// </summary>
        public k_ServiceConfig ServiceConfig { get; set; }

        /// <summary>
        /// ServiceEndpoints
        /// </summary>
        public List<ServiceEndpoint> ServiceEndpoints { get; set; }
    }
}
