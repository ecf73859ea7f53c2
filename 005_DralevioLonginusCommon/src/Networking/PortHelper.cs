/*
 * Declares a contract for choosing a free TCP or UDP port, optionally within a caller-given range.
 */
using System;

namespace Dralevio.Longinus.Common.Networking
{
	public enum e_Protocol
	{
		Tcp,
		Udp
	}

	public interface IPortHelper
	{
		Int32 FindPort( e_Protocol ae_Protocol );

		Int32 FindPort(
			e_Protocol ae_Protocol,
			Int32 ai_PortMin,
			Int32 ai_PortMax );
	}
}
