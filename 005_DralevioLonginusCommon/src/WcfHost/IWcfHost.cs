/*
 * Host contract. Hosts are registered by name, either from an existing instance or from a type
 * plus constructor arguments. Services are added, checked and removed by host name plus service
 * name.
 */
using System;

namespace Dralevio.Longinus.Common.WcfHost
{
	public interface IWcfHost
	{
		void AddHost( object ak_Instance, String as_Name );

		void AddHost( Type ak_Type, object[] ak_ConstructorParameters, String as_Name );

		void AddService( String as_HostName, String as_Name, k_ServiceConfig ak_ServiceConfig );

		bool ContainsService( String as_HostName, String as_Name );
		bool RemoveHost( String as_Name );
		bool RemoveService( String as_HostName, String as_Name );

		IService[] Services { get; }
		bool HasServices { get; }
	}
}
