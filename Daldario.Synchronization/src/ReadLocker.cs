using System;
using System.Threading;

namespace Daldario.Synchronization
{
    /// <summary>
    /// Defines a locker that uses a read lock from <see cref="ReaderWriterLockSlim"/>.
    /// </summary>
    public struct ReadLocker : IDisposable
    {
        /// <summary>
        /// The guard is a struct, so copying it and disposing both copies releases the same read
        /// lock twice; dispose exactly once.
        /// </summary>
        private readonly ReaderWriterLockSlim _rwLock;

        /// <summary>
        /// Entering a read lock
        /// </summary>
        /// <param name="rwLock">SlimRWLocks</param>
        public ReadLocker(ReaderWriterLockSlim rwLock)
        {
            _rwLock = rwLock;
            // Entering happens in the constructor, so the lock is held from construction until
            // Dispose.
            _rwLock.EnterReadLock();
        }

        /// <summary>
        /// Exiting a read lock
        /// </summary>
        public void Dispose()
        {
            _rwLock.ExitReadLock();
        }
    }
}
