/*
 * Upgrades a reader lock to a writer lock only while a caller-given condition holds.
 */
using System.Threading;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Concurrency;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
    internal static class LockHelpers
    {
        internal static bool TryUpgradeLock(ReaderWriterLock rwLock, Function<bool> condition)
        {
            LockCookie cookie;
            cookie = default(LockCookie);
            return TryUpgradeLock(rwLock, condition, ref cookie);
        }

        internal static bool TryUpgradeLock(ReaderWriterLock rwLock, Function<bool> condition, ref LockCookie cookie)
        {
            // Every path returns with a lock held: the writer lock on true and the reader lock on
            // false, which the caller must release.
            rwLock.AcquireReaderLock(-1);
            if (!condition()) {
                return false;
            }

            // The upgrade can let another writer in first, so the condition is checked again, and
            // a failed check downgrades back to the reader lock.
            cookie = rwLock.UpgradeToWriterLock(-1);
            if (condition()) {
                return true;
            }

            rwLock.DowngradeFromWriterLock(ref cookie);
            return false;
        }
    }
}
