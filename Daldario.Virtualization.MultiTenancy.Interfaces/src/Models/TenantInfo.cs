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

    /// <summary>
    /// A tenant: its own group under the multitenancy group of the management server and, for a
    /// complete tenant, its virtual server with one user.
    /// </summary>
    public class TenantInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string UserData { get; set; }

        public System.DateTime CreatedTime { get; set; }

        public System.DateTime UpdatedTime { get; set; }

        public int TenantGroupId { get; set; }

        public TenantStatus Status { get; set; }

        public TenantType Type { get; set; }

        public VKscInfo VKsc { get; set; }
    }
}
