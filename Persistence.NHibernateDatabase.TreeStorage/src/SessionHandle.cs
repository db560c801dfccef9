/*
 * Pairs a stateless session with the action run on disposal, so a caller can either close a fresh
 * session or leave a shared one open.
 */
using System;
using NHibernate;

namespace Persistence.NHibernateDatabase.TreeStorage
{
    public class SessionHandle : IDisposable
    {
        private readonly Action _disposeAction;
        public IStatelessSession Session { get; }

        public SessionHandle(IStatelessSession session, Action disposeAction)
        {
            Session = session;
            _disposeAction = disposeAction;
        }

        public void Dispose()
        {
            _disposeAction.Invoke();
        }
    }
}
