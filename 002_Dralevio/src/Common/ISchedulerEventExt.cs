/*
 * Extension methods that advance a scheduler event's NextRun by whole Intervals;
 * SetNextRunToFuture returns false only for a past event whose Interval is not positive, and true
 * otherwise.
 */
namespace Dralevio.Common
{
    using System;

    public static class ISchedulerEventExt
    {
        public static Boolean IsPeriodic(this ISchedulerEvent schedulerEvent)
        {
            return schedulerEvent.Interval.Ticks > 0;
        }

        public static void IncrementNextRun(this ISchedulerEvent schedulerEvent)
        {
            schedulerEvent.NextRun += schedulerEvent.Interval;
        }

        public static void IncrementNextRunFromNow(this ISchedulerEvent schedulerEvent, DateTime utcNow)
        {
            // Counts missed runs plus one: NextRun 10:00, Interval 5 min, now 10:12 gives 12/5 =
            // 2, plus 1 = 3, so NextRun becomes 10:15.
            var numIncrements = (utcNow - schedulerEvent.NextRun).Ticks / schedulerEvent.Interval.Ticks + 1;
            schedulerEvent.NextRun = schedulerEvent.NextRun.AddTicks(numIncrements * schedulerEvent.Interval.Ticks);
        }

        public static Boolean SetNextRunToFuture(this ISchedulerEvent schedulerEvent)
        {
            // Attempts to account for issues w/ system time differences and slow timer granularity.
            var utcNow = DateTime.UtcNow;
            // With an Interval of ten seconds or more, a NextRun up to one second old still counts
            // as due and is left unchanged.
            if (schedulerEvent.Interval >= TimeSpan.FromSeconds(10))
                utcNow = utcNow.AddSeconds(-1);

            if (schedulerEvent.NextRun >= utcNow)
                return true;

            if (!schedulerEvent.IsPeriodic())
                return false;

            schedulerEvent.IncrementNextRunFromNow(utcNow);
            return true;
        }
    }
}
