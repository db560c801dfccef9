using Daldario.VIIS.Authorization.Models;

namespace Daldario.VIIS.Authorization.Services.Sessions.Filters
{
    public partial interface ISessionFilter
    {
        /// <summary>
        /// Проверяет, прошла ли сессия по условиям фильтра.
        /// Returns true for sessions to include. It must accept null and should not take the
        /// session service lock.
        /// </summary>
        /// <param name="session">Сессия</param>
        bool CheckCondition(Session session);
    }
}
