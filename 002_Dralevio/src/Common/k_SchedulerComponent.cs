/*
 * Component that, on Initialize, creates and starts a k_Scheduler, registers it with the given
 * service locator, and answers FindService for IScheduler only, returning null for any other type.
 * Dispose unregisters the scheduler and stops it. The locator check makes a repeated Dispose, or a
 * Dispose before Initialize, do nothing.
 */
namespace Dralevio.Common
{
    using System;
    using Dralevio.Common.Components;

    public class k_SchedulerComponent : IComponent, IServiceLocator, IDisposable
    {
        private IServiceLocator mk_SvLocator;
        private IScheduler mk_Scheduler;

        #region IComponent Members

        public void Initialize(IServiceLocator ak_SvLocator, Object ak_Arguments)
        {
            mk_SvLocator = ak_SvLocator;
            mk_Scheduler = new k_Scheduler();
            mk_Scheduler.Start();
            mk_SvLocator.TryRegister(mk_Scheduler);
        }

        public Object FindService(Type ak_Type)
        {
            return ak_Type == typeof(IScheduler) ? mk_Scheduler : null;
        }

        public void Dispose()
        {
            if (mk_SvLocator == null)
                return;

            mk_SvLocator.TryUnregister(mk_Scheduler);
            mk_SvLocator = null;

            if (mk_Scheduler == null)
                return;

            mk_Scheduler.Stop();
            mk_Scheduler = null;
        }

        #endregion
    }
}
