using Daldario.Viis.Infrastructures.Model;

using OpenstackClient.Interfaces;

namespace Daldario.Virtualization.Models.Extensions
{
    public static class OpenStackModelExtensions
    {
        /// <summary>
        /// Any state other than Connected maps to Disconnected; Connecting is never produced here.
        /// </summary>
        public static ConnectionStatus ToModel(this ConnectionState openStackModel)
        {
            return openStackModel == ConnectionState.Connected
                ? ConnectionStatus.Connected
                : ConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Client configuration errors are reported as AccessDenied; any unlisted reason falls back
        /// to ServerError.
        /// </summary>
        public static ConnectionError ToModel(this ConnectionStateReason openStackModel)
        {
            return openStackModel switch
            {
                ConnectionStateReason.NoError => ConnectionError.NoError,
                ConnectionStateReason.NetworkError => ConnectionError.NetworkError,
                ConnectionStateReason.InvalidCertificate => ConnectionError.InvalidCertificate,
                ConnectionStateReason.AccessDenied or ConnectionStateReason.ClientConfigurationError
                    => ConnectionError.AccessDenied,
                _ => ConnectionError.ServerError,
            };
        }
    }
}
