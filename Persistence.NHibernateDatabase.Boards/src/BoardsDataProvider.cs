/*
 * Stores boards and their key/value items through an NHibernate session factory, opening a new
 * stateless session for each operation so no session state carries between calls. Construction
 * makes sure a board named "ksv_la" exists, and GetKsvLaBoard reads it back. Item lookups filter
 * by board plus either a LIKE mask or an exact infrastructure id combined with cluster, host or
 * datacenter; empty criteria or a failed query yield an empty list. Writes use a raw INSERT OR
 * REPLACE with ids hashed from board name and key, so resending a key overwrites its row, while
 * removals delete by mask or by age inside a transaction.
 */
using Boards.Interfaces;
using Common;
using Daldario.VIIS.Logging;
using NHibernate;
using NHibernate.Criterion;
using Persistence.NHibernateDatabase.Scheme.Models.Boards;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Persistence.NHibernateDatabase.Boards
{
    public class BoardsDataProvider : IBoardsDataProvider
    {
        /// <summary>
        /// Only the factory is kept; each method opens and disposes its own stateless session.
        /// </summary>
        private readonly ISessionFactory _factory;
        protected readonly IComponentLogger _logger;

        /// <summary>
        /// Construction touches the database through AddKsvlaBoard, so the factory must already
        /// work and any failure there propagates out of the constructor.
        /// </summary>
        public BoardsDataProvider(ISessionFactory factory, IComponentLogger logger)
        {
            _factory = factory;
            _logger = logger;

            AddKsvlaBoard();
            _logger.Debug("An instance of BoardsDataProvider has been created");
        }

        /// <summary>
        /// Returns the first board named "ksv_la", or null if none exists; being loaded by a
        /// stateless session, the Board is not tracked for changes.
        /// </summary>
        public virtual Board GetKsvLaBoard()
        {
            using var session = _factory.OpenStatelessSession();
            return session.CreateQuery(
                    $"FROM Board where {nameof(Board.Name)} = :boardName")
                .SetParameter("boardName", "ksv_la")
                .List<Board>()
                .FirstOrDefault();
        }

        /// <summary>
        /// The mask goes to SQL LIKE unchanged, so callers supply wildcards: "cpu%" matches keys
        /// "cpu1" and "cpu_total". Null or empty mask returns an empty list without a query, and
        /// any query exception is logged as a warning and also yields an empty list.
        /// </summary>
        public virtual List<Item> GetBoardItemsByMask(Board board, string mask)
        {
            if (string.IsNullOrEmpty(mask))
            {
                _logger.Debug($"{nameof(GetBoardItemsByMask)}: mask is empty");
                return new List<Item>();
            }

            try
            {
                using var session = _factory.OpenStatelessSession();

                return session.CreateCriteria<Item>()
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.Board), board))
                    .Add(Restrictions.Like(Projections.Property<Item>(item => item.Key), mask))
                    .List<Item>().ToList();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex,
                    $"Can not retrieve items from database by mask (Board='{board.Name}', Mask='{mask}'). Returning empty list.");
                return new List<Item>();
            }
        }

        /// <summary>
        /// Board, infrastructure id and cluster must all match. The Guid is compared in its
        /// ToString form (lowercase, hyphenated), so stored InfrastructureId values need that
        /// format to match.
        /// </summary>
        public virtual List<Item> GetBoardItemsByCluster(Board board, Guid infrastructureId, string cluster)
        {
            if (string.IsNullOrEmpty(cluster))
            {
                _logger.Debug($"{nameof(GetBoardItemsByCluster)}: cluster is empty");
                return new List<Item>();
            }

            try
            {
                using var session = _factory.OpenStatelessSession();

                return session.CreateCriteria<Item>()
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.Board), board))
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.InfrastructureId),
                        infrastructureId.ToString()))
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.Cluster), cluster))
                    .List<Item>().ToList();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex,
                    $"Can not retrieve items from database by cluster (Board='{board.Name}', Cluster='{cluster}'). Returning empty list.");
                return new List<Item>();
            }
        }

        /// <summary>
        /// Same contract as the cluster lookup, applied to host: empty host returns early, failure
        /// logs and returns an empty list.
        /// </summary>
        public virtual List<Item> GetBoardItemsByHost(Board board, Guid infrastructureId, string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                _logger.Debug($"{nameof(GetBoardItemsByHost)}: host is empty");
                return new List<Item>();
            }

            try
            {
                using var session = _factory.OpenStatelessSession();

                return session.CreateCriteria<Item>()
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.Board), board))
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.InfrastructureId),
                        infrastructureId.ToString()))
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.Host), host))
                    .List<Item>().ToList();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex,
                    $"Can not retrieve items from database by host (Board='{board.Name}', Host='{host}'). Returning empty list.");
                return new List<Item>();
            }
        }

        /// <summary>
        /// Same contract as the cluster lookup, applied to datacenter.
        /// </summary>
        public virtual List<Item> GetBoardItemsByDatacenter(Board board, Guid infrastructureId, string datacenter)
        {
            if (string.IsNullOrEmpty(datacenter))
            {
                _logger.Debug($"{nameof(GetBoardItemsByDatacenter)}: datacenter is empty");
                return new List<Item>();
            }

            try
            {
                using var session = _factory.OpenStatelessSession();

                return session.CreateCriteria<Item>()
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.Board), board))
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.InfrastructureId),
                        infrastructureId.ToString()))
                    .Add(Restrictions.Eq(Projections.Property<Item>(item => item.Datacenter), datacenter))
                    .List<Item>().ToList();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex,
                    $"Can not retrieve items from database by datacenter (Board='{board.Name}', Datacenter='{datacenter}'). Returning empty list.");
                return new List<Item>();
            }
        }

        /// <summary>
        /// Returns the items chosen for deletion; a null or empty mask deletes nothing. The lookup
        /// goes through GetBoardItemsByMask, so a failed query gives an empty list and nothing is
        /// removed.
        /// </summary>
        public virtual List<Item> RemoveBoardItemsByMask(Board board, string mask)
        {
            var items = new List<Item>();
            if (string.IsNullOrEmpty(mask))
            {
                return items;
            }

            using var session = _factory.OpenStatelessSession();
            using var transaction = session.BeginTransaction();
            var boardItems = GetBoardItemsByMask(board, mask);
            items.AddRange(boardItems);

            // Deletes are issued one entity at a time and only take effect together at the commit
            // below.
            boardItems.ForEach(x => session.Delete(x));

            transaction.Commit();
            return items;
        }

        /// <summary>
        /// Passing the board makes every item be written under it, taking precedence over each
        /// item's own Board reference.
        /// </summary>
        public virtual void UpdateBoardWithItems(Board board, ItemList items)
        {
            UpdateBoardWithItemsImpl(items.Items, board);
        }

        /// <summary>
        /// With board null each item is written under its own Board. All rows go in one
        /// transaction.
        /// </summary>
        protected void UpdateBoardWithItemsImpl(IEnumerable<Item> items, Board board = null)
        {
            // Computed once before the loop, so every item in this batch that lacks a timestamp
            // receives the same value.
            var epochTime = DateTime.UtcNow;
            var timeInUnixMilliseconds = TimeUtils.DateTimeToUnixTimestamp(epochTime);

            using var session = _factory.OpenStatelessSession();
            using var transaction = session.BeginTransaction();

            // It is much faster to insert w/ assigned id than with identifier generator
            const string sql =
                "INSERT OR REPLACE INTO items (id, boardId, key, value, LastChangeTimeInUnixTime, Datacenter, Cluster, Host, InfrastructureId, UuidHash) VALUES (:item_id, :board_id, :key, :value, :timestamp, :datacenter, :cluster, :host, :infrastructureId, :uuidHash);";

            // One query object serves every item; its parameters are overwritten before each
            // ExecuteUpdate.
            var sqlQuery = session.CreateSQLQuery(sql);

            foreach (var item in items)
            {
                var itemBoard = board ?? item.Board;
                // Id 0 means unassigned. The id is the FNV-1a hash of board name followed by key,
                // e.g. board "ksv_la" with key "cpu" hashes "ksv_lacpu", so the same pair always
                // maps to the same id and INSERT OR REPLACE overwrites the earlier row. The id is
                // written back onto the caller's item.
                if (item.Id == 0)
                {
                    item.Id = (long)Utils.HashFnv1A(itemBoard.Name + item.Key);
                }

                // A nonzero timestamp is kept as given; only zero is replaced by the batch time,
                // and the item itself keeps zero.
                var timestamp = item.LastChangeTimeInUnixTime;
                if (timestamp == 0)
                {
                    timestamp = timeInUnixMilliseconds;
                }

                sqlQuery.SetParameter("item_id", item.Id);
                sqlQuery.SetParameter("board_id", itemBoard.Id);
                sqlQuery.SetParameter("key", item.Key);
                sqlQuery.SetParameter("value", item.Value);
                sqlQuery.SetParameter("timestamp", timestamp);
                sqlQuery.SetParameter("datacenter", item.Datacenter);
                sqlQuery.SetParameter("cluster", item.Cluster);
                sqlQuery.SetParameter("host", item.Host);
                sqlQuery.SetParameter("infrastructureId", item.InfrastructureId);
                sqlQuery.SetParameter("uuidHash", item.UuidHash);
                sqlQuery.ExecuteUpdate();
            }

            // Rows commit together; an exception earlier leaves the transaction disposed without
            // commit.
            transaction.Commit();
        }

        /// <summary>
        /// Runs UpdateBoardWithItems on a thread-pool task and returns at once without handing back
        /// the task, so the caller gets no completion or exception from it.
        /// </summary>
        public virtual void UpdateBoardWithItemsAsync(Board board, ItemList items)
        {
            Task.Run(() => { UpdateBoardWithItems(board, items); });
        }

        /// <summary>
        /// Deletes items from every board whose LastChangeTimeInUnixTime is strictly below the
        /// threshold, in one transaction: with threshold 1000, an item stamped 999 is removed and
        /// one stamped 1000 stays. The threshold must use the same units as the stored timestamps.
        /// </summary>
        public void RemoveBoardItemsByLastChangeTimeout(uint unixTimeThreshold)
        {
            using var session = _factory.OpenStatelessSession();
            using var transaction = session.BeginTransaction();
            var toDeleteModels = session.CreateQuery(
                    $"FROM Item where {nameof(Item.LastChangeTimeInUnixTime)} < :threshold")
                .SetParameter("threshold", unixTimeThreshold)
                .List<Item>();
            if (toDeleteModels != null)
            {
                foreach (var item in toDeleteModels)
                {
                    // Each removed item is logged at Info with its key, value and timestamp before
                    // deletion.
                    _logger.Info($"Deleting item with name {item.Key}, value {item.Value} and item timestamp {item.LastChangeTimeInUnixTime}");
                    session.Delete(item);
                }
            }

            transaction.Commit();
        }

        /// <summary>
        /// Static, so it is shared by all instances and concurrent constructions run the
        /// check-then-insert below one at a time.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Looks the board up through GetKsvLaBoard and inserts it with Timeout 720 only when
        /// missing. When it already exists the transaction is left uncommitted, as nothing was
        /// written.
        /// </summary>
        private Board AddKsvlaBoard()
        {
            lock (_lock)
            {
                using var session = _factory.OpenStatelessSession();
                using var transaction = session.BeginTransaction();
                Board ksvLaBoard = GetKsvLaBoard();
                if (ksvLaBoard != null)
                {
                    return ksvLaBoard;
                }

                ksvLaBoard = new Board {Name = "ksv_la", Timeout = 720};
                session.Insert(ksvLaBoard);
                transaction.Commit();
                return ksvLaBoard;
            }
        }
    }
}
