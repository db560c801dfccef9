using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Daldario.Viis.Infrastructures.NsxT.Rest;

/// <summary>
/// Клиент для работы с API Nsx-T
/// </summary>
public interface INsxTRestClient : IDisposable
{
    /// <summary>
    /// Авторизация в NSX-T
    /// </summary>
    /// <exception cref="NsxTConnectionException"></exception>
    void Connect(string address, string username, string password);

    /// <summary>
    /// Отключение от NSX-T
    /// </summary>
    void Disconnect();

    /// <summary>
    /// Отправляет GET запрос и возвращает результат типа T
    /// </summary>
    Task<T> GetAsync<T>(string requestUri, IDictionary<string, object> parameters = null);

    /// <summary>
    /// Отправляет GET запрос с пагинацией и возвращает массив результатов типа T
    /// </summary>
    Task<TItem[]> GetPaginatedAsync<TItem>(string requestUri, IDictionary<string, object> parameters = null);

    /// <summary>
    /// Отправляет POST запрос
    /// </summary>
    Task PostAsync(string requestUri, IDictionary<string, object> parameters = null);
}
