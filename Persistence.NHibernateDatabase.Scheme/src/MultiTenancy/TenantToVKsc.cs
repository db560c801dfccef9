/*
 * Join record linking one Tenant to one VKsc; both sides list these links.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    public class TenantToVKsc
    {
        public virtual ulong Id { get; set; }
        public virtual Tenant Tenant { get; set; }
        public virtual VKsc VKsc { get; set; }
    }
}
