/*
 * Creates service objects for the WCF dispatcher by reflection from a stored type and optional
 * constructor arguments; released instances get no extra handling here.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Dralevio.Longinus.Common.WcfHost
{
    internal class k_InstanceProvider : IInstanceProvider
    {
        private Type mk_InstanceType;
        private object[] mk_Parameters;

        public k_InstanceProvider(Type ak_InstanceType, object[] ak_Parameters)
        {
            mk_InstanceType = ak_InstanceType;
            mk_Parameters = ak_Parameters;
        }

        public object GetInstance(InstanceContext ak_InstanceContext, Message ak_Message)
        {
            // Picks the constructor whose signature matches the stored argument array; a null
            // array selects the parameterless one.
            return Activator.CreateInstance(mk_InstanceType, mk_Parameters);
        }

        public object GetInstance(InstanceContext ak_InstanceContext)
        {
            // This overload ignores the stored arguments and needs a public parameterless
            // constructor.
            return Activator.CreateInstance(mk_InstanceType);
        }

        public void ReleaseInstance(InstanceContext ak_InstanceContext, object ak_Instance)
        {

        }
    }
}
