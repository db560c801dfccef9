/*
 * Reason a connection failed; NoError, the first member, is the default value.
 */
namespace Daldario.Virtualization.Models
{
    public enum ConnectionError
    {
        NoError,
        ServerError,
        NetworkError,
        InvalidCertificate,
        AccessDenied,
    }
}
