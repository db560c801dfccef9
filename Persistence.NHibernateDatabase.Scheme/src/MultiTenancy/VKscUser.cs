/*
 * A VKscUser with an integer id and a name, tied to any number of tenants through TenantToVKscUser
 * join records.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    using System.Collections.Generic;

    public class VKscUser
    {
        public virtual ulong Id { get; set; }
        public virtual int VKscUserId { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<TenantToVKscUser> TenantToVKscUserMappings { get; set; }
    }
}
