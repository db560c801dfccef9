using System;
using System.Threading;

namespace Daldario.Synchronization
{
    /// <summary>
    /// Defines a locker that uses an upgradeable read lock from <see cref="ReaderWriterLockSlim"/>.
    /// </summary>
    public struct UpgradeableReadLocker : IDisposable
    {
        /// <summary>
        /// Only one thread at a time can hold the upgradeable read, though plain readers may still
        /// enter alongside it.
        /// </summary>
        private readonly ReaderWriterLockSlim _readerWriterLock;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeableReadLocker"/> structure
        /// with defining <see cref="ReaderWriterLockSlim"/>.
        /// </summary>
        /// <param name="readerWriterLock">SlimRWLocks</param>
        public UpgradeableReadLocker(ReaderWriterLockSlim readerWriterLock)
        {
            _readerWriterLock = readerWriterLock;
            _readerWriterLock.EnterUpgradeableReadLock();
        }

        /// <summary>
        /// Upgrades an upgradeable read lock to a write lock.
        /// </summary>
        /// <returns>A write locker.</returns>
        public WriteLocker EnterWriteLock()
        {
            // The write lock is entered while this upgradeable read is still held; dispose the
            // returned locker before disposing this one.
            return new WriteLocker(_readerWriterLock);
        }


        /// <summary>
        /// Exiting an upgradeable read lock
        /// </summary>
        public void Dispose()
        {
            // Exiting while a write lock from EnterWriteLock is still held on this thread breaks
            // the required exit order.
            _readerWriterLock.ExitUpgradeableReadLock();
        }
    }
}
