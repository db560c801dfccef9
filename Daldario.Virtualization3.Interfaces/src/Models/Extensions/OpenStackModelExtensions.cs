/*
 * Converts OpenStack client connection enums into this library's connection model. Together the
 * two methods give the status and problem code that ConnectionInfo holds.
 */
#nullable enable

using OpenstackClient.Interfaces;

using Daldario.Virtualization3.Interfaces.Models.Infrastructure;

namespace Daldario.Virtualization3.Interfaces.Models.Extensions;

public static class OpenStackModelExtensions
{
    /// <summary>
    /// Only ConnectionState.Connected maps to Connected; every other state becomes Disconnected, so
    /// this method never yields Connecting.
    /// </summary>
    public static ConnectionStatus ToModel(this ConnectionState openStackModel)
    {
        return openStackModel == ConnectionState.Connected
            ? ConnectionStatus.Connected
            : ConnectionStatus.Disconnected;
    }

    /// <summary>
    /// Maps reasons one to one, such as Unauthorized to InvalidCredentials. Any reason not listed
    /// falls through to UnknownError, so a new client value never throws here.
    /// </summary>
    public static ConnectionProblemCode ToModel(this ConnectionStateReason openStackModel)
    {
        return openStackModel switch
        {
            ConnectionStateReason.None => ConnectionProblemCode.NoError,
            ConnectionStateReason.NetworkError => ConnectionProblemCode.NetworkProblem,
            ConnectionStateReason.ServerError => ConnectionProblemCode.RemoteServerError,
            ConnectionStateReason.Unauthorized => ConnectionProblemCode.InvalidCredentials,
            ConnectionStateReason.NotEnoughPrivileges => ConnectionProblemCode.InsufficientPrivileges,
            ConnectionStateReason.InvalidCertificate => ConnectionProblemCode.CertificateProblem,
            _ => ConnectionProblemCode.UnknownError,
        };
    }
}
