/*
 * Wraps an NHibernate session factory behind a protection-period-specific interface type.
 */
using NHibernate;

namespace Model.ProtectionPeriods
{
    public interface IProtectionPeriodsSessionFactory
    {
        ISessionFactory SessionFactory { get; }
    }
}
