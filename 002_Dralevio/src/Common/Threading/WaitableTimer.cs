using System;
using System.Threading;
using System.ComponentModel;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using Dralevio.Common.Win32Api;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Threading
{
    public class WaitableTimer : WaitHandle
    {
        public WaitableTimer() :
            this(true)
        { }
        
        private ManualResetEvent stoppedEvent = new ManualResetEvent (false);
        private bool manual;

        /// <summary>
        /// Tries the names "WaitableTimer0", "WaitableTimer1", ... until creation does not report
        /// an existing object; each timer thus gets its own named kernel object.
        /// </summary>
        public WaitableTimer(bool manual)
        {
            this.manual = manual;
            string name = typeof(WaitableTimer).Name;
            int i = 0;
            while (true)
            {
                try
                {
                    this.SafeWaitHandle = Kernel32Lib.CreateWaitableTimer(IntPtr.Zero, manual, name + i.ToString());
                }
                catch (Win32Exception e)
                {
                    // Only an object that already exists moves on to the next name; any other
                    // failure is rethrown.
                    if (e.NativeErrorCode != Kernel32Lib.ERROR_ALREADY_EXISTS)
                        throw e;
                    i++;
                    continue;
                }
                break;
            }
        }

        public WaitableTimer(string name, bool manual)
        {
            this.manual = manual;
            this.SafeWaitHandle = Kernel32Lib.CreateWaitableTimer(IntPtr.Zero, manual, name);
        }

        public WaitableTimer(string name)
            : this(name, true)
        { }

        public WaitableTimer(
            TimerCallback callback,
            Object state,
            TimeSpan relStartTime,
            TimeSpan period,
            bool allowResumeFromStandBy
            ) :
            this(period.Ticks == 0)
        {
            this.Start(callback, state, relStartTime, period, allowResumeFromStandBy);
        }

        public WaitableTimer(
            TimerCallback callback,
            Object state,
            DateTime startUtcTime,
            TimeSpan period,
            bool allowResumeFromStandBy
            ) :
            this(period.Ticks == 0)
        {
            this.Start(callback, state, startUtcTime, period, allowResumeFromStandBy);
        }

        private void Start (TimerCallback callback, Object state, Int64 dueTimeTicks, int periodInMs, bool allowResumeFromStandBy)
        {
            // Each Start gets its own stop event; setting the previous one ends a worker left from
            // an earlier Start, and the new worker does not exit at once.
            this.stoppedEvent.Set();
            this.stoppedEvent = new ManualResetEvent (false);
            ManualResetEvent stopped = this.stoppedEvent;
            if (!Kernel32Lib.SetWaitableTimer(this.SafeWaitHandle, ref dueTimeTicks, periodInMs, null, IntPtr.Zero, allowResumeFromStandBy))
                throw new Win32Exception (Marshal.GetLastWin32Error());
            if (null == callback)
                return;

            AsyncOperation callbackAsyncOp = AsyncOperationManager.CreateOperation(callback);
            ThreadPool.QueueUserWorkItem(unused =>
            {
                WaitHandle[] handles = { this, stopped };
                // WaitAny returns 0 only for the timer; index 1, the stop event, ends the loop.
                while (0 == WaitHandle.WaitAny(handles))
                {
                    // Posting through the AsyncOperation runs the callback on the synchronization
                    // context captured at Start, for example the UI thread, instead of this pool
                    // thread.
                    callbackAsyncOp.Post(s => callback(s), state);
                    // A one-shot timer would stay signalled under manual reset, so without this
                    // break the callback would be posted in a tight loop.
                    if (periodInMs == 0)
                        break;
                    // A periodic manual-reset timer stays signalled, so the period is paced here.
                    if (this.manual && stopped.WaitOne(periodInMs))
                        break;
                }
                callbackAsyncOp.OperationCompleted();
            });
        }

        /// <summary>
        /// Throws an inherited Win32Exception if a Windows API function fails.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <param name="relStartTime"></param>
        /// <param name="period"></param>
        /// <param name="allowResumeFromSuspend"></param>
        public void Start (TimerCallback callback, Object state, TimeSpan relStartTime, TimeSpan period, bool allowResumeFromSuspend)
        {
            // A negative due time tells SetWaitableTimer the time is relative, in 100-nanosecond
            // units; 5 seconds becomes -50,000,000 ticks.
            Start(callback, state, -relStartTime.Ticks, (int)period.TotalMilliseconds, allowResumeFromSuspend);
        }

        /// <summary>
        /// Throws a Win32Exception if a Windows API function fails.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="state"></param>
        /// <param name="startUtcTime"></param>
        /// <param name="period"></param>
        /// <param name="allowResumeFromSuspend"></param>
        public void Start (TimerCallback callback, Object state, DateTime startUtcTime, TimeSpan period, bool allowResumeFromSuspend)
        {
            // A positive due time is absolute, as a UTC file time.
            Start(callback, state, startUtcTime.ToFileTimeUtc(), (int)period.TotalMilliseconds, allowResumeFromSuspend);
        }

        public void Stop()
        {
            // Signalled first so the worker thread leaves its wait loop even if cancelling the
            // timer is skipped.
            this.stoppedEvent.Set();
            if (!this.SafeWaitHandle.IsClosed)
                Kernel32Lib.CancelWaitableTimer (this.SafeWaitHandle);
        }

        public override void Close()
        {
            // Stop runs before the handle is closed, since the worker still waits on this handle.
            this.Stop();
            base.Close();
        }
    }
}
