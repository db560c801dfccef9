/*
 * Tenant states with explicit values, Inactive as 0 and Active as 1, in namespace Multitenancy.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Multitenancy
{
    public enum TenantStatus
    {
        Inactive = 0,
        Active = 1
    }
}
