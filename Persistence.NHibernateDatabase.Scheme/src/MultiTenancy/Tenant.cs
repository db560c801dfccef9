/*
 * A tenant with ids, name, description, user data, status, group, type, Viis address and creation
 * and status-change dates. It links to VKsc records, VKsc users and virtual machines through three
 * lists of join objects, each of which holds this Tenant and the other end.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    using Persistence.NHibernateDatabase.Scheme.Models.Multitenancy;
    using System;
    using System.Collections.Generic;

    public class Tenant
    {
        public virtual ulong Id { get; set; }
        public virtual string TenantId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual string UserData { get; set; }
        /// <summary>
        /// Status is kept as a string, not as the TenantStatus enum brought in from the
        /// Multitenancy namespace.
        /// </summary>
        public virtual string Status { get; set; }
        public virtual int Group { get; set; }
        public virtual DateTime CreationDate { get; set; }
        public virtual DateTime StatusChangeDate { get; set; }
        public virtual string Type { get; set; }
        public virtual string ViisAddress { get; set; }
        public virtual IList<TenantToVKsc> TenantToVKscMappings { get; set; }
        public virtual IList<TenantToVKscUser> TenantToVKscUserMappings { get; set; }
        public virtual IList<TenantToVm> TenantToVmMappings { get; set; }
    }
}
