/*
 * Creates the firewall, NAT and port helpers when initialized, registers them with the supplied
 * service locator and also answers lookups for them itself. Initialize must run before FindService
 * or Dispose has anything to return or release. Dispose removes the registrations and then
 * releases the helpers in the reverse of their creation order.
 */
using System;

using Dralevio.Common;
using Dralevio.Common.Components;
using NLog;

namespace Dralevio.Longinus.Common.Networking
{
    public class k_NetworkingComponent : IComponent, IServiceLocator, IDisposable
    {
        #region Construction

        private static Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private IServiceLocator mk_SvLocator;
        private IFirewallHelper mk_FirewallHelper;
        private INatHelper mk_NatHelper;
        private IPortHelper mk_PortHelper;

        #endregion

        #region IComponent Members

        public void Initialize(IServiceLocator ak_SvLocator, Object ak_Arguments)
        {
            mk_SvLocator = ak_SvLocator;

            // Create picks the helper suited to the running Windows version. The NAT helper needs
            // the scheduler taken from the same locator.
            mk_FirewallHelper = k_FirewallHelper.Create();
            mk_NatHelper  = new k_NatHelper(ak_SvLocator.Find<IScheduler>());
            mk_PortHelper = new k_PortHelper();

            // Each helper is registered with TryRegister, and Dispose later unregisters the same
            // instances.
            mk_SvLocator.TryRegister<IFirewallHelper>(mk_FirewallHelper);
            mk_SvLocator.TryRegister<INatHelper>(mk_NatHelper);
            mk_SvLocator.TryRegister<IPortHelper>(mk_PortHelper);

            Log.Debug("NetworkingComponent initialized.");
        }

        #endregion 

        #region IServiceLocator Members

        public Object FindService(Type ak_Type)
        {
            // Matches the exact interface type only. A request for any other type, or any call
            // before Initialize, returns null.
            if (ak_Type == typeof(INatHelper))
            {
                return mk_NatHelper;
            }
            else if (ak_Type == typeof(IFirewallHelper))
            {
                return mk_FirewallHelper;
            }
            else if (ak_Type == typeof(IPortHelper))
            {
                return mk_PortHelper;
            }

            return null;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Unregistering first and then clearing mk_SvLocator makes a second Dispose skip this
            // block. The null checks below likewise make repeated calls do nothing.
            if (mk_SvLocator != null)
            {
                mk_SvLocator.TryUnregister<IFirewallHelper>(mk_FirewallHelper);
                mk_SvLocator.TryUnregister<INatHelper>(mk_NatHelper);
                mk_SvLocator.TryUnregister<IPortHelper>(mk_PortHelper);
                mk_SvLocator = null;
            }

            if (mk_PortHelper != null)
            {
                // Helpers are disposed only when they implement IDisposable, and each field is
                // cleared either way.
                if (mk_PortHelper is IDisposable)
                {
                    (mk_PortHelper as IDisposable).Dispose();
                }
                mk_PortHelper = null;
            }

            if (mk_NatHelper != null)
            {
                if (mk_NatHelper is IDisposable)
                {
                    (mk_NatHelper as IDisposable).Dispose();
                }
                mk_NatHelper = null;
            }

            if (mk_FirewallHelper != null)
            {
                if (mk_FirewallHelper is IDisposable)
                {
                    (mk_FirewallHelper as IDisposable).Dispose();
                }
                mk_FirewallHelper = null;
            }
        }

        #endregion
    }
}
