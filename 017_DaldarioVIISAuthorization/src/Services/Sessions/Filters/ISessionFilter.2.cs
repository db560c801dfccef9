using Daldario.VIIS.Authorization.Models;

namespace Daldario.VIIS.Authorization.Services.Sessions.Filters;

/// <summary>
/// A session passes when CheckCondition returns true.
/// </summary>
public interface ISessionFilter
{
    /// <summary>
    /// Проверяет, прошла ли сессия по условиям фильтра
    /// </summary>
    /// <param name="session">Сессия</param>
    bool CheckCondition(Session session);
}
