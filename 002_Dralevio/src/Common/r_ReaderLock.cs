/*
 * Holds a reader lock for its lifetime: the constructor acquires the lock and Dispose releases it,
 * for use in a using block. The one-argument form waits up to one day, 86,400,000 ms, and
 * AcquireReaderLock throws ApplicationException on timeout.
 */
namespace Dralevio.Common
{
    using System;
    using System.Threading;

    public struct r_ReaderLock : IDisposable
    {
        private ReaderWriterLock mk_Locker;

        public r_ReaderLock(ReaderWriterLock ak_Locker)
            : this(ak_Locker, (Int32) TimeSpan.FromDays(1).TotalMilliseconds)
        {
        }

        public r_ReaderLock(ReaderWriterLock ak_Locker, Int32 ai_MillisecondsTimeout)
        {
            if (ak_Locker == null) throw new ArgumentNullException("ak_Locker");

            mk_Locker = ak_Locker;
            ak_Locker.AcquireReaderLock(ai_MillisecondsTimeout);
        }

        public void Dispose()
        {
            mk_Locker.ReleaseReaderLock();
        }
    }
}
