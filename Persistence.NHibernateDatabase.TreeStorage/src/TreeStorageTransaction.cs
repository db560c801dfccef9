/*
 * Groups writes under one stateless session and one transaction. The writable root hands out
 * handles whose disposal does nothing, so every node and value write reached through Root runs in
 * this session until Commit. Dispose closes the transaction first, then the session.
 */
using System;
using NHibernate;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;
using TreeStorage.Interfaces;

namespace Persistence.NHibernateDatabase.TreeStorage
{
    public class TreeStorageTransaction : ITreeStorageTransaction, IDisposable
    {
        private IStatelessSession _session;
        private ITransaction _transaction;
        private readonly WriteableTreeStorageNode _root;

        public TreeStorageTransaction(IStatelessSession session, TreeStorageNodeData root)
        {
            _session = session;
            _transaction = _session.BeginTransaction();
            _root = new WriteableTreeStorageNode(() => new SessionHandle(_session, () => { }), root);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IWritableTreeStorageNode Root => _root;

        public void Commit()
        {
            _transaction.Commit();
        }

        protected virtual void Dispose(bool disposing)
        {
            // The fields are nulled after disposal, so a second Dispose call does nothing.
            if (!disposing) return;
            
            _transaction?.Dispose(); _transaction = null;
            _session?.Dispose(); _session = null;
        }
    }
}
