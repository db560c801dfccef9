using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Persistence.NHibernateDatabase.Boards
{
    /// <summary>
    /// Cache item that must be updated
    /// </summary>
    public class UpdatableCacheItem<T>
    {
        private static long _suspendedRequest = 0;

        private int _isUpdating;

        private ItemData _itemData;

        /// <summary>
        /// Value
        /// </summary>
        public T Value => _itemData.Value;

        /// <summary>
        /// #-tor
        /// </summary>
        /// <param name="data"> Data </param>
        public UpdatableCacheItem(T data)
        {
            _itemData = new ItemData(data);
            _isUpdating = 0;
        }

        /// <summary>
        /// Validates item and update item value if its expired
        /// </summary>
        public T ValidateAndGetValue(TimeSpan validityPeriod, Func<Task<T>> loader)
        {
            if (_itemData.IsValid(validityPeriod))
            {
                return _itemData.Value;
            }

            // Only the first caller to see a stale value loads it; concurrent callers get the
            // stale value straight away instead of blocking.
            if (Interlocked.CompareExchange(ref _isUpdating, 1, 0) == 1)
            {
                // Otherwise, need return default item or null;
                return _itemData.Value;
            }

            // Checked again after taking the flag, because another thread may have refreshed the
            // value between the first check and the exchange.
            if (_itemData.IsValid(validityPeriod) == false)
            {
                // Counts callers blocked on a load; the count is static, so it covers every item
                // with the same T.
                Interlocked.Increment(ref _suspendedRequest);
                try
                {
                    // The continuation clears _isUpdating even if the wait times out, so a slow
                    // load keeps the flag set until the load finishes; this caller then returns
                    // the old value.
                    loader().ContinueWith(updTask =>
                    {
                        try
                        {
                            // If the load faulted, reading Result throws inside the continuation,
                            // the old value is kept, and the finally still releases the flag.
                            var newData = new ItemData(updTask.Result);

                            Interlocked.Exchange(ref _itemData, newData);
                        }
                        finally
                        {
                            Interlocked.Exchange(ref _isUpdating, 0);
                        }
                    }).Wait(GetWaitResultFromDbInSeconds());
                }
                finally
                {
                    Interlocked.Decrement(ref _suspendedRequest);
                }

                return _itemData.Value;
            }
            else // have to unlock _isUpdating inside continuation, so else is required
            {
                Interlocked.Exchange(ref _isUpdating, 0);
                return _itemData.Value;
            }
        }

        private static TimeSpan GetWaitResultFromDbInSeconds()
        {
            var currentSuspendedRequest = Interlocked.Read(ref _suspendedRequest);

            // Wait in seconds is (20 - min(suspended, 20)) / 2: 10s with no waiters, 5s with 10,
            // and 0s from 20 waiters on, so callers wait less when many are blocked.
            return TimeSpan.FromSeconds((20 + Math.Max(-20, -currentSuspendedRequest)) / 2d);
        }

        /// <summary>
        /// Item data with timestamp when value was assigned
        /// </summary>
        public class ItemData
        {
            /// <summary>
            /// Value
            /// </summary>
            public readonly T Value;

            /// <summary>
            /// The time when value was assigned
            /// </summary>
            public readonly DateTime AssignedTime;

            /// <summary>
            /// #-tor
            /// </summary>
            public ItemData(T value)
            {
                Value = value;

                AssignedTime = DateTime.UtcNow;
            }

            public bool IsValid(TimeSpan validityPeriod)
            {
                // Still valid at exactly AssignedTime + validityPeriod.
                return AssignedTime + validityPeriod >= DateTime.UtcNow;
            }
        }
    }
}
