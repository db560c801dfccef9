/*
 * Join record linking one Tenant to one VirtualMachine; both sides list these links.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    public class TenantToVm
    {
        public virtual ulong Id { get; set; }
        public virtual Tenant Tenant { get; set; }
        public virtual VirtualMachine VirtualMachine { get; set; }
    }
}
