/*
 * POST transport abstraction. The auth manager relies on default headers set here persisting
 * across calls to carry the session token and the virtual-server choice. The generic PostAsync
 * returns the response typed as an IResponseDto, while the other form returns no result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Daldario.Ksc.Management.Client.Dto.ResponsePayload;
using Daldario.Ksc.Management.Client.UrlBuilding;
using Daldario.Ksc.Management.Client.UrlBuilding.Base;

namespace Daldario.Ksc.Management.Client.Rest;

public interface IRestClient: IDisposable
{
    void RemoveDefaultHeader(string key);

    void SetDefaultHeader(string key, string[] values);

    Task<TResult> PostAsync<TResult>(UrlPart urlPart, object data,
        Dictionary<string, string[]>? headers = null)
        where TResult : IResponseDto;

    Task PostAsync(UrlPart urlPart, object data,
        Dictionary<string, string[]>? headers = null);
}
