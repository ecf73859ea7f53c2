/*
 * Extends service info with instance creation, optionally passing a maximum received message size.
 */
using System;
using Dralevio.Longinus.Common.WcfHost;

namespace Dralevio.Longinus.Common.WcfClient
{
	public interface IService : IServiceInfo
	{
		object CreateInstance();
		object CreateInstance( Int64? ai_MaxReceivedMessageSize );
	}
}
