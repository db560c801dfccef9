/*
 * Holds one authentication session: a GUID id, a parameter dictionary, and a SessionInfo snapshot,
 * all guarded by one reader-writer lock. Writers are internal, so only this assembly changes
 * lifetimes and parameters. Readers get parameter values or the current SessionInfo object.
 */
using Daldario.Synchronization;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Daldario.VIIS.Authorization.Models
{
    public class Session
    {
        #region Fields

        private readonly Dictionary<String, Object> _parameters;
        /// <summary>
        /// Guards both _parameters and _info, because callers from several threads read and update
        /// the same cached session.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        private SessionInfo _info;

        #endregion

        #region Properties

        public String Id { get; }

        #endregion

        #region Constructor

        private Session(User user)
        {
            Id = Guid.NewGuid().ToString();
            _parameters = new Dictionary<String, Object>();
            _info = new SessionInfo(user);
        }

        #endregion

        #region Factory methods

        public static Session Create(User user)
        {
            return new Session(user);
        }

        #endregion

        #region Methods

        internal void UpdateLifeTime(DateTime activeTo, DateTime validTo)
        {
            using (new WriteLocker(_lock))
            {
                // Mutating a fresh copy keeps any SessionInfo returned earlier by GetInfo
                // unchanged for whoever holds it.
                _info = new SessionInfo(_info);
                _info.UpdateLifeTime(activeTo, validTo);
            }
        }

        internal void AddOrUpdateParameter(String key, object value)
        {
            using (new WriteLocker(_lock))
            {
                _parameters[key] = value;
            }
        }

        /// <summary>
        /// Returns default(T) when the key is missing or stores null. A stored value of another
        /// type makes the cast throw InvalidCastException.
        /// </summary>
        public T GetParameter<T>(String key)
        {
            object value;
            using (new ReadLocker(_lock))
            {
                if (_parameters.TryGetValue(key, out value) == false || value == null)
                {
                    return default(T);
                }

                return (T)value;
            }
        }

        public SessionInfo GetInfo()
        {
            using (new ReadLocker(_lock))
            {
                return _info;
            }
        }

        #endregion
    }
}
