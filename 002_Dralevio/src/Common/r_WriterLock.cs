namespace Dralevio.Common
{
    using System;
    using System.Threading;

    /// <summary>
    /// Writer partner of r_ReaderLock. When the thread already holds the reader lock, it upgrades
    /// and Dispose downgrades back to the reader lock.
    /// </summary>
    public struct r_WriterLock : IDisposable
    {
        private ReaderWriterLock mk_Locker;
        private LockCookie mr_Cookie;
        private bool mb_Upgraded;

        public r_WriterLock(ReaderWriterLock ak_Locker)
            : this(ak_Locker, (Int32) TimeSpan.FromDays(1).TotalMilliseconds)
        {
        }

        public r_WriterLock(ReaderWriterLock ak_Locker, Int32 ai_MillisecondsTimeout)
        {
            if (ak_Locker == null) throw new ArgumentNullException("ak_Locker");

            mk_Locker = ak_Locker;
            mb_Upgraded = ak_Locker.IsReaderLockHeld;
            mr_Cookie = default(LockCookie);
            if (mb_Upgraded)
                mr_Cookie = ak_Locker.UpgradeToWriterLock(ai_MillisecondsTimeout);
            else
                ak_Locker.AcquireWriterLock(ai_MillisecondsTimeout);
        }

        public void Dispose()
        {
            if (mb_Upgraded)
                mk_Locker.DowngradeFromWriterLock(ref mr_Cookie);
            else
                mk_Locker.ReleaseWriterLock();
        }
    }
}
