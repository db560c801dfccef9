/*
 * Reasons a connection failed. NoError is the first member and has value 0, so an unset field
 * reads as NoError.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public enum ConnectionProblemCode
{
    NoError,
    UnknownError,
    NetworkProblem,
    RemoteServerError,
    InvalidCredentials,
    InsufficientPrivileges,
    CertificateProblem
}
