/*
 * Decides access to WCF requests. After the base check, requests to registered public paths pass;
 * otherwise a process-wide list of authentication methods is asked, in order, for a principal. The
 * first applicable method that needs no authentication grants access outright, and the first that
 * returns a principal has it installed as the request's security context identity. With no
 * principal, the HTTP response gets status 401 with a Basic challenge and access is denied.
 * Methods are static and shared by every instance, while public paths belong to one instance.
 */
using NLog;
using Dralevio.Common;
using System;
using System.Collections.Generic;
using System.IdentityModel.Policy;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Dralevio.Longinus.Common.WcfHost.Authentication
{
    public class WcfServiceAuthorizationManager : ServiceAuthorizationManager
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances; additions and removals lock on the list itself.
        /// </summary>
        private static List<IAuthenticationMethod> authenticationMethods = new List<IAuthenticationMethod>(4);
        /// <summary>
        /// Paths compared case-insensitively against the request's Via path and its parent path.
        /// </summary>
        List<string> publicResources = new List<string>();

        /// <summary>
        /// Add an authentication method to WCF Server Authentication
        /// </summary>
        /// <param name="method"></param>
        public static void AddAuthenticationMethod(IAuthenticationMethod method)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            lock (authenticationMethods)
            {
                authenticationMethods.Add(method);
            }
        }

        /// <summary>
        /// Removes an authentication method.
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        public static bool RemoveAuthenticationMethod(IAuthenticationMethod method)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            lock (authenticationMethods)
            {
                return authenticationMethods.Remove(method);
            }
        }

        /// <summary>
        /// Remove all authentication methods. This effectively makes the server not requiring
        /// authentication.
        /// </summary>
        public static void RemoveAllAuthenticationMethods()
        {
            lock (authenticationMethods)
            {
                // Clears the shared list for every instance.
                authenticationMethods.RemoveAll(m => true);
            }
        }

        /// <summary>
        /// Add a public resource. This resource is available for anyone. It is basically telling
        /// that authorization is not required for this resource.
        /// </summary>
        /// <param name="resiurceAbsolutePath"></param>
        public void AddPublicResource(string resiurceAbsolutePath)
        {
            publicResources.Add(resiurceAbsolutePath.EnsureStarts('/'));
        }

        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            Log.Trace("WcfService: CheckAccessCore - enter");
            // A denial by the base manager ends the check before public paths are considered.
            if (!base.CheckAccessCore(operationContext))
            {
                Log.Trace("WcfService: CheckAccessCore - base access denied");
                return false;
            }
            if (operationContext != null && operationContext.RequestContext != null && operationContext.RequestContext.RequestMessage != null)
            {
                // For "/api/items/list" the full path is tried first, then, cut at the last '/',
                // the parent "/api/items"; only one level up is checked.
                string resource = operationContext.RequestContext.RequestMessage.Properties.Via.AbsolutePath;
                if (publicResources.Any(res => string.Equals(res, resource, StringComparison.OrdinalIgnoreCase)))
                {
                    return true;
                }
                int index = resource.LastIndexOf('/');
                if (index != -1)
                {
                    resource = resource.Substring(0, index).EnsureStarts('/');
                }

                if (publicResources.Any(res => string.Equals(res, resource, StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Trace("WcfService: CheckAccessCore - public resource found.");
                    return true;
                }
            }
            IPrincipal principal = null;

            // Methods that are not applicable are skipped, and one that throws is logged and
            // passed over, so the next method still gets its turn.
            foreach (var method in authenticationMethods)
            {
                if (method.IsApplicable(operationContext))
                {
                    try
                    {
                        // Access granted this way installs no security context.
                        if (!method.IsAuthenticationRequired(operationContext))
                        {
                            Log.Trace("WcfService: CheckAccessCore - no authentication required.");
                            return true;
                        }
                        principal = method.AuthenticateAndGetPrincipal(operationContext);
                        if (principal != null)
                        {
                            // The first principal found wins; later methods are not asked.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(ex, "WcfService: authorization failed. Exception: " + ex.Message);
                    }
                }
            }
            // Also reached when the list is empty or every method throws.
            if (principal == null)
            {
                Log.Debug("WcfService: Unauthorized: Principal not found");
                SetResponse(HttpStatusCode.Unauthorized);
                return false;
            }
            else
            {
                Log.Debug("WcfService: Unauthorized: Principal not found");
            }

            PrincipalAuthorizationPolicy policy = new PrincipalAuthorizationPolicy(principal);
            // The principal is wrapped in a single-policy security context and attached to the
            // incoming message, creating the security property if the message has none.
            ServiceSecurityContext securityContext = new ServiceSecurityContext(new List<IAuthorizationPolicy>() { policy }.AsReadOnly());

            if (operationContext.IncomingMessageProperties.Security != null)
            {
                operationContext.IncomingMessageProperties.Security.ServiceSecurityContext = securityContext;
            }
            else
            {
                operationContext.IncomingMessageProperties.Security = new System.ServiceModel.Security.SecurityMessageProperty() { ServiceSecurityContext = securityContext };
            }

            securityContext.AuthorizationContext.Properties["Identities"] = new List<IIdentity>() { principal.Identity };
            Log.Trace("WcfService: CheckAccessCore - authorized '{0}. Name: {1}'", principal.Identity, principal.Identity.Name);

            return true;
        }


        /// <summary>
        /// Writes the status into the current operation's HTTP response property, reusing an
        /// existing one or adding one, and for 401 also adds a WWW-Authenticate Basic challenge.
        /// </summary>
        private void SetResponse(HttpStatusCode httpStatusCode)
        {
            object value;
            if (!OperationContext.Current.OutgoingMessageProperties.TryGetValue(HttpResponseMessageProperty.Name, out value))
            {
                value = new HttpResponseMessageProperty();
                OperationContext.Current.OutgoingMessageProperties.Add(HttpResponseMessageProperty.Name, value);
            }
            (value as HttpResponseMessageProperty).StatusCode = httpStatusCode;
            if (httpStatusCode == HttpStatusCode.Unauthorized)
            {
                (value as HttpResponseMessageProperty).Headers["WWW-Authenticate"] = "Basic realm=\"\"";
            }
        }
    }
}
