/*
 * A VKsc record with an integer id, a string uid and a name, tied to tenants through TenantToVKsc
 * join records, so many can map to many.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    using System.Collections.Generic;

    public class VKsc
    {
        public virtual ulong Id { get; set; }
        public virtual int VKscId { get; set; }
        public virtual string VKscUid { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<TenantToVKsc> TenantToVKscMappings { get; set; }
    }
}
