using System.Threading;

namespace Daldario.Synchronization.Extensions
{
    /// <summary>
    /// Helper class for convenient use the terminology of <see cref="ReaderWriterLockSlim" />.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>
        /// Creates read lock in a using block.
        /// </summary>
        /// <param name="readerWriterLock">SlimRWLocks</param>
        /// <returns>New read-locker</returns>
        public static ReadLocker ReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            // The returned struct should be taken in a using statement so that Dispose releases
            // the lock even when the block throws.
            return new ReadLocker(readerWriterLock);
        }

        /// <summary>
        /// Create upgradable read lock in a using block with support for lock upgrades.
        /// </summary>
        /// <param name="readerWriterLock">SlimRWLocks</param>
        /// <returns>New upgradable-read-locker</returns>
        public static UpgradeableReadLocker UpgradeableReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            // To write afterwards, call EnterWriteLock on the result rather than WriteLock on the
            // same lock, since entering a plain write lock while holding an upgradeable read is
            // not allowed.
            return new UpgradeableReadLocker(readerWriterLock);
        }


        /// <summary>
        /// Create write lock in a using block.
        /// </summary>
        /// <param name="readerWriterLock">SlimRWLocks</param>
        /// <returns>New write-locker</returns>
        public static WriteLocker WriteLock(this ReaderWriterLockSlim readerWriterLock)
        {
            // Each call enters the lock once, and the result must be disposed once.
            return new WriteLocker(readerWriterLock);
        }
    }
}
