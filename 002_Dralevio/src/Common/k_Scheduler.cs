/*
 * Schedules callbacks on one background thread: a loop takes the events whose UTC NextRun has
 * passed, removes the non-periodic ones, then outside the lock advances and executes each. The
 * event list is also the monitor, so AddEvent and Stop pulse it to wake the sleeping thread, which
 * otherwise waits until the earliest future NextRun or at most a minute. The Create methods only
 * build events; they run only after AddEvent and Start.
 */
namespace Dralevio.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Runs its events on one background thread at their UTC NextRun. Periodic events stay and
    /// advance in PrepareToExecution; other events are removed once run. The short overloads run
    /// the callback asynchronously, one call at a time.
    /// </summary>
    public class k_Scheduler : IScheduler
    {
        /// <summary>
        /// The cap means a NextRun changed through its setter, without AddEvent pulsing, is still
        /// noticed within one minute.
        /// </summary>
        private const int mi_MaxWaitMs = 60000;

        private readonly List<ISchedulerEvent> mk_Events = new List<ISchedulerEvent>();
        private Thread mk_Thread;
        /// <summary>
        /// Read and written only under the mk_Events lock, which it shares with Run.
        /// </summary>
        private bool mb_Running;

        public bool IsRunning
        {
            get { lock (mk_Events) return mb_Running; }
        }

        public void AddEvent(ISchedulerEvent ak_Event)
        {
            if (ak_Event == null) throw new ArgumentNullException("ak_Event");

            lock (mk_Events)
            {
                mk_Events.Add(ak_Event);
                // Wakes Run from its wait so an event due before the current wake time is not
                // delayed by up to a minute.
                Monitor.PulseAll(mk_Events);
            }
        }

        public bool ContainsEvent(ISchedulerEvent ak_Event)
        {
            lock (mk_Events) return mk_Events.Contains(ak_Event);
        }

        public bool RemoveEvent(ISchedulerEvent ak_Event)
        {
            lock (mk_Events) return mk_Events.Remove(ak_Event);
        }

        public ICallbackSchedulerEvent CreateDailyEvent(TimerCallback ak_Handler, Object ak_State, TimeSpan ar_TimeOfDayUtc)
        {
            return CreateDailyEvent(ak_Handler, ak_State, ar_TimeOfDayUtc, true, 1);
        }

        public ICallbackSchedulerEvent CreateDailyEvent(TimerCallback ak_Handler, Object ak_State, TimeSpan ar_TimeOfDayUtc, bool ab_Asynchronous, int ai_MaxParallelCalls)
        {
            // The first run is today at that time, or tomorrow when it has passed.
            var lr_UtcNow = DateTime.UtcNow;
            // Example: at 22:00 UTC with 06:00 requested, today's 06:00 has passed, so the first
            // run is tomorrow at 06:00; at exactly 06:00 it is not earlier, so it runs today.
            var lr_NextRun = lr_UtcNow.Date + ar_TimeOfDayUtc;
            if (lr_NextRun < lr_UtcNow)
                lr_NextRun = lr_NextRun.AddDays(1);

            return new k_CallbackSchedulerEvent(ak_Handler, ak_State, lr_NextRun, TimeSpan.FromDays(1), ab_Asynchronous, ai_MaxParallelCalls);
        }

        public ICallbackSchedulerEvent CreateOneTimeEvent(TimerCallback ak_Handler, Object ak_State, DateTime ar_TimeUtc)
        {
            return CreateOneTimeEvent(ak_Handler, ak_State, ar_TimeUtc, true, 1);
        }

        public ICallbackSchedulerEvent CreateOneTimeEvent(TimerCallback ak_Handler, Object ak_State, DateTime ar_TimeUtc, bool ab_Asynchronous, int ai_MaxParallelCalls)
        {
            return new k_CallbackSchedulerEvent(ak_Handler, ak_State, ar_TimeUtc, TimeSpan.Zero, ab_Asynchronous, ai_MaxParallelCalls);
        }

        public ICallbackSchedulerEvent CreatePeriodicEvent(TimerCallback ak_Handler, Object ak_State, DateTime ar_StartTimeUtc, TimeSpan ar_Period)
        {
            return CreatePeriodicEvent(ak_Handler, ak_State, ar_StartTimeUtc, ar_Period, true, 1);
        }

        public ICallbackSchedulerEvent CreatePeriodicEvent(TimerCallback ak_Handler, Object ak_State, DateTime ar_StartTimeUtc, TimeSpan ar_Period, bool ab_Asynchronous, int ai_MaxParallelCalls)
        {
            // A zero Interval marks a one-time event, so a periodic event needs a strictly
            // positive period.
            if (ar_Period <= TimeSpan.Zero) throw new ArgumentOutOfRangeException("ar_Period");

            return new k_CallbackSchedulerEvent(ak_Handler, ak_State, ar_StartTimeUtc, ar_Period, ab_Asynchronous, ai_MaxParallelCalls);
        }

        public void Start()
        {
            lock (mk_Events)
            {
                if (mb_Running)
                    return;

                mb_Running = true;
                // Creating the thread under the lock ensures that two concurrent Start calls start
                // only one thread; IsBackground keeps it from holding the process open.
                mk_Thread = new Thread(Run) { IsBackground = true, Name = "k_Scheduler" };
                mk_Thread.Start();
            }
        }

        /// <summary>
        /// Waits for the scheduler thread, unless called from a synchronous callback.
        /// </summary>
        public void Stop()
        {
            Thread lk_Thread;
            lock (mk_Events)
            {
                if (!mb_Running)
                    return;

                // Clearing the flag under the lock and pulsing ends Run's wait at once, and Run
                // sees the flag on its next scan.
                mb_Running = false;
                Monitor.PulseAll(mk_Events);
                lk_Thread = mk_Thread;
                mk_Thread = null;
            }

            // A synchronous callback runs on the scheduler thread, and joining that thread from
            // itself would never return.
            if (lk_Thread != Thread.CurrentThread)
                lk_Thread.Join();
        }

        private void Run()
        {
            var lk_Due = new List<ISchedulerEvent>();

            while (true)
            {
                lock (mk_Events)
                {
                    var lr_UtcNow = DateTime.UtcNow;
                    // The wake time starts one minute ahead and drops to the earliest future
                    // NextRun found in the scan.
                    var lr_Wake = lr_UtcNow.AddMilliseconds(mi_MaxWaitMs);

                    lk_Due.Clear();
                    foreach (var lk_Event in mk_Events)
                    {
                        if (lk_Event.NextRun <= lr_UtcNow)
                            lk_Due.Add(lk_Event);
                        else if (lk_Event.NextRun < lr_Wake)
                            lr_Wake = lk_Event.NextRun;
                    }

                    // This check comes before any due event runs, so nothing starts once Stop has
                    // cleared the flag.
                    if (!mb_Running)
                        return;

                    if (lk_Due.Count == 0)
                    {
                        // Ceiling rounds up so a gap of 2500.3 ms waits 2501 ms instead of waking
                        // just early and rescanning; Wait releases the lock so AddEvent and Stop
                        // can enter.
                        Monitor.Wait(mk_Events, (int) Math.Ceiling((lr_Wake - lr_UtcNow).TotalMilliseconds));
                        continue;
                    }

                    // One-time events leave the list before they run, so each runs once; periodic
                    // events stay.
                    foreach (var lk_Event in lk_Due)
                        if (!lk_Event.IsPeriodic())
                            mk_Events.Remove(lk_Event);
                }

                // Callbacks run outside the lock, so they may add and remove events.
                foreach (var lk_Event in lk_Due)
                {
                    // NextRun moves forward before Execute, so the next scan does not pick the
                    // event again, even if Execute skips the call because too many are still
                    // running.
                    lk_Event.PrepareToExecution();
                    lk_Event.Execute();
                }
            }
        }
    }
}
