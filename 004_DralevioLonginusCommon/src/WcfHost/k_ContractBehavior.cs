/*
 * A WCF contract behavior whose only working hook is on the service side: when dispatch is built,
 * it swaps in an instance provider that constructs service objects of the stored type from the
 * stored constructor arguments. The client, binding-parameter and validation hooks do nothing.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Dralevio.Longinus.Common.WcfHost
{
    /// <summary>
    /// Класс определяет поведение контракта и задаёт поставщика экземпляров сервиса
    /// </summary>
    internal class k_ContractBehavior : IContractBehavior
    {
        private Type mk_InstanceType;
        private object[] mk_Parameters;

        public k_ContractBehavior(Type ak_InstanceType, object[] ak_Parameters)
        {
            mk_InstanceType = ak_InstanceType;
            mk_Parameters = ak_Parameters;
        }

        public void AddBindingParameters(ContractDescription ak_ContractDescription, ServiceEndpoint ak_Endpoint, BindingParameterCollection ak_BindingParameters)
        {
        }

        public void ApplyClientBehavior(ContractDescription ak_ContractDescription, ServiceEndpoint ak_Endpoint, ClientRuntime ak_ClientRuntime)
        {

        }

        public void ApplyDispatchBehavior(ContractDescription ak_ContractDescription, ServiceEndpoint ak_Endpoint, DispatchRuntime ak_DispatchRuntime)
        {
            // Each dispatch runtime gets a new provider, but all of them receive the same
            // parameter array, so every instance gets the same argument objects.
            ak_DispatchRuntime.InstanceProvider = new k_InstanceProvider(mk_InstanceType, mk_Parameters);
        }

        public void Validate(ContractDescription ak_ContractDescription, ServiceEndpoint ak_Endpoint)
        {

        }
    }
}
