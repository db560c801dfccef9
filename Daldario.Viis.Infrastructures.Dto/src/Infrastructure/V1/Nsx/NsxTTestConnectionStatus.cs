/*
 * Outcomes of a connection test. XmlEnum attributes fix the XML text of each member, and every
 * name matches its member except Ok, which is written as "OK".
 */
using System.Xml.Serialization;

namespace Daldario.Viis.Infrastructures.Dto.Infrastructure.V1.Nsx
{
    public enum NsxTTestConnectionStatus
    {
        [XmlEnum("OK")]
        Ok,
        [XmlEnum("NetworkConnectionError")]
        NetworkConnectionError,
        [XmlEnum("CertificateError")]
        CertificateError,
        [XmlEnum("ProtocolError")]
        ProtocolError,
        [XmlEnum("ServiceNotFound")]
        ServiceNotFound,
        [XmlEnum("InvalidCredentials")]
        InvalidCredentials,
        [XmlEnum("ServiceInternalError")]
        ServiceInternalError,
        [XmlEnum("NotEnoughPrivileges")]
        NotEnoughPrivileges
    }
}
