/*
 * Defines the base exception for client-side service failures and an extension that shuts down any
 * WCF communication object. CloseGracefully attempts an orderly Close unless the object is already
 * faulted, and swallows any exception from Close. It then aborts whenever the object did not end
 * up Closed, so exceptions from Close never escape and the object is left closed or aborted.
 */
using System;
using System.ServiceModel;

namespace Dralevio.Longinus.Common.WcfClient
{
	//-----------------------------------------------------------------------
	//-----------------------------------------------------------------------
	public class k_WcfClientException : Exception
	{
		//-----------------------------------------------------------------------
		public k_WcfClientException(string as_Message)
			:this(as_Message, null)
		{
		}

		//-----------------------------------------------------------------------
		public k_WcfClientException(string as_Message, Exception ak_InnerException)
			: base(as_Message, ak_InnerException)
		{
		}
	}

	//-----------------------------------------------------------------------
	public static class k_CommunicationObjectExt
	{
		//-----------------------------------------------------------------------
		public static void CloseGracefully(this ICommunicationObject ak_CommObject)
		{
			// A faulted object cannot be closed in an orderly way, so Close is skipped and control
			// goes straight to Abort.
			if (ak_CommObject.State != CommunicationState.Faulted)
			{
				try
				{
					ak_CommObject.Close();
				}
// ReSharper disable once EmptyGeneralCatchClause
				catch
				{
				}
			}

			// Covers both a faulted object and a Close that threw or timed out.
			if (ak_CommObject.State != CommunicationState.Closed)
				ak_CommObject.Abort();
		}

		//-----------------------------------------------------------------------
		public static void CloseGracefully(this ICommunicationObject ak_CommObject, TimeSpan ar_Timeout)
		{
			// Same as above, except Close waits at most ar_Timeout. A timeout raises an exception
			// that is swallowed and then leads to Abort.
			if (ak_CommObject.State != CommunicationState.Faulted)
			{
				try
				{
					ak_CommObject.Close(ar_Timeout);
				}
// ReSharper disable once EmptyGeneralCatchClause
				catch
				{
				}
			}

			if (ak_CommObject.State != CommunicationState.Closed)
				ak_CommObject.Abort();
		}
	}
}
