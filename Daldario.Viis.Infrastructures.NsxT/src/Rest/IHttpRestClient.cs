/*
 * Sends HTTP requests relative to a base address, hiding the transport behind a disposable
 * interface.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Daldario.Viis.Infrastructures.NsxT.Rest
{
    public interface IHttpRestClient : IDisposable
    {
        System.Uri BaseAddress { get; }

        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    }
}
