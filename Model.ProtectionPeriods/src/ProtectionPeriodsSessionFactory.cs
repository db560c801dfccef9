/*
 * Implements the interface by holding whatever session factory the constructor receives; the
 * property cannot be reassigned from outside.
 */
using NHibernate;

namespace Model.ProtectionPeriods
{
    public class ProtectionPeriodsSessionFactory : IProtectionPeriodsSessionFactory
    {
        public ProtectionPeriodsSessionFactory(ISessionFactory sessionFactory)
        {
            SessionFactory = sessionFactory;
        }

        public ISessionFactory SessionFactory { get; private set; }
    }
}
