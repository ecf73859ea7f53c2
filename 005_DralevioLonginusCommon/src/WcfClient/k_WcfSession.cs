/*
 * Wraps a WCF client channel for the service interface TInterface and closes it when disposed. The
 * channel is either created from a binding and an address, or passed in, in which case it must
 * also implement IChannel. It is exposed through S and through an implicit conversion. Close and
 * Dispose shut the channel down with CloseGracefully and then clear S, so a second call does
 * nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dralevio.Longinus.Common.WcfClient
{
	//-----------------------------------------------------------------------
	public class k_WcfSession<TInterface> : IServiceSession<TInterface>, IDisposable where TInterface : class
	{
		/// <summary>
		/// The constructors that take no timeout use this value; Dispose later passes it to Close.
		/// </summary>
		public static readonly TimeSpan DefaultCloseTimeout = TimeSpan.FromSeconds(10);

		private TimeSpan closeTimeout;

		// -----------------------------------------------------------------------
		public TInterface S
		{
			get;
			private set;
		}

		// -----------------------------------------------------------------------
		public k_WcfSession(Binding binding, string remoteAddress, TimeSpan closeTimeout)
		{
			// Only the channel is kept, not the ChannelFactory that created it.
			S = new ChannelFactory<TInterface>(binding, remoteAddress).CreateChannel();
			this.closeTimeout = closeTimeout;
		}

		// -----------------------------------------------------------------------
		public k_WcfSession(Binding binding, string remoteAddress)
		{
			S = new ChannelFactory<TInterface>(binding, remoteAddress).CreateChannel();
			closeTimeout = DefaultCloseTimeout;
		}

		// -----------------------------------------------------------------------
		public k_WcfSession(TInterface channelInterface, TimeSpan closeTimeout)
		{
			if (channelInterface == null)
				throw new ArgumentNullException("channelInterface");
			// Checked at construction because Close casts S to IChannel.
			if (!(channelInterface is IChannel))
				throw new ArgumentException("Value does not implement IChannel.", "channelInterface");

			S = channelInterface;
			this.closeTimeout = closeTimeout;
		}

		// -----------------------------------------------------------------------
		public k_WcfSession(TInterface channelInterface)
		{
			if (channelInterface == null)
				throw new ArgumentNullException("channelInterface");
			if (!(channelInterface is IChannel))
				throw new ArgumentException("Value does not implement IChannel.", "channelInterface");

			S = channelInterface;
			closeTimeout = DefaultCloseTimeout;
		}

		//-----------------------------------------------------------------------
		public void Close(TimeSpan ar_Timeout)
		{
			if (S == null)
				return;

			((IChannel) S).CloseGracefully(ar_Timeout);
			// Clearing S makes later Close or Dispose calls return early. From then on, S and the
			// implicit conversion yield null.
			S = null;
		}
		
		//-----------------------------------------------------------------------
		public static implicit operator TInterface(k_WcfSession<TInterface> ak_WcfSession)
		{
			// The session must not be null, since S is read from it directly.
			return ak_WcfSession.S;
		}

		//-----------------------------------------------------------------------
		IChannel Channel
		{
			get
			{
				return (IChannel) S;
			}
		}

		//-----------------------------------------------------------------------
        public void Dispose()
		{
            // Uses the timeout chosen at construction, which is 10 seconds unless one was given.
            Close(this.closeTimeout);
		}
	}
}
