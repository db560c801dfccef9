/*
 * Join record linking one Tenant to one VKscUser; both sides list these links.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    public class TenantToVKscUser
    {
        public virtual ulong Id { get; set; }
        public virtual Tenant Tenant { get; set; }
        public virtual VKscUser VKscUser { get; set; }
    }
}
