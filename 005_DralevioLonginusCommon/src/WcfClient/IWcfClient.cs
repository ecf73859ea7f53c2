/*
 * WCF client contract. It keeps a refreshable list of services, creates typed sessions for a
 * contract interface, exposes the last exception, and raises channel events on a failed connect, a
 * received exception and a list refresh.
 */
using System;
using System.ServiceModel.Channels;

namespace Dralevio.Longinus.Common.WcfClient
{
	public interface IWcfClient : IDisposable
	{
		event Action<IChannel> OnChannelFailedToConnect;
		event Action<IChannel> OnChannelReceivedException;
		event Action<IChannel> OnServiceListRefreshed;

		IServiceSession<InterfaceT> CreateSession<InterfaceT>( Int64? al_MaxReceivedMessageSize )
			where InterfaceT : class;

		IServiceSession<InterfaceT> CreateSession<InterfaceT>(
			Int64? al_MaxReceivedMessageSize,
			bool ab_ThrowException )
			where InterfaceT : class;

		Exception LastException { get; }
		IService[] Services { get; }

		void RefreshServiceList();
	}
}
