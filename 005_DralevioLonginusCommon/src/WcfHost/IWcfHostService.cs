/*
 * Service contract that lets clients list a host's service infos filtered by a binding mask, or
 * ask whether any exist.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Dralevio.Longinus.Common.WcfHost
{
	[ServiceContract]
	public interface IWcfHostService
	{
		[OperationContract]
		[WebGet( UriTemplate = "ServiceInfos?BindingMask={ae_BindingMask}" )]
		k_ServiceInfo[] GetServiceInfos( e_Binding ae_BindingMask );

		[OperationContract]
		bool HasServiceInfos();
	}
}
