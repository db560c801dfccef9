namespace Daldario.Ksc.Management.Model;

public enum KscTestConnectionStatus
{
    /// <summary>
    /// OK is 0, so a default-initialized value reads as success. The members after it take 1
    /// through 7 in declaration order, so reordering them changes their numeric values.
    /// </summary>
    OK = 0,
    // we're sure the network connection error has occurred
    NetworkConnectionError,
    CertificateError,        // error related to problems with certificates
    ProtocolError,           // no ksc server on given host, it is not end point question
    ServiceNotFound,         // given host is not daldario security admin server
    InvalidCredentials,      // invalid login or password
    ServiceInternalError,    // KSC server's internal error
    NotEnoughPrivileges,     // user doesn't have enough privileges
}
