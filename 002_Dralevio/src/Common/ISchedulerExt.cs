/*
 * Convenience extensions that pair each of the scheduler's Create methods with AddEvent, so one
 * call both builds a daily, one-time or periodic callback event and registers it. Each overload
 * passes its arguments through unchanged and returns the event object it added, which the caller
 * can keep to refer to that event later. The longer overloads also forward the asynchronous flag
 * and maxParallelCalls; the shorter ones leave those to the scheduler's own Create overloads.
 */
namespace Dralevio.Common
{
    using System;
    using System.Threading;

    public static class ISchedulerExt
    {
        public static ICallbackSchedulerEvent AddDailyEvent(this IScheduler scheduler, TimerCallback handler, Object state, TimeSpan timeOfDayUtc)
        {
            // The event is created before it is added, so if creation throws, nothing has been
            // registered.
            var schedulerEvent = scheduler.CreateDailyEvent(handler, state, timeOfDayUtc);
            scheduler.AddEvent(schedulerEvent);
            return schedulerEvent;
        }

        public static ICallbackSchedulerEvent AddDailyEvent(this IScheduler scheduler, TimerCallback handler, Object state, TimeSpan timeOfDayUtc, Boolean asynchronous, Int32 maxParallelCalls)
        {
            var schedulerEvent = scheduler.CreateDailyEvent(handler, state, timeOfDayUtc, asynchronous, maxParallelCalls);
            scheduler.AddEvent(schedulerEvent);
            return schedulerEvent;
        }

        public static ICallbackSchedulerEvent AddOneTimeEvent(this IScheduler scheduler, TimerCallback handler, Object state, DateTime timeUtc)
        {
            var schedulerEvent = scheduler.CreateOneTimeEvent(handler, state, timeUtc);
            scheduler.AddEvent(schedulerEvent);
            return schedulerEvent;
        }

        public static ICallbackSchedulerEvent AddOneTimeEvent(this IScheduler scheduler, TimerCallback handler, Object state, DateTime timeUtc, Boolean asynchronous, Int32 maxParallelCalls)
        {
            var schedulerEvent = scheduler.CreateOneTimeEvent(handler, state, timeUtc, asynchronous, maxParallelCalls);
            scheduler.AddEvent(schedulerEvent);
            return schedulerEvent;
        }

        /// <summary>
        /// startTimeUtc and period go to CreatePeriodicEvent as given; no range check happens here.
        /// </summary>
        public static ICallbackSchedulerEvent AddPeriodicEvent(this IScheduler scheduler, TimerCallback handler, Object state, DateTime startTimeUtc, TimeSpan period)
        {
            var schedulerEvent = scheduler.CreatePeriodicEvent(handler, state, startTimeUtc, period);
            scheduler.AddEvent(schedulerEvent);
            return schedulerEvent;
        }

        public static ICallbackSchedulerEvent AddPeriodicEvent(this IScheduler scheduler, TimerCallback handler, Object state, DateTime startTimeUtc, TimeSpan period, Boolean asynchronous, Int32 maxParallelCalls)
        {
            var schedulerEvent = scheduler.CreatePeriodicEvent(handler, state, startTimeUtc, period, asynchronous, maxParallelCalls);
            scheduler.AddEvent(schedulerEvent);
            return schedulerEvent;
        }
    }
}
