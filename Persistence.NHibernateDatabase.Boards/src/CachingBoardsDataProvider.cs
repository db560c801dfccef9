/*
 * Keeps board items in two layers: reads are served from an in-memory cache of query results, and
 * writes are buffered in a dictionary that a background loop flushes to the database. The four
 * GetBoardItemsBy* overrides each build a '$'-separated key and go through GetItemsUsingCache.
 * Stale entries are refreshed through UpdatableCacheItem. UpdateBoardWithItemsAsync only fills the
 * buffer. The updater task swaps the buffer out under the write lock every refresh interval and
 * writes it through the base implementation. _databaseSemaphore serializes those flushes with
 * cache refresh loads. Dispose cancels the loop, which does one last flush before exiting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Configuration;
using global::Persistence.Core;
using global::Persistence.NHibernateDatabase.Scheme.Models.Boards;
using Daldario.Synchronization;
using Daldario.VIIS.Logging;
using NHibernate;

namespace Persistence.NHibernateDatabase.Boards
{
    public class CachingBoardsDataProvider : BoardsDataProvider, IDisposable
    {
        private const string CacheKeyPrefix = "KSVLA_DataProvider";

        /// <summary>
        /// Holds one Lazy&lt;UpdatableCacheItem&lt;List&lt;Item&gt;&gt;&gt; per query key;
        /// _cacheValidityDuration decides when a hit is reloaded, while _cacheItemEvictInterval is
        /// the sliding expiry after which the entry is dropped.
        /// </summary>
        private readonly IItemsCache _cache;
        private readonly TimeSpan _cacheValidityDuration;
        private readonly TimeSpan _databaseUpdateInterval;
        private readonly TimeSpan _cacheItemEvictInterval;
        private readonly Task _updaterTask;
        private readonly CancellationTokenSource _updaterTaskCts = new CancellationTokenSource();

        /// <summary>
        /// Inverted use: adds to _items take the read lock so many writers can run at once on the
        /// concurrent dictionary, while swapping or pruning the buffer takes the write lock so no
        /// add lands in a dictionary that is being replaced.
        /// </summary>
        private readonly ReaderWriterLockSlim _itemsLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Count of one: at most one database flush or cache reload runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _databaseSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Pending writes keyed by the id from FillBoardUpdateCacheWithItems, so a later update for
        /// the same board and key replaces an earlier one that has not been flushed yet.
        /// </summary>
        private ConcurrentDictionary<long, Item> _items = new ConcurrentDictionary<long, Item>();

        private static Board _boardForLa;

        public CachingBoardsDataProvider(ISessionFactory factory, IConfigDataProvider dataProvider, IComponentLogger parentLogger)
            : base(factory, parentLogger.CreateChildLogger(typeof(CachingBoardsDataProvider)))
        {
            _logger.Debug($"{nameof(CachingBoardsDataProvider)}: ctor");
            _cache = new ItemsCache("Items", _logger);
            _cacheValidityDuration = dataProvider.Db.Cache.ItemsValidityInterval;
            _databaseUpdateInterval = dataProvider.Db.DatabaseRefreshInterval;
            _cacheItemEvictInterval = dataProvider.Db.Cache.EvictInterval;
            // A null result aborts construction before the updater task is started.
            _boardForLa = GetKsvLaBoard();
            if (_boardForLa == null)
            {
                throw new ArgumentException("Board ksv_la is not initialized");
            }

            // The async loop runs synchronously only until its first Task.Delay, so the
            // constructor returns at once; the interval fields above must already be set because
            // the loop reads them.
            _updaterTask = UpdateBoardWithItemsCycle();
        }

        public override List<Item> GetBoardItemsByMask(Board board, string mask)
        {
            // RemoveBoardItemsByMask rebuilds this exact key to prune the cached list, so the two
            // formats must stay identical.
            var key = $"{CacheKeyPrefix}$ItemsByMask${board.Name}${mask}";
            return GetItemsUsingCache(key, () =>
            {
                return base.GetBoardItemsByMask(board, mask);
            });
        }

        public override List<Item> GetBoardItemsByCluster(Board board, Guid infrastructureId, string cluster)
        {
            var key = $"{CacheKeyPrefix}$ItemsByCluster${infrastructureId}${board.Name}${cluster}";
            return GetItemsUsingCache(key, () =>
            {
                return base.GetBoardItemsByCluster(board, infrastructureId, cluster);
            });
        }

        public override List<Item> GetBoardItemsByHost(Board board, Guid infrastructureId, string host)
        {
            var key = $"{CacheKeyPrefix}$ItemsByHost${infrastructureId}${board.Name}${host}";
            return GetItemsUsingCache(key, () =>
            {
                return base.GetBoardItemsByHost(board, infrastructureId, host);
            });
        }

        public override List<Item> GetBoardItemsByDatacenter(Board board, Guid infrastructureId, string datacenter)
        {
            var key = $"{CacheKeyPrefix}$ItemsByDatacenter${infrastructureId}${board.Name}${datacenter}";
            return GetItemsUsingCache(key, () =>
            {
                return base.GetBoardItemsByDatacenter(board, infrastructureId, datacenter);
            });
        }

        /// <summary>
        /// Despite the name, nothing is written here; the items reach the database at the next
        /// flush, up to one refresh interval later.
        /// </summary>
        public override void UpdateBoardWithItemsAsync(Board board, ItemList items)
        {
            FillBoardUpdateCacheWithItems(board, items);
        }

        public override List<Item> RemoveBoardItemsByMask(Board board, string mask)
        {
            using (new WriteLocker(_itemsLock))
            {
                var removedItems = base.RemoveBoardItemsByMask(board, mask);
                // Matching items still waiting in the buffer go too, or the next flush would write
                // them back; the mask is matched as SQL LIKE matches it ('%', '_', ignoring case).
                if (!string.IsNullOrEmpty(mask))
                {
                    // Example: mask "srv_%" becomes "^srv..*$", which matches "srv1" and "srv12"
                    // but not "srv"; Regex.Escape leaves '%' and '_' alone, so the replacements
                    // see them.
                    var maskPattern = "^" + Regex.Escape(mask).Replace("%", ".*").Replace("_", ".") + "$";
                    foreach (var pending in _items.Values.Where(i => i.Board.Name == board.Name &&
                                 Regex.IsMatch(i.Key, maskPattern, RegexOptions.IgnoreCase | RegexOptions.Singleline)))
                    {
                        _items.TryRemove(pending.Id, out _);
                    }
                }
                // Only the cache entry for the same board and mask is pruned; results cached by
                // host, cluster or datacenter keep removed items until they are reloaded.
                var lazyCacheItem = _cache.GetCachedItem($"{CacheKeyPrefix}$ItemsByMask${board.Name}${mask}")
                    as Lazy<UpdatableCacheItem<List<Item>>>;
                // Reading Value may run the loader if this entry was never loaded.
                var cacheItem = lazyCacheItem?.Value;
                if (cacheItem?.Value?.Any() == true)
                {
                    // The list is copied and then refilled in place because callers got this same
                    // List instance from the cache and see the change.
                    var cachedItems = cacheItem.Value.ToList();
                    cacheItem.Value.Clear();
                    cacheItem.Value.AddRange(cachedItems.Where(i => !removedItems.Exists(r => r.Id == i.Id)));
                }

                return removedItems;
            }
        }

        private void FillBoardUpdateCacheWithItems(Board board, ItemList items)
        {
            var assignTimestamp = TimeUtils.DateTimeToUnixTimestamp(DateTime.UtcNow);
            using (new ReadLocker(_itemsLock))
            {
                foreach (var item in items.Items)
                {
                    // Hashing board name plus item key makes the id deterministic, so two updates
                    // for key "cpu" on one board within a single interval leave only the second in
                    // the buffer.
                    long id = (long)Utils.HashFnv1A(board.Name + item.Key);
                    item.Id = id;
                    item.Board = board;
                    item.LastChangeTimeInUnixTime = assignTimestamp;
                    _items[id] = item;
                }
            }
        }

        private async Task UpdateBoardWithItemsCycle()
        {
            _logger.Debug($"{nameof(UpdateBoardWithItemsCycle)}: Enter");
            while (!_updaterTaskCts.Token.IsCancellationRequested)
            {
                try
                {
                    // Waits first, so the first flush comes one full interval after construction;
                    // cancellation during the delay ends the loop through the catch below.
                    await Task.Delay(_databaseUpdateInterval, _updaterTaskCts.Token);
                    await _databaseSemaphore.WaitAsync(_updaterTaskCts.Token);
                    try { FlushBoardUpdateCacheToDatabase(); }
                    finally { _databaseSemaphore.Release(); }
                }
                catch (TaskCanceledException e)
                {
                    _logger.Info(e, "Saving items to DB is canceled.");
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to save items to DB.");
                }
            }
            // One more flush after cancellation, waiting on the semaphore without a token so items
            // buffered before disposal are still written.
            try
            {
                await _databaseSemaphore.WaitAsync();
                try { FlushBoardUpdateCacheToDatabase(); }
                finally { _databaseSemaphore.Release(); }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to save items to DB.");
            }
            _logger.Debug($"{nameof(UpdateBoardWithItemsCycle)}: Exit");
        }

        private List<Item> GetItemsUsingCache(string key, Func<List<Item>> func)
        {
            var newItem = new Lazy<UpdatableCacheItem<List<Item>>>(
                GetUpdatableCacheItemLoader(func), LazyThreadSafetyMode.ExecutionAndPublication);
            // A non-null result is treated as the entry already stored under the key, and newItem
            // is discarded unused; null means newItem was stored and is loaded on first access.
            var currentItem = _cache.AddWithSlidingExpirationOrGetExisting(key, newItem, _cacheItemEvictInterval, CacheItemPriority.NotRemovable);
            if (currentItem != null)
            {
                // Refresh loader: runs the query under _databaseSemaphore so it does not overlap a
                // flush or another refresh.
                async Task<List<Item>> GetAddResult()
                {
                    await _databaseSemaphore.WaitAsync();
                    try
                    {
                        Stopwatch sw = null;
                        if (_logger.DebugEnabled)
                        {
                            sw = Stopwatch.StartNew();
                        }

                        var loadResult = func();
                        if (_logger.DebugEnabled)
                        {
                            _logger.Debug($"Loaded from disk: { loadResult.Count } items in { sw?.ElapsedMilliseconds}ms");
                        }

                        return loadResult;
                    }
                    finally
                    {
                        _databaseSemaphore.Release();
                    }
                }

                // Returns the cached list when still valid, otherwise reloads it through
                // GetAddResult; see UpdatableCacheItem for what concurrent callers get while a
                // reload is running.
                return ((Lazy<UpdatableCacheItem<List<Item>>>) currentItem).Value.ValidateAndGetValue(
                    _cacheValidityDuration, GetAddResult);
            }

            // First access of the freshly stored entry; ExecutionAndPublication makes concurrent
            // callers that found it share a single call to func.
            return newItem.Value.Value;

        }

        private Func<UpdatableCacheItem<List<Item>>> GetUpdatableCacheItemLoader(
            Func<List<Item>> func)
        {
            return () => new UpdatableCacheItem<List<Item>>(func());
        }

        private void FlushBoardUpdateCacheToDatabase()
        {
            _logger.Debug($"{nameof(FlushBoardUpdateCacheToDatabase)}: Flushing items to database ({_items.Count} items) ");
            ConcurrentDictionary<long, Item> items;
            Stopwatch sw = null;
            // Taking the write lock waits for every in-progress add to finish, so no item is added
            // to the old dictionary after the swap.
            using (new WriteLocker(_itemsLock))
            {
                items = _items;
                _items = new ConcurrentDictionary<long, Item>();
            }
            // Empty buffer: skip the database call entirely.
            if (items.Count == 0)
            {
                _logger.Debug($"{nameof(FlushBoardUpdateCacheToDatabase)}: Nothing to update");
                return;
            }

            if (_logger.DebugEnabled)
            {
                sw = Stopwatch.StartNew();
            }

            // If this write throws, the swapped-out items go back to the buffer unless a newer
            // update for the same id arrived; the cycle logs the error.
            try
            {
                // The null argument is passed through to the base implementation as-is.
                UpdateBoardWithItemsImpl(items.Values, null);
            }
            catch
            {
                using (new ReadLocker(_itemsLock))
                {
                    foreach (var pending in items)
                    {
                        _items.TryAdd(pending.Key, pending.Value);
                    }
                }
                throw;
            }
            if (_logger.DebugEnabled)
            {
                _logger.Debug($"{nameof(FlushBoardUpdateCacheToDatabase)}: updated {items.Count} items in {sw?.ElapsedMilliseconds} ms");
            }

            // Only reached after a successful write; the swapped-out dictionary is no longer
            // referenced elsewhere.
            items.Clear();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            _logger.Debug($"Disposing {nameof(CachingBoardsDataProvider)}");
            try
            {
                _updaterTaskCts.Cancel();
                // Waits up to ten seconds, which covers the final flush; on timeout the task keeps
                // running and only a warning is logged.
                if (!_updaterTask.Wait(TimeSpan.FromSeconds(10)))
                {
                    _logger.Warn($"Updater task didn't finished during dispose {nameof(CachingBoardsDataProvider)}");
                }
                else
                {
                    _logger.Debug($"{nameof(CachingBoardsDataProvider)} disposed");
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, $"Error during disposing {nameof(CachingBoardsDataProvider)}");
            }
        }
    }
}
