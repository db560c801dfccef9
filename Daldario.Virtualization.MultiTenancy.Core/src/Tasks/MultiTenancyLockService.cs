/*
 * Serialises tenant operations with async locks keyed by tenant name, tenant user name or tenant
 * id, plus one unkeyed lock for the shared multitenancy group. Each keyed family keeps a
 * dictionary from key to a reference-counted AsyncLock, guarded by its own dictionary lock. A
 * Get…Lock call first finds or creates the entry and raises its count, then awaits the per-key
 * lock and wraps it in a LockManager. Disposing the LockManager releases the per-key lock and
 * removes the entry once its count reaches zero.
 */
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daldario.Virtualization.MultiTenancy.Core.Tasks
{
    public interface IMultiTenancyLockService
    {
        Task<IDisposable> GetTenantNameLock(string tenantName);
        Task<IDisposable> GetTenantUserNameLock(string tenantUserName);
        Task<IDisposable> GetTenantIdLock(string tenantId);
        AsyncLock MultiTenancyGroupLock { get; }
    }

    public class MultiTenancyLockService : IMultiTenancyLockService
    {
        /// <summary>
        /// Multi tenancy group operations use single lock.
        /// </summary>
        public AsyncLock MultiTenancyGroupLock { get; } = new AsyncLock();

        /// <summary>
        /// Names use the default case-sensitive comparer, so names differing only in case get
        /// separate locks.
        /// </summary>
        private readonly Dictionary<string, LockCounter> _lockedTenants = new Dictionary<string, LockCounter>();
        private readonly AsyncLock _lockedTenantsLock = new AsyncLock();

        public async Task<IDisposable> GetTenantNameLock(string tenantName)
        {
            // The per-key wait starts after GetLock has released the dictionary lock, so waiting
            // on one name does not block callers for other names.
            var innerLock = await GetLock(tenantName, _lockedTenants, _lockedTenantsLock);
            return new LockManager(tenantName, _lockedTenants, _lockedTenantsLock, await innerLock.LockAsync());
        }

        private readonly Dictionary<string, LockCounter> _lockedUsers = new Dictionary<string, LockCounter>();
        private readonly AsyncLock _lockedUsersLock = new AsyncLock();

        public async Task<IDisposable> GetTenantUserNameLock(string tenantUserName)
        {
            var innerLock = await GetLock(tenantUserName, _lockedUsers, _lockedUsersLock);
            return new LockManager(tenantUserName, _lockedUsers, _lockedUsersLock, await innerLock.LockAsync());
        }

        /// <summary>
        /// Ids compare case-insensitively, so "T1" and "t1" share one entry and exclude each other.
        /// </summary>
        private readonly Dictionary<string, LockCounter> _lockedTenantIds = new Dictionary<string, LockCounter>(StringComparer.OrdinalIgnoreCase);
        private readonly AsyncLock _lockedTenantIdsLock = new AsyncLock();

        public async Task<IDisposable> GetTenantIdLock(string tenantId)
        {
            var innerLock = await GetLock(tenantId, _lockedTenantIds, _lockedTenantIdsLock);
            return new LockManager(tenantId, _lockedTenantIds, _lockedTenantIdsLock, await innerLock.LockAsync());
        }

        private async Task<AsyncLock> GetLock(string key, IDictionary<string, LockCounter> dict, AsyncLock asyncLock)
        {
            using (await asyncLock.LockAsync())
            {
                // The count is raised before the caller waits, so the entry stays in the
                // dictionary for every waiter. Example: A creates "x" with count 1, and B finds
                // it, raises the count to 2 and waits. When A disposes, the count drops to 1 and
                // the entry is kept; when B disposes, it drops to 0 and the entry is removed.
                if (dict.TryGetValue(key, out var lockCounter))
                {
                    lockCounter.Counter++;
                    return lockCounter.AsyncLock;
                }

                lockCounter = new LockCounter(new AsyncLock());
                dict[key] = lockCounter;
                return lockCounter.AsyncLock;
            }
        }

        private class LockManager : IDisposable
        {
            private readonly string _key;

            private readonly Dictionary<string, LockCounter> _dictionary;
            private readonly AsyncLock _dictionaryLock;

            private readonly IDisposable _activeLock;

            public LockManager(string key, Dictionary<string, LockCounter> dictionary, AsyncLock dictionaryLock, IDisposable activeLock)
            {
                _key = key;
                _dictionary = dictionary;
                _dictionaryLock = dictionaryLock;

                _activeLock = activeLock;
            }

            public void Dispose()
            {
                _activeLock.Dispose();
                // Dispose cannot await, so the dictionary lock is taken synchronously. Each
                // LockManager must be disposed exactly once, since every call decrements the
                // counter.
                using (_dictionaryLock.Lock())
                {
                    var lockCounter = _dictionary[_key];
                    if (--lockCounter.Counter <= 0)
                    {
                        _dictionary.Remove(_key);
                    }
                }
            }
        }

        private class LockCounter
        {
            public LockCounter(AsyncLock asyncLock)
            {
                AsyncLock = asyncLock;
                Counter = 1;
            }

            public AsyncLock AsyncLock { get; }
            public int Counter { get; set; }
        }
    }
}
