/*
 * Describes a session's owner and timing. The user fields and CreatedAt are fixed. UpdatedAt,
 * ActiveTo and ValidTo change only through UpdateLifeTime, and the copy constructor lets Session
 * replace the object rather than change one that is already shared.
 */
using System;

namespace Daldario.VIIS.Authorization.Models
{
    public class SessionInfo
    {
        #region Properties

        public String Username { get; }
        public String Domain { get; }
        public String Ip { get; }
        public DateTime CreatedAt { get; }
        public DateTime UpdatedAt { get; private set; }
        public DateTime ActiveTo { get; private set; }
        public DateTime ValidTo { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// ActiveTo and ValidTo stay DateTime.MinValue until UpdateLifeTime runs. Timestamps are in
        /// UTC.
        /// </summary>
        internal SessionInfo(User user)
        {
            Username = user.Name;
            Ip = user.Ip;
            Domain = user.Domain;
            CreatedAt = DateTime.UtcNow;
            UpdatedAt = DateTime.UtcNow;
        }

        internal SessionInfo(SessionInfo sessionInfo)
        {
            Username = sessionInfo.Username;
            Ip = sessionInfo.Ip;
            Domain = sessionInfo.Domain;
            CreatedAt = sessionInfo.CreatedAt;
            UpdatedAt = sessionInfo.UpdatedAt;
            ActiveTo = sessionInfo.ActiveTo;
            ValidTo = sessionInfo.ValidTo;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every lifetime update also moves UpdatedAt to the current UTC time.
        /// </summary>
        internal void UpdateLifeTime(DateTime activeTo, DateTime validTo)
        {
            ActiveTo = activeTo;
            ValidTo = validTo;

            OnInfoUpdated();
        }

        private void OnInfoUpdated()
        {
            UpdatedAt = DateTime.UtcNow;
        }

        #endregion
    }
}
