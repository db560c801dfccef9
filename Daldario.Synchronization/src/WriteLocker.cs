using System;
using System.Threading;

namespace Daldario.Synchronization
{
    /// <summary>
    /// Defines a locker that uses a write lock from <see cref="ReaderWriterLockSlim"/>.
    /// </summary>
    public struct WriteLocker : IDisposable
    {
        /// <summary>
        /// Copies of this struct share the lock, so each acquired write lock must be released by
        /// exactly one Dispose.
        /// </summary>
        private readonly ReaderWriterLockSlim _rwLock;

        /// <summary>
        /// Entering a write lock
        /// </summary>
        /// <param name="rwLock">SlimRWLocks</param>
        public WriteLocker(ReaderWriterLockSlim rwLock)
        {
            _rwLock = rwLock;
            // Blocks until all readers and any other writer have left the lock.
            _rwLock.EnterWriteLock();
        }

        /// <summary>
        /// Exiting a write lock
        /// </summary>
        public void Dispose()
        {
            _rwLock.ExitWriteLock();
        }
    }
}
