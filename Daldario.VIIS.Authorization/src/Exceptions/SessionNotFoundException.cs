using System;

namespace Daldario.VIIS.Authorization.Exceptions;

/// <summary>
/// Исключение, выбрасываемое, когда сессия не существует в БД
/// </summary>
public sealed class SessionNotFoundException : Exception
{
    /// <summary>
    /// Read from Data, so it is null when no id was stored.
    /// </summary>
    public string Id => Data["id"]?.ToString();

    public SessionNotFoundException(string id)
        : base($"The session with ID: '{id}' was not found.")
    {
        Data["id"] = id;
    }
}
