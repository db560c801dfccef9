/*
 * Creates, looks up, lists, updates and deletes User records through short-lived NHibernate
 * stateless sessions, and keeps found users in a dictionary cache shared by every provider
 * instance. GetUser first reads the cache under a read lock. On a miss it queries the database
 * while holding a monitor on the dictionary, then adds the result to the cache. RemoveUser and
 * UpdateUser commit their transaction before evicting the name, so a later GetUser reloads the
 * stored row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Daldario.Synchronization;
using Daldario.VIIS.Logging;
using NHibernate;
using NHibernate.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using Users.Interfaces;

namespace Persistence.NHibernateDatabase.Users
{
    public class UsersDataProvider : IUsersDataProvider
    {
        /// <summary>
        /// Static, so this lock and the cache it guards are shared by all provider instances in the
        /// process.
        /// </summary>
        private static readonly ReaderWriterLockSlim UserCacheLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Keyed by name with the default case-sensitive comparer, so "Bob" and "bob" are separate
        /// entries.
        /// </summary>
        private static readonly Dictionary<string, User> UserCache = new Dictionary<string, User>();

        private readonly ISessionFactory _factory;
        protected readonly IComponentLogger _logger;

        /// <summary>
        /// Raised only by UpdateUser, after the cache entry is dropped, with the name the caller
        /// passed in.
        /// </summary>
        public event Action<IUsersDataProvider, string> OnUserChanged;
 
        public UsersDataProvider(ISessionFactory factory, IComponentLogger logger)
        {
            _factory = factory;
            _logger = logger;
            _logger.Debug("An instance of UsersDataProvider has been created");
        }
        
        private void RemoveUserFromCache(string userName)
        {
            UserCacheLock.EnterWriteLock();
            try
            {
                UserCache.Remove(userName);
            }
            finally { UserCacheLock.ExitWriteLock(); }
        }
        
        /// <summary>
        /// Returns null if the name already exists; otherwise inserts in its own transaction and
        /// returns the same instance without caching it.
        /// </summary>
        public User CreateUser(
            User user)
        {
            if (GetUser(user.Name) != null)
            {
                return null;
            }

            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Insert(user);
                transaction.Commit();
            }
            return user;
        }

        public User GetUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            User user;
            UserCacheLock.EnterReadLock();
            try
            {
                if(UserCache.TryGetValue(userName, out user))
                    return user;
            }
            finally
            {
                UserCacheLock.ExitReadLock();
            }
            
            // Re-checking inside the monitor catches a user added by another thread after the read
            // lock was released, so concurrent misses for one name never Add a duplicate key,
            // which would throw.
            lock (UserCache)
            {
                if(UserCache.TryGetValue(userName, out user))
                    return user;
                
                using (var session = _factory.OpenStatelessSession())
                {
                    user = session
                            .CreateQuery("FROM User where Name = :userName")
                            .SetParameter("userName", userName)
                            .List<User>()
                            .FirstOrDefault();
                }

                // Unknown names are not cached, so each lookup of one queries the database again.
                if (user != null)
                {
                    using (new WriteLocker(UserCacheLock))
                    {
                        UserCache.Add(user.Name, user);
                    }
                }
            }
            return user;
        }

        public List<User> GetUserList()
        {
            using (var session = _factory.OpenStatelessSession())
            {
                // Reads straight from the database, bypassing the cache.
                return new List<User>(session.CreateQuery("FROM User").List<User>());
            }
        }
        
        public void RemoveUser(string userName)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                var user = session
                        .CreateQuery("FROM User where Name = :userName")
                        .SetParameter("userName", userName)
                        .List<User>()
                        .FirstOrDefault();

                // With no matching row, the empty transaction still commits and the name is still
                // evicted.
                if (user != null)
                {
                    _logger.Trace("Deleting user with name " + user.Name);
                    session.Delete(user);
                }

                transaction.Commit();
            }

            RemoveUserFromCache(userName);
        }

        public void UpdateUser(string userName, User userData)
        {
            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                var user = session
                    .CreateQuery("FROM User where Name = :userName")
                    .SetParameter("userName", userName)
                    .List<User>()
                    .FirstOrDefault();

                // Only roles and credential fields are copied from userData; if no row matches,
                // nothing is saved but the event still fires.
                if (user != null)
                {
                    user.Roles = userData.Roles;
                    user.Salt = userData.Salt;
                    user.SaltedPasswordHash = userData.SaltedPasswordHash;
                    user.EncryptedPassword = userData.EncryptedPassword;
                    session.Update(user);
                }

                transaction.Commit();
            }

            RemoveUserFromCache(userName);
            OnUserChanged?.Invoke(this, userName);
        }
    }
}
