/*
 * Describes a service endpoint by address, binding kind, contract type and type name, WCF transfer
 * mode and known type names.
 */
using System;
using System.ServiceModel;

namespace Dralevio.Longinus.Common.WcfHost
{
	public interface IServiceInfo
	{
		String Address { get; set; }
		e_Binding Binding { get; set; }
		Type ContractType { get; }
		string ContractTypeName { get; set; }
		TransferMode TransferMode { get; set; }
		string[] KnownTypes { get; set; }
	}
}
