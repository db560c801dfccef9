using System.Net.Http;
using Daldario.VIIS.Logging;

namespace OpenstackClient.Client.Interfaces
{
    public interface IHttpExtensionsFactory
    {
        /// <summary>
        /// Returns common base message handler;
        /// </summary>
        HttpMessageHandler GetBaseMessageHandler(IComponentLogger logger);
    }
}
