/*
 * Contract for a WCF authentication scheme: whether it applies to a call, whether authentication
 * is required, and the caller's principal.
 */
using System.Security.Principal;
using System.ServiceModel;

namespace Dralevio.Longinus.Common.WcfHost.Authentication
{
    public interface IAuthenticationMethod
    {
        bool IsApplicable(OperationContext operationContext);
        bool IsAuthenticationRequired(OperationContext operationContext);
        IPrincipal AuthenticateAndGetPrincipal(OperationContext operationContext);
    }
}
