using System.Collections.Generic;
using Daldario.VIIS.Authorization.Models;
using Daldario.VIIS.Authorization.Services.Sessions.Filters;

namespace Daldario.VIIS.Authorization.Services.Interfaces;

/// <summary>
/// Сервис состояний открытых сессий.
/// </summary>
public interface ISessionService
{
    /// <summary>
    /// Сохраняет сессию с введенным идентификатором.
    /// </summary>
    /// <param name="session">Информация о сессии.</param>
    void SaveSession(Session session);

    /// <summary>
    /// Удаляет сессию с введенным идентификатором.
    /// </summary>
    /// <param name="id">Идентификатор сессии.</param>
    void RemoveSession(string id);

    /// <summary>
    /// Удаляет сессию по фильтру
    /// </summary>
    /// <param name="filter">фильтр</param>
    void RemoveSessions(ISessionFilter filter);

    /// <summary>
    /// Получает информацию о сессии по идентификатору.
    /// </summary>
    /// <param name="id">Идентификатор сессии.</param>
    /// <returns>Информация о сессии.</returns>
    Session GetSession(string id);

    /// <summary>
    /// Получает информацию о сессиях
    /// </summary>
    /// <param name="filter">Фильтр.</param>
    /// <returns>Информация о сессиях</returns>
    IEnumerable<Session> GetSessions(ISessionFilter filter);
}
