/*
 * Has the same eight members, in the same order, as the V1 Nsx enum, but carries no XmlEnum
 * attributes.
 */
namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V3.Nsx
{
    public enum NsxTestConnectionStatus
    {
        Ok,
        NetworkConnectionError,
        CertificateError,
        ProtocolError,
        ServiceNotFound,
        InvalidCredentials,
        ServiceInternalError,
        NotEnoughPrivileges
    }
}
