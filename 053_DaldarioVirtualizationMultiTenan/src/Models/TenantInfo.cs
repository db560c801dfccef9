using Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy;
using System.Xml.Serialization;

namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    /// <summary>
    /// XmlEnum makes these values serialize in lowercase, for example "active".
    /// </summary>
    public enum TenantStatus
    {
        [XmlEnum("active")]
        Active,
        [XmlEnum("inactive")]
        Inactive
    };

    /// <summary>
    /// Not marked with XmlEnum, so XML uses the member names as they stand.
    /// </summary>
    public enum TenantType
    {
        Complete,
        Simple,
    }
}
