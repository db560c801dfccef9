/*
 * Keeps sessions in a named in-memory cache keyed by session id, and pairs it with a reader-writer
 * lock. Saves, single removals and filtered removals take the write lock, and lookups take the
 * read lock. Each entry expires from the cache at its session's ValidTo. Filters run while the
 * lock is held.
 */
using Daldario.VIIS.Authorization.Exceptions;
using Daldario.VIIS.Authorization.Models;
using Daldario.VIIS.Authorization.Services.Interfaces;
using Daldario.VIIS.Authorization.Services.Sessions.Filters;
using Daldario.Synchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;

namespace Daldario.VIIS.Authorization.Services.Sessions
{
    public class SessionService : ISessionService
    {
        #region Fields

        /// <summary>
        /// The named MemoryCache is private to this instance, so separate SessionService instances
        /// do not share sessions.
        /// </summary>
        private readonly ObjectCache _sessionsCache = new MemoryCache("SessionsV3");
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        #endregion

        #region Methods

        public void SaveSession(Session session)
        {
            using (new WriteLocker(_lock))
            {
                SessionInfo sessionInfo = session.GetInfo();

                // This check is a replaceable internal static delegate. By default it treats
                // ValidTo at or before now (UTC) as expired; for example, ValidTo one second ago
                // throws.
                if (CheckSessionExpiredToAddFunc(sessionInfo))
                {
                    throw new AddingExpiredSessionException(session.Id, sessionInfo.ValidTo);
                }

                // Set replaces any entry with the same id, which is how a refresh updates a
                // session. NotRemovable stops eviction under memory pressure, so the absolute
                // expiration is what removes entries.
                _sessionsCache.Set(
                    session.Id,
                    session,
                    new CacheItemPolicy()
                    {
                        Priority = CacheItemPriority.NotRemovable, //защита от вытеснения
                        AbsoluteExpiration = sessionInfo.ValidTo
                    });
            }
        }

        public Session GetSession(string id)
        {
            using (new ReadLocker(_lock))
            {
                return GetSession_NoLock(id);
            }
        }

        public void RemoveSession(string id)
        {
            using (new WriteLocker(_lock))
            {
                Session session = GetSession_NoLock(id);
                if (session == null)
                {
                    return;
                }

                RemoveSession_NoLock(session.Id);
            }
        }

        public IEnumerable<Session> GetSessions(ISessionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            using (new ReadLocker(_lock))
            {
                // ToArray runs the filter inside the read lock and returns a finished array, so no
                // lazy enumeration escapes the lock.
                return _sessionsCache
                    .Select(item => item.Value as Session)
                    .Where(session => session != null && filter.CheckCondition(session))
                    .ToArray();
            }
        }

        public void RemoveSessions(ISessionFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            using (new WriteLocker(_lock))
            {
                // Matches are collected into an array first, and removal then runs over that fixed
                // list.
                Session[] objectsToDelete = _sessionsCache.Select(item => item.Value as Session)
                    .Where(session => session != null && filter.CheckCondition(session))
                    .ToArray();

                foreach (Session item in objectsToDelete)
                {
                    RemoveSession_NoLock(item.Id);
                }
            }
        }

        #region Private

        private Session GetSession_NoLock(string id)
        {
            // A null, empty or whitespace id throws here, so GetSession and RemoveSession throw on
            // such ids rather than returning null.
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Session ID is null");
            }

            return _sessionsCache.Get(id) as Session;
        }

        /// <summary>
        /// Метод, удаляющий сессию. Вызывать только внутри write-lock'a.
        /// </summary>
        private void RemoveSession_NoLock(string id)
        {
            _sessionsCache.Remove(id);
        }

        #endregion

        #endregion

        #region Help methods

        /// <summary>
        /// Compares ValidTo with DateTime.UtcNow, so ValidTo is expected in UTC.
        /// </summary>
        internal static Func<SessionInfo, bool> CheckSessionExpiredToAddFunc = (sessionInfo) => sessionInfo.ValidTo <= DateTime.UtcNow;

        #endregion
    }
}
