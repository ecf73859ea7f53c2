namespace Dralevio.Common
{
    using System;
    using System.Threading;

    /// <summary>
    /// The daily, one-time and periodic events of k_Scheduler: a one-time event has a zero
    /// Interval. A call is skipped while ai_MaxParallelCalls calls of it are still running.
    /// </summary>
    public class k_CallbackSchedulerEvent : ICallbackSchedulerEvent
    {
        private readonly TimerCallback mk_Handler;
        private readonly bool mb_Asynchronous;
        private readonly int mi_MaxParallelCalls;
        private int mi_RunningCalls;

        public k_CallbackSchedulerEvent(TimerCallback ak_Handler, Object ak_State, DateTime ar_NextRunUtc, TimeSpan ar_Interval, bool ab_Asynchronous, int ai_MaxParallelCalls)
        {
            if (ak_Handler == null) throw new ArgumentNullException("ak_Handler");

            mk_Handler = ak_Handler;
            State = ak_State;
            NextRun = ar_NextRunUtc;
            Interval = ar_Interval;
            mb_Asynchronous = ab_Asynchronous;
            mi_MaxParallelCalls = ai_MaxParallelCalls;
        }

        public Object State { get; set; }

        public TimeSpan Interval { get; private set; }

        public DateTime NextRun { get; set; }

        public bool IsRunning
        {
            get { return Thread.VolatileRead(ref mi_RunningCalls) > 0; }
        }

        /// <summary>
        /// Moves a periodic event to its next run in the future, skipping missed runs.
        /// </summary>
        public void PrepareToExecution()
        {
            if (!this.IsPeriodic())
                return;

            this.IncrementNextRun();
            this.SetNextRunToFuture();
        }

        public void Execute()
        {
            if (Interlocked.Increment(ref mi_RunningCalls) > mi_MaxParallelCalls)
            {
                Interlocked.Decrement(ref mi_RunningCalls);
                return;
            }

            if (mb_Asynchronous)
                ThreadPool.QueueUserWorkItem(lk_State => Call());
            else
                Call();
        }

        private void Call()
        {
            try
            {
                mk_Handler(State);
            }
            finally
            {
                Interlocked.Decrement(ref mi_RunningCalls);
            }
        }
    }
}
