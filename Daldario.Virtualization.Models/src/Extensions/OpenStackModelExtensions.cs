/*
 * Translates the OpenStack client's connection state and failure reason into this model's
 * ConnectionStatus and ConnectionError; OpenStackConnectionDetails applies both to each service
 * status it reads.
 */
using Daldario.Viis.Infrastructures.Model;

using OpenstackClient.Interfaces;

namespace Daldario.Virtualization.Models.Extensions
{
    public static class OpenStackModelExtensions
    {
        public static ConnectionStatus ToModel(this ConnectionState openStackModel)
        {
            // Every state other than Connected becomes Disconnected, so this mapping never yields
            // Connecting.
            return openStackModel == ConnectionState.Connected
                ? ConnectionStatus.Connected
                : ConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Missing credentials or privileges are reported as AccessDenied; any unlisted reason falls
        /// back to ServerError.
        /// </summary>
        public static ConnectionError ToModel(this ConnectionStateReason openStackModel)
        {
            // NetworkError and InvalidCertificate map to members of the same name, and None means
            // the service reported no error.
            return openStackModel switch
            {
                ConnectionStateReason.None => ConnectionError.NoError,
                ConnectionStateReason.NetworkError => ConnectionError.NetworkError,
                ConnectionStateReason.InvalidCertificate => ConnectionError.InvalidCertificate,
                ConnectionStateReason.Unauthorized or ConnectionStateReason.NotEnoughPrivileges
                    => ConnectionError.AccessDenied,
                _ => ConnectionError.ServerError,
            };
        }
    }
}
