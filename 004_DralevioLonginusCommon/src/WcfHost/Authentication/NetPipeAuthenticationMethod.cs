/*
 * Recognizes calls that arrived over a named pipe by the scheme of the message's Via address. It
 * reads the request message when a request context exists and the incoming message properties
 * otherwise. Such calls need no authentication and yield no principal.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;

namespace Dralevio.Longinus.Common.WcfHost.Authentication
{
	/// <summary>
	/// Authentication method from a client.
	/// </summary>
	public class NetPipeAuthenticationMethod : IAuthenticationMethod
	{
		#region Interface IAuthenticationMethod

		public Boolean IsApplicable(OperationContext operationContext)
		{
			if (operationContext.RequestContext != null)
			{
				return operationContext.RequestContext.RequestMessage.Properties.Via.Scheme == Uri.UriSchemeNetPipe;
			}
			else
			{
				return operationContext.IncomingMessageProperties.Via.Scheme == Uri.UriSchemeNetPipe;
			}
		}

		public Boolean IsAuthenticationRequired(OperationContext operationContext)
		{
			return false;
		}

		public IPrincipal AuthenticateAndGetPrincipal(OperationContext operationContext)
		{
			return null;
		}
		#endregion
	}
}
