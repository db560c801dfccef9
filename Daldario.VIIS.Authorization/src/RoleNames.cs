/*
 * Declares the eight role names as constants and exposes them through AllRoles, built once by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldario.VIIS.Authorization
{
    public static class RoleNames
    {
        public const string ValuePublisherRole = "ValuePublisher";
        public const string ValueConsumerRole = "ValueConsumer";
        public const string AdminRole = "Admin";
        public const string GuestRole = "Guest";
        public const string TenantAdminRole = "Multitenancy";
        public const string BoardManagerRole = "BoardManager";
        public const string MonitorManagerRole = "MonitorManager";
        public const string StatisticPublisherRole = "StatisticPublisher";

        #region Private methods

        /// <summary>
        /// GetFields returns only the public fields, which here are the eight constants. The
        /// AllRoles property has a private backing field, so it is not included.
        /// </summary>
        private static String[] GetAllRoles()
        {
            return typeof(RoleNames)
                .GetFields()
                .Select(field =>
                    field.GetValue(null) as string)
                .ToArray();
        }

        #endregion

        #region Public properties

        public static IReadOnlyList<String> AllRoles { get; } = GetAllRoles();

        #endregion
    }
}
